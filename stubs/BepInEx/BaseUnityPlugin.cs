// Stand-in for BepInEx's BaseUnityPlugin: the MonoBehaviour every plugin derives from, giving it
// its log source (Logger) and its config file (Config).
using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public abstract partial class BaseUnityPlugin : MonoBehaviour
    {
        public ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        /// <summary>
        /// Runs when the component is added: reads the BepInPlugin attribute, opens the log source
        /// under the plugin's name and the config file "&lt;ConfigPath&gt;/&lt;GUID&gt;.cfg" (read
        /// now if it exists, written on the first Bind).
        /// </summary>
        protected BaseUnityPlugin()
        {
            var metadata = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), metadata);
        }
    }
}
