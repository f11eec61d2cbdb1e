// Stand-in for Unity's UnityEngine (GUILayout buttons, pressed by the run), written for this project from its callers.
namespace UnityEngine
{
    public static class GUILayout
    {
        static string pressed;

        /// <summary>The next Button drawn with this label returns true, once.</summary>
        public static void Press(string text) { pressed = text; }

        public static bool Button(string text)
        {
            if (text != pressed) return false;
            pressed = null;
            return true;
        }
        internal static void ResetAll() { pressed = null; }
    }
}
