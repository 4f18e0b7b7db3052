/// <summary>
/// Three-way mode with values Batch, Separately and No, numbered from zero.
/// </summary>
public enum CapMode
{
    Batch = 0,
    Separately = 1,
    No = 2,
}
