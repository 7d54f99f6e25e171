// Stand-in for BepInEx's ConfigFile: the settings of one plugin, bound by section and key, kept
// in "<ConfigPath>/<GUID>.cfg" in BepInEx's plain text format:
//   ## Settings file was created by plugin NAME vVERSION
//   ## Plugin GUID: GUID
//   [Section]
//   ## description lines
//   # Setting type: T
//   # Default value: X
//   # Acceptable value range: From A to B      (only when a range is given)
//   Key = Value
// Values read from the file for keys nobody has bound yet are kept and written back on save.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Logging;

namespace BepInEx.Configuration
{
    public partial class ConfigFile
    {
        internal static readonly ManualLogSource Log = new ManualLogSource("BepInEx");

        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        /// <summary>Bind order, so the file lists entries of a section in the order they were bound.</summary>
        private readonly List<ConfigDefinition> _order = new List<ConfigDefinition>();
        /// <summary>Values read from the file whose key is not bound (yet).</summary>
        private readonly Dictionary<ConfigDefinition, string> _orphans = new Dictionary<ConfigDefinition, string>();
        private readonly List<ConfigDefinition> _orphanOrder = new List<ConfigDefinition>();
        private readonly BepInPlugin OwnerMetadata;
        private bool _binding;

        public string ConfigFilePath { get; }

        /// <summary>When true (the default), every value change and every Bind writes the file.</summary>
        public bool SaveOnConfigSet { get; set; } = true;

        /// <summary>Raised after any bound entry's value changed.</summary>
        public event EventHandler SettingChanged;

        /// <summary>Opens the file and keeps the values it already has until their keys are bound.</summary>
        public ConfigFile(string configPath, BepInPlugin ownerMetadata)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            OwnerMetadata = ownerMetadata;
            if (!File.Exists(ConfigFilePath))
            {
                return;
            }
            string section = "";
            foreach (string rawLine in File.ReadAllLines(ConfigFilePath))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int split = line.IndexOf('=');
                if (split < 0)
                {
                    continue;
                }
                var definition = new ConfigDefinition(section, line.Substring(0, split));
                if (!_orphans.ContainsKey(definition)) _orphanOrder.Add(definition);
                _orphans[definition] = line.Substring(split + 1).Trim();
            }
        }

        public ICollection<ConfigDefinition> Keys => _order.ToList();

        public ConfigEntryBase this[ConfigDefinition key] => _entries[key];

        /// <summary>
        /// Creates the entry (or returns the one already bound under that definition), takes its
        /// value from the file when the file has one, and saves the file.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var configDefinition = new ConfigDefinition(section, key);
            if (_entries.TryGetValue(configDefinition, out ConfigEntryBase existing))
            {
                return (ConfigEntry<T>)existing;
            }
            var entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
            _entries[configDefinition] = entry;
            _order.Add(configDefinition);
            if (_orphans.TryGetValue(configDefinition, out string saved))
            {
                _orphans.Remove(configDefinition);
                _orphanOrder.Remove(configDefinition);
                _binding = true;
                try
                {
                    entry.SetSerializedValue(saved);
                }
                finally
                {
                    _binding = false;
                }
            }
            if (SaveOnConfigSet)
            {
                Save();
            }
            return entry;
        }

        /// <summary>Writes every bound entry (and every kept unknown value) to the file.</summary>
        public void Save()
        {
            string directory = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            var writer = new StringWriter { NewLine = "\n" };
            writer.WriteLine("## Settings file was created by plugin " + OwnerMetadata.Name + " v" + OwnerMetadata.Version);
            writer.WriteLine("## Plugin GUID: " + OwnerMetadata.GUID);
            writer.WriteLine();
            IEnumerable<string> sections = _order.Select(d => d.Section)
                .Concat(_orphanOrder.Select(d => d.Section))
                .Distinct()
                .OrderBy(s => s, StringComparer.Ordinal);
            foreach (string section in sections)
            {
                writer.WriteLine("[" + section + "]");
                foreach (ConfigDefinition definition in _order.Where(d => d.Section == section))
                {
                    writer.WriteLine();
                    ConfigEntryBase entry = _entries[definition];
                    entry.WriteDescription(writer);
                    writer.WriteLine(definition.Key + " = " + entry.GetSerializedValue());
                }
                foreach (ConfigDefinition definition in _orphanOrder.Where(d => d.Section == section))
                {
                    writer.WriteLine();
                    writer.WriteLine(definition.Key + " = " + _orphans[definition]);
                }
                writer.WriteLine();
            }
            File.WriteAllText(ConfigFilePath, writer.ToString(), new UTF8Encoding(false));
        }

        /// <summary>Called by an entry whose value changed: saves when asked to and raises SettingChanged.</summary>
        internal void OnSettingChanged(object sender)
        {
            if (_binding)
            {
                return;
            }
            if (SaveOnConfigSet)
            {
                Save();
            }
            SettingChanged?.Invoke(sender, EventArgs.Empty);
        }
    }
}
