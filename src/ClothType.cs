/// <summary>
/// Clothing variants: seven street, two shop, two worker and two fisher, numbered 0 to 12.
/// </summary>
public enum ClothType
{
    streeter1 = 0,
    streeter2 = 1,
    streeter3 = 2,
    streeter4 = 3,
    streeter5 = 4,
    streeter6 = 5,
    streeter7 = 6,
    shop1 = 7,
    shop2 = 8,
    worker1 = 9,
    worker2 = 10,
    fisher1 = 11,
    fisher2 = 12,
}
