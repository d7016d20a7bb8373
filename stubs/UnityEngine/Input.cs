// Stand-in for the Unity engine, which can't be had here: Input (touches, mouse, axes, gyro) fed by
// the console's touch, mouse, wheel and tilt commands, and the Screen.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    public class Gyroscope
    {
        public bool enabled;
        public float updateInterval;
        public Quaternion attitude = Quaternion.identity;
    }

    public static class Input
    {
        static Touch[] touches = new Touch[0];
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly bool[] held = new bool[3], released = new bool[3];

        public static Gyroscope gyro { get; } = new Gyroscope();

        public static int touchCount => touches.Length;

        public static Touch GetTouch(int index) => touches[index];

        public static bool GetMouseButton(int button) => held[button];

        public static bool GetMouseButtonUp(int button) => released[button];

        /// <summary>"Mouse X", "Mouse Y" (a tenth of the pixels moved) and "Mouse ScrollWheel"; 0 when still.</summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var value) ? value : 0;

        /// <summary>New finger positions: a new finger begins, a moved one moves; none lifts them all.</summary>
        internal static void SetTouches(Vector2[] positions)
        {
            var old = touches;
            touches = positions.Select((p, i) => new Touch
            {
                fingerId = i,
                position = p,
                phase = i >= old.Length ? TouchPhase.Began
                    : old[i].position.x == p.x && old[i].position.y == p.y ? TouchPhase.Stationary : TouchPhase.Moved,
            }).ToArray();
            if (old.Length > 0 && touches.Length > 0)
                SetMouseDelta(touches[0].position.x - old[0].position.x, touches[0].position.y - old[0].position.y);
        }

        internal static void SetMouse(int button, float dx, float dy)
        {
            held[button] = true;
            SetMouseDelta(dx, dy);
        }

        static void SetMouseDelta(float dx, float dy)
        {
            axes["Mouse X"] = dx / 10;
            axes["Mouse Y"] = dy / 10;
        }

        internal static void SetWheel(float delta) => axes["Mouse ScrollWheel"] = delta;

        /// <summary>Moves last one frame: deltas go back to 0, touches hold still, a held button is released.</summary>
        internal static void EndFrame()
        {
            axes.Clear();
            for (int i = 0; i < touches.Length; i++)
                touches[i].phase = TouchPhase.Stationary;
            for (int i = 0; i < held.Length; i++)
            {
                released[i] = held[i];
                held[i] = false;
            }
        }
    }

    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1, SystemSetting = -2;
    }

    public static class Screen
    {
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        static bool portrait => orientation == ScreenOrientation.Portrait || orientation == ScreenOrientation.PortraitUpsideDown;
        public static int width => portrait ? 1080 : 1920;
        public static int height => portrait ? 1920 : 1080;
    }
}
