// Stand-in for BepInEx 5, the mod loader that hosts the plug-in: its paths, the chain loader,
// plugin metadata, configuration files and logging. Plain versions of what the plug-in calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Runtime.Loader;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
        public PluginInfo Info { get; }

        protected BaseUnityPlugin()
        {
            var meta = GetType().GetCustomAttribute<BepInPlugin>();
            Info = Chainloader.PluginInfos.TryGetValue(meta.GUID, out var info) ? info : new PluginInfo { Metadata = meta };
            Info.Instance = this;
            Logger = BepInEx.Logging.Logger.CreateLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), false, meta);
        }
    }

    public static class Paths
    {
        public static string GameRootPath { get; internal set; }
        public static string BepInExRootPath => Path.Combine(GameRootPath, "BepInEx");
        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
        public static string PluginPath => Path.Combine(BepInExRootPath, "plugins");
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        static int loads;
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        public static void Initialize(string gameRoot)
        {
            Paths.GameRootPath = gameRoot;
            PluginInfos.Clear();
            Directory.CreateDirectory(Paths.PluginPath);
            Directory.CreateDirectory(Paths.ConfigPath);
            if (!BepInEx.Logging.Logger.Listeners.OfType<ConsoleLogListener>().Any())
                BepInEx.Logging.Logger.Listeners.Add(new ConsoleLogListener());
        }

        /// <summary>
        /// Loads every dll in BepInEx/plugins, in a load context of its own as a fresh launch
        /// would, and adds each [BepInPlugin] class to one kept GameObject.
        /// </summary>
        public static void Start()
        {
            var manager = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(manager);
            var context = new AssemblyLoadContext("plugins " + ++loads);
            // Only *.dll files directly in BepInEx/plugins are read, in ordinal name order, with
            // no ordering by dependency. BepInEx itself also searches the subfolders and orders
            // plug-ins by their declared dependencies.
            foreach (var dll in Directory.GetFiles(Paths.PluginPath, "*.dll").OrderBy(f => f, StringComparer.Ordinal))
                foreach (var type in LoadFresh(context, dll).GetTypes())
                    if (typeof(BaseUnityPlugin).IsAssignableFrom(type) && !type.IsAbstract && type.GetCustomAttribute<BepInPlugin>() is BepInPlugin meta)
                    {
                        PluginInfos[meta.GUID] = new PluginInfo { Metadata = meta };
                        manager.AddComponent(type);
                    }
        }

        // Harmony finds a patch method again by its module's version id, so each load gets an id
        // of its own, as each launch of the game has a process of its own.
        static Assembly LoadFresh(AssemblyLoadContext context, string dll)
        {
            var bytes = File.ReadAllBytes(dll);
            using (var pe = new PEReader(new MemoryStream(bytes)))
            {
                var metadata = pe.GetMetadataReader();
                var mvid = metadata.GetGuid(metadata.GetModuleDefinition().Mvid).ToByteArray();
                Guid.NewGuid().ToByteArray().CopyTo(bytes, bytes.AsSpan().IndexOf(mvid));
            }
            return context.LoadFromStream(new MemoryStream(bytes));
        }
    }
}

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel { None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32 }

    public interface ILogSource
    {
        string SourceName { get; }
    }

    public interface ILogListener : IDisposable
    {
        void LogEvent(object sender, LogEventArgs eventArgs);
    }

    public class LogEventArgs : EventArgs
    {
        public object Data { get; }
        public LogLevel Level { get; }
        public ILogSource Source { get; }
        public LogEventArgs(object data, LogLevel level, ILogSource source) { Data = data; Level = level; Source = source; }
    }

    public class ManualLogSource : ILogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public void Log(LogLevel level, object data)
        {
            var e = new LogEventArgs(data, level, this);
            foreach (var listener in Logger.Listeners.ToList()) listener.LogEvent(this, e);
        }
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
    }

    public static class Logger
    {
        public static ICollection<ILogListener> Listeners { get; } = new List<ILogListener>();
        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);
    }

    /// <summary>Prints each event as BepInEx's console does: [Info   :Source] text.</summary>
    public class ConsoleLogListener : ILogListener
    {
        public void LogEvent(object sender, LogEventArgs e) => Console.WriteLine($"[{e.Level,-7}:{e.Source.SourceName,10}] {e.Data}");
        public void Dispose() { }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public string Section { get; }
        public string Key { get; }
        /// <summary>
        /// This stub accepts any section and key text, whereas BepInEx's ConfigDefinition throws
        /// ArgumentException for text holding characters its file format can't carry, such as '=',
        /// brackets or a line break.
        /// </summary>
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public bool Equals(ConfigDefinition other) => other != null && Section == other.Section && Key == other.Key;
        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => (Section + "\n" + Key).GetHashCode();
        public override string ToString() => Section + "." + Key;
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) { Description = description; AcceptableValues = acceptableValues; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        public T[] AcceptableValues { get; }
        public AcceptableValueList(params T[] acceptableValues) { AcceptableValues = acceptableValues; }
        public override object Clamp(object value) => value is T v && AcceptableValues.Contains(v) ? v : AcceptableValues[0];
        public override string ToDescriptionString() => "# Acceptable values: " + string.Join(", ", AcceptableValues);
    }

    public sealed class SettingChangedEventArgs : EventArgs
    {
        public ConfigEntryBase ChangedSetting { get; }
        public SettingChangedEventArgs(ConfigEntryBase changedSetting) { ChangedSetting = changedSetting; }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        protected ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type type, object defaultValue, ConfigDescription description)
        {
            ConfigFile = file; Definition = definition; SettingType = type; DefaultValue = defaultValue; Description = description;
        }

        public string GetSerializedValue() => ToText(BoxedValue);
        public void SetSerializedValue(string value) => BoxedValue = FromText(value, SettingType);

        /// <summary>
        /// Strings are written exactly as held, whereas BepInEx escapes backslashes and line breaks
        /// in string values and unescapes them when reading.
        /// </summary>
        internal static string ToText(object value) =>
            value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
        internal static object FromText(string text, Type type) =>
            type == typeof(KeyboardShortcut) ? KeyboardShortcut.Deserialize(text)
            : type.IsEnum ? Enum.Parse(type, text.Trim(), true)
            : Convert.ChangeType(type == typeof(string) ? text : text.Trim(), type, CultureInfo.InvariantCulture);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T value;
        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(file, definition, typeof(T), defaultValue, description) { value = defaultValue; }

        public T Value
        {
            get => value;
            set
            {
                var clamped = Description?.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;
                if (EqualityComparer<T>.Default.Equals(this.value, clamped)) return;
                this.value = clamped;
                ConfigFile.OnSettingChanged(this);
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    /// <summary>A plugin's .cfg file: read when created, written in BepInEx's form on Bind, on a change and on Save.</summary>
    public class ConfigFile
    {
        readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        readonly BepInPlugin owner;
        public string ConfigFilePath { get; }
        protected Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new Dictionary<ConfigDefinition, string>();
        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            ConfigFilePath = configPath;
            owner = ownerMetadata;
            if (File.Exists(configPath)) Reload();
            else if (saveOnInit) Save();
        }

        /// <summary>
        /// Every key=value line goes to OrphanedEntries, even for an entry that is already bound,
        /// so a reload in this stub changes no bound value. BepInEx's Reload clears the orphans
        /// first and sets bound entries from the file.
        /// </summary>
        public void Reload()
        {
            string section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (line.Length > 0 && !line.StartsWith("#") && line.IndexOf('=') > 0)
                {
                    int eq = line.IndexOf('=');
                    OrphanedEntries[new ConfigDefinition(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var definition = new ConfigDefinition(section, key);
            if (entries.TryGetValue(definition, out var existing)) return (ConfigEntry<T>)existing;
            var entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
            entries[definition] = entry;
            if (OrphanedEntries.Remove(definition, out string text))
            {
                try { entry.SetSerializedValue(text); }
                catch (Exception) { Console.WriteLine($"[Warning:   BepInEx] {definition}: \"{text}\" is not a valid value, using the default"); }
            }
            Save();
            return entry;
        }

        public bool TryGetEntry<T>(string section, string key, out ConfigEntry<T> entry)
        {
            entry = entries.TryGetValue(new ConfigDefinition(section, key), out var e) ? e as ConfigEntry<T> : null;
            return entry != null;
        }

        public bool ContainsKey(ConfigDefinition key) => entries.ContainsKey(key);
        public ConfigEntryBase this[ConfigDefinition key] => entries[key];

        internal void OnSettingChanged(ConfigEntryBase entry)
        {
            Save();
            SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            var w = new System.Text.StringBuilder();
            w.AppendLine($"## Settings file was created by plugin {owner?.Name} v{owner?.Version}").AppendLine($"## Plugin GUID: {owner?.GUID}");
            var sections = entries.Keys.Concat(OrphanedEntries.Keys).Select(d => d.Section).Distinct().OrderBy(s => s, StringComparer.Ordinal);
            foreach (var section in sections)
            {
                w.AppendLine().AppendLine($"[{section}]");
                foreach (var e in entries.Values.Where(e => e.Definition.Section == section))
                {
                    w.AppendLine();
                    foreach (var line in (e.Description?.Description ?? "").Split('\n')) w.AppendLine("## " + line);
                    w.AppendLine("# Setting type: " + e.SettingType.Name).AppendLine("# Default value: " + ConfigEntryBase.ToText(e.DefaultValue));
                    if (e.Description?.AcceptableValues != null) w.AppendLine(e.Description.AcceptableValues.ToDescriptionString());
                    w.AppendLine($"{e.Definition.Key} = {e.GetSerializedValue()}");
                }
                foreach (var orphan in OrphanedEntries.Where(o => o.Key.Section == section))
                    w.AppendLine().AppendLine($"{orphan.Key.Key} = {orphan.Value}");
            }
            File.WriteAllText(ConfigFilePath, w.ToString());
        }
    }

    /// <summary>A key with optional modifiers, written like "F8" or "F8 + LeftControl".</summary>
    public struct KeyboardShortcut
    {
        public KeyCode MainKey { get; }
        public KeyCode[] Modifiers { get; }
        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers) { MainKey = mainKey; Modifiers = modifiers; }

        public bool IsDown() => Input.GetKeyDown(MainKey) && (Modifiers ?? new KeyCode[0]).All(Input.GetKey);
        public override string ToString() => string.Join(" + ", new[] { MainKey }.Concat(Modifiers ?? new KeyCode[0]));
        public override bool Equals(object obj) => obj is KeyboardShortcut k && k.ToString() == ToString();
        public override int GetHashCode() => ToString().GetHashCode();

        /// <summary>
        /// A key name that isn't a KeyCode throws ArgumentException here, whereas BepInEx logs an
        /// error and returns KeyboardShortcut.Empty.
        /// </summary>
        public static KeyboardShortcut Deserialize(string text)
        {
            var keys = text.Split('+').Select(k => Enum.Parse<KeyCode>(k.Trim(), true)).ToArray();
            return new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
        }
    }
}
