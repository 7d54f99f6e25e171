// Stand-in for BepInEx's Chainloader: loads a plugin the way BepInEx does, as a component on the
// shared "BepInEx_Manager" GameObject. Host hook: LoadPlugin(Type).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static partial class Chainloader
    {
        /// <summary>The GameObject that carries every loaded plugin.</summary>
        public static GameObject ManagerObject { get; private set; }

        /// <summary>Loaded plugins by GUID.</summary>
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>
        /// Host hook: creates "BepInEx_Manager" (once, kept across scenes) and adds the plugin as a
        /// component, so its constructor and Awake run now. Returns the plugin instance.
        /// </summary>
        public static BaseUnityPlugin LoadPlugin(Type pluginType)
        {
            if (pluginType == null || !typeof(BaseUnityPlugin).IsAssignableFrom(pluginType))
            {
                throw new ArgumentException("Not a BaseUnityPlugin type: " + pluginType, nameof(pluginType));
            }
            if (ManagerObject == null)
            {
                ManagerObject = new GameObject("BepInEx_Manager");
                UnityEngine.Object.DontDestroyOnLoad(ManagerObject);
            }
            BaseUnityPlugin plugin = (BaseUnityPlugin)ManagerObject.AddComponent(pluginType);
            PluginInfos[plugin.Info.Metadata.GUID] = plugin.Info;
            return plugin;
        }
    }
}
