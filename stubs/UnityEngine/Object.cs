// Stand-in for the Unity engine, which can't be had here: Object, GameObject, Component and
// Behaviour, with Unity's hierarchy, component look-up, copy and destroy rules.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        // A destroyed or missing object counts as false and as equal to null, as in Unity.
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aa = a, bb = b;
            return !aa || !bb ? aa == bb : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>Copies a GameObject tree; references inside the tree point at the copies, UI events start empty.</summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = CloneTree(source, null, map);
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
            {
                for (var type = pair.Value.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var value = field.GetValue(pair.Value);
                        if (value is UnityEventBase)
                            field.SetValue(pair.Value, Activator.CreateInstance(value.GetType()));
                        else if (value is Object o && map.TryGetValue(o, out var mapped))
                            field.SetValue(pair.Value, mapped);
                    }
                }
            }
            Player.Refresh(copy);
            return (T)(original is GameObject ? copy : map[original]);
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name);
            copy.activeSelf = source.activeSelf;
            if (parent != null)
                copy.transform.parent = parent;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var component in source.components.Where(c => !(c is Transform)))
            {
                var clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                clone.OnCloned();
                copy.components.Add(clone);
                map[component] = clone;
            }
            foreach (var child in source.transform.children)
                CloneTree(child.gameObject, copy.transform, map);
            return copy;
        }

        /// <summary>Removes at once: OnDisable and OnDestroy run, and the object converts to false.</summary>
        public static void DestroyImmediate(Object obj)
        {
            if (obj is GameObject go)
            {
                if (go.transform.parent != null)
                    go.transform.parent = null;
                Player.RemoveRoot(go);
                foreach (var c in go.GetComponentsInChildren<Component>(true))
                    Player.Destroy(c);
                foreach (var t in go.GetComponentsInChildren<Transform>(true))
                    t.gameObject.destroyed = true;
            }
            else if (obj is Component c)
            {
                Player.Destroy(c);
                c.gameObject.components.Remove(c);
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool prefab;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Player.AddRoot(this);
        }

        public Transform transform { get; }
        public GameObject gameObject => this;
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelf == value)
                return;
            activeSelf = value;
            Player.Refresh(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            Player.Refresh(this);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        /// <summary>Depth first from this object; inactive objects are skipped unless asked for.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, found, includeInactive);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, List<T> found, bool includeInactive)
        {
            if (!includeInactive && !go.activeSelf)
                return;
            found.AddRange(go.components.OfType<T>());
            foreach (var child in go.transform.children.ToList())
                Collect(child.gameObject, found, includeInactive);
        }

        /// <summary>The first active object of the scene with this name, else null.</summary>
        public static GameObject Find(string name) =>
            Player.SceneComponents<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name == name);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        internal virtual void OnCloned() { }

        /// <summary>What `look` prints of this component; empty for none.</summary>
        internal virtual string Describe() => string.Empty;
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                    return;
                isEnabled = value;
                if (this is MonoBehaviour m)
                    Player.Sync(m);
            }
        }
    }
}
