// Stand-in for Unity's UnityEngine (Transform hierarchy), written for this project from its callers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        Vector3 lp = new Vector3(0, 0, 0);
        Quaternion lr = new Quaternion(0, 0, 0, 1);
        Vector3 ls = new Vector3(1, 1, 1);
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        // ---- hierarchy ----
        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, null) ? ReferenceEquals(parentTransform, null) : ReferenceEquals(p, parentTransform)) return;
            for (Transform t = p; !ReferenceEquals(t, null); t = t.parentTransform)
                if (ReferenceEquals(t, this))
                {
                    Debug.LogError("SetParent: cannot make " + name + " a child of itself or of its descendant.");
                    return;
                }
            Vector3 wp = position; Quaternion wr = rotation; Vector3 wsc = lossyScale;
            Transform old = parentTransform;
            Host.ChangeActivation(gameObject, () =>
            {
                if (!ReferenceEquals(old, null)) old.children.Remove(this);
                parentTransform = p;
                if (!ReferenceEquals(p, null)) p.children.Add(this);
                if (worldPositionStays)
                {
                    position = wp;
                    rotation = wr;
                    Vector3 ps = ReferenceEquals(p, null) ? new Vector3(1, 1, 1) : p.lossyScale;
                    ls = new Vector3(SafeDiv(wsc.x, ps.x), SafeDiv(wsc.y, ps.y), SafeDiv(wsc.z, ps.z));
                }
            });
            SendParentChanged(this);
            if (!ReferenceEquals(old, null)) Messages.SendToObject(old.gameObject, "OnTransformChildrenChanged");
            if (!ReferenceEquals(p, null)) Messages.SendToObject(p.gameObject, "OnTransformChildrenChanged");
        }
        static void SendParentChanged(Transform t)
        {
            Messages.SendToObject(t.gameObject, "OnTransformParentChanged");
            foreach (Transform c in t.children.ToArray()) SendParentChanged(c);
        }
        internal void DetachForDestroy()
        {
            if (!ReferenceEquals(parentTransform, null)) parentTransform.children.Remove(this);
            parentTransform = null;
        }
        public void DetachChildren()
        {
            foreach (Transform c in children.ToArray()) c.SetParent(null, true);
        }
        public int childCount { get { return children.Count; } }
        /// <summary>
        /// An out-of-range index throws the List indexer's ArgumentOutOfRangeException in this
        /// stub, whereas Unity throws a UnityException reporting the child is out of bounds.
        /// </summary>
        public Transform GetChild(int index) { return children[index]; }
        /// <summary>
        /// This stub enumerates a copy of the child list, so children added, removed or reparented
        /// during a foreach do not change the iteration. Unity's enumerator walks the live children
        /// by index.
        /// </summary>
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        // ---- local pose ----
        public Vector3 localPosition { get { return lp; } set { lp = value; } }
        public Quaternion localRotation { get { return lr; } set { lr = Norm(value); } }
        public Vector3 localScale { get { return ls; } set { ls = value; } }

        // ---- world pose ----
        public Vector3 position
        {
            get { return ReferenceEquals(parentTransform, null) ? lp : parentTransform.TransformPoint(lp); }
            set { lp = ReferenceEquals(parentTransform, null) ? value : parentTransform.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return ReferenceEquals(parentTransform, null) ? lr : parentTransform.rotation * lr; }
            set { localRotation = ReferenceEquals(parentTransform, null) ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }
        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }
        public Vector3 lossyScale
        {
            // This stub multiplies the scales axis by axis and ignores any rotation between
            // levels. Unity derives lossyScale from the world matrix, so under a rotated parent
            // with non-uniform scale the two results can differ.
            get { return ReferenceEquals(parentTransform, null) ? ls : Mul(parentTransform.lossyScale, ls); }
        }
        public Vector3 right { get { return rotation * new Vector3(1, 0, 0); } }
        public Vector3 up { get { return rotation * new Vector3(0, 1, 0); } }
        public Vector3 forward
        {
            get { return rotation * new Vector3(0, 0, 1); }
            set { rotation = Quaternion.LookRotation(value); }
        }

        // ---- conversions (exact under scale: applied level by level) ----
        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = lr * Mul(ls, p) + lp;
            return ReferenceEquals(parentTransform, null) ? v : parentTransform.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = ReferenceEquals(parentTransform, null) ? p : parentTransform.InverseTransformPoint(p);
            return Div(Quaternion.Inverse(lr) * (v - lp), ls);
        }
        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
        public Vector3 TransformVector(Vector3 v)
        {
            Vector3 r = lr * Mul(ls, v);
            return ReferenceEquals(parentTransform, null) ? r : parentTransform.TransformVector(r);
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 m = MatrixUtil.TRS(lp, lr, ls);
                return ReferenceEquals(parentTransform, null) ? m : MatrixUtil.Mul(parentTransform.localToWorldMatrix, m);
            }
        }
        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                Matrix4x4 m = MatrixUtil.InverseTRS(lp, lr, ls);
                return ReferenceEquals(parentTransform, null) ? m : MatrixUtil.Mul(m, parentTransform.worldToLocalMatrix);
            }
        }

        // ---- helpers ----
        internal static Vector3 Mul(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
        internal static float SafeDiv(float a, float b) { return b == 0f ? 0f : a / b; }
        internal static Vector3 Div(Vector3 a, Vector3 b) { return new Vector3(SafeDiv(a.x, b.x), SafeDiv(a.y, b.y), SafeDiv(a.z, b.z)); }
        static Quaternion Norm(Quaternion q)
        {
            float n = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            if (n < 1e-12f) return new Quaternion(0, 0, 0, 1);
            if (Math.Abs(n - 1f) < 1e-6f) return q;
            return new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
        }
    }

    /// <summary>Matrix helpers built on the m00..m33 fields only.</summary>
    internal static class MatrixUtil
    {
        /// <summary>Rotation matrix of a unit quaternion as rows r[i][j].</summary>
        static void Rot(Quaternion q, out float r00, out float r01, out float r02, out float r10, out float r11, out float r12, out float r20, out float r21, out float r22)
        {
            float x = q.x, y = q.y, z = q.z, w = q.w;
            r00 = 1 - 2 * (y * y + z * z); r01 = 2 * (x * y - z * w); r02 = 2 * (x * z + y * w);
            r10 = 2 * (x * y + z * w); r11 = 1 - 2 * (x * x + z * z); r12 = 2 * (y * z - x * w);
            r20 = 2 * (x * z - y * w); r21 = 2 * (y * z + x * w); r22 = 1 - 2 * (x * x + y * y);
        }
        public static Matrix4x4 TRS(Vector3 t, Quaternion q, Vector3 s)
        {
            Rot(q, out float r00, out float r01, out float r02, out float r10, out float r11, out float r12, out float r20, out float r21, out float r22);
            Matrix4x4 m = new Matrix4x4();
            m.m00 = r00 * s.x; m.m01 = r01 * s.y; m.m02 = r02 * s.z; m.m03 = t.x;
            m.m10 = r10 * s.x; m.m11 = r11 * s.y; m.m12 = r12 * s.z; m.m13 = t.y;
            m.m20 = r20 * s.x; m.m21 = r21 * s.y; m.m22 = r22 * s.z; m.m23 = t.z;
            m.m30 = 0; m.m31 = 0; m.m32 = 0; m.m33 = 1;
            return m;
        }
        /// <summary>Inverse of TRS(t,q,s): S^-1 * R^T * T^-1.</summary>
        public static Matrix4x4 InverseTRS(Vector3 t, Quaternion q, Vector3 s)
        {
            Rot(q, out float r00, out float r01, out float r02, out float r10, out float r11, out float r12, out float r20, out float r21, out float r22);
            float ix = Transform.SafeDiv(1f, s.x), iy = Transform.SafeDiv(1f, s.y), iz = Transform.SafeDiv(1f, s.z);
            Matrix4x4 m = new Matrix4x4();
            m.m00 = r00 * ix; m.m01 = r10 * ix; m.m02 = r20 * ix;
            m.m10 = r01 * iy; m.m11 = r11 * iy; m.m12 = r21 * iy;
            m.m20 = r02 * iz; m.m21 = r12 * iz; m.m22 = r22 * iz;
            m.m03 = -(m.m00 * t.x + m.m01 * t.y + m.m02 * t.z);
            m.m13 = -(m.m10 * t.x + m.m11 * t.y + m.m12 * t.z);
            m.m23 = -(m.m20 * t.x + m.m21 * t.y + m.m22 * t.z);
            m.m30 = 0; m.m31 = 0; m.m32 = 0; m.m33 = 1;
            return m;
        }
        public static Matrix4x4 Mul(Matrix4x4 a, Matrix4x4 b)
        {
            Matrix4x4 r = new Matrix4x4();
            r.m00 = a.m00 * b.m00 + a.m01 * b.m10 + a.m02 * b.m20 + a.m03 * b.m30;
            r.m01 = a.m00 * b.m01 + a.m01 * b.m11 + a.m02 * b.m21 + a.m03 * b.m31;
            r.m02 = a.m00 * b.m02 + a.m01 * b.m12 + a.m02 * b.m22 + a.m03 * b.m32;
            r.m03 = a.m00 * b.m03 + a.m01 * b.m13 + a.m02 * b.m23 + a.m03 * b.m33;
            r.m10 = a.m10 * b.m00 + a.m11 * b.m10 + a.m12 * b.m20 + a.m13 * b.m30;
            r.m11 = a.m10 * b.m01 + a.m11 * b.m11 + a.m12 * b.m21 + a.m13 * b.m31;
            r.m12 = a.m10 * b.m02 + a.m11 * b.m12 + a.m12 * b.m22 + a.m13 * b.m32;
            r.m13 = a.m10 * b.m03 + a.m11 * b.m13 + a.m12 * b.m23 + a.m13 * b.m33;
            r.m20 = a.m20 * b.m00 + a.m21 * b.m10 + a.m22 * b.m20 + a.m23 * b.m30;
            r.m21 = a.m20 * b.m01 + a.m21 * b.m11 + a.m22 * b.m21 + a.m23 * b.m31;
            r.m22 = a.m20 * b.m02 + a.m21 * b.m12 + a.m22 * b.m22 + a.m23 * b.m32;
            r.m23 = a.m20 * b.m03 + a.m21 * b.m13 + a.m22 * b.m23 + a.m23 * b.m33;
            r.m30 = a.m30 * b.m00 + a.m31 * b.m10 + a.m32 * b.m20 + a.m33 * b.m30;
            r.m31 = a.m30 * b.m01 + a.m31 * b.m11 + a.m32 * b.m21 + a.m33 * b.m31;
            r.m32 = a.m30 * b.m02 + a.m31 * b.m12 + a.m32 * b.m22 + a.m33 * b.m32;
            r.m33 = a.m30 * b.m03 + a.m31 * b.m13 + a.m32 * b.m23 + a.m33 * b.m33;
            return r;
        }
    }
}
