/// <summary>
/// Debug switch for the test blur pass, toggled by a cheat code in GlobalLoader.
/// </summary>
public static class TestBlur
{
    public static bool work = false;
}
