/// <summary>
/// Receives screen size values x, y and a ratio when notified.
/// </summary>
public interface IScreenSizeChanged
{
    void UpdateScreen(float x, float y, float ratio);
}
