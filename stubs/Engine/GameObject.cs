// Stand-in for Unity's UnityEngine (game objects and components), written for this project from its callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        readonly Transform transformComponent;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            transformComponent = (Transform)CreateComponent(typeof(Transform));
            Host.Register(this);
        }

        public Transform transform { get { return transformComponent; } }
        /// <summary>
        /// This accepts any int, while Unity rejects layers outside 0 to 31 with an error.
        /// </summary>
        public int layer { get; set; }

        public bool activeInHierarchy
        {
            get
            {
                // Here only destroying this object or an ancestor makes the value false, while in
                // Unity deactivating the object or any ancestor does too.
                if (destroyed) return false;
                Transform p = transformComponent.parent;
                return ReferenceEquals(p, null) || p.gameObject.activeInHierarchy;
            }
        }

        Component CreateComponent(Type type)
        {
            Component.constructingFor = this;
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            finally { Component.constructingFor = null; }
            c.owner = this;
            components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
                throw new ArgumentException("AddComponent: not a concrete component type: " + type);
            if (type == typeof(Transform)) return transformComponent;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (RequireComponent rc in t.GetCustomAttributes(typeof(RequireComponent), false))
                    if (rc.Types != null)
                        foreach (Type req in rc.Types)
                            if (req != null && !req.IsAbstract && !req.IsInterface && typeof(Component).IsAssignableFrom(req) && GetComponent(req) == null)
                                AddComponent(req);
            Component c = CreateComponent(type);
            if (c is MonoBehaviour mb)
            {
                Host.QueueStart(mb);
                if (activeInHierarchy)
                {
                    mb.awoken = true;
                    Messages.Send(mb, "Awake");
                    if (mb.enabled && !mb.destroyed && activeInHierarchy) Messages.Send(mb, "OnEnable");
                }
            }
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            Component c = FindInChildren(this, typeof(T), includeInactive);
            return c == null ? default(T) : (T)(object)c;
        }
        static Component FindInChildren(GameObject go, Type type, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy) return null;
            Component c = go.GetComponent(type);
            if (c != null) return c;
            foreach (Transform child in go.transform.children)
            {
                c = FindInChildren(child.gameObject, type, includeInactive);
                if (c != null) return c;
            }
            return null;
        }

        internal void RemoveComponent(Component c) { components.Remove(c); }
    }

    public class Component : Object
    {
        [ThreadStatic] internal static GameObject constructingFor;
        internal GameObject owner;

        protected Component() { owner = constructingFor; }

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return ReferenceEquals(owner, null) ? null : owner.transform; } }
        public override string name
        {
            get { return ReferenceEquals(owner, null) ? "" : owner.name; }
            set { if (!ReferenceEquals(owner, null)) owner.name = value; }
        }

        public T GetComponent<T>() { return owner.GetComponent<T>(); }
    }
}
