/*
 * Contract for objects exposing a Save.Saver through a read-only property.
 */
namespace Club.Saves
{
    public interface ISaveable
    {
        Save.Saver saver { get; }
    }
}
