/// <summary>
/// Float absolute value by a sign test; NaN comes back unchanged.
/// </summary>
public static class MyMathUtilsf
{
    public static float Abs(float f)
    {
        return f < 0.0f ? -f : f;
    }
}
