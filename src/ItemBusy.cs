/// <summary>
/// Reasons an item is busy; values are scattered codes, neither sequential nor flag bits.
/// </summary>
public enum ItemBusy
{
    Put = 828,
    AttachBasket = 883,
    Take = 991,
    Inventory = 152,
    Animate = 112,
    LockTake = 235,
    Phone = 543,
    MoveLock = 114,
    Salon = 12,
    Driving = 15,
    Filling = 16,
    Dialog = 234,
    Computer = 236,
}
