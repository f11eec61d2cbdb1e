// Stand-in for Unity's UnityEngine (textures, meshes, materials), written for this project from its callers.
using System;

namespace UnityEngine
{
    public class Texture : Object { }

    public class Texture2D : Texture
    {
        Color[] pixels;
        int w, h;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// The texture format and mip chain arguments are ignored here and no mip levels exist,
        /// unlike Unity, which builds the texture in the format asked for and with mipmaps when
        /// mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            w = width; h = height;
            pixels = new Color[Math.Max(0, width * height)];
        }
        public int width { get { return w; } }
        public int height { get { return h; } }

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
        /// <summary>
        /// Apply does nothing in this stub; pixels are read straight from the array. In Unity,
        /// Apply uploads SetPixel changes to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public class Material : Object
    {
        public Color color { get; set; } = new Color(1, 1, 1, 1);
        /// <summary>
        /// Unity has no parameterless Material constructor; there a material is built from a shader
        /// or copied from another material.
        /// </summary>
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
        Color32[] cols32 = new Color32[0];
        int[] tris = new int[0];
        Bounds bnds;

        public Mesh() { name = ""; }

        static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

        /// <summary>Getters return copies, as Unity does.</summary>
        public Vector3[] vertices { get { return Copy(verts); } set { verts = Copy(value); } }
        public Color32[] colors32
        {
            get { return Copy(cols32); }
            set { cols32 = Copy(value); }
        }
        /// <summary>Setting triangles recalculates bounds, as Unity does.</summary>
        public int[] triangles { get { return Copy(tris); } set { tris = Copy(value); RecalculateBounds(); } }
        public int vertexCount { get { return verts.Length; } }
        public Bounds bounds { get { return bnds; } }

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

        /// <summary>Normals are not kept here (nothing reads them).</summary>
        public void RecalculateNormals() { }

        internal Mesh Clone()
        {
            var m = new Mesh();
            m.name = name + " Instance";
            m.verts = Copy(verts);
            m.cols32 = Copy(cols32); m.tris = Copy(tris); m.bnds = bnds;
            return m;
        }
    }
}
