// Small working replacement for the BepInEx 5 members that FogClear calls (no registry serves
// BepInEx): plugin attributes, BaseUnityPlugin, a config file on disk and a log source.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    /// <summary>
    /// Imitates the BepInEx plugin attributes, base plugin, log source and config file: the base
    /// constructor reads the class's own BepInPlugin attribute to name the logger and the config
    /// file, and each Bind reads that file and writes it back.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        public string ProcessName;
        public BepInProcess(string processName) { ProcessName = processName; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            // The path is relative to the working directory; BepInEx roots it at its own config
            // folder under the game.
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        private void Log(string level, object data) => Console.WriteLine("[" + level.PadRight(7) + ":" + SourceName.PadLeft(10) + "] " + data);
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<(string, string), string> fromFile = new Dictionary<(string, string), string>();
        private readonly List<(string Section, string Key, string Description, Func<string> Text)> entries = new List<(string, string, string, Func<string>)>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && line.Contains('='))
                {
                    int eq = line.IndexOf('=');
                    fromFile[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>(this, defaultValue);
            if (fromFile.TryGetValue((section, key), out string text) && TryParse(text, typeof(T), out object value)) entry.value = (T)value;
            entries.Add((section, key, description, () => Format(entry.value)));
            Save();
            return entry;
        }

        /// <summary>
        /// Only bound entries are written, so keys read from the file but never bound are dropped,
        /// unlike BepInEx, which writes such orphaned entries back.
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using StreamWriter w = new StreamWriter(path);
            foreach (var group in entries.GroupBy(e => e.Section))
            {
                w.WriteLine("[" + group.Key + "]");
                foreach (var e in group) w.WriteLine("\n## " + e.Description + "\n" + e.Key + " = " + e.Text());
                w.WriteLine();
            }
        }

        private static string Format(object value) => value switch
        {
            bool b => b ? "true" : "false",
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString(),
        };

        private static bool TryParse(string text, Type type, out object value)
        {
            value = null;
            if (type == typeof(bool) && bool.TryParse(text, out bool b)) value = b;
            else if (type == typeof(int) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) value = i;
            else if (type == typeof(float) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) value = f;
            else if (type == typeof(KeyboardShortcut)) value = KeyboardShortcut.Parse(text);
            return value != null;
        }
    }

    public class ConfigEntry<T>
    {
        private readonly ConfigFile file;
        internal T value;
        internal ConfigEntry(ConfigFile file, T value) { this.file = file; this.value = value; }

        /// <summary>Setting the value writes the config file.</summary>
        public T Value
        {
            get => value;
            set { this.value = value; file.Save(); }
        }
    }

    public class KeyboardShortcut
    {
        public KeyCode MainKey { get; }
        public KeyCode[] Modifiers { get; }

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers) { MainKey = mainKey; Modifiers = modifiers; }

        /// <summary>Key names joined by '+', the pressed key last; null when a name is not a KeyCode.</summary>
        internal static KeyboardShortcut Parse(string text)
        {
            var keys = new List<KeyCode>();
            foreach (string name in text.Split('+'))
            {
                if (!Enum.TryParse(name.Trim(), out KeyCode key) || !Enum.IsDefined(key)) return null;
                keys.Add(key);
            }
            return new KeyboardShortcut(keys[^1], keys.Take(keys.Count - 1).ToArray());
        }

        /// <summary>True in the frame in which the main key goes down while the modifiers are held.</summary>
        public bool IsDown() => Input.GetKeyDown(MainKey) && Modifiers.All(Input.GetKey);

        public override string ToString() => string.Join("+", Modifiers.Append(MainKey));
    }
}
