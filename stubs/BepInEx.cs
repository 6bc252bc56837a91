// Stand-in for BepInEx 5, the plug-in loader: only what the plug-in calls. A plug-in is a
// MonoBehaviour; its Logger writes to the console and its Config is the plug-in's own
// BepInEx/config/<guid>.cfg in the working folder, read when it is there and written with each
// bound setting.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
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
        public string Version { get; }

        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = version;
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }

    public class ConfigFile
    {
        readonly string _path;
        // "Section.Key" -> the value as the file holds it.
        readonly Dictionary<string, string> _saved = new Dictionary<string, string>();
        readonly StringBuilder _bound = new StringBuilder();
        string _section;

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path))
                return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.IndexOf('=') > 0)
                    _saved[section + "." + line.Substring(0, line.IndexOf('=')).Trim()] =
                        line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }

        // The saved value where the file has one, else the default; the file is written again
        // with every setting bound so far.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
            var entry = new ConfigEntry<T> { Value = defaultValue };
            if (_saved.TryGetValue(section + "." + key, out string text))
                entry.Value = (T)converter.ConvertFromInvariantString(text);
            if (section != _section)
                _bound.AppendLine($"[{section}]").AppendLine();
            _section = section;
            _bound.AppendLine($"## {description}")
                  .AppendLine($"# Setting type: {typeof(T).Name}")
                  .AppendLine($"# Default value: {converter.ConvertToInvariantString(defaultValue)}")
                  .AppendLine($"{key} = {converter.ConvertToInvariantString(entry.Value)}")
                  .AppendLine();
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, _bound.ToString());
            return entry;
        }
    }
}
