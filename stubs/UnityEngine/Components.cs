// Stand-in for the Unity engine, which can't be had here: Camera, Collider, Renderer, Material,
// Animation, CanvasGroup, AudioSource and Sprite, as state that `look` prints.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5;

        internal override string Describe() =>
            $" camera={(enabled ? "on" : "off")}{(orthographic ? $" orthographic size={orthographicSize:0.##}" : "")}";
    }

    public class Collider : Component
    {
        public bool enabled = true;

        internal override string Describe() => $" collider={(enabled ? "on" : "off")}";
    }

    public class Material : Object
    {
        public Material(string name) { this.name = name; }
    }

    public class Renderer : Component
    {
        public Material[] materials = new Material[0];

        /// <summary>The first material; setting it replaces the first slot.</summary>
        public Material material
        {
            get => materials.FirstOrDefault();
            set
            {
                if (materials.Length == 0)
                    materials = new[] { value };
                else
                    materials[0] = value;
            }
        }

        internal override string Describe() => " materials=" + string.Join(",", materials.Select(m => m.name));
    }

    public enum PlayMode { StopSameLayer, StopAll }

    public class AnimationState
    {
        public string name;
        public float time;
        public bool enabled;
    }

    public class Animation : Behaviour, IEnumerable
    {
        internal readonly List<AnimationState> states = new List<AnimationState>();
        string pose = string.Empty;

        public IEnumerator GetEnumerator() => states.GetEnumerator();

        /// <summary>Stops the other clips and plays this one from its start.</summary>
        public bool Play(string animation, PlayMode mode)
        {
            foreach (var state in states)
            {
                state.enabled = state.name == animation;
                state.time = 0;
            }
            return states.Any(s => s.enabled);
        }

        /// <summary>Poses the model at the enabled clips' current times.</summary>
        public void Sample()
        {
            pose = string.Join(",", states.Where(s => s.enabled).Select(s => $"{s.name}@{s.time:0.##}"));
        }

        internal override string Describe() =>
            $" clips={string.Join(",", states.Select(s => s.name))} playing={string.Join(",", states.Where(s => s.enabled).Select(s => s.name))} pose={pose}";
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
        public bool interactable = true;
        public bool blocksRaycasts = true;

        internal override string Describe() => $" alpha={alpha:0.##}";
    }

    public class AudioSource : Behaviour
    {
        public void Play()
        {
            Player.Print("sound");
        }
    }

    public class Sprite : Object
    {
    }
}
