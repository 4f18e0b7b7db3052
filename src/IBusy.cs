/// <summary>
/// Exposes the Busied instance an object uses, through a read-only property.
/// </summary>
public interface IBusy
{
    Busied busier { get; }
}
