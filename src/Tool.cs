/// <summary>
/// Tool kinds, each a distinct bit from 1 to 128, so values can be OR-combined.
/// </summary>
public enum Tool
{
    Brush = 1,
    Spray = 2,
    AcidShit = 4,
    AcidRust = 8,
    Shpak = 16,
    Nazdach = 32,
    Kerher = 64,
    Sponge = 128,
}
