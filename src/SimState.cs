/// <summary>
/// Plain int constants rather than an enum; state starts at 0, which is SETTLE.
/// </summary>
public static class SimState
{
    public const int SETTLE = 0;
    public const int RUN_SIM = 10;
    public const int RUN_SIM_FLAT_INTERACTION = 20;
    public static int state;

    // The names the simulation loops switch on; DemoElements sets 10 and 20 directly.
    public static class SimStateMachine
    {
        public const int PROCESS_IO = RUN_SIM;
        public const int PROCESS_IO_H_LOCK = RUN_SIM_FLAT_INTERACTION;
    }
}
