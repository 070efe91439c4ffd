// Stand-in for the BepInEx loader (working replacement of the parts the plug-in uses): the
// plug-in base class and attributes, the config folder, logging and a config file that is really
// written and read back.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>()?.Name ?? GetType().Name);
        }

        protected ManualLogSource Logger { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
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

    /// <summary>
    /// The loader refuses a plug-in whose hard dependency is absent; in this stand-in every
    /// dependency named is present.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1
        }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
    }

    public static class Paths
    {
        /// <summary>
        /// The loader's config folder; the host sets it before it creates the plug-ins.
        /// </summary>
        public static string ConfigPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        public void LogError(object data) => EngineHost.LogError(SourceName + ": " + data);
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigEntry<T>
    {
        /// <summary>
        /// Setting Value here only changes this object and writes nothing to the file, unlike
        /// BepInEx, where setting a bound entry's value can save the config.
        /// </summary>
        public T Value { get; set; }
    }

    /// <summary>
    /// A .cfg file: Bind returns the value found in the file, else writes the entry with its
    /// default and description. The file is saved on every Bind.
    /// </summary>
    public class ConfigFile
    {
        sealed class Entry
        {
            public string Value, Description, Default, Type;
        }

        readonly Dictionary<(string, string), Entry> entries = new Dictionary<(string, string), Entry>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            // The plug-in writes Windows paths; '\' is this machine's separator.
            ConfigFilePath = configPath.Replace('\\', Path.DirectorySeparatorChar);
            if (File.Exists(ConfigFilePath))
            {
                string section = "";
                foreach (var line in File.ReadAllLines(ConfigFilePath).Select(l => l.Trim()))
                {
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        section = line.Substring(1, line.Length - 2);
                    }
                    else if (!line.StartsWith("#") && line.Contains("="))
                    {
                        int split = line.IndexOf('=');
                        entries[(section, line.Substring(0, split).Trim())] = new Entry { Value = line.Substring(split + 1).Trim() };
                    }
                }
            }
            if (saveOnInit)
            {
                Save();
            }
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var converter = TypeDescriptor.GetConverter(typeof(T));
            // The default's text is lowercased for every type, so a string default such as Abc is
            // written as abc and, for a new key, Bind returns abc; BepInEx keeps string defaults
            // as given.
            string defaultText = converter.ConvertToInvariantString(defaultValue).ToLowerInvariant();
            if (!entries.TryGetValue((section, key), out var entry))
            {
                entries[(section, key)] = entry = new Entry { Value = defaultText };
            }
            entry.Description = description;
            entry.Default = defaultText;
            entry.Type = typeof(T).Name;
            Save();
            T value;
            try
            {
                value = (T)converter.ConvertFromInvariantString(entry.Value);
            }
            catch (Exception)
            {
                value = defaultValue;
            }
            // Each Bind returns a new entry object even for a key already bound, unlike BepInEx,
            // which hands back the same entry for a repeated bind.
            return new ConfigEntry<T> { Value = value };
        }

        void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            using (var writer = new StreamWriter(ConfigFilePath))
            {
                foreach (var section in entries.GroupBy(pair => pair.Key.Item1))
                {
                    writer.WriteLine("[" + section.Key + "]");
                    foreach (var pair in section)
                    {
                        writer.WriteLine();
                        if (pair.Value.Description != null)
                        {
                            writer.WriteLine("## " + pair.Value.Description);
                            writer.WriteLine("# Setting type: " + pair.Value.Type);
                            writer.WriteLine("# Default value: " + pair.Value.Default);
                        }
                        writer.WriteLine(pair.Key.Item2 + " = " + pair.Value.Value);
                    }
                    writer.WriteLine();
                }
            }
        }
    }
}
