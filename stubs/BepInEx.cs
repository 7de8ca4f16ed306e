/*
 * Stand-in for the mod loader (BepInEx): the plug-in base class and its config file, read from
 * <guid>.cfg in the folder that the host names in Paths.ConfigPath ("[Section]" headers and
 * "Key = Value" lines; "#" starts a comment).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public readonly string GUID;
        public BepInPlugin(string GUID, string Name, string Version) => this.GUID = GUID;
    }

    public static class Paths
    {
        public static string ConfigPath = "";
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin() => Config = new ConfigFile(Path.Combine(Paths.ConfigPath, GetType().GetCustomAttribute<BepInPlugin>().GUID + ".cfg"));
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        private readonly Dictionary<string, string> values = new();
        public ConfigFile(string path)
        {
            string section = "";
            foreach (string raw in File.Exists(path) ? File.ReadAllLines(path) : Array.Empty<string>())
            {
                string line = raw.Trim();
                if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1].Trim();
                else if (!line.StartsWith('#') && line.IndexOf('=') is > 0 and int at) values[section + "." + line[..at].Trim()] = line[(at + 1)..].Trim();
            }
        }
        /// <summary>
        /// The value in the file under [section] and key, else the default.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
            => new() { Value = values.TryGetValue(section + "." + key, out string text) ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) : defaultValue };
    }

    public sealed class ConfigEntry<T>
    {
        public T Value { get; set; }
    }
}
