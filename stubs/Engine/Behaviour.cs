// Stand-in for Unity's UnityEngine (behaviours, script messages, coroutines), written for this project from its callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        bool isEnabled = true;
        internal bool awoken;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (value == isEnabled) return;
                isEnabled = value;
                if (this is MonoBehaviour && awoken && !destroyed && gameObject != null && gameObject.activeInHierarchy)
                    Messages.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled { get { return isEnabled && !destroyed && gameObject != null && gameObject.activeInHierarchy; } }
        /// <summary>Receives frame messages: enabled, on an active object, and awoken.</summary>
        internal bool IsLive { get { return awoken && isActiveAndEnabled; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // Unlike Unity, nothing checks that the game object is active. Unity logs an error and
            // starts no coroutine on an inactive object; this stub runs the first step at once
            // anyway.
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            var co = new Coroutine(this, routine);
            Host.coroutines.Add(co);
            co.Step();
            return co;
        }
    }

    public sealed class WaitForEndOfFrame { }

    /// <summary>A running coroutine: a stack of enumerators and what the top one waits for.</summary>
    public sealed class Coroutine
    {
        internal enum Wait { None, NextFrame, EndOfFrame }
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal Wait wait;
        internal int waitFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        /// <summary>Runs the coroutine up to its next yield.</summary>
        internal void Step()
        {
            wait = Wait.None;
            while (!done)
            {
                if (stack.Count == 0) { done = true; return; }
                IEnumerator top = stack.Peek();
                if (!top.MoveNext()) { stack.Pop(); continue; }
                object y = top.Current;
                if (y == null) { wait = Wait.NextFrame; waitFrame = Time.frameCount; return; }
                if (y is WaitForEndOfFrame) { wait = Wait.EndOfFrame; return; }
                // Any other yielded value, such as a Coroutine or WaitForSeconds, waits only one
                // frame here. In Unity it waits for that coroutine to finish or for that time to
                // pass.
                wait = Wait.NextFrame; waitFrame = Time.frameCount; return;
            }
        }
    }

    /// <summary>Finds and sends Unity messages (methods looked up by name, any access, any base class).</summary>
    internal static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly Assembly engine = typeof(Object).Assembly;

        internal static MethodInfo Find(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            lock (cache)
            {
                if (cache.TryGetValue(key, out MethodInfo found)) return found;
                MethodInfo best = null;
                for (Type t = type; t != null && t.Assembly != engine && best == null; t = t.BaseType)
                {
                    MethodInfo fallback = null;
                    foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (mi.Name != name || mi.IsGenericMethodDefinition) continue;
                        int n = mi.GetParameters().Length;
                        if (n == argCount) { best = mi; break; }
                        if (n == 0) fallback = mi;
                    }
                    if (best == null) best = fallback;
                }
                cache[key] = best;
                return best;
            }
        }

        internal static void Send(Object target, string name, params object[] args)
        {
            if (ReferenceEquals(target, null) || target.destroyed) return;
            MethodInfo mi = Find(target.GetType(), name, args.Length);
            if (mi == null) return;
            object[] a = mi.GetParameters().Length == 0 ? null : args;
            mi.Invoke(target, BindingFlags.DoNotWrapExceptions, null, a, null);
        }

        /// <summary>Sends to every live MonoBehaviour on the object.</summary>
        internal static void SendToObject(GameObject go, string name, params object[] args)
        {
            if (ReferenceEquals(go, null)) return;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && mb.IsLive) Send(mb, name, args);
        }
    }
}
