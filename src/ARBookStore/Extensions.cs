using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace ARBookStore
{
    public static class Extensions
    {
        /// <summary>
        /// Escapes what a URL can't carry, such as spaces and Chinese path parts, and keeps its
        /// ":/?&amp;=".
        /// </summary>
        public static string Encode(this string _url)
        {
            return Regex.Replace(_url, "[^:/?&=]+", o => Uri.EscapeDataString(o.Value));
        }

        /// <summary>
        /// Null when the key is absent.
        /// </summary>
        public static string GetValue(this Dictionary<string, string> _dictionary, string _key)
        {
            string _value;
            return _dictionary.TryGetValue(_key, out _value) ? _value : null;
        }

        /// <summary>
        /// The component on the same object, added when missing.
        /// </summary>
        public static T Get<T>(this Component _component) where T : Component, new()
        {
            T _found = _component.GetComponent<T>();
            return _found ? _found : _component.gameObject.AddComponent<T>();
        }
    }
}
