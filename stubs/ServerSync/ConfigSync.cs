// Stand-in for the rest of the ServerSync library (OwnConfigEntryBase lives in src/ServerSync): it keeps the plugin's
// entries, which of them are synchronized, and the entry that locks them. No server to synchronize with here.
using System.Collections.Generic;
using BepInEx.Configuration;

namespace ServerSync
{
    internal class ConfigSync
    {
        private readonly Dictionary<ConfigEntryBase, OwnConfigEntryBase> allConfigs = new();

        public ConfigSync(string name) => Name = name;

        public string Name { get; }
        public string DisplayName { get; set; }
        public string CurrentVersion { get; set; }
        public string MinimumRequiredVersion { get; set; }
        public OwnConfigEntryBase LockingConfig { get; private set; }
        public IEnumerable<OwnConfigEntryBase> ConfigEntries => allConfigs.Values;

        public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> configEntry)
        {
            if (!allConfigs.TryGetValue(configEntry, out var synced))
                allConfigs[configEntry] = synced = new SyncedConfigEntry<T>(configEntry);
            return (SyncedConfigEntry<T>)synced;
        }

        public void AddLockingConfigEntry<T>(ConfigEntry<T> lockingConfig) => LockingConfig = AddConfigEntry(lockingConfig);
    }

    internal class SyncedConfigEntry<T> : OwnConfigEntryBase
    {
        public readonly ConfigEntry<T> SourceConfig;

        public SyncedConfigEntry(ConfigEntry<T> sourceConfig)
        {
            SourceConfig = sourceConfig;
            LocalBaseValue = sourceConfig.Value;
        }

        public override ConfigEntryBase BaseConfig => SourceConfig;
    }
}
