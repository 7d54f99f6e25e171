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
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Logging;

namespace BepInEx.Configuration
{
    public partial class ConfigFile : IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>
    {
        internal static readonly ManualLogSource Log = new ManualLogSource("BepInEx");

        private readonly object _ioLock = new object();
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        /// <summary>Bind order, so the file lists entries of a section in the order they were bound.</summary>
        private readonly List<ConfigDefinition> _order = new List<ConfigDefinition>();
        /// <summary>Values read from the file whose key is not bound (yet).</summary>
        private readonly Dictionary<ConfigDefinition, string> _orphans = new Dictionary<ConfigDefinition, string>();
        private readonly List<ConfigDefinition> _orphanOrder = new List<ConfigDefinition>();
        private bool _binding;

        public string ConfigFilePath { get; }
        public BepInPlugin OwnerMetadata { get; }

        /// <summary>When true (the default), every value change and every Bind writes the file.</summary>
        public bool SaveOnConfigSet { get; set; } = true;

        /// <summary>Raised after any bound entry's value changed.</summary>
        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public ConfigFile(string configPath, bool saveOnInit) : this(configPath, saveOnInit, null)
        {
        }

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            if (configPath == null) throw new ArgumentNullException(nameof(configPath));
            ConfigFilePath = Path.GetFullPath(configPath);
            OwnerMetadata = ownerMetadata;
            if (File.Exists(ConfigFilePath))
            {
                Reload();
            }
            else if (saveOnInit)
            {
                Save();
            }
        }

        public ICollection<ConfigDefinition> Keys
        {
            get
            {
                lock (_ioLock)
                {
                    return _order.ToList();
                }
            }
        }

        public int Count
        {
            get
            {
                lock (_ioLock)
                {
                    return _entries.Count;
                }
            }
        }

        public ConfigEntryBase this[ConfigDefinition key]
        {
            get
            {
                lock (_ioLock)
                {
                    return _entries[key];
                }
            }
        }

        public ConfigEntryBase this[string section, string key] => this[new ConfigDefinition(section, key)];

        public bool ContainsKey(ConfigDefinition key)
        {
            lock (_ioLock)
            {
                return _entries.ContainsKey(key);
            }
        }

        public bool TryGetEntry<T>(string section, string key, out ConfigEntry<T> entry)
        {
            lock (_ioLock)
            {
                _entries.TryGetValue(new ConfigDefinition(section, key), out ConfigEntryBase found);
                entry = found as ConfigEntry<T>;
                return entry != null;
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            return Bind(new ConfigDefinition(section, key), defaultValue, configDescription);
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));
        }

        /// <summary>
        /// Creates the entry (or returns the one already bound under that definition), takes its
        /// value from the file when the file has one, and saves the file.
        /// </summary>
        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            if (!TomlTypeConverter.CanConvert(typeof(T)))
            {
                throw new ArgumentException("Type " + typeof(T) + " is not supported by the config system.");
            }
            ConfigEntry<T> entry;
            lock (_ioLock)
            {
                if (_entries.TryGetValue(configDefinition, out ConfigEntryBase existing))
                {
                    return (ConfigEntry<T>)existing;
                }
                entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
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
            }
            if (SaveOnConfigSet)
            {
                Save();
            }
            return entry;
        }

        /// <summary>Reads the file again: bound entries take its values, unknown keys are kept.</summary>
        public void Reload()
        {
            List<KeyValuePair<ConfigDefinition, string>> values = Read();
            var bound = new List<KeyValuePair<ConfigEntryBase, string>>();
            lock (_ioLock)
            {
                _orphans.Clear();
                _orphanOrder.Clear();
                foreach (KeyValuePair<ConfigDefinition, string> pair in values)
                {
                    if (_entries.TryGetValue(pair.Key, out ConfigEntryBase entry))
                    {
                        bound.Add(new KeyValuePair<ConfigEntryBase, string>(entry, pair.Value));
                    }
                    else
                    {
                        if (!_orphans.ContainsKey(pair.Key)) _orphanOrder.Add(pair.Key);
                        _orphans[pair.Key] = pair.Value;
                    }
                }
            }
            bool save = SaveOnConfigSet;
            SaveOnConfigSet = false;
            try
            {
                foreach (KeyValuePair<ConfigEntryBase, string> pair in bound)
                {
                    pair.Key.SetSerializedValue(pair.Value);
                }
            }
            finally
            {
                SaveOnConfigSet = save;
            }
        }

        private List<KeyValuePair<ConfigDefinition, string>> Read()
        {
            var values = new List<KeyValuePair<ConfigDefinition, string>>();
            if (!File.Exists(ConfigFilePath))
            {
                return values;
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
                string key = line.Substring(0, split).Trim();
                string value = line.Substring(split + 1).Trim();
                values.Add(new KeyValuePair<ConfigDefinition, string>(new ConfigDefinition(section, key), value));
            }
            return values;
        }

        /// <summary>Writes every bound entry (and every kept unknown value) to the file.</summary>
        public void Save()
        {
            lock (_ioLock)
            {
                string directory = Path.GetDirectoryName(ConfigFilePath);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                var writer = new StringWriter { NewLine = "\n" };
                if (OwnerMetadata != null)
                {
                    writer.WriteLine("## Settings file was created by plugin " + OwnerMetadata.Name + " v" + OwnerMetadata.Version);
                    writer.WriteLine("## Plugin GUID: " + OwnerMetadata.GUID);
                    writer.WriteLine();
                }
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
        }

        /// <summary>Called by an entry whose value changed: saves when asked to and raises SettingChanged.</summary>
        internal void OnSettingChanged(object sender, ConfigEntryBase changedEntry)
        {
            if (_binding)
            {
                return;
            }
            if (SaveOnConfigSet)
            {
                Save();
            }
            SettingChanged?.Invoke(sender, new SettingChangedEventArgs(changedEntry));
        }

        public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator()
        {
            List<KeyValuePair<ConfigDefinition, ConfigEntryBase>> snapshot;
            lock (_ioLock)
            {
                snapshot = _order.Select(d => new KeyValuePair<ConfigDefinition, ConfigEntryBase>(d, _entries[d])).ToList();
            }
            return snapshot.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
