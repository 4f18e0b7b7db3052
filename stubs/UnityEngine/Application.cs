// Stand-in for UnityEngine.Application (Unity is not on this machine). dataPath comes from the
// GAME_DATA_PATH environment variable, by default the folder Data under the working directory.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static string dataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Directory.GetCurrentDirectory(), "Data");
                return Path.GetFullPath(path).Replace('\\', '/').TrimEnd('/');
            }
        }

        public static bool isPlaying => true;

        // Sends OnApplicationQuit to every script and stops the frame loop.
        public static void Quit() => EngineLoop.SendQuit();
    }
}
