/// <summary>
/// Supplies a description string whenever a caller requests one.
/// </summary>
public interface IDescription
{
    string RequestDescription();
}
