// Stand-in for BepInEx's BepInPlugin attribute and PluginInfo: a plugin's GUID, name and version.
using System;

namespace BepInEx
{
    /// <summary>Marks a plugin class with its GUID, display name and version.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public partial class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = System.Version.TryParse(Version, out Version parsed) ? parsed : new Version(0, 0, 0);
        }

        /// <summary>Reads the attribute from a plugin type, or null when the type carries none.</summary>
        public static BepInPlugin FromType(Type pluginType)
        {
            object[] attributes = pluginType.GetCustomAttributes(typeof(BepInPlugin), true);
            return attributes.Length > 0 ? (BepInPlugin)attributes[0] : null;
        }
    }

    /// <summary>What the loader knows about one loaded plugin.</summary>
    public partial class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
        public string TypeName { get; internal set; }
        public string Location { get; internal set; }

        public override string ToString() => Metadata != null ? Metadata.Name + " " + Metadata.Version : TypeName;
    }
}
