// Stand-in for Unity's UnityEngine (math types), written for this project from its callers.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>Axis-aligned box stored as center and extents (half size).</summary>
    public struct Bounds
    {
        private Vector3 m_Center, m_Extents;

        /// <summary>size is the full size; extents become size / 2.</summary>
        public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 extents { get { return m_Extents; } set { m_Extents = value; } }
        public Vector3 size { get { return m_Extents * 2f; } set { m_Extents = value * 0.5f; } }
        public Vector3 min { get { return m_Center - m_Extents; } set { SetMinMax(value, max); } }
        public Vector3 max { get { return m_Center + m_Extents; } set { SetMinMax(min, value); } }

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            m_Extents = (max - min) * 0.5f;
            m_Center = min + m_Extents;
        }

        public void Encapsulate(Vector3 point) { SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point)); }
        public void Encapsulate(Bounds b) { SetMinMax(Vector3.Min(min, b.min), Vector3.Max(max, b.max)); }

        /// <summary>True if point is inside or on the box.</summary>
        public bool Contains(Vector3 p)
        {
            Vector3 lo = min, hi = max;
            return p.x >= lo.x && p.x <= hi.x && p.y >= lo.y && p.y <= hi.y && p.z >= lo.z && p.z <= hi.z;
        }

        /// <summary>True if the boxes overlap or touch.</summary>
        public bool Intersects(Bounds b)
        {
            Vector3 lo = min, hi = max, blo = b.min, bhi = b.max;
            return lo.x <= bhi.x && hi.x >= blo.x && lo.y <= bhi.y && hi.y >= blo.y && lo.z <= bhi.z && hi.z >= blo.z;
        }

        public override string ToString() => string.Format("Center: {0}, Extents: {1}", m_Center, m_Extents);
    }

    /// <summary>Plane of points p with Dot(normal, p) + distance == 0.</summary>
    public struct Plane
    {
        public Vector3 normal { get; set; }
        public float distance { get; set; }

        /// <summary>inNormal is normalized.</summary>
        public Plane(Vector3 inNormal, float d) { normal = inNormal.normalized; distance = d; }

        /// <summary>Plane through inPoint; inNormal is normalized.</summary>
        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            normal = inNormal.normalized;
            distance = -Vector3.Dot(normal, inPoint);
        }

        /// <summary>Plane through a, b, c; the normal is Cross(b - a, c - a) normalized.</summary>
        public Plane(Vector3 a, Vector3 b, Vector3 c)
        {
            normal = Vector3.Cross(b - a, c - a).normalized;
            distance = -Vector3.Dot(normal, a);
        }

        /// <summary>Signed distance, positive on the side the normal points to.</summary>
        public float GetDistanceToPoint(Vector3 p) => Vector3.Dot(normal, p) + distance;
        public bool GetSide(Vector3 p) => GetDistanceToPoint(p) > 0f;

        /// <summary>Distance along the ray to the plane; false if parallel or the hit is behind.</summary>
        public bool Raycast(Ray ray, out float enter)
        {
            float vdot = Vector3.Dot(ray.direction, normal);
            float ndot = -Vector3.Dot(ray.origin, normal) - distance;
            if (Mathf.Approximately(vdot, 0f)) { enter = 0f; return false; }
            enter = ndot / vdot;
            return enter > 0f;
        }

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "(normal:{0}, distance:{1:F2})", normal, distance);
    }

    /// <summary>Half-line from origin along a unit direction.</summary>
    public struct Ray
    {
        private Vector3 m_Origin, m_Direction;

        /// <summary>direction is normalized.</summary>
        public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }

        public Vector3 origin { get { return m_Origin; } set { m_Origin = value; } }
        public Vector3 direction { get { return m_Direction; } set { m_Direction = value.normalized; } }

        public Vector3 GetPoint(float distance) => m_Origin + m_Direction * distance;

        public override string ToString() => string.Format("Origin: {0}, Dir: {1}", m_Origin, m_Direction);
    }

    /// <summary>2D rectangle from (x, y) with width and height.</summary>
    public struct Rect
    {
        public float x { get; set; }
        public float y { get; set; }
        public float width { get; set; }
        public float height { get; set; }

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        public float xMin { get { return x; } set { float xm = xMax; x = value; width = xm - x; } }
        public float yMin { get { return y; } set { float ym = yMax; y = value; height = ym - y; } }
        public float xMax { get { return x + width; } set { width = value - x; } }
        public float yMax { get { return y + height; } set { height = value - y; } }

        /// <summary>True if point is within [xMin, xMax) x [yMin, yMax).</summary>
        public bool Contains(Vector2 p) => p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;

        public override string ToString() => string.Format(CultureInfo.InvariantCulture,
            "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
    }
}
