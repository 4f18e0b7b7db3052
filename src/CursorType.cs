/// <summary>
/// Cursor kinds numbered 1 to 13, so zero matches no named value.
/// </summary>
public enum CursorType
{
    Default = 1,
    Take = 2,
    Money = 3,
    Empty = 4,
    Wrench = 5,
    Screwdriver = 6,
    Door = 7,
    Ignition = 8,
    Cap = 9,
    CarDoor = 10,
    CarTrunk = 11,
    Light = 12,
    Computer = 13,
}
