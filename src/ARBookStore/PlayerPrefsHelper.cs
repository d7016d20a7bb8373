using UnityEngine;

namespace ARBookStore
{
    /// <summary>
    /// Keeps a settings object as JSON in PlayerPrefs, so it survives a restart.
    /// </summary>
    public static class PlayerPrefsHelper
    {
        /// <summary>
        /// A new T when nothing is stored under the key.
        /// </summary>
        public static T Get<T>(string _key) where T : new()
        {
            string _json = PlayerPrefs.GetString(_key);
            return string.IsNullOrEmpty(_json) ? new T() : JsonUtility.FromJson<T>(_json);
        }

        public static void Set<T>(T _value, string _key = "default")
        {
            PlayerPrefs.SetString(_key, JsonUtility.ToJson(_value));
        }
    }
}
