// Stand-in for UnityEngine.Debug (Unity is not on this machine): messages go to EngineLoop.log.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Messages are appended to EngineLoop.log and echoed to standard error only when GAME_ECHO_LOG
    /// is 1. The context argument is ignored, and DrawLine draws nothing, unlike Unity.
    /// </summary>
    public static class Debug
    {
        static void Write(string kind, object message)
        {
            string line = kind + message;
            EngineLoop.log.Add(line);
            if (Environment.GetEnvironmentVariable("GAME_ECHO_LOG") == "1") Console.Error.WriteLine(line);
        }

        public static void Log(object message) => Write("", message);
        public static void Log(object message, Object context) => Write("", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogError(object message, Object context) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Exception: ", exception);
        public static void LogException(Exception exception, Object context) => Write("Exception: ", exception);
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0) { }
    }
}
