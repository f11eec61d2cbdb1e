using System;
using UnityEditor;
using UnityEngine;
using TF;
using Xunit;

public class TerrainTrimeshTests : Scene
{
    // how far each body's centre rests above a flat surface: sphere, box, upright wheel (r + s)
    static readonly float[] rest = { 0.5f, 0.5f, 0.6f };

    static void Press(UnityEngine.Object asset, string label)
    {
        GUILayout.Press(label);
        Editor.CreateEditor(asset).OnInspectorGUI();
    }

    // a sphere, a tilted box and an upright wheel in a row along z from (x, y, z)
    static GameObject[] Drop(float x, float y, float z)
    {
        GameObject wheel = new GameObject("Wheel");
        wheel.transform.position = new Vector3(x, y, z + 6);
        wheel.AddComponent<SphereCollider>();
        wheel.AddComponent<TFWheelCollider>();
        wheel.AddComponent<TFRigidbody>();
        wheel.AddComponent<TFMassBehaviour>();
        return new[] { Sphere(new Vector3(x, y, z)), Box(new Vector3(x, y, z + 3), Vector3.one, Quaternion.Euler(10, 20, 5)), wheel };
    }

    // runs the frames; returns per body the largest gap, once landed (from frame 60), between its
    // height above the surface under it and rest[i] * scale
    static float[] Run(GameObject[] bodies, int frames, Func<Vector3, float> surface, float scale = 1)
    {
        float[] off = new float[3];
        for (int f = 0; f < frames; f++)
        {
            Host.Frame();
            for (int i = 0; i < 3 && f >= 60; i++)
            {
                Vector3 p = bodies[i].transform.position;
                off[i] = Mathf.Max(off[i], Mathf.Abs(p.y - surface(p) - rest[i] * scale));
            }
        }
        return off;
    }

    [Fact]
    public void BodiesDroppedOnATrimeshRestOnIt()
    {
        // a unit quad prepared by the inspector, scaled by 10 (baked by TFResetScale), turned and
        // lifted to y = 1
        Mesh mesh = new Mesh();
        mesh.vertices = new[] { new Vector3(-0.5f, 0, -0.5f), new Vector3(-0.5f, 0, 0.5f), new Vector3(0.5f, 0, 0.5f), new Vector3(0.5f, 0, -0.5f) };
        mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
        TFTrimeshData data = ScriptableObject.CreateInstance<TFTrimeshData>();
        data.mesh = mesh;
        data.modifyMeshColor = false;
        Press(data, "Create From Mesh");
        GameObject quad = new GameObject("Quad");
        quad.transform.position = new Vector3(0, 1, 0);
        quad.transform.rotation = Quaternion.Euler(0, 30, 0);
        quad.transform.localScale = new Vector3(10, 1, 10);
        quad.AddComponent<BoxCollider>().size = new Vector3(1, 0.6f, 1);
        quad.AddComponent<TFResetScale>();
        quad.AddComponent<TFTrimeshCollider>().trimeshData = data;

        GameObject[] bodies = Drop(-1, 2.5f, -3);
        Assert.All(Run(bodies, 300, p => 1), off => Assert.InRange(off, 0, 0.01f));
    }

    // a 16 x 16 height map over 16 units, prepared by the inspector's flat button, rising by
    // slope per unit along x from 0.5
    static TFTerrainData Terrain(float slope)
    {
        Texture2D map = new Texture2D(16, 16);
        for (int z = 0; z < 16; z++)
            for (int x = 0; x < 16; x++)
                map.SetPixel(x, z, Color.white * ((0.5f + slope * x) / 2));
        TFTerrainData data = ScriptableObject.CreateInstance<TFTerrainData>();
        data.heightMap = map;
        data.length = 16;
        data.verticalScale = 2;
        Press(data, "Create From Texture (flat)");
        GameObject terrain = new GameObject("Terrain");
        terrain.AddComponent<BoxCollider>().size = new Vector3(80, 8, 80);
        terrain.AddComponent<TFTerrainCollider>().terrainData = data;
        return data;
    }

    [Theory]
    [InlineData(0f)]
    [InlineData(0.1f)]
    public void BodiesDroppedOnATerrainStayOnItsSurfaceAndSlideDownItsSlope(float slope)
    {
        TFTerrainData data = Terrain(slope);
        // dropped over grid vertices and lines; with no friction they slide straight down a slope
        GameObject[] bodies = Drop(12, 3, 4);
        float[] off = Run(bodies, 200, p => data.GetHeight(p.x, p.z), Mathf.Sqrt(1 + slope * slope));
        for (int i = 0; i < 3; i++)
        {
            Vector3 p = bodies[i].transform.position;
            Assert.InRange(off[i], 0, 0.01f);
            Assert.InRange(12 - p.x, slope * 40, slope * 80 + 0.01f);
            Assert.Equal(4 + 3 * i, p.z, 0.01f);
        }
    }

    [Fact]
    public void BodiesAtATerrainsBorderRestOnItAndItsFarEdgeHasHeights()
    {
        TFTerrainData data = Terrain(0);
        // the sphere's bounds cross the border at z = 0
        GameObject sphere = Sphere(new Vector3(4, 2, 0.2f), 0.35f);
        Host.Run(100);

        Assert.Equal(0.85f, sphere.transform.position.y, 0.01f);
        Assert.Equal(0.5f, data.GetHeight(15f, 15f), 4);
    }

    [Fact]
    public void BodiesBuriedUnderATerrainArePushedOut()
    {
        TFTerrainData data = Terrain(0);
        GameObject[] bodies = Drop(4.5f, -1, 4.5f);
        Run(bodies, 300, p => 0);
        // thrown up by the deep contact, each falls back onto the surface, not into it
        for (int i = 0; i < 3; i++)
            Assert.True(bodies[i].transform.position.y > 0.49f + rest[i]);
    }
}
