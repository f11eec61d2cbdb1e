// Stand-in for Unity's UnityEngine (Debug, Application, Screen, LayerMask), written for this project from its callers.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>One Debug.DrawLine/DrawRay call, as recorded for the run.</summary>
    public struct DebugLine
    {
        public Vector3 start, end;
        public Color color;
        public float duration;
        public DebugLine(Vector3 start, Vector3 end, Color color, float duration)
        { this.start = start; this.end = end; this.color = color; this.duration = duration; }
    }

    public static class Debug
    {
        /// <summary>Lines drawn during the current frame (cleared when a frame starts).</summary>
        public static readonly List<DebugLine> lines = new List<DebugLine>();

        static void Write(object message, LogType type)
        {
            string text = message == null ? "Null" : message.ToString();
            if (type == LogType.Log) Console.Out.WriteLine(text);
            else Console.Error.WriteLine(type + ": " + text);
            Application.Raise(text, "", type);
        }
        public static void Log(object message) { Write(message, LogType.Log); }
        public static void Log(object message, Object context) { Write(message, LogType.Log); }
        public static void LogWarning(object message) { Write(message, LogType.Warning); }
        public static void LogWarning(object message, Object context) { Write(message, LogType.Warning); }
        public static void LogError(object message) { Write(message, LogType.Error); }
        public static void LogError(object message, Object context) { Write(message, LogType.Error); }
        public static void LogException(Exception exception) { Write(exception, LogType.Exception); }
        public static void LogFormat(string format, params object[] args) { Write(string.Format(format, args), LogType.Log); }
        public static void Assert(bool condition) { if (!condition) Write("Assertion failed", LogType.Assert); }
        public static void Assert(bool condition, object message) { if (!condition) Write(message, LogType.Assert); }

        public static void DrawLine(Vector3 start, Vector3 end) { DrawLine(start, end, Color.white, 0f); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { DrawLine(start, end, color, 0f); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { lines.Add(new DebugLine(start, end, color, duration)); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { DrawLine(start, end, color, duration); }
        public static void DrawRay(Vector3 start, Vector3 dir) { DrawLine(start, start + dir, Color.white, 0f); }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { DrawLine(start, start + dir, color, 0f); }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { DrawLine(start, start + dir, color, duration); }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { DrawLine(start, start + dir, color, duration); }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        static string dataPathValue;
        /// <summary>Defaults to a folder under the temp directory, created on first use; a run may set it.</summary>
        public static string dataPath
        {
            get
            {
                if (dataPathValue == null)
                {
                    dataPathValue = Path.Combine(Path.GetTempPath(), "TFUnityStandIn", "Assets");
                    Directory.CreateDirectory(dataPathValue);
                }
                return dataPathValue;
            }
            set { dataPathValue = value; }
        }
        public static string persistentDataPath { get { return dataPath; } }
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static int targetFrameRate { get; set; } = -1;

        internal static void Raise(string condition, string stackTrace, LogType type)
        {
            LogCallback h = logMessageReceived;
            if (h != null) h(condition, stackTrace, type);
        }
        internal static void ResetDataPath() { dataPathValue = null; }
    }

    public static class Screen
    {
        /// <summary>Settable by a run; defaults 1024 x 768.</summary>
        public static int width { get; set; } = 1024;
        public static int height { get; set; } = 768;
    }

    public struct LayerMask
    {
        static readonly string[] names = BuildNames();
        static string[] BuildNames()
        {
            var n = new string[32];
            n[0] = "Default"; n[1] = "TransparentFX"; n[2] = "Ignore Raycast"; n[4] = "Water"; n[5] = "UI";
            n[8] = "Static"; n[9] = "Dynamic";
            return n;
        }

        int mask;
        public int value { get { return mask; } set { mask = value; } }
        public static implicit operator int(LayerMask m) { return m.mask; }
        public static implicit operator LayerMask(int i) { LayerMask m; m.mask = i; return m; }

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < names.Length; i++) if (names[i] != null && names[i] == layerName) return i;
            return -1;
        }
        public static string LayerToName(int layer) { return layer >= 0 && layer < 32 ? (names[layer] ?? "") : ""; }
        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (string s in layerNames) { int l = NameToLayer(s); if (l >= 0) m |= 1 << l; }
            return m;
        }
    }
}
