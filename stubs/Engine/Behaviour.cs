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
        public bool useGUILayout { get; set; } = true;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            var co = new Coroutine(this, routine);
            Host.coroutines.Add(co);
            co.Step();
            return co;
        }
        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo mi = Messages.Find(GetType(), methodName, 0);
            if (mi == null) return null;
            return StartCoroutine((IEnumerator)mi.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null));
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in Host.coroutines) if (c.owner == this && c.Root == routine) c.done = true;
        }
        public void StopAllCoroutines()
        {
            foreach (Coroutine c in Host.coroutines) if (ReferenceEquals(c.owner, this)) c.done = true;
        }

        public static void print(object message) { Debug.Log(message); }
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>A running coroutine: a stack of enumerators and what the top one waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { None, NextFrame, EndOfFrame, FixedUpdate, Seconds, Other }
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal IEnumerator Root;
        internal bool done;
        internal Wait wait;
        internal int waitFrame;
        internal float waitUntil;
        internal Coroutine waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            Root = routine;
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
                if (y is WaitForFixedUpdate) { wait = Wait.FixedUpdate; return; }
                if (y is WaitForSeconds ws) { wait = Wait.Seconds; waitUntil = Time.time + ws.seconds; waitFrame = Time.frameCount; return; }
                if (y is Coroutine c) { if (c.done) continue; wait = Wait.Other; waitFor = c; return; }
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                wait = Wait.NextFrame; waitFrame = Time.frameCount; return;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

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
            object result = mi.Invoke(target, BindingFlags.DoNotWrapExceptions, null, a, null);
            if (result is IEnumerator e && target is MonoBehaviour mb && !mb.destroyed) mb.StartCoroutine(e);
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
