/// <summary>
/// Message tone: neutral, positive or negative, numbered from zero.
/// </summary>
public enum ErrorType
{
    Neutral = 0,
    Positive = 1,
    Negative = 2,
}
