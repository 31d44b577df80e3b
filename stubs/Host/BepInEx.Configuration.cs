// Stand-in for BepInEx's settings file: entries bound by section and key, read from and written
// back to a plain text file. Own code, written from the plug-in's calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    /// <summary>
    /// A settings file of "[Section]" lines with "Key = Value" lines under them; lines starting
    /// with '#' are comments. Each Bind reads its entry (a missing or unparsable value takes the
    /// default) and writes the file back with every bound entry, its description and default.
    /// </summary>
    public class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<(string, string), string> _fileValues = new Dictionary<(string, string), string>();
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path)) return;

            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq > 0) _fileValues[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        /// <summary>
        /// Binding the same section and key again adds a second entry here, and the file then gets
        /// both; BepInEx instead returns the entry already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            T value = defaultValue;
            if (_fileValues.TryGetValue((section, key), out string text))
            {
                try
                {
                    value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
                }
                catch (Exception)
                {
                    value = defaultValue;
                }
            }

            var entry = new ConfigEntry<T>(section, key, defaultValue, configDescription, value);
            _entries.Add(entry);
            Save();
            return entry;
        }

        /// <summary>
        /// Only bound entries are written, so keys that were read from the file but never bound are
        /// lost; BepInEx keeps such orphaned entries when it saves.
        /// </summary>
        private void Save()
        {
            var text = new StringBuilder();
            foreach (var section in _entries.GroupBy(e => e.Section))
            {
                text.AppendLine($"[{section.Key}]").AppendLine();
                foreach (ConfigEntryBase entry in section)
                {
                    foreach (string line in entry.Description.Description.Split('\n')) text.AppendLine("## " + line);
                    text.AppendLine("# Default value: " + entry.DefaultText);
                    if (entry.Description.AcceptableValues != null) text.AppendLine("# Acceptable values: " + entry.Description.AcceptableValues);
                    text.AppendLine($"{entry.Key} = {entry.ValueText}").AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, text.ToString());
        }
    }

    /// <summary>What the settings file writes for any entry, whatever its type.</summary>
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
        internal abstract string DefaultText { get; }
        internal abstract string ValueText { get; }
    }

    /// <summary>One bound setting; its value is clamped into the description's acceptable values.</summary>
    public class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly T _default;

        internal ConfigEntry(string section, string key, T defaultValue, ConfigDescription description, T value)
            : base(section, key, description)
        {
            _default = defaultValue;
            Value = description.AcceptableValues != null ? (T)description.AcceptableValues.Clamp(value) : value;
        }

        /// <summary>
        /// This property is read-only in this stub, while BepInEx's ConfigEntry&lt;T&gt;.Value also
        /// has a setter that clamps the value and raises SettingChanged.
        /// </summary>
        public T Value { get; }

        internal override string DefaultText => Format(_default);
        internal override string ValueText => Format(Value);

        private static string Format(T value) => TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(value);
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description ?? "";
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    /// <summary>Values from <c>MinValue</c> to <c>MaxValue</c>; others are clamped to the nearer end.</summary>
    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        /// <summary>
        /// There is no check on the bounds here, while BepInEx throws an ArgumentException when
        /// minValue is not below maxValue.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0) return MinValue;
            if (MaxValue.CompareTo(value) < 0) return MaxValue;
            return value;
        }

        public override string ToString() => $"From {MinValue} to {MaxValue}";
    }
}
