/// <summary>
/// Kinds of fluid for filling: Tosol, Fuel or Oil, from zero.
/// </summary>
public enum FillType
{
    Tosol = 0,
    Fuel = 1,
    Oil = 2,
}
