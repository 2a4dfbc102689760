/*
 * Stand-in for BepInEx, the plug-in loader, which can't be had here: a small working replacement.
 * A plug-in's Config is a real file, <config folder>/<GUID>.cfg, that Bind reads and Save writes;
 * its Logger prints to standard output; Chainloader.PluginInfos lists what the host has loaded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        /// <summary>
        /// The Version argument is dropped in this stub, whereas BepInEx parses it and keeps it as
        /// the attribute's Version property.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    /// <summary>
    /// This stub's PluginInfo is empty, unlike BepInEx's, which carries the plug-in's metadata, its
    /// instance and its location.
    /// </summary>
    public sealed class PluginInfo
    {
    }

    public static class Paths
    {
        /// <summary>
        /// The folder of the plug-ins' config files; the host sets it.
        /// </summary>
        public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var metadata = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"));
            Logger = new ManualLogSource(metadata.Name);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName) => this.sourceName = sourceName;

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        internal string Description;
        internal abstract object BoxedValue { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        /// <summary>
        /// In this stub Value is a plain property, so setting it raises no event and writes
        /// nothing; in BepInEx, setting it raises SettingChanged and, by default, saves the file.
        /// </summary>
        public T Value { get; set; }
        internal override object BoxedValue => Value;
    }

    public sealed class ConfigFile
    {
        private readonly string path;
        // Every value in the file as text, by section and key, also those that no Bind asked for.
        private readonly Dictionary<(string Section, string Key), string> stored = new Dictionary<(string, string), string>();
        private readonly Dictionary<(string Section, string Key), ConfigEntryBase> entries = new Dictionary<(string, string), ConfigEntryBase>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string line in File.ReadAllLines(path).Select(line => line.Trim()))
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && equals > 0)
                    stored[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
            }
        }

        /// <summary>
        /// The entry of that section and key: the stored value where the file holds one that reads
        /// as T, else the default.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (entries.TryGetValue((section, key), out ConfigEntryBase bound)) return (ConfigEntry<T>)bound;
            var entry = new ConfigEntry<T> { Value = defaultValue, Description = description };
            if (stored.TryGetValue((section, key), out string text))
            {
                try { entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
                catch (FormatException) { }
            }
            entries[(section, key)] = entry;
            return entry;
        }

        public void Save()
        {
            foreach (KeyValuePair<(string Section, string Key), ConfigEntryBase> entry in entries)
                stored[entry.Key] = entry.Value.BoxedValue is bool flag ? (flag ? "true" : "false")
                    : Convert.ToString(entry.Value.BoxedValue, CultureInfo.InvariantCulture);

            var text = new StringBuilder();
            foreach (IGrouping<string, (string Section, string Key)> section in stored.Keys.GroupBy(key => key.Section))
            {
                text.AppendLine($"[{section.Key}]").AppendLine();
                foreach ((string Section, string Key) key in section)
                {
                    if (entries.TryGetValue(key, out ConfigEntryBase entry)) text.AppendLine($"## {entry.Description}");
                    text.AppendLine($"{key.Key} = {stored[key]}").AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, text.ToString());
        }
    }
}
