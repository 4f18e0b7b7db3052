// Stand-in for Steamworks.NET (Steam is not on this machine): Steam is never running here unless a test says so.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamAPI
    {
        internal static bool running;
        internal static string persona;

        /// <summary>
        /// The only way to mark Steam as running; internal, so only the tests reach it. Each call
        /// starts with an empty stats store.
        /// </summary>
        internal static void SetRunning(bool on, string personaName)
        {
            running = on;
            persona = personaName;
            SteamUserStats.achievements.Clear();
            SteamUserStats.stats.Clear();
            SteamUserStats.storedAchievements.Clear();
            SteamUserStats.storedStats.Clear();
        }

        public static bool Init() => running;
    }

    /// <summary>
    /// Every call answers false while Steam is not running. Set values are held until StoreStats
    /// copies them to the stored ones.
    /// </summary>
    public static class SteamUserStats
    {
        internal static readonly HashSet<string> achievements = new HashSet<string>(), storedAchievements = new HashSet<string>();
        internal static readonly Dictionary<string, float> stats = new Dictionary<string, float>(), storedStats = new Dictionary<string, float>();

        public static bool RequestCurrentStats() => SteamAPI.running;

        public static bool SetAchievement(string pchName)
        {
            if (!SteamAPI.running) return false;
            achievements.Add(pchName);
            return true;
        }

        public static bool SetStat(string pchName, int nData) => SetStat(pchName, (float)nData);

        public static bool SetStat(string pchName, float fData)
        {
            if (!SteamAPI.running) return false;
            stats[pchName] = fData;
            return true;
        }

        public static bool StoreStats()
        {
            if (!SteamAPI.running) return false;
            storedAchievements.UnionWith(achievements);
            foreach (var s in stats) storedStats[s.Key] = s.Value;
            return true;
        }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            if (!SteamAPI.running) throw new InvalidOperationException("Steamworks is not initialized.");
            return SteamAPI.persona;
        }
    }
}
