// Stand-in for BepInEx's Paths: where plugins keep their config files.
using System.IO;

namespace BepInEx
{
    public static partial class Paths
    {
        private static string _configPath;

        /// <summary>
        /// The config folder. Defaults to "BepInEx/config" under the current directory; the host
        /// sets it (its --config option) before it loads the plugin.
        /// </summary>
        public static string ConfigPath
        {
            get => _configPath ??= Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
            set => _configPath = value;
        }
    }
}
