/// <summary>
/// Plain int constants rather than an enum; state starts at 0, which is SETTLE.
/// </summary>
public static class SimState
{
    public const int SETTLE = 0;
    public const int RUN_SIM = 10;
    public const int RUN_SIM_FLAT_INTERACTION = 20;
    public static int state;
}
