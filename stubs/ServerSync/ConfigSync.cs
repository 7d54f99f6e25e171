// Stand-in for ServerSync's ConfigSync: keeps a mod's synchronized settings equal to the
// server's. The server sends its synchronized values to a peer that joins (host hook
// OnPeerJoined, called by ZNet when a peer is added) and to every peer when one of them changes;
// a client applying a received package sets the synchronized entries' values without writing
// its file (a later save of the file keeps the client's own values in it), leaves local-only
// entries alone, and while the locking entry is on a non-admin's own change to a synchronized
// entry is put back to the server's value.
//
// Routed RPC "<Name> ConfigSync" carries one ZPackage:
//   string currentVersion, string minimumRequiredVersion, bool receiverIsAdmin,
//   int count, then count times (string section, string key, string value as in the file).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace ServerSync
{
    public partial class ConfigSync
    {
        private static readonly List<ConfigSync> Instances = new List<ConfigSync>();
        private static readonly ManualLogSource Log = new ManualLogSource("ServerSync");
        /// <summary>The ZRoutedRpc the handlers were registered on (a new world makes a new one).</summary>
        private static ZRoutedRpc _registeredOn;

        public readonly string Name;
        public readonly VersionCheck VersionCheck;

        private readonly List<OwnConfigEntryBase> _entries = new List<OwnConfigEntryBase>();
        private readonly List<ConfigFile> _files = new List<ConfigFile>();
        private OwnConfigEntryBase _lockingEntry;
        private bool _applying;
        private bool _adminOnServer;

        /// <summary>Host/test hook: the bytes of the last package sent to each peer, as that client receives them.</summary>
        public readonly Dictionary<long, byte[]> LastSentTo = new Dictionary<long, byte[]>();

        public ConfigSync(string name)
        {
            Name = name;
            VersionCheck = new VersionCheck(name);
            Instances.Add(this);
        }

        /// <summary>Every ConfigSync created so far.</summary>
        public static IReadOnlyList<ConfigSync> ConfigSyncs => Instances;

        public string DisplayName
        {
            get => VersionCheck.DisplayName;
            set => VersionCheck.DisplayName = value;
        }

        public string CurrentVersion
        {
            get => VersionCheck.CurrentVersion;
            set => VersionCheck.CurrentVersion = value;
        }

        public string MinimumRequiredVersion
        {
            get => VersionCheck.MinimumRequiredVersion;
            set => VersionCheck.MinimumRequiredVersion = value;
        }

        public bool ModRequired
        {
            get => VersionCheck.ModRequired;
            set => VersionCheck.ModRequired = value;
        }

        /// <summary>The routed RPC this sync sends and receives on.</summary>
        public string RpcName => Name + " ConfigSync";

        /// <summary>True on the server and when not connected; false once a server's values were applied.</summary>
        public bool IsSourceOfTruth { get; private set; } = true;

        /// <summary>Admins may change synchronized settings while locked. The source of truth always may.</summary>
        public bool IsAdmin => IsSourceOfTruth || _adminOnServer;

        /// <summary>True while the locking entry (see AddLockingConfigEntry) is on.</summary>
        public bool IsLocked
        {
            get
            {
                if (_lockingEntry == null)
                {
                    return false;
                }
                object value = _lockingEntry.BaseConfig.BoxedValue;
                return value is IConvertible convertible && convertible.ToInt32(CultureInfo.InvariantCulture) != 0;
            }
        }

        /// <summary>Registers a BepInEx entry; it is synchronized unless SynchronizedConfig is set false.</summary>
        public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> configEntry)
        {
            SyncedConfigEntry<T> existing = Find(configEntry) as SyncedConfigEntry<T>;
            if (existing != null)
            {
                return existing;
            }
            var synced = new SyncedConfigEntry<T>(configEntry);
            _entries.Add(synced);
            configEntry.SettingChanged += (_, _) => OnEntryChanged(synced);
            ConfigFile file = configEntry.ConfigFile;
            if (file != null && !_files.Contains(file))
            {
                _files.Add(file);
                file.SettingChanged += (_, _) => KeepLocalValuesInFile(file);
            }
            return synced;
        }

        /// <summary>Makes an entry the lock: while its value is on, non-admin clients cannot change synchronized settings.</summary>
        public SyncedConfigEntry<T> AddLockingConfigEntry<T>(ConfigEntry<T> lockingConfig) where T : IConvertible
        {
            SyncedConfigEntry<T> synced = AddConfigEntry(lockingConfig);
            _lockingEntry = synced;
            return synced;
        }

        private OwnConfigEntryBase Find(ConfigEntryBase entry)
        {
            foreach (OwnConfigEntryBase own in _entries)
            {
                if (own.BaseConfig == entry)
                {
                    return own;
                }
            }
            return null;
        }

        private OwnConfigEntryBase Find(string section, string key)
        {
            foreach (OwnConfigEntryBase own in _entries)
            {
                ConfigDefinition definition = own.BaseConfig.Definition;
                if (definition.Section == section && definition.Key == key)
                {
                    return own;
                }
            }
            return null;
        }

        private void OnEntryChanged(OwnConfigEntryBase entry)
        {
            if (_applying || !entry.SynchronizedConfig)
            {
                return;
            }
            if (!IsSourceOfTruth)
            {
                // A client's own change: the lock puts a non-admin back on the server's value.
                // The attempted value becomes the client's own (file) value, restored on leaving.
                if (IsLocked && !IsAdmin && entry.ServerSerializedValue != null
                    && entry.BaseConfig.GetSerializedValue() != entry.ServerSerializedValue)
                {
                    entry.LocalSerializedValue = entry.BaseConfig.GetSerializedValue();
                    SetWithoutSaving(entry, entry.ServerSerializedValue);
                }
                return;
            }
            // The server's change goes to every connected peer.
            if (ZNet.instance != null && ZNet.instance.IsServer() && ZRoutedRpc.instance != null)
            {
                foreach (ZNetPeer peer in ZNet.instance.GetPeers())
                {
                    if (peer != null)
                    {
                        SendTo(peer.m_uid, new List<OwnConfigEntryBase> { entry });
                    }
                }
            }
        }

        /// <summary>
        /// Host hook (ZNet calls it when a peer is added): the server sends every ConfigSync's
        /// synchronized values to that peer.
        /// </summary>
        public static void OnPeerJoined(long peerUid)
        {
            if (ZNet.instance == null || !ZNet.instance.IsServer() || ZRoutedRpc.instance == null)
            {
                return;
            }
            RegisterRpcs();
            foreach (ConfigSync sync in Instances)
            {
                sync.SendTo(peerUid, sync._entries);
            }
        }

        /// <summary>Registers every ConfigSync's routed RPC on the current ZRoutedRpc (once per instance).</summary>
        private static void RegisterRpcs()
        {
            ZRoutedRpc rpc = ZRoutedRpc.instance;
            if (rpc == null || ReferenceEquals(rpc, _registeredOn))
            {
                return;
            }
            _registeredOn = rpc;
            foreach (ConfigSync sync in Instances)
            {
                ConfigSync target = sync;
                rpc.Register<ZPackage>(sync.RpcName, (sender, package) => target.RPC_ConfigSync(sender, package));
            }
        }

        private void SendTo(long peerUid, List<OwnConfigEntryBase> entries)
        {
            var synchronized = new List<OwnConfigEntryBase>();
            foreach (OwnConfigEntryBase entry in entries)
            {
                if (entry.SynchronizedConfig)
                {
                    synchronized.Add(entry);
                }
            }
            ZPackage package = new ZPackage();
            package.Write(CurrentVersion ?? "");
            package.Write(MinimumRequiredVersion ?? "");
            package.Write(IsPeerAdmin(peerUid));
            package.Write(synchronized.Count);
            foreach (OwnConfigEntryBase entry in synchronized)
            {
                package.Write(entry.BaseConfig.Definition.Section);
                package.Write(entry.BaseConfig.Definition.Key);
                package.Write(entry.BaseConfig.GetSerializedValue());
            }
            LastSentTo[peerUid] = package.GetArray();
            ZRoutedRpc.instance.InvokeRoutedRPC(peerUid, RpcName, package);
        }

        private static bool IsPeerAdmin(long peerUid)
        {
            ZNetPeer peer = ZNet.instance.GetPeer(peerUid);
            string host = peer?.m_socket?.GetHostName();
            return !string.IsNullOrEmpty(host) && ZNet.instance.IsAdmin(host);
        }

        /// <summary>The routed RPC's handler: the server ignores it, a client applies it.</summary>
        public void RPC_ConfigSync(long sender, ZPackage package)
        {
            if (ZNet.instance != null && ZNet.instance.IsServer())
            {
                return;
            }
            ApplyReceived(package);
        }

        /// <summary>
        /// Applies a server's package as a client does: checks the versions, then sets each
        /// synchronized entry to the server's value without writing the file. Local-only entries
        /// and unknown keys are left alone. Returns false when the versions do not fit.
        /// </summary>
        public bool ApplyReceived(ZPackage package)
        {
            string current = package.ReadString();
            string minimum = package.ReadString();
            bool admin = package.ReadBool();
            int count = package.ReadInt();
            var values = new List<KeyValuePair<ConfigDefinition, string>>();
            for (int i = 0; i < count; i++)
            {
                string section = package.ReadString();
                string key = package.ReadString();
                string value = package.ReadString();
                values.Add(new KeyValuePair<ConfigDefinition, string>(new ConfigDefinition(section, key), value));
            }
            VersionCheck.ReceivedCurrentVersion = current.Length > 0 ? current : null;
            VersionCheck.ReceivedMinimumRequiredVersion = minimum.Length > 0 ? minimum : null;
            if (!VersionCheck.IsVersionOk())
            {
                Log.LogWarning("Not taking the server's settings for " + (DisplayName ?? Name) + ": " + VersionCheck.Error());
                return false;
            }
            IsSourceOfTruth = false;
            _adminOnServer = admin;
            foreach (KeyValuePair<ConfigDefinition, string> pair in values)
            {
                OwnConfigEntryBase entry = Find(pair.Key.Section, pair.Key.Key);
                if (entry == null || !entry.SynchronizedConfig)
                {
                    continue;
                }
                entry.LocalSerializedValue ??= entry.BaseConfig.GetSerializedValue();
                entry.ServerSerializedValue = pair.Value;
                SetWithoutSaving(entry, pair.Value);
            }
            return true;
        }

        /// <summary>
        /// Host hook (leaving a server): puts every entry back on the value it had before the
        /// server's replaced it and becomes the source of truth again.
        /// </summary>
        public void ResetToLocal()
        {
            foreach (OwnConfigEntryBase entry in _entries)
            {
                if (entry.LocalSerializedValue != null)
                {
                    SetWithoutSaving(entry, entry.LocalSerializedValue);
                }
                entry.LocalSerializedValue = null;
                entry.ServerSerializedValue = null;
            }
            IsSourceOfTruth = true;
            _adminOnServer = false;
            VersionCheck.Reset();
        }

        /// <summary>
        /// After the file was saved on a client, puts the client's own values back into it for
        /// every entry that currently holds a server value, so the file never keeps the server's.
        /// </summary>
        private void KeepLocalValuesInFile(ConfigFile file)
        {
            if (IsSourceOfTruth || _applying || !File.Exists(file.ConfigFilePath))
            {
                return;
            }
            var local = new Dictionary<ConfigDefinition, string>();
            foreach (OwnConfigEntryBase entry in _entries)
            {
                if (entry.BaseConfig.ConfigFile == file && entry.LocalSerializedValue != null && entry.ServerSerializedValue != null)
                {
                    local[entry.BaseConfig.Definition] = entry.LocalSerializedValue;
                }
            }
            if (local.Count == 0)
            {
                return;
            }
            string[] lines = File.ReadAllLines(file.ConfigFilePath);
            string section = "";
            bool changed = false;
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int split = line.IndexOf('=');
                if (line.StartsWith("#") || split < 0)
                {
                    continue;
                }
                string key = line.Substring(0, split).Trim();
                if (local.TryGetValue(new ConfigDefinition(section, key), out string value))
                {
                    lines[i] = key + " = " + value;
                    changed = true;
                }
            }
            if (changed)
            {
                File.WriteAllText(file.ConfigFilePath, string.Join("\n", lines) + "\n");
            }
        }

        private void SetWithoutSaving(OwnConfigEntryBase entry, string serialized)
        {
            ConfigFile file = entry.BaseConfig.ConfigFile;
            bool save = file.SaveOnConfigSet;
            _applying = true;
            file.SaveOnConfigSet = false;
            try
            {
                entry.BaseConfig.SetSerializedValue(serialized);
            }
            finally
            {
                file.SaveOnConfigSet = save;
                _applying = false;
            }
        }
    }
}
