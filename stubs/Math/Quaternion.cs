// Stand-in for Unity's UnityEngine (math types), written for this project from its callers.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Rotation quaternion (x, y, z, w), w the scalar part. Products are Hamilton products and
    /// q * v rotates v by q; Euler angles are in degrees, applied Z, then X, then Y.
    /// </summary>
    public struct Quaternion : IEquatable<Quaternion>
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        /// <summary>Rotates v (through the rotation matrix of q; q is assumed unit length).</summary>
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            float x2 = q.x * 2, y2 = q.y * 2, z2 = q.z * 2;
            float xx = q.x * x2, yy = q.y * y2, zz = q.z * z2;
            float xy = q.x * y2, xz = q.x * z2, yz = q.y * z2;
            float wx = q.w * x2, wy = q.w * y2, wz = q.w * z2;
            return new Vector3(
                (1 - (yy + zz)) * v.x + (xy - wz) * v.y + (xz + wy) * v.z,
                (xy + wz) * v.x + (1 - (xx + zz)) * v.y + (yz - wx) * v.z,
                (xz - wy) * v.x + (yz + wx) * v.y + (1 - (xx + yy)) * v.z);
        }

        public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

        /// <summary>Angle in degrees between two rotations.</summary>
        public static float Angle(Quaternion a, Quaternion b)
        {
            float d = Math.Min(Math.Abs(Dot(a, b)), 1f);
            return d > 0.999999f ? 0f : (float)(Math.Acos(d) * 2.0 * (180.0 / Math.PI));
        }

        /// <summary>Rotation of angle degrees about axis (axis normalized; zero axis gives identity).</summary>
        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            Vector3 n = axis.normalized;
            if (n.sqrMagnitude == 0) return identity;
            double h = angle * (Math.PI / 360.0);
            float s = (float)Math.Sin(h);
            return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(h));
        }

        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public static Quaternion Euler(float x, float y, float z) =>
            AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

        /// <summary>Euler angles in degrees, each in [0, 360); q == Euler(eulerAngles).</summary>
        public Vector3 eulerAngles
        {
            get
            {
                Quaternion q = normalized;
                // Rotation matrix R = Ry * Rx * Rz, so m12 = -sin(x), m10/m11 give z, m02/m22 give y.
                double qx = q.x, qy = q.y, qz = q.z, qw = q.w;
                double m12 = 2 * (qy * qz - qw * qx);
                double m10 = 2 * (qx * qy + qw * qz), m11 = 1 - 2 * (qx * qx + qz * qz);
                double cx = Math.Sqrt(m10 * m10 + m11 * m11);   // cos(x) >= 0
                double ax = Math.Atan2(-m12, cx), ay, az;
                if (cx > 1e-6)
                {
                    double m02 = 2 * (qx * qz + qw * qy), m22 = 1 - 2 * (qx * qx + qy * qy);
                    az = Math.Atan2(m10, m11);
                    ay = Math.Atan2(m02, m22);
                }
                else
                {
                    // Gimbal lock: only y -/+ z is defined; put it all in y.
                    double m00 = 1 - 2 * (qy * qy + qz * qz), m20 = 2 * (qx * qz - qw * qy);
                    az = 0;
                    ay = Math.Atan2(-m20, m00);
                }
                const double r2d = 180.0 / Math.PI;
                return new Vector3(Wrap360(ax * r2d), Wrap360(ay * r2d), Wrap360(az * r2d));
            }
        }

        private static float Wrap360(double a)
        {
            a %= 360.0;
            if (a < 0) a += 360.0;
            float f = (float)a;
            return f >= 360f ? 0f : f;
        }

        /// <summary>
        /// Rotation whose local +z points along forward and whose local +y is as close as possible
        /// to upwards. A zero forward gives identity.
        /// </summary>
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 zAxis = forward.normalized;
            if (zAxis.sqrMagnitude == 0) return identity;
            Vector3 xAxis = Vector3.Cross(upwards, zAxis);
            if (xAxis.sqrMagnitude < 1e-12f)
            {
                // upwards parallel to forward (or zero): shortest rotation taking +z to forward.
                Vector3 axis = Vector3.Cross(Vector3.forward, zAxis);
                if (axis.sqrMagnitude < 1e-12f)
                    return zAxis.z > 0 ? identity : AngleAxis(180f, upwards.sqrMagnitude > 0 ? upwards : Vector3.up);
                float ang = (float)(Math.Acos(Math.Max(-1f, Math.Min(1f, zAxis.z))) * (180.0 / Math.PI));
                return AngleAxis(ang, axis);
            }
            xAxis = xAxis.normalized;
            Vector3 yAxis = Vector3.Cross(zAxis, xAxis);
            return FromAxes(xAxis, yAxis, zAxis);
        }

        public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

        /// <summary>Quaternion of the orthonormal rotation matrix with the given columns.</summary>
        internal static Quaternion FromAxes(Vector3 c0, Vector3 c1, Vector3 c2)
        {
            double m00 = c0.x, m10 = c0.y, m20 = c0.z;
            double m01 = c1.x, m11 = c1.y, m21 = c1.z;
            double m02 = c2.x, m12 = c2.y, m22 = c2.z;
            double tr = m00 + m11 + m22, qx, qy, qz, qw;
            if (tr > 0)
            {
                double s = Math.Sqrt(tr + 1.0) * 2;
                qw = 0.25 * s; qx = (m21 - m12) / s; qy = (m02 - m20) / s; qz = (m10 - m01) / s;
            }
            else if (m00 > m11 && m00 > m22)
            {
                double s = Math.Sqrt(1.0 + m00 - m11 - m22) * 2;
                qw = (m21 - m12) / s; qx = 0.25 * s; qy = (m01 + m10) / s; qz = (m02 + m20) / s;
            }
            else if (m11 > m22)
            {
                double s = Math.Sqrt(1.0 + m11 - m00 - m22) * 2;
                qw = (m02 - m20) / s; qx = (m01 + m10) / s; qy = 0.25 * s; qz = (m12 + m21) / s;
            }
            else
            {
                double s = Math.Sqrt(1.0 + m22 - m00 - m11) * 2;
                qw = (m10 - m01) / s; qx = (m02 + m20) / s; qy = (m12 + m21) / s; qz = 0.25 * s;
            }
            return new Quaternion((float)qx, (float)qy, (float)qz, (float)qw).normalized;
        }

        /// <summary>Unit-length copy; a (near) zero quaternion gives identity.</summary>
        public Quaternion normalized
        {
            get
            {
                float m = (float)Math.Sqrt(Dot(this, this));
                return m < 1e-30f ? identity : new Quaternion(x / m, y / m, z / m, w / m);
            }
        }

        public bool Equals(Quaternion o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z) && w.Equals(o.w);
        public override bool Equals(object o) => o is Quaternion q && Equals(q);
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w);
    }
}
