/// <summary>
/// Lets an object hand out its state as an object array and load it back.
/// </summary>
public interface IBoxed
{
    object[] serializedObjects { get; }
    void LoadSerialized(object[] obj);
}
