/// <summary>
/// Serializable pairing of an Item with its integer category.
/// </summary>
[System.Serializable]
public struct IbayTemplate
{
    public int category;
    public Item item;
}
