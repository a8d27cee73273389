// Stand-in for BepInEx, the plugin loader: plugin attribute and base class, config files, log sources, and the
// Chainloader that loads plugins from the plugins folder. Plain: only what the plugin and the start call.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            Info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, Info.GUID + ".cfg"));
        }

        public BepInPlugin Info { get; }
        public ConfigFile Config { get; }
    }

    public static class Paths
    {
        public static string ConfigPath { get; internal set; }
        public static string PluginPath { get; internal set; }
    }

    public static class ThreadingHelper
    {
        /// Runs each call at once, on the caller's thread.
        public static ISynchronizeInvoke SynchronizingObject { get; } = new AtOnce();

        private class AtOnce : ISynchronizeInvoke
        {
            /// <summary>
            /// BepInEx answers true here when called off Unity's main thread, and its Invoke and
            /// BeginInvoke then run the call on that thread; here it is always false.
            /// </summary>
            public bool InvokeRequired => false;
            public IAsyncResult BeginInvoke(Delegate method, object[] args) => Task.FromResult(Invoke(method, args));
            public object EndInvoke(IAsyncResult result) => ((Task<object>)result).Result;
            public object Invoke(Delegate method, object[] args) => method.DynamicInvoke(args);
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
            Tags = tags;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
    }

    public abstract class AcceptableValueBase
    {
        protected AcceptableValueBase(Type valueType) => ValueType = valueType;

        public Type ValueType { get; }
        public abstract object Clamp(object value);
        public abstract bool IsValid(object value);
        public abstract string ToDescriptionString();
    }

    public struct KeyboardShortcut
    {
        public static readonly IEnumerable<KeyCode> AllKeyCodes = Enum.GetValues<KeyCode>();
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(string section, string key, ConfigDescription description)
        {
            Section = section;
            Key = key;
            Description = description;
        }

        public string Section { get; }
        public string Key { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; set; }

        internal string GetSerializedValue() => BoxedValue is bool flag ? (flag ? "true" : "false") : Convert.ToString(BoxedValue, CultureInfo.InvariantCulture);
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        internal ConfigEntry(string section, string key, T defaultValue, ConfigDescription description) : base(section, key, description)
        {
            Value = defaultValue;
        }

        /// <summary>
        /// Setting it only stores the value; in BepInEx the setter clamps it to the description's
        /// acceptable values and raises SettingChanged, which saves the file by default.
        /// </summary>
        public T Value { get; set; }

        public override object BoxedValue
        {
            get => Value;
            // The value is converted with Convert.ChangeType, so file text such as "12" sets an
            // int; BepInEx's BoxedValue only casts, and it reads file text through its TOML
            // converter instead.
            set => Value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    /// A readable file of sections, each entry's description and `Key = value` lines.
    public class ConfigFile
    {
        private readonly List<ConfigEntryBase> m_entries = new();
        private Dictionary<(string, string), string> m_fileValues = new();

        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath)) Reload();
        }

        public string ConfigFilePath { get; }

        /// Takes the value the file holds for the entry, then saves the file with the entry in it.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            // A second Bind of the same section and key adds a second entry, which is written to
            // the file twice; BepInEx returns the entry already bound.
            var entry = new ConfigEntry<T>(section, key, defaultValue, configDescription);
            if (m_fileValues.TryGetValue((section, key), out var text)) entry.BoxedValue = text;
            m_entries.Add(entry);
            Save();
            return entry;
        }

        /// Reads the file again; a value that can't be read throws.
        public void Reload()
        {
            var values = new Dictionary<(string, string), string>();
            var section = "";
            foreach (var line in File.ReadAllLines(ConfigFilePath).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith('#')))
            {
                var equals = line.IndexOf('=');
                if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1];
                else if (equals > 0) values[(section, line[..equals].Trim())] = line[(equals + 1)..].Trim();
            }
            m_fileValues = values;
            foreach (var entry in m_entries.Where(e => values.ContainsKey((e.Section, e.Key))))
                entry.BoxedValue = values[(entry.Section, entry.Key)];
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath)!);
            File.WriteAllLines(ConfigFilePath, m_entries.GroupBy(e => e.Section).SelectMany(group =>
                group.SelectMany(e => new[] { "", "## " + e.Description?.Description, $"{e.Key} = {e.GetSerializedValue()}" })
                    .Prepend($"[{group.Key}]").Append("")));
        }
    }
}

namespace BepInEx.Logging
{
    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => new(sourceName);
    }

    /// Prints each line to the console as "[Level:Source] message".
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        public void LogDebug(object data) => Log("Debug", data);
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
    }
}

namespace BepInEx.Bootstrap
{
    /// The host's start: loads each plugin DLL under BepInEx/plugins, adds every [BepInPlugin] class it holds to the
    /// manager GameObject (Unity then calls its Awake) and lists the plugins that loaded.
    public static class Chainloader
    {
        public static readonly List<BaseUnityPlugin> Plugins = new();
        public static GameObject ManagerObject { get; private set; }

        public static void Initialize(string gamePath)
        {
            Paths.ConfigPath = Directory.CreateDirectory(Path.Combine(gamePath, "BepInEx", "config")).FullName;
            Paths.PluginPath = Directory.CreateDirectory(Path.Combine(gamePath, "BepInEx", "plugins")).FullName;
        }

        public static void Start()
        {
            ManagerObject = new GameObject("BepInEx_Manager");
            // Plugins load in the order their files and types are found, and two plugins with one
            // GUID both load; BepInEx sorts plugins by their declared dependencies and skips a
            // duplicate GUID.
            foreach (var file in Directory.GetFiles(Paths.PluginPath, "*.dll", SearchOption.AllDirectories))
            foreach (var (type, info) in Assembly.LoadFrom(file).GetTypes().Where(t => t.IsSubclassOf(typeof(BaseUnityPlugin)))
                         .Select(t => (t, t.GetCustomAttribute<BepInPlugin>())).Where(plugin => plugin.Item2 != null))
            {
                Console.WriteLine($"[Info   :   BepInEx] Loading [{info.Name} {info.Version}]");
                try
                {
                    Plugins.Add((BaseUnityPlugin)typeof(GameObject).GetMethod(nameof(GameObject.AddComponent))!.MakeGenericMethod(type).Invoke(ManagerObject, null));
                }
                catch (TargetInvocationException e)
                {
                    Console.WriteLine($"[Error  :   BepInEx] Error loading [{info.Name}]: {e.InnerException}");
                }
            }
        }
    }
}
