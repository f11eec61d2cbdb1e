// Stand-in for Unity's UnityEngine (textures, meshes, materials), written for this project from its callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        int w, h;
        public TextureFormat format { get; private set; }
        public bool mipChain { get; private set; }
        /// <summary>How many times Apply was called (the upload a renderer would see).</summary>
        public int applyCount { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            w = width; h = height; format = textureFormat; this.mipChain = mipChain;
            pixels = new Color[Math.Max(0, width * height)];
        }
        public override int width { get { return w; } set { } }
        public override int height { get { return h; } set { } }

        int Index(int x, int y)
        {
            x = Math.Min(Math.Max(x, 0), w - 1);
            y = Math.Min(Math.Max(y, 0), h - 1);
            return y * w + x;
        }
        public Color GetPixel(int x, int y) { return pixels[Index(x, y)]; }
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= w || y >= h) return;
            pixels[y * w + x] = color;
        }
        /// <summary>Row by row from the bottom row (y = 0).</summary>
        public Color[] GetPixels() { return (Color[])pixels.Clone(); }
        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != pixels.Length) throw new ArgumentException("SetPixels: array size must be width*height.");
            Array.Copy(colors, pixels, pixels.Length);
        }
        public Color32[] GetPixels32()
        {
            var r = new Color32[pixels.Length];
            for (int i = 0; i < r.Length; i++) r[i] = pixels[i];
            return r;
        }
        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != pixels.Length) throw new ArgumentException("SetPixels32: array size must be width*height.");
            for (int i = 0; i < colors.Length; i++) pixels[i] = colors[i];
        }
        public void Apply() { applyCount++; }
        public void Apply(bool updateMipmaps) { applyCount++; }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { applyCount++; }
    }

    public class Material : Object
    {
        public Color color { get; set; } = new Color(1, 1, 1, 1);
        public Material() { name = "Material"; }
        public Material(Material source)
        {
            if (ReferenceEquals(source, null)) throw new ArgumentNullException(nameof(source));
            name = source.name;
            color = source.color;
        }
    }

    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        Vector3[] norms = new Vector3[0];
        Vector2[] uvs = new Vector2[0];
        Color[] cols = new Color[0];
        Color32[] cols32 = new Color32[0];
        int[] tris = new int[0];
        Bounds bnds;

        public Mesh() { name = ""; }

        static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

        /// <summary>Getters return copies, as Unity does.</summary>
        public Vector3[] vertices { get { return Copy(verts); } set { verts = Copy(value); } }
        public Vector3[] normals { get { return Copy(norms); } set { norms = Copy(value); } }
        public Vector2[] uv { get { return Copy(uvs); } set { uvs = Copy(value); } }
        public Color[] colors
        {
            get { if (cols.Length == 0 && cols32.Length > 0) { var c = new Color[cols32.Length]; for (int i = 0; i < c.Length; i++) c[i] = cols32[i]; return c; } return Copy(cols); }
            set { cols = Copy(value); cols32 = new Color32[0]; }
        }
        public Color32[] colors32
        {
            get { if (cols32.Length == 0 && cols.Length > 0) { var c = new Color32[cols.Length]; for (int i = 0; i < c.Length; i++) c[i] = cols[i]; return c; } return Copy(cols32); }
            set { cols32 = Copy(value); cols = new Color[0]; }
        }
        /// <summary>Setting triangles recalculates bounds, as Unity does.</summary>
        public int[] triangles { get { return Copy(tris); } set { tris = Copy(value); RecalculateBounds(); } }
        public int[] GetTriangles(int submesh) { return triangles; }
        public int vertexCount { get { return verts.Length; } }
        public int subMeshCount { get { return 1; } }
        public Bounds bounds { get { return bnds; } set { bnds = value; } }

        public void Clear()
        {
            verts = new Vector3[0]; norms = new Vector3[0]; uvs = new Vector2[0];
            cols = new Color[0]; cols32 = new Color32[0]; tris = new int[0];
            bnds = new Bounds(new Vector3(0, 0, 0), new Vector3(0, 0, 0));
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bnds = new Bounds(new Vector3(0, 0, 0), new Vector3(0, 0, 0)); return; }
            Vector3 mn = verts[0], mx = verts[0];
            foreach (Vector3 v in verts)
            {
                mn = new Vector3(Math.Min(mn.x, v.x), Math.Min(mn.y, v.y), Math.Min(mn.z, v.z));
                mx = new Vector3(Math.Max(mx.x, v.x), Math.Max(mx.y, v.y), Math.Max(mx.z, v.z));
            }
            bnds = new Bounds((mn + mx) * 0.5f, mx - mn);
        }

        /// <summary>Area-weighted face normals summed at each vertex, then normalized.</summary>
        public void RecalculateNormals()
        {
            var acc = new double[verts.Length * 3];
            for (int t = 0; t + 2 < tris.Length; t += 3)
            {
                int a = tris[t], b = tris[t + 1], c = tris[t + 2];
                if (a < 0 || b < 0 || c < 0 || a >= verts.Length || b >= verts.Length || c >= verts.Length) continue;
                Vector3 e1 = verts[b] - verts[a], e2 = verts[c] - verts[a];
                double nx = (double)e1.y * e2.z - (double)e1.z * e2.y;
                double ny = (double)e1.z * e2.x - (double)e1.x * e2.z;
                double nz = (double)e1.x * e2.y - (double)e1.y * e2.x;
                foreach (int i in new[] { a, b, c }) { acc[3 * i] += nx; acc[3 * i + 1] += ny; acc[3 * i + 2] += nz; }
            }
            norms = new Vector3[verts.Length];
            for (int i = 0; i < verts.Length; i++)
            {
                double x = acc[3 * i], y = acc[3 * i + 1], z = acc[3 * i + 2];
                double len = Math.Sqrt(x * x + y * y + z * z);
                norms[i] = len > 1e-20 ? new Vector3((float)(x / len), (float)(y / len), (float)(z / len)) : new Vector3(0, 0, 0);
            }
        }

        internal Mesh Clone()
        {
            var m = new Mesh();
            m.name = name + " Instance";
            m.verts = Copy(verts); m.norms = Copy(norms); m.uvs = Copy(uvs);
            m.cols = Copy(cols); m.cols32 = Copy(cols32); m.tris = Copy(tris); m.bnds = bnds;
            return m;
        }
    }
}
