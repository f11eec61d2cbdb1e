// Stand-in for Unity's UnityEditor (custom inspectors, asset database, editor utilities), written for this project from its callers.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    /// <summary>Names the type whose inspector the attributed Editor class draws.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class CustomEditor : Attribute
    {
        internal readonly Type inspectedType;
        public CustomEditor(Type inspectedType) { this.inspectedType = inspectedType; }
    }

    /// <summary>
    /// An inspector. A run draws it by calling OnInspectorGUI (with GUILayout.Press to press a
    /// button); no fields are shown here.
    /// </summary>
    public class Editor : ScriptableObject
    {
        public Object target { get; set; }

        public virtual void OnInspectorGUI() { DrawDefaultInspector(); }

        /// <summary>Returns whether a field was changed: never, here.</summary>
        public bool DrawDefaultInspector() { return false; }

        /// <summary>The Editor class whose CustomEditor names the target's type, else a plain Editor.</summary>
        public static Editor CreateEditor(Object targetObject)
        {
            Type editorType = typeof(Editor);
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (Type type in types)
                    if (type != null && typeof(Editor).IsAssignableFrom(type))
                        foreach (CustomEditor attribute in type.GetCustomAttributes(typeof(CustomEditor), false))
                            if (attribute.inspectedType == targetObject.GetType()) editorType = type;
            }
            Editor editor = (Editor)CreateInstance(editorType);
            editor.target = targetObject;
            return editor;
        }
    }

    /// <summary>Assets kept in memory by path; Host.Reset empties it.</summary>
    public static class AssetDatabase
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static T LoadAssetAtPath<T>(string assetPath) where T : Object
        {
            Object asset;
            assets.TryGetValue(assetPath, out asset);
            return asset as T;
        }
        public static void CreateAsset(Object asset, string path) { assets[path] = asset; }
        internal static void ResetAll() { assets.Clear(); }
    }

    public static class EditorUtility
    {
        public static void SetDirty(Object target) { }
        public static void DisplayProgressBar(string title, string info, float progress) { }
        public static void ClearProgressBar() { }
    }
}
