// Stand-in for the plugin loader (BepInEx) and for Steam: the members the plugins use. Plain; not
// the real libraries. The launcher fills Chainloader.PluginInfos, Paths and the Steam id.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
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
        public BepInPlugin Metadata { get; set; }
        public override string ToString() => Metadata.Name + " " + Metadata.Version;
    }

    public static class Paths
    {
        public static string GameRootPath { get; set; }
        public static string ConfigPath => Path.Combine(GameRootPath, "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var metadata = (BepInPlugin)GetType().GetCustomAttributes(typeof(BepInPlugin), false)[0];
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// A plugin's settings file: "[Section]" headers and "key = value" lines. A value already in
    /// the file is kept; a new one gets its default, and the file is written on each Bind.
    /// </summary>
    public class ConfigFile
    {
        readonly string path;
        readonly Dictionary<string, string> saved = new Dictionary<string, string>();
        readonly List<(string section, string key, string description, Func<object> value)> entries = new List<(string, string, string, Func<object>)>();

        public ConfigFile(string path)
        {
            this.path = path;
            string section = "";
            foreach (var line in File.Exists(path) ? File.ReadAllLines(path).Select(l => l.Trim()) : new string[0])
            {
                if (line.StartsWith("[")) section = line.Trim('[', ']');
                else if (!line.StartsWith("#") && line.Contains("="))
                    saved[section + "." + line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // A saved enum value fails in Convert.ChangeType here, while BepInEx's converters read
            // enums by name.
            var entry = new ConfigEntry<T>
            {
                Value = saved.TryGetValue(section + "." + key, out var text) ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) : defaultValue
            };
            // Binding the same section and key again adds a second entry and a second line here;
            // BepInEx returns the entry already bound.
            entries.Add((section, key, description, () => entry.Value));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, entries.GroupBy(e => e.section).SelectMany(g =>
                new[] { "[" + g.Key + "]" }.Concat(g.SelectMany(e => new[] { "", "## " + e.description, e.key + " = " + e.value() }))));
            return entry;
        }
    }

    public class ConfigEntry<T>
    {
        /// <summary>
        /// Setting Value raises no SettingChanged and saves nothing; the file shows the new value
        /// only when a later Bind rewrites it, while BepInEx saves on each set by default.
        /// </summary>
        public T Value { get; set; }
    }
}

namespace BepInEx.Logging
{
    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);
    }

    public class ManualLogSource
    {
        readonly string source;
        public ManualLogSource(string source) => this.source = source;
        void Log(string level, object data) => Console.WriteLine("[" + level.PadRight(7) + ":" + source + "] " + data);
        public void LogDebug(object data) => Log("Debug", data);
        public void LogMessage(object data) => Log("Message", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
        public void LogFatal(object data) => Log("Fatal", data);
        public void LogInfo(object data) => Log("Info", data);
    }
}

namespace Steamworks
{
    public static class SteamClient
    {
        public static ulong SteamId { get; set; }
    }
}
