// Stand-in for Unity's UnityEngine (renderers, mesh filter, camera), written for this project from its callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MeshFilter : Component
    {
        Mesh shared;
        bool ownsInstance;

        public Mesh sharedMesh
        {
            get { return shared; }
            set { shared = value; ownsInstance = false; }
        }
        /// <summary>The first read gives this filter its own copy of sharedMesh, as Unity does.</summary>
        public Mesh mesh
        {
            get
            {
                if (!ownsInstance || !Object.IsAlive(shared))
                {
                    shared = Object.IsAlive(shared) ? shared.Clone() : new Mesh();
                    ownsInstance = true;
                }
                return shared;
            }
            set { shared = value; ownsInstance = true; }
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        Material shared;
        bool ownsInstance;

        public Material sharedMaterial
        {
            get { return shared; }
            set { shared = value; ownsInstance = false; }
        }
        /// <summary>The first read gives this renderer its own copy of sharedMaterial, as Unity does.</summary>
        public Material material
        {
            // This property has only a getter in this stub, while Unity's Renderer.material can
            // also be assigned.
            get
            {
                if (!ownsInstance || !Object.IsAlive(shared))
                {
                    shared = Object.IsAlive(shared) ? new Material(shared) { name = shared.name + " (Instance)" } : new Material();
                    ownsInstance = true;
                }
                return shared;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        readonly List<Vector3> points = new List<Vector3> { new Vector3(0, 0, 0), new Vector3(0, 0, 1) };
        public bool useWorldSpace { get; set; } = true;
        public int positionCount
        {
            get { return points.Count; }
            set
            {
                value = Math.Max(0, value);
                while (points.Count > value) points.RemoveAt(points.Count - 1);
                while (points.Count < value) points.Add(new Vector3(0, 0, 0));
            }
        }
        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= points.Count) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
            points[index] = position;
        }
        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= points.Count) return new Vector3(0, 0, 0);
            return points[index];
        }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// In this stub fieldOfView, nearClipPlane, orthographic and orthographicSize are read-only
        /// and fixed at Unity's defaults (perspective, 60 degrees, 0.3, 5). Unity lets scripts set
        /// all four.
        /// </summary>
        public float fieldOfView { get; } = 60f;
        public float nearClipPlane { get; } = 0.3f;
        public bool orthographic { get; }
        public float orthographicSize { get; } = 5f;
        public float aspect { get { return Screen.height == 0 ? 1f : (float)Screen.width / Screen.height; } }

        /// <summary>The first enabled camera on an active object, in creation order.</summary>
        public static Camera main
        {
            get
            {
                // Tags play no part here. Unity's Camera.main only considers enabled cameras
                // tagged MainCamera.
                foreach (GameObject go in Host.objects)
                    if (go.activeInHierarchy)
                        foreach (Component c in go.components)
                            if (c is Camera cam && cam.isActiveAndEnabled) return cam;
                return null;
            }
        }

        /// <summary>Ray from the near plane through a screen point ((0,0) bottom-left, in pixels).</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float w = Math.Max(1, Screen.width), h = Math.Max(1, Screen.height);
            float nx = 2f * pos.x / w - 1f, ny = 2f * pos.y / h - 1f;
            Quaternion rot = transform.rotation;
            Vector3 origin, dir;
            if (orthographic)
            {
                float hh = orthographicSize;
                origin = transform.position + rot * new Vector3(nx * hh * aspect, ny * hh, nearClipPlane);
                dir = rot * new Vector3(0, 0, 1);
            }
            else
            {
                float t = (float)Math.Tan(fieldOfView * 0.5 * Math.PI / 180.0);
                Vector3 local = new Vector3(nx * t * aspect, ny * t, 1f);
                origin = transform.position + rot * (local * nearClipPlane);
                float len = (float)Math.Sqrt(local.x * local.x + local.y * local.y + local.z * local.z);
                dir = rot * new Vector3(local.x / len, local.y / len, local.z / len);
            }
            return new Ray(origin, dir);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float t = (float)Math.Tan(fieldOfView * 0.5 * Math.PI / 180.0);
            if (l.z == 0f) return new Vector3(0, 0, 0);
            float nx = l.x / (l.z * t * aspect), ny = l.y / (l.z * t);
            return new Vector3((nx + 1f) * 0.5f * Screen.width, (ny + 1f) * 0.5f * Screen.height, l.z);
        }
    }
}
