// Stand-in for the Unity engine, which can't be had here: UnityEngine.Events, UnityEngine.UI (Text,
// Button, Toggle, ToggleGroup, Slider) and UnityEngine.EventSystems.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke()
        {
            foreach (var listener in listeners.ToList())
                listener();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (var listener in listeners.ToList())
                listener(arg0);
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = string.Empty;

        internal override string Describe() => $" text=\"{text}\"";
    }

    public class Button : Behaviour
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Behaviour
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        bool on;
        public ToggleGroup group;
        public ToggleEvent onValueChanged = new ToggleEvent();

        /// <summary>A change raises onValueChanged; turning on turns the rest of the group off first.</summary>
        public bool isOn
        {
            get => on;
            set
            {
                if (on == value)
                    return;
                on = value;
                // There is no allowSwitchOff here, so any toggle in a group can be turned off,
                // while Unity keeps the last toggle of a group on unless its allowSwitchOff is
                // set.
                if (value && group)
                {
                    foreach (var other in group.toggles.Where(t => t != this))
                        other.isOn = false;
                }
                onValueChanged.Invoke(value);
            }
        }

        internal override string Describe() => on ? " toggle=on" : " toggle=off";
    }

    public class ToggleGroup : Behaviour
    {
        internal IEnumerable<Toggle> toggles => Player.SceneComponents<Toggle>().Where(t => t.group == this);

        public void SetAllTogglesOff()
        {
            foreach (var toggle in toggles.ToList())
                toggle.isOn = false;
        }
    }

    public class Slider : Behaviour
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        float current;
        public SliderEvent onValueChanged = new SliderEvent();

        /// <summary>From 0 to 1; a change raises onValueChanged.</summary>
        public float value
        {
            get => current;
            set
            {
                // The range is fixed at 0 to 1 and there is no wholeNumbers, while Unity clamps to
                // minValue and maxValue, which default to 0 and 1.
                value = Mathf.Clamp(value, 0, 1);
                if (current == value)
                    return;
                current = value;
                onValueChanged.Invoke(value);
            }
        }

        internal override string Describe() => $" value={current:0.##}";
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }

        void OnEnable() => current = this;

        void OnDisable()
        {
            if (current == this)
                current = null;
        }

        /// <summary>True only while the console's `click` is handled.</summary>
        public bool IsPointerOverGameObject() => Player.clicking;
    }
}
