// Stand-in for Unity's UnityEngine (Debug, Application, Screen, LayerMask), written for this project from its callers.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>One Debug.DrawLine call, as recorded for the run.</summary>
    public struct DebugLine
    {
        public Vector3 start, end;
        public Color color;
        public DebugLine(Vector3 start, Vector3 end, Color color)
        { this.start = start; this.end = end; this.color = color; }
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
            // Log listeners always get an empty stack trace here, whereas Unity passes them the
            // call's stack trace.
            Application.Raise(text, "", type);
        }
        public static void Log(object message) { Write(message, LogType.Log); }
        public static void LogWarning(object message) { Write(message, LogType.Warning); }
        public static void LogError(object message) { Write(message, LogType.Error); }

        /// <summary>
        /// This only records the line for the run to inspect, while Unity draws it in the Scene
        /// view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { lines.Add(new DebugLine(start, end, color)); }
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
            // Unity's dataPath is read-only and points at the project's Assets folder.
            set { dataPathValue = value; }
        }

        internal static void Raise(string condition, string stackTrace, LogType type)
        {
            LogCallback h = logMessageReceived;
            if (h != null) h(condition, stackTrace, type);
        }
        internal static void ResetDataPath() { dataPathValue = null; }
    }

    public static class Screen
    {
        /// <summary>Fixed at 1024 x 768.</summary>
        public static int width { get; } = 1024;
        public static int height { get; } = 768;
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

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < names.Length; i++) if (names[i] != null && names[i] == layerName) return i;
            return -1;
        }
    }
}
