// Stand-in for ServerSync's OwnConfigEntryBase and SyncedConfigEntry<T>: a BepInEx entry
// registered with a ConfigSync. A synchronized entry takes the server's value on a client; a
// local one (SynchronizedConfig false) keeps the client's own.
using BepInEx.Configuration;

namespace ServerSync
{
    public abstract partial class OwnConfigEntryBase
    {
        /// <summary>The BepInEx entry this wraps.</summary>
        public abstract ConfigEntryBase BaseConfig { get; }

        /// <summary>False keeps the value local even while connected to a server.</summary>
        public bool SynchronizedConfig = true;

        /// <summary>The value as the file had it before a server value replaced it (client only).</summary>
        internal string LocalSerializedValue;
        /// <summary>The last value the server sent, or null when none was received.</summary>
        internal string ServerSerializedValue;
    }

    public partial class SyncedConfigEntry<T> : OwnConfigEntryBase
    {
        public readonly ConfigEntry<T> SourceConfig;

        public SyncedConfigEntry(ConfigEntry<T> sourceConfig)
        {
            SourceConfig = sourceConfig;
        }

        public override ConfigEntryBase BaseConfig => SourceConfig;

        /// <summary>The entry's current value: the server's on a client for synchronized entries.</summary>
        public T Value
        {
            get => SourceConfig.Value;
            set => SourceConfig.Value = value;
        }
    }
}
