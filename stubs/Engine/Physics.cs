// Stand-in for Unity's UnityEngine (colliders, rigidbodies, triggers, raycasts), written for this project from its callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public float distance { get; set; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        /// <summary>
        /// This is fixed and read-only, while Unity's Physics.gravity can be set at runtime.
        /// </summary>
        public static Vector3 gravity { get; } = new Vector3(0f, -9.81f, 0f);
        /// <summary>
        /// This is always true and read-only, while in Unity the setting can be changed so that
        /// queries skip triggers.
        /// </summary>
        public static bool queriesHitTriggers { get; } = true;

        struct Pair : IEquatable<Pair>
        {
            public Collider a, b;
            public Pair(Collider x, Collider y)
            {
                if (x.GetInstanceID() <= y.GetInstanceID()) { a = x; b = y; } else { a = y; b = x; }
            }
            public bool Equals(Pair o) { return ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b); }
            public override bool Equals(object o) { return o is Pair p && Equals(p); }
            public override int GetHashCode() { return a.GetInstanceID() * 397 ^ b.GetInstanceID(); }
        }
        static List<Pair> touching = new List<Pair>();

        internal static void ResetAll()
        {
            touching = new List<Pair>();
        }

        static List<Collider> LiveColliders()
        {
            var list = new List<Collider>();
            foreach (GameObject go in Host.objects)
                if (go.activeInHierarchy)
                    foreach (Component c in go.components)
                        if (c is Collider col && col.enabled && !col.destroyed) list.Add(col);
            return list;
        }

        /// <summary>One physics step: integrate rigidbodies, then trigger Enter/Stay/Exit.</summary>
        internal static void Step(float dt)
        {
            // Bodies move without any contact response: non-trigger colliders never push or stop
            // each other, and no collision messages are sent, unlike Unity.
            foreach (GameObject go in Host.objects.ToArray())
                if (go.activeInHierarchy)
                    foreach (Component c in go.components.ToArray())
                        if (c is Rigidbody rb && !rb.destroyed) rb.Integrate(dt);

            List<Collider> cols = LiveColliders();
            var boxes = new Vector3[cols.Count * 2];
            for (int i = 0; i < cols.Count; i++) cols[i].WorldMinMax(out boxes[2 * i], out boxes[2 * i + 1]);
            var now = new List<Pair>();
            var nowSet = new HashSet<Pair>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Collider a = cols[i], b = cols[j];
                    // Unity reports trigger events only when at least one of the two colliders has
                    // a Rigidbody, but here any trigger overlapping any collider on another object
                    // counts.
                    if (ReferenceEquals(a.gameObject, b.gameObject) || !(a.isTrigger || b.isTrigger)) continue;
                    // Overlap is tested on world-space bounding boxes, so spheres, capsules or
                    // rotated boxes touch here sooner than Unity's exact shape test would report.
                    if (!Overlap(boxes[2 * i], boxes[2 * i + 1], boxes[2 * j], boxes[2 * j + 1])) continue;
                    var p = new Pair(a, b);
                    if (nowSet.Add(p)) now.Add(p);
                }
            var before = new HashSet<Pair>(touching);
            List<Pair> old = touching;
            touching = now;
            foreach (Pair p in old)
                if (!nowSet.Contains(p)) SendPair(p, "OnTriggerExit");
            foreach (Pair p in now)
                SendPair(p, before.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter");
        }

        static void SendPair(Pair p, string message)
        {
            SendAll(p.a.gameObject, message, p.b);
            SendAll(p.b.gameObject, message, p.a);
        }
        /// <summary>Trigger messages go to every script on the object, disabled ones too, as Unity.</summary>
        static void SendAll(GameObject go, string message, Collider other)
        {
            if (!Object.IsAlive(go)) return;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Messages.Send(mb, message, other);
        }

        static bool Overlap(Vector3 amin, Vector3 amax, Vector3 bmin, Vector3 bmax)
        {
            return amin.x <= bmax.x && amax.x >= bmin.x && amin.y <= bmax.y && amax.y >= bmin.y && amin.z <= bmax.z && amax.z >= bmin.z;
        }

        // ---- queries ----
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) { return RaycastAll(ray, maxDistance, DefaultRaycastLayers); }
        /// <summary>Hits against enabled colliders' world bounds (slab test), nearest first; rays starting inside a collider miss it.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            Vector3 o = ray.origin, d = ray.direction;
            float dl = (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
            if (dl < 1e-12f) return hits.ToArray();
            d = new Vector3(d.x / dl, d.y / dl, d.z / dl);
            foreach (Collider c in LiveColliders())
            {
                if ((layerMask & (1 << (c.gameObject.layer & 31))) == 0) continue;
                if (c.isTrigger && !queriesHitTriggers) continue;
                // The ray is tested against the collider's axis-aligned bounds rather than its
                // true shape, as Unity uses, so a ray passing near a sphere's box corner can still
                // hit.
                c.WorldMinMax(out Vector3 mn, out Vector3 mx);
                float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
                int axis = -1; bool miss = false;
                for (int k = 0; k < 3 && !miss; k++)
                {
                    float ok = k == 0 ? o.x : k == 1 ? o.y : o.z;
                    float dk = k == 0 ? d.x : k == 1 ? d.y : d.z;
                    float lo = k == 0 ? mn.x : k == 1 ? mn.y : mn.z;
                    float hi = k == 0 ? mx.x : k == 1 ? mx.y : mx.z;
                    if (Math.Abs(dk) < 1e-12f) { if (ok < lo || ok > hi) miss = true; continue; }
                    float t1 = (lo - ok) / dk, t2 = (hi - ok) / dk;
                    if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                    if (t1 > tmin) { tmin = t1; axis = k; }
                    if (t2 < tmax) tmax = t2;
                    if (tmin > tmax) miss = true;
                }
                if (miss || axis < 0 || tmin < 0f || tmin > maxDistance) continue;
                hits.Add(new RaycastHit { collider = c, point = o + d * tmin, distance = tmin });
            }
            // Hits are sorted nearest first here, while Unity's RaycastAll returns them in no
            // defined order.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        /// <summary>The Rigidbody on this object or its nearest ancestor.</summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; !ReferenceEquals(t, null); t = t.parent)
                {
                    Rigidbody rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }
        /// <summary>World-space axis-aligned bounds.</summary>
        public Bounds bounds
        {
            get
            {
                WorldMinMax(out Vector3 mn, out Vector3 mx);
                return new Bounds((mn + mx) * 0.5f, mx - mn);
            }
        }
        internal abstract void WorldMinMax(out Vector3 min, out Vector3 max);

        internal static float MaxAbs(float a, float b) { return Math.Max(Math.Abs(a), Math.Abs(b)); }
        internal static void Sphere(Vector3 c, float r, ref Vector3 mn, ref Vector3 mx)
        {
            mn = new Vector3(Math.Min(mn.x, c.x - r), Math.Min(mn.y, c.y - r), Math.Min(mn.z, c.z - r));
            mx = new Vector3(Math.Max(mx.x, c.x + r), Math.Max(mx.y, c.y + r), Math.Max(mx.z, c.z + r));
        }
        internal static Vector3 Big(float s) { return new Vector3(s, s, s); }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = new Vector3(0, 0, 0);
        public Vector3 size { get; set; } = new Vector3(1, 1, 1);
        internal override void WorldMinMax(out Vector3 min, out Vector3 max)
        {
            min = Big(float.PositiveInfinity); max = Big(float.NegativeInfinity);
            Vector3 h = size * 0.5f;
            for (int i = 0; i < 8; i++)
            {
                Vector3 p = transform.TransformPoint(center + new Vector3((i & 1) != 0 ? h.x : -h.x, (i & 2) != 0 ? h.y : -h.y, (i & 4) != 0 ? h.z : -h.z));
                Sphere(p, 0f, ref min, ref max);
            }
        }
    }

    public class SphereCollider : Collider
    {
        /// <summary>
        /// This is read-only here, unlike Unity's settable center.
        /// </summary>
        public Vector3 center { get; } = new Vector3(0, 0, 0);
        public float radius { get; set; } = 0.5f;
        internal override void WorldMinMax(out Vector3 min, out Vector3 max)
        {
            Vector3 s = transform.lossyScale;
            float r = Math.Abs(radius) * MaxAbs(MaxAbs(s.x, s.y), s.z);
            min = Big(float.PositiveInfinity); max = Big(float.NegativeInfinity);
            Sphere(transform.TransformPoint(center), r, ref min, ref max);
        }
    }

    public class CapsuleCollider : Collider
    {
        /// <summary>
        /// Center, radius, height and direction are fixed at Unity's defaults and cannot be set,
        /// unlike Unity's CapsuleCollider.
        /// </summary>
        public Vector3 center { get; } = new Vector3(0, 0, 0);
        public float radius { get; } = 0.5f;
        public float height { get; } = 2f;
        /// <summary>0 = X, 1 = Y, 2 = Z.</summary>
        public int direction { get; } = 1;
        internal override void WorldMinMax(out Vector3 min, out Vector3 max)
        {
            Vector3 s = transform.lossyScale;
            float axisScale, radScale;
            Vector3 axis;
            if (direction == 0) { axisScale = Math.Abs(s.x); radScale = MaxAbs(s.y, s.z); axis = new Vector3(1, 0, 0); }
            else if (direction == 2) { axisScale = Math.Abs(s.z); radScale = MaxAbs(s.x, s.y); axis = new Vector3(0, 0, 1); }
            else { axisScale = Math.Abs(s.y); radScale = MaxAbs(s.x, s.z); axis = new Vector3(0, 1, 0); }
            float r = Math.Abs(radius) * radScale;
            float half = Math.Max(0f, Math.Abs(height) * axisScale * 0.5f - r);
            Vector3 c = transform.TransformPoint(center);
            Vector3 a = transform.TransformDirection(axis) * half;
            min = Big(float.PositiveInfinity); max = Big(float.NegativeInfinity);
            Sphere(c + a, r, ref min, ref max);
            Sphere(c - a, r, ref min, ref max);
        }
    }

    public class Rigidbody : Component
    {
        float massValue = 1f;
        Vector3 velocityValue, angularVelocityValue;
        Vector3 force, torque, angularAcceleration;
        bool forceAdded, sleeping;

        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        /// <summary>
        /// Drag is fixed at zero, and angularDrag and maxAngularVelocity are fixed at Unity's
        /// defaults; Unity lets all three be set.
        /// </summary>
        public float drag { get; }
        public float angularDrag { get; } = 0.05f;
        public float maxAngularVelocity { get; } = 7f;
        /// <summary>
        /// Mass is always 1 and read-only, while Unity lets it be set.
        /// </summary>
        public float mass { get { return massValue; } }
        /// <summary>Local-space centre of mass (the origin).</summary>
        public Vector3 centerOfMass { get; }
        public Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }
        public Quaternion inertiaTensorRotation { get; set; } = new Quaternion(0, 0, 0, 1);
        /// <summary>Diagonal inertia, derived from the first box or sphere collider (else a unit cube).</summary>
        public Vector3 inertiaTensor
        {
            // Unity combines every attached collider and lets the tensor be set, but here only the
            // first box, or failing that the first sphere, is used. For example, mass 1 with a 1 x
            // 2 x 2 box gives (8/12, 5/12, 5/12).
            get { return DefaultTensor(); }
        }

        Vector3 DefaultTensor()
        {
            float m = massValue;
            Vector3 s = transform.lossyScale;
            BoxCollider box = gameObject.GetComponent<BoxCollider>();
            if (box != null)
            {
                Vector3 e = Transform.Mul(box.size, s);
                float x2 = e.x * e.x, y2 = e.y * e.y, z2 = e.z * e.z;
                return new Vector3(m / 12f * (y2 + z2), m / 12f * (x2 + z2), m / 12f * (x2 + y2));
            }
            SphereCollider sph = gameObject.GetComponent<SphereCollider>();
            if (sph != null)
            {
                float r = sph.radius * Collider.MaxAbs(Collider.MaxAbs(s.x, s.y), s.z);
                float i = 0.4f * m * r * r;
                return new Vector3(i, i, i);
            }
            return new Vector3(m / 6f, m / 6f, m / 6f);
        }

        static float Sq(Vector3 v) { return v.x * v.x + v.y * v.y + v.z * v.z; }
        static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }

        public void AddForce(Vector3 f)
        {
            Wake();
            force += f;
        }
        public void AddTorque(Vector3 t)
        {
            Wake();
            torque += t;
        }
        /// <summary>Force at a world point: the force plus the torque about the centre of mass.</summary>
        public void AddForceAtPosition(Vector3 f, Vector3 position)
        {
            AddForce(f);
            AddTorque(Cross(position - worldCenterOfMass, f));
        }
        public Vector3 GetPointVelocity(Vector3 worldPoint)
        {
            return velocityValue + Cross(angularVelocityValue, worldPoint - worldCenterOfMass);
        }
        public Vector3 GetRelativePointVelocity(Vector3 relativePoint) { return GetPointVelocity(transform.TransformPoint(relativePoint)); }

        public bool IsSleeping() { return sleeping; }
        void Wake() { sleeping = false; forceAdded = true; }

        /// <summary>Inverse world inertia applied to a world vector (diagonal tensor in the body frame).</summary>
        Vector3 WorldInvInertia(Vector3 w)
        {
            Quaternion r = transform.rotation * inertiaTensorRotation;
            Vector3 l = Quaternion.Inverse(r) * w;
            Vector3 I = inertiaTensor;
            return r * new Vector3(Transform.SafeDiv(l.x, I.x), Transform.SafeDiv(l.y, I.y), Transform.SafeDiv(l.z, I.z));
        }

        /// <summary>Semi-implicit Euler step: velocities from gravity and accumulated forces, then pose.</summary>
        internal void Integrate(float dt)
        {
            bool pushed = forceAdded;
            if (!isKinematic && !sleeping)
            {
                Vector3 acc = force * (1f / massValue);
                if (useGravity) acc += Physics.gravity;
                velocityValue += acc * dt;
                angularVelocityValue += (WorldInvInertia(torque) + angularAcceleration) * dt;
                velocityValue *= Math.Max(0f, 1f - drag * dt);
                angularVelocityValue *= Math.Max(0f, 1f - angularDrag * dt);
                float wl = (float)Math.Sqrt(Sq(angularVelocityValue));
                if (wl > maxAngularVelocity && wl > 0f) { angularVelocityValue *= maxAngularVelocity / wl; wl = maxAngularVelocity; }

                Vector3 com = worldCenterOfMass + velocityValue * dt;
                if (wl > 1e-12f)
                {
                    float half = wl * dt * 0.5f, s = (float)Math.Sin(half) / wl;
                    var dq = new Quaternion(angularVelocityValue.x * s, angularVelocityValue.y * s, angularVelocityValue.z * s, (float)Math.Cos(half));
                    Quaternion q = dq * transform.rotation;
                    float n = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
                    transform.rotation = new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
                }
                Vector3 offset = worldCenterOfMass - transform.position;
                transform.position = com - offset;
            }
            force = torque = angularAcceleration = new Vector3(0, 0, 0);
            forceAdded = false;
            if (!pushed && Sq(velocityValue) < 0.005f && Sq(angularVelocityValue) < 0.005f) sleeping = true;
        }
    }
}
