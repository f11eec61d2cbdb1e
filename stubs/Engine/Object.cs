// Stand-in for Unity's UnityEngine (base objects, null semantics, Destroy), written for this project from its callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        readonly int instanceId = System.Threading.Interlocked.Increment(ref lastId);
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get { return objectName; } set { objectName = value ?? ""; } }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() { return instanceId; }

        internal static bool IsAlive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

        public static implicit operator bool(Object o) { return IsAlive(o); }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null), bNull = ReferenceEquals(b, null);
            if (aNull && bNull) return true;
            if (bNull) return a.destroyed;
            if (aNull) return b.destroyed;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public override bool Equals(object other)
        {
            if (other == null) return destroyed;
            Object o = other as Object;
            return !ReferenceEquals(o, null) && this == o;
        }
        public override int GetHashCode() { return instanceId; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        /// <summary>Destroys obj at the end of the current frame (or once Time.time has advanced by t); see Host.</summary>
        public static void Destroy(Object obj) { Host.QueueDestroy(obj); }
        public static void Destroy(Object obj, float t) { Host.QueueDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) { Host.DestroyNow(obj); }
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { Host.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target) { }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (Object o in Host.AllComponents(false)) if (o is T t) return t;
            return null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (Object o in Host.AllComponents(false)) if (o is T t) list.Add(t);
            return list.ToArray();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Messages.Send(so, "Awake");
            Messages.Send(so, "OnEnable");
            return so;
        }
    }
}
