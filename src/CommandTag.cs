/// <summary>
/// Command tags; Eat is the only one, and it starts at 1.
/// </summary>
public enum CommandTag
{
    Eat = 1,
}
