/// <summary>
/// Callback signature that receives three window flags: g, rolledup and fullscreen.
/// </summary>
public delegate void WindowNotifier(bool g, bool rolledup, bool fullscreen);
