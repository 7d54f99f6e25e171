// Stand-in for BepInEx's Chainloader: loads a plugin the way BepInEx does, as a component on the
// shared "BepInEx_Manager" GameObject. Host hook: LoadPlugin(Type).
using System;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static partial class Chainloader
    {
        /// <summary>The GameObject that carries every loaded plugin.</summary>
        private static GameObject ManagerObject;

        /// <summary>
        /// Host hook: creates "BepInEx_Manager" (once, kept across scenes) and adds the plugin as a
        /// component, so its constructor and Awake run now. Returns the plugin instance.
        /// </summary>
        public static BaseUnityPlugin LoadPlugin(Type pluginType)
        {
            if (ManagerObject == null)
            {
                ManagerObject = new GameObject("BepInEx_Manager");
                UnityEngine.Object.DontDestroyOnLoad(ManagerObject);
            }
            return (BaseUnityPlugin)ManagerObject.AddComponent(pluginType);
        }
    }
}
