/// <summary>
/// Exposes a default data value typed only as object.
/// </summary>
public interface IDefaultData
{
    object data { get; }
}
