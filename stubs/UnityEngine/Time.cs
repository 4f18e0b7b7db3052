// Stand-in for UnityEngine.Time (Unity is not on this machine): frame time advanced by EngineLoop.
namespace UnityEngine
{
    public static class Time
    {
        static float dt, fixedStep = 0.02f;
        internal static bool inFixed;

        /// <summary>
        /// Unity returns fixedTime here inside FixedUpdate; this ignores inFixed.
        /// </summary>
        public static float time { get; private set; }
        public static float deltaTime => inFixed ? fixedStep : dt;
        public static float smoothDeltaTime => dt;
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get => fixedStep; set => fixedStep = value; }
        public static float timeScale { get; set; } = 1;
        public static int frameCount { get; private set; }
        /// <summary>
        /// Unity reads the wall clock; this moves only with Advance.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            unscaledTime += step;
            dt = step * timeScale;
            time += dt;
        }

        internal static void Reset()
        {
            time = unscaledTime = unscaledDeltaTime = fixedTime = dt = 0;
            fixedStep = 0.02f;
            timeScale = 1;
            frameCount = 0;
        }
    }
}
