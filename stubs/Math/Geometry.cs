// Stand-in for Unity's UnityEngine (math types), written for this project from its callers.
using System.Globalization;

namespace UnityEngine
{
    /// <summary>Axis-aligned box stored as center and extents (half size).</summary>
    public struct Bounds
    {
        private Vector3 m_Center, m_Extents;

        /// <summary>size is the full size; extents become size / 2.</summary>
        public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }

        public Vector3 center { get { return m_Center; } }
        public Vector3 extents { get { return m_Extents; } set { m_Extents = value; } }
        public Vector3 size { get { return m_Extents * 2f; } }
        public Vector3 min { get { return m_Center - m_Extents; } }
        public Vector3 max { get { return m_Center + m_Extents; } }

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            m_Extents = (max - min) * 0.5f;
            m_Center = min + m_Extents;
        }

        public override string ToString() => string.Format("Center: {0}, Extents: {1}", m_Center, m_Extents);
    }

    /// <summary>Plane of points p with Dot(normal, p) + distance == 0.</summary>
    public struct Plane
    {
        public Vector3 normal { get; }
        public float distance { get; set; }

        /// <summary>inNormal is normalized.</summary>
        public Plane(Vector3 inNormal, float d) { normal = inNormal.normalized; distance = d; }

        /// <summary>Plane through inPoint; inNormal is normalized.</summary>
        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            normal = inNormal.normalized;
            distance = -Vector3.Dot(normal, inPoint);
        }

        /// <summary>Signed distance, positive on the side the normal points to.</summary>
        public float GetDistanceToPoint(Vector3 p) => Vector3.Dot(normal, p) + distance;

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "(normal:{0}, distance:{1:F2})", normal, distance);
    }

    /// <summary>Half-line from origin along a unit direction.</summary>
    public struct Ray
    {
        private Vector3 m_Origin, m_Direction;

        /// <summary>direction is normalized.</summary>
        public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }

        public Vector3 origin { get { return m_Origin; } }
        public Vector3 direction { get { return m_Direction; } }

        public override string ToString() => string.Format("Origin: {0}, Dir: {1}", m_Origin, m_Direction);
    }

    /// <summary>2D rectangle from (x, y) with width and height.</summary>
    public struct Rect
    {
        public float x { get; }
        public float y { get; set; }
        public float width { get; }
        public float height { get; }

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture,
            "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
    }
}
