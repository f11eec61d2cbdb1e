// Stand-in for Unity's UnityEngine (Input, fed by the run), written for this project from its callers.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// The run sets what the player does (SetAxis, SetButton, SetKey, SetMouseButton, mousePosition,
    /// mouseScrollDelta); scripts read it. A press made before or during a frame reads as Down for
    /// that frame only; edges roll over at the end of each frame.
    /// </summary>
    public static class Input
    {
        sealed class Pressable<T>
        {
            readonly HashSet<T> held = new HashSet<T>(), down = new HashSet<T>();
            public void Set(T k, bool pressed)
            {
                if (pressed) { if (held.Add(k)) down.Add(k); }
                else held.Remove(k);
            }
            public bool Held(T k) { return held.Contains(k); }
            public bool Down(T k) { return down.Contains(k); }
            public void EndFrame() { down.Clear(); }
            public void Clear() { held.Clear(); down.Clear(); }
        }

        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly Pressable<string> buttons = new Pressable<string>();
        static readonly Pressable<KeyCode> keys = new Pressable<KeyCode>();
        static readonly Pressable<int> mouse = new Pressable<int>();

        // ---- run side ----
        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }
        public static void SetButton(string buttonName, bool pressed) { buttons.Set(buttonName, pressed); }
        public static void SetKey(KeyCode key, bool pressed) { keys.Set(key, pressed); }
        public static void SetMouseButton(int button, bool pressed) { mouse.Set(button, pressed); }
        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }

        // ---- script side ----
        public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out float v) ? v : 0f; }
        public static bool GetButtonDown(string buttonName) { return buttons.Down(buttonName); }
        public static bool GetKey(KeyCode key) { return keys.Held(key); }
        public static bool GetMouseButton(int button) { return mouse.Held(button); }
        public static bool GetMouseButtonDown(int button) { return mouse.Down(button); }

        internal static void EndFrame() { buttons.EndFrame(); keys.EndFrame(); mouse.EndFrame(); }
        internal static void ResetAll()
        {
            axes.Clear(); buttons.Clear(); keys.Clear(); mouse.Clear();
            mousePosition = new Vector3(0, 0, 0);
            mouseScrollDelta = new Vector2(0, 0);
        }
    }
}
