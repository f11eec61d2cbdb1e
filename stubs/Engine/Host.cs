// Stand-in for Unity's UnityEngine (the frame loop a run drives; not Unity API), written for this project from its callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// The host's player loop. A run builds objects, then calls Frame/Run; Reset between scenes.
    /// Each frame: Starts; one fixed step (FixedUpdate, Rigidbody integration, triggers);
    /// time advances; Update; `yield return null` coroutines; LateUpdate; OnGUI;
    /// WaitForEndOfFrame coroutines; pending Destroys; input edges roll over.
    /// </summary>
    public static class Host
    {
        /// <summary>Unscaled length of one frame in seconds.</summary>
        public static float frameTime = 0.02f;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<MonoBehaviour> pendingStarts = new List<MonoBehaviour>();
        static readonly List<Object> pendingDestroys = new List<Object>();
        internal static bool inFixedStep;

        internal static void Register(GameObject go) { objects.Add(go); }
        internal static void QueueStart(MonoBehaviour mb) { pendingStarts.Add(mb); }

        // ---------------- frame ----------------
        public static void Run(int frames) { for (int i = 0; i < frames; i++) Frame(); }

        public static void Frame()
        {
            Debug.lines.Clear();
            RunStarts();

            // fixed step
            Time.fixedTimeValue += Time.fixedDeltaTime;
            // Exactly one fixed step runs per frame, whatever frameTime is, so FixedUpdate and
            // physics run as often as Update. Unity runs zero or more fixed steps per frame to
            // keep fixed time in step with elapsed time.
            inFixedStep = true;
            try
            {
                foreach (MonoBehaviour mb in Behaviours()) if (mb.IsLive) Messages.Send(mb, "FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
            }
            finally { inFixedStep = false; }

            // frame time
            Time.unscaledDeltaTimeValue = frameTime;
            // deltaTime comes from the set frameTime, not from measured wall-clock time as in
            // Unity. For example, frameTime 0.02 at timeScale 2 gives 0.04, or maximumDeltaTime if
            // that is smaller.
            Time.deltaTimeValue = Math.Min(frameTime * Time.timeScale, Time.maximumDeltaTime);
            Time.timeValue += Time.deltaTimeValue;
            Time.frameCountValue++;

            foreach (MonoBehaviour mb in Behaviours()) if (mb.IsLive) Messages.Send(mb, "Update");
            ResumeCoroutines(Coroutine.Wait.NextFrame);
            foreach (MonoBehaviour mb in Behaviours()) if (mb.IsLive) Messages.Send(mb, "LateUpdate");

            GUI.drawn.Clear();
            foreach (MonoBehaviour mb in Behaviours())
                if (mb.IsLive && Messages.Find(mb.GetType(), "OnGUI", 0) != null)
                {
                    // OnGUI is called once per frame with no GUI events, while Unity calls it
                    // several times a frame, once for each layout, repaint and input event.
                    GUI.BeginPass();
                    Messages.Send(mb, "OnGUI");
                }
            ResumeCoroutines(Coroutine.Wait.EndOfFrame);

            ProcessDestroys();
            coroutines.RemoveAll(c => c.done);
            Input.EndFrame();
        }

        /// <summary>Start on every live behaviour that hasn't started, repeated while Starts add new ones.</summary>
        static void RunStarts()
        {
            while (true)
            {
                pendingStarts.RemoveAll(mb => mb.destroyed || mb.started);
                List<MonoBehaviour> ready = pendingStarts.FindAll(mb => mb.IsLive);
                if (ready.Count == 0) return;
                foreach (MonoBehaviour mb in ready)
                {
                    if (mb.started || !mb.IsLive) continue;
                    mb.started = true;
                    Messages.Send(mb, "Start");
                }
            }
        }

        static void ResumeCoroutines(Coroutine.Wait kind)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done || c.wait != kind) continue;
                if (!Object.IsAlive(c.owner) || c.owner.gameObject == null || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
                switch (kind)
                {
                    case Coroutine.Wait.NextFrame: if (c.waitFrame >= Time.frameCount) continue; break;
                }
                c.Step();
            }
        }

        /// <summary>Snapshot of every MonoBehaviour on a live GameObject, in creation order.</summary>
        internal static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in objects)
                foreach (Component c in go.components)
                    if (c is MonoBehaviour mb) list.Add(mb);
            return list;
        }

        // ---------------- activation ----------------
        static void Subtree(GameObject go, List<MonoBehaviour> list)
        {
            foreach (Component c in go.components) if (c is MonoBehaviour mb && !mb.destroyed) list.Add(mb);
            foreach (Transform t in go.transform.children) Subtree(t.gameObject, list);
        }

        /// <summary>Runs a change that may alter activeInHierarchy below go, sending OnDisable, Awake, OnEnable as needed.</summary>
        internal static void ChangeActivation(GameObject go, Action change)
        {
            var before = new List<MonoBehaviour>();
            Subtree(go, before);
            var liveBefore = new HashSet<MonoBehaviour>();
            foreach (MonoBehaviour mb in before) if (mb.IsLive) liveBefore.Add(mb);
            change();
            var after = new List<MonoBehaviour>();
            Subtree(go, after);
            foreach (MonoBehaviour mb in before)
                if (liveBefore.Contains(mb) && !mb.IsLive && !mb.destroyed) Messages.Send(mb, "OnDisable");
            foreach (MonoBehaviour mb in after)
            {
                if (mb.destroyed || mb.gameObject == null || !mb.gameObject.activeInHierarchy) continue;
                if (!mb.awoken)
                {
                    mb.awoken = true;
                    Messages.Send(mb, "Awake");
                    if (mb.IsLive) Messages.Send(mb, "OnEnable");
                }
                else if (!liveBefore.Contains(mb) && mb.IsLive) Messages.Send(mb, "OnEnable");
            }
        }

        // ---------------- destruction ----------------
        internal static void QueueDestroy(Object obj)
        {
            if (!Object.IsAlive(obj)) return;
            if (obj is Transform) { Debug.LogError("Destroying the Transform component is not allowed; destroy the GameObject instead."); return; }
            pendingDestroys.Add(obj);
        }

        /// <summary>Destroys what Destroy(obj) queued, at the end of this frame.</summary>
        static void ProcessDestroys()
        {
            while (pendingDestroys.Count > 0)
            {
                Object o = pendingDestroys[0];
                pendingDestroys.RemoveAt(0);
                DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj)) return;
            if (obj is GameObject go)
            {
                var all = new List<GameObject>();
                CollectObjects(go, all);
                foreach (GameObject g in all)
                    foreach (Component c in g.components.ToArray())
                        if (c is MonoBehaviour mb && mb.IsLive) Messages.Send(mb, "OnDisable");
                foreach (GameObject g in all)
                    foreach (Component c in g.components.ToArray())
                        if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Messages.Send(mb, "OnDestroy");
                Transform oldParent = go.transform.parent;
                go.transform.DetachForDestroy();
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.components) c.destroyed = true;
                    g.destroyed = true;
                    objects.Remove(g);
                }
                if (Object.IsAlive(oldParent)) Messages.SendToObject(oldParent.gameObject, "OnTransformChildrenChanged");
            }
            else if (obj is Component comp)
            {
                if (comp is Transform) return;
                if (comp is MonoBehaviour mb)
                {
                    if (mb.IsLive) Messages.Send(mb, "OnDisable");
                    if (mb.awoken && !mb.destroyed) Messages.Send(mb, "OnDestroy");
                }
                comp.destroyed = true;
                if (!ReferenceEquals(comp.gameObject, null)) comp.gameObject.RemoveComponent(comp);
            }
            else
            {
                if (obj is ScriptableObject so)
                {
                    Messages.Send(so, "OnDisable");
                    Messages.Send(so, "OnDestroy");
                }
                obj.destroyed = true;
            }
        }

        static void CollectObjects(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform t in go.transform.children.ToArray()) CollectObjects(t.gameObject, list);
        }

        // ---------------- run-side controls ----------------
        /// <summary>Destroys every object at once and resets all engine state to defaults.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
                if (Object.IsAlive(go) && ReferenceEquals(go.transform.parent, null)) DestroyNow(go);
            foreach (GameObject go in objects.ToArray()) DestroyNow(go);
            objects.Clear();
            coroutines.Clear();
            pendingStarts.Clear();
            pendingDestroys.Clear();
            inFixedStep = false;
            Time.ResetAll();
            Input.ResetAll();
            GUI.ResetAll();
            GUILayout.ResetAll();
            UnityEditor.AssetDatabase.ResetAll();
            Debug.lines.Clear();
            Application.ResetDataPath();
            Physics.ResetAll();
            frameTime = 0.02f;
        }

        /// <summary>Sends OnApplicationFocus(hasFocus) to every behaviour on an active object.</summary>
        public static void SetFocus(bool hasFocus)
        {
            foreach (MonoBehaviour mb in Behaviours())
                if (mb.awoken && !mb.destroyed && mb.gameObject.activeInHierarchy) Messages.Send(mb, "OnApplicationFocus", hasFocus);
        }

        /// <summary>Moves Time.realtimeSinceStartup forward, as if that much wall-clock time had passed.</summary>
        public static void AdvanceRealTime(float seconds) { Time.realTimeOffset += seconds; }
    }
}
