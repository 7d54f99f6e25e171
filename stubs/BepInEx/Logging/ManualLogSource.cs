// Stand-in for BepInEx's ManualLogSource: a named log source. Every line is raised on the static
// Logged event as "[Info   :Source] text" (level padded to 7, as BepInEx's console shows it); the
// host prints it.
using System;

namespace BepInEx.Logging
{
    public partial class ManualLogSource
    {
        /// <summary>Host hook: every logged line, ready to print.</summary>
        public static event Action<string> Logged;

        private readonly string _sourceName;

        public ManualLogSource(string sourceName)
        {
            _sourceName = sourceName;
        }

        private void Log(string level, object data)
        {
            Logged?.Invoke("[" + level.PadRight(7) + ":" + _sourceName + "] " + (data?.ToString() ?? "null"));
        }

        public void LogError(object data) => Log("Error", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogInfo(object data) => Log("Info", data);
        public void LogDebug(object data) => Log("Debug", data);
    }
}
