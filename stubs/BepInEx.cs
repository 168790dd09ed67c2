/*
 * Stand-in for the BepInEx IL2CPP loader, with only what the plug-ins here call: the plug-in
 * attributes, BasePlugin with its log, config and components, a config file held in memory whose
 * entries raise SettingChanged, a log that writes to the console, and the chainloader that keeps
 * the loaded plug-ins by GUID. A host sets Paths.BepInExRootPath before it loads anything.
 */
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    /// <summary>Names a plug-in: its GUID, display name and version; the version is not kept.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version) => (GUID, Name) = (guid, name);

        public string GUID { get; }
        public string Name { get; }
    }

    /// <summary>Another plug-in this one needs, or only uses when it is there; nothing is checked or kept.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public BepInDependency(string guid, string minimumVersion)
        {
        }

        public BepInDependency(string guid, DependencyFlags flags = DependencyFlags.HardDependency)
        {
        }
    }

    /// <summary>Where BepInEx lives; the host sets it.</summary>
    public static class Paths
    {
        public static string BepInExRootPath { get; set; } = "BepInEx";
    }

    /// <summary>A loaded plug-in: its instance.</summary>
    public sealed class PluginInfo
    {
        public object Instance { get; init; } = null!;
    }
}

namespace BepInEx.Unity.IL2CPP
{
    /// <summary>What every IL2CPP plug-in derives from.</summary>
    public abstract class BasePlugin
    {
        protected BasePlugin()
        {
            var metadata = GetType().GetCustomAttribute<BepInPlugin>()!;
            Log = new ManualLogSource(metadata.Name);
            Config = new ConfigFile();
        }

        public ManualLogSource Log { get; }
        public ConfigFile Config { get; }

        public abstract void Load();

        /// <summary>Creates the component and lets the frame loop call its Update.</summary>
        public T AddComponent<T>() where T : MonoBehaviour
        {
            var component = (T)Activator.CreateInstance(typeof(T), FrameLoop.NextPointer())!;
            FrameLoop.Add(component);
            return component;
        }
    }

    /// <summary>Loads plug-ins and keeps them by GUID.</summary>
    public sealed class IL2CPPChainloader
    {
        public static IL2CPPChainloader Instance { get; } = new();

        public Dictionary<string, PluginInfo> Plugins { get; } = new();

        /// <summary>Creates a plug-in, registers it under its GUID and calls its Load, as the loader does.</summary>
        public BasePlugin LoadPlugin(Type type)
        {
            var plugin = (BasePlugin)Activator.CreateInstance(type)!;
            var metadata = type.GetCustomAttribute<BepInPlugin>()!;
            Plugins[metadata.GUID] = new PluginInfo { Instance = plugin };
            plugin.Load();
            return plugin;
        }
    }
}

namespace BepInEx.Logging
{
    /// <summary>A named log that writes each line to the console.</summary>
    public sealed class ManualLogSource(string sourceName)
    {
        public string SourceName { get; } = sourceName;

        public void LogInfo(object data) => Console.WriteLine($"[Info   :{SourceName}] {data}");

        public void LogError(object data) => Console.WriteLine($"[Error  :{SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    /// <summary>The allowed values of a setting; none are checked here.</summary>
    public abstract class AcceptableValueBase
    {
    }

    /// <summary>A setting's description, allowed values and tags; none of them is kept.</summary>
    public sealed class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase? acceptableValues = null, params object[] tags)
        {
        }
    }

    /// <summary>One setting, untyped.</summary>
    public abstract class ConfigEntryBase(Type settingType)
    {
        public Type SettingType { get; } = settingType;

        /// <summary>Raised after the value changed.</summary>
        public event EventHandler? SettingChanged;

        public abstract object BoxedValue { get; set; }

        protected void OnSettingChanged() => SettingChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>One typed setting.</summary>
    public sealed class ConfigEntry<T>(T value) : ConfigEntryBase(typeof(T))
    {
        private T _value = value;

        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                _value = value;
                OnSettingChanged();
            }
        }

        public override object BoxedValue
        {
            get => _value!;
            set => Value = (T)value;
        }
    }

    /// <summary>The plug-in's settings, held in memory.</summary>
    public sealed class ConfigFile
    {
        private readonly Dictionary<(string Section, string Key), ConfigEntryBase> _entries = new();

        public ConfigEntryBase this[string section, string key] => _entries[(section, key)];

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            if (_entries.TryGetValue((section, key), out var bound)) return (ConfigEntry<T>)bound;
            var entry = new ConfigEntry<T>(defaultValue);
            _entries[(section, key)] = entry;
            return entry;
        }
    }
}
