// Stand-in for the Unity engine, which can't be had here: Application, SystemInfo, Debug,
// PlayerPrefs (a file under the player's data folder) and JsonUtility (System.Text.Json over public
// and [SerializeField] fields).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public static class Application
    {
        public static string streamingAssetsPath => Player.StreamingAssetsPath;
        public static string persistentDataPath => Directory.CreateDirectory(Player.DataPath).FullName;
        public static string temporaryCachePath => Directory.CreateDirectory(Path.Combine(Player.DataPath, "cache")).FullName;
        public static bool isPlaying => !Player.quitting;

        public static void OpenURL(string url) => Player.Print("open: " + url);

        public static void Quit() => Player.quitting = true;
    }

    public static class SystemInfo
    {
        /// <summary>A hash of this machine's name, the same on every start.</summary>
        public static string deviceUniqueIdentifier =>
            Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant();
    }

    public static class Debug
    {
        public static void Log(object message) => Player.Print("log: " + message);
    }

    public static class PlayerPrefs
    {
        static string file => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, string> Load() => File.Exists(file)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
            : new Dictionary<string, string>();

        public static string GetString(string key, string defaultValue = "") =>
            Load().TryGetValue(key, out var value) ? value : defaultValue;

        /// <summary>Written to the file at once, so the value survives a restart.</summary>
        public static void SetString(string key, string value)
        {
            var prefs = Load();
            prefs[key] = value;
            File.WriteAllText(file, JsonSerializer.Serialize(prefs));
        }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } },
        };

        // Unity serializes fields, not properties: public ones and private ones marked [SerializeField].
        static void FieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object)
                return;
            foreach (var property in info.Properties.Where(p => p.AttributeProvider is PropertyInfo).ToList())
                info.Properties.Remove(property);
            // A null string is written as an empty one, as Unity does.
            foreach (var property in info.Properties.Where(p => p.PropertyType == typeof(string)))
            {
                var get = property.Get;
                property.Get = o => get(o) ?? string.Empty;
            }
            foreach (var field in info.Type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.IsDefined(typeof(SerializeField))))
            {
                var property = info.CreateJsonPropertyInfo(field.FieldType, field.Name);
                property.Get = field.GetValue;
                property.Set = field.SetValue;
                info.Properties.Add(property);
            }
        }

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);

        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
    }
}
