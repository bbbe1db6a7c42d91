// Stand-in for BepInEx, the mod loader that hosts the plug-in: only the members the plug-in calls.
// Settings live in memory; no config file is written.
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin(string guid, string name, string version) : Attribute
    {
        public string Name { get; } = name;
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin() => Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>()?.Name);
        public ConfigFile Config { get; } = new ConfigFile();
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource(string sourceName)
    {
        public void LogError(object data) => Console.WriteLine($"[Error: {sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    // Keeps each bound entry by section and key, so a settings screen can list it.
    public sealed class ConfigFile : Dictionary<(string Section, string Key), ConfigEntryBase>
    {
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var entry = new ConfigEntry<T> { Value = defaultValue, Description = configDescription };
            this[(section, key)] = entry;
            return entry;
        }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigDescription Description { get; init; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        public T Value { get; set; }
    }

    public sealed class ConfigDescription(string description, AcceptableValueBase acceptableValues, params object[] tags)
    {
        public string Description { get; } = description;
        public object[] Tags { get; } = tags;
    }

    public abstract class AcceptableValueBase;

    public sealed class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase;
}
