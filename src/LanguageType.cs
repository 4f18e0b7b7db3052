/// <summary>
/// Language choices English, Russian and Turkish, numbered from zero.
/// </summary>
public enum LanguageType
{
    English = 0,
    Russian = 1,
    Turkish = 2,
}
