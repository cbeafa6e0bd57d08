// Stand-in for BepInEx 5, the plug-in loader that hosts the plug-in, which is not on these machines:
// the plug-in attribute, and the base class with its configuration (kept in memory) and its log.
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        /// <summary>
        /// GUID and Version are dropped in this stub, while BepInEx keeps both on the attribute.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.Name = Name;
        }

        public string Name { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
        }

        public ConfigFile Config { get; } = new ConfigFile();

        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        private readonly Dictionary<string, object> _entries = new Dictionary<string, object>();

        /// <summary>
        /// The description is ignored and nothing reaches a file, unlike BepInEx, which saves bound
        /// settings to the plug-in's config file.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            string path = section + "/" + key;
            if (!_entries.TryGetValue(path, out object entry))
            {
                entry = new ConfigEntry<T> { Value = defaultValue };
                _entries[path] = entry;
            }

            return (ConfigEntry<T>)entry;
        }
    }

    public sealed class ConfigEntry<T>
    {
        public T Value { get; set; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName)
        {
            _sourceName = sourceName;
        }

        public void LogInfo(object data)
        {
            Console.WriteLine("[Info:" + _sourceName + "] " + data);
        }

        public void LogError(object data)
        {
            Console.WriteLine("[Error:" + _sourceName + "] " + data);
        }
    }
}
