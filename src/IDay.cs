/// <summary>
/// Receives the current day number through DayUpdate for per-day changes.
/// </summary>
public interface IDay
{
    void DayUpdate(int day);
}
