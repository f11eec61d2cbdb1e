// Stand-in for Unity's UnityEngine (immediate-mode GUI, recorded for the run), written for this project from its callers.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>One GUI call of the last OnGUI pass: kind is "Label", "Box" or "DrawTexture".</summary>
    public class GUIRecord
    {
        public string kind;
        public Rect rect;
        public string text;
        public Texture texture;
        public Color color;
        public override string ToString() { return kind + " \"" + text + "\""; }
    }

    public static class GUI
    {
        /// <summary>Everything drawn in the current frame's OnGUI pass (cleared just before it).</summary>
        public static readonly List<GUIRecord> drawn = new List<GUIRecord>();

        public static Color color { get; set; } = new Color(1, 1, 1, 1);

        static void Record(string kind, Rect r, string text, Texture tex)
        {
            drawn.Add(new GUIRecord { kind = kind, rect = r, text = text, texture = tex, color = color });
        }
        public static void Label(Rect position, string text) { Record("Label", position, text, null); }
        public static void Box(Rect position, string text) { Record("Box", position, text, null); }
        public static void DrawTexture(Rect position, Texture image) { Record("DrawTexture", position, null, image); }

        /// <summary>Each script's OnGUI starts with the default GUI state.</summary>
        internal static void BeginPass()
        {
            color = new Color(1, 1, 1, 1);
        }
        internal static void ResetAll() { drawn.Clear(); BeginPass(); }
    }
}
