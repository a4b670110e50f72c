// Stand-in for the BepInEx loader: plugin metadata, paths, logging and the config file.
// ConfigFile does the real work: Bind reads the saved value and the file is rewritten with every bound entry.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        /// <summary>
        /// Version stays the given string in this stub; BepInEx turns it into a System.Version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin meta = GetType().GetCustomAttribute<BepInPlugin>();
            // As if the DLL were installed in the plugins folder, where the loader finds it.
            Info = new PluginInfo { Instance = this, Location = Path.Combine(Paths.PluginPath, Path.GetFileName(GetType().Assembly.Location)) };
            Logger = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), meta);
        }

        public ConfigFile Config { get; }
        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
    }

    public sealed class PluginInfo
    {
        public BaseUnityPlugin Instance { get; internal set; }
        public string Location { get; internal set; }
    }

    public static class Paths
    {
        /// <summary>Host side: the game folder that BepInEx's own folders sit in.</summary>
        public static string GameRootPath { get; set; } = Directory.GetCurrentDirectory();
        public static string ConfigPath => Path.Combine(GameRootPath, "BepInEx", "config");
        public static string PluginPath => Path.Combine(GameRootPath, "BepInEx", "plugins");
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>The loaded plugins by GUID; the host registers them.</summary>
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        private readonly string _name;

        public ManualLogSource(string sourceName) => _name = sourceName;

        public void LogInfo(object data) => System.Console.WriteLine("[Info   : " + _name + "] " + data);
    }
}

namespace BepInEx.Configuration
{
    public struct KeyboardShortcut
    {
        private readonly KeyCode[] _modifiers;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            _modifiers = modifiers;
        }

        public KeyCode MainKey { get; }
        public IEnumerable<KeyCode> Modifiers => _modifiers ?? Enumerable.Empty<KeyCode>();

        /// <summary>The main key went down this frame while every modifier is held.</summary>
        public bool IsDown() => Input.GetKeyDown(MainKey) && Modifiers.All(Input.GetKey);

        /// <summary>"Equals + LeftShift": the main key, then its modifiers.</summary>
        public override string ToString() => string.Join(" + ", Modifiers.Prepend(MainKey));
    }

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
        /// <summary>Read by Configuration Manager, e.g. for a ConfigurationManagerAttributes.</summary>
        public object[] Tags { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        /// <summary>
        /// This stub accepts a minimum above the maximum; BepInEx throws an ArgumentException for
        /// that.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;

        public override string ToString() => "from " + MinValue + " to " + MaxValue;
    }

    public abstract class ConfigEntryBase
    {
        private object _value;

        protected ConfigEntryBase(string section, string key, object defaultValue, ConfigDescription description)
        {
            Section = section;
            Key = key;
            DefaultValue = defaultValue;
            Description = description;
            BoxedValue = defaultValue;
        }

        public string Section { get; }
        public string Key { get; }
        public object DefaultValue { get; }
        public ConfigDescription Description { get; }

        public object BoxedValue
        {
            get => _value;
            set => _value = Description.AcceptableValues == null ? value : Description.AcceptableValues.Clamp(value);
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        internal ConfigEntry(string section, string key, T defaultValue, ConfigDescription description)
            : base(section, key, defaultValue, description)
        {
        }

        public T Value
        {
            get => (T)BoxedValue;
            // Setting a value here only clamps and stores it. BepInEx, with its default
            // save-on-set, also rewrites the file and raises SettingChanged.
            set => BoxedValue = value;
        }
    }

    public sealed class ConfigFile
    {
        private readonly string _path;
        private readonly BepInPlugin _owner;
        private readonly Dictionary<(string, string), string> _saved = new Dictionary<(string, string), string>();
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        public ConfigFile(string configPath, BepInPlugin owner)
        {
            _path = configPath;
            _owner = owner;
            if (!File.Exists(configPath)) return;

            string section = "";
            foreach (string raw in File.ReadAllLines(configPath))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && eq > 0) _saved[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        /// <summary>The value saved in the file when it can be read, else the default.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            // Binding the same section and key twice adds a second entry in this stub; BepInEx
            // hands back the entry already bound.
            var entry = new ConfigEntry<T>(section, key, defaultValue, configDescription);
            if (_saved.TryGetValue((section, key), out string text) && TryRead(typeof(T), text, out object value))
                entry.BoxedValue = value;
            _entries.Add(entry);
            Save();
            return entry;
        }

        private void Save()
        {
            var sb = new StringBuilder();
            sb.Append("## Settings file of ").Append(_owner.Name).Append(' ').AppendLine(_owner.Version);
            foreach (IGrouping<string, ConfigEntryBase> section in _entries.GroupBy(e => e.Section))
            {
                sb.AppendLine().Append('[').Append(section.Key).AppendLine("]");
                foreach (ConfigEntryBase e in section)
                {
                    sb.AppendLine().Append("## ").AppendLine(e.Description.Description);
                    if (e.DefaultValue is Enum) sb.Append("# Acceptable values: ").AppendLine(string.Join(", ", Enum.GetNames(e.DefaultValue.GetType())));
                    if (e.Description.AcceptableValues != null) sb.Append("# Acceptable range: ").AppendLine(e.Description.AcceptableValues.ToString());
                    sb.Append("# Default value: ").AppendLine(Write(e.DefaultValue));
                    sb.Append(e.Key).Append(" = ").AppendLine(Write(e.BoxedValue));
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, sb.ToString());
        }

        private static string Write(object value) =>
            value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value.ToString();

        private static bool TryRead(Type type, string text, out object value)
        {
            value = null;
            if (type == typeof(string)) value = text;
            else if (type == typeof(bool) && bool.TryParse(text, out bool b)) value = b;
            else if (type == typeof(int) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) value = i;
            else if (type == typeof(float) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) value = f;
            else if (type.IsEnum && Enum.TryParse(type, text, true, out object e)) value = e;
            else if (type == typeof(Color) && text.Length == 8 && uint.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint c))
                value = new Color((c >> 24) / 255f, (c >> 16 & 0xFF) / 255f, (c >> 8 & 0xFF) / 255f, (c & 0xFF) / 255f);
            else if (type == typeof(KeyboardShortcut))
            {
                var keys = new List<KeyCode>();
                foreach (string part in text.Split('+'))
                {
                    if (!Enum.TryParse(part.Trim(), true, out KeyCode key)) return false;
                    keys.Add(key);
                }
                value = new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
            }
            return value != null;
        }
    }
}
