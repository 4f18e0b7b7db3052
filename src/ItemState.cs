/// <summary>
/// Condition grades ordered from NonWorking at 0 up to Great at 4.
/// </summary>
public enum ItemState
{
    NonWorking = 0,
    Bad = 1,
    Normal = 2,
    Good = 3,
    Great = 4,
}
