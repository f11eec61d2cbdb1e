// Stand-in for Unity's UnityEngine (base objects, null semantics, Destroy), written for this project from its callers.
using System;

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

        /// <summary>Destroys obj at the end of the current frame; see Host.</summary>
        public static void Destroy(Object obj) { Host.QueueDestroy(obj); }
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
