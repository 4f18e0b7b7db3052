/// <summary>
/// Surface materials Wood, Stone, Metall and Grass, numbered from zero.
/// </summary>
public enum SurfaceType
{
    Wood = 0,
    Stone = 1,
    Metall = 2,
    Grass = 3,
}
