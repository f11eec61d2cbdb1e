using System.Linq;
using System.Runtime.CompilerServices;
using UnityEditor;
using UnityEngine;
using TF;
using Xunit;

public class EditorTests : Scene
{
    // draws the asset's inspector with the labelled button pressed, as a click in the editor does
    static void Press(Object asset, string label)
    {
        GUILayout.Press(label);
        Editor.CreateEditor(asset).OnInspectorGUI();
    }

    [Fact]
    public void TerrainInspectorFillsHeightsAndBuildsItsMeshAsset()
    {
        // 3 x 2 ramp: red rises with x, green with y
        Texture2D map = new Texture2D(3, 2);
        for (int y = 0; y < 2; y++)
            for (int x = 0; x < 3; x++)
                map.SetPixel(x, y, new Color(x * 0.5f, y, 0.25f));
        TFTerrainData terrain = ScriptableObject.CreateInstance<TFTerrainData>();
        terrain.heightMap = map;
        terrain.length = 6;
        terrain.verticalScale = 3;
        Press(terrain, "Create From Texture (flat)");

        // the mean of r, g, b times verticalScale 3: their sum
        for (int y = 0; y < 2; y++)
            for (int x = 0; x < 3; x++)
                Assert.Equal(x * 0.5f + y + 0.25f, terrain.GetHeight(x, y), 5);
        Assert.Equal(2, terrain.nodeLength); // length / width
        const string path = "Assets/TheForce/terrain/terrainMesh000.asset";
        Mesh mesh = AssetDatabase.LoadAssetAtPath<Mesh>(path);
        // flat: six vertices for each of the 2 cells, over 4 x 2 at heights 0.25..2.25
        Assert.Equal(12, mesh.vertexCount);
        Assert.Equal(new Vector3(0, 0.25f, 0), mesh.bounds.min);
        Assert.Equal(new Vector3(4, 2.25f, 2), mesh.bounds.max);

        // a second press updates the same asset
        terrain.verticalScale = 6;
        Press(terrain, "Create From Texture (flat)");
        Assert.Same(mesh, AssetDatabase.LoadAssetAtPath<Mesh>(path));
        Assert.Equal(4.5f, mesh.bounds.max.y, 5);

        // smooth: one shared vertex per pixel, two triangles per cell
        Press(terrain, "Create From Texture (smooth)");
        Assert.Same(mesh, AssetDatabase.LoadAssetAtPath<Mesh>(path));
        Assert.Equal(6, mesh.vertexCount);
        Assert.Equal(12, mesh.triangles.Length);
        Assert.Equal(new Vector3(4, 4.5f, 2), mesh.vertices[5]);
    }

    [Fact]
    public void TerrainInspectorEmptiesTheMeshesLeftFromALargerMap()
    {
        // 110 x 110 flat cells need 71286 vertices: two mesh assets of at most 65000
        TFTerrainData terrain = ScriptableObject.CreateInstance<TFTerrainData>();
        terrain.heightMap = new Texture2D(110, 110);
        Press(terrain, "Create From Texture (flat)");
        Mesh second = AssetDatabase.LoadAssetAtPath<Mesh>("Assets/TheForce/terrain/terrainMesh001.asset");
        Assert.Equal(71286 - 65004, second.vertexCount);

        terrain.heightMap = new Texture2D(3, 2);
        Press(terrain, "Create From Texture (flat)");
        Assert.Equal(12, AssetDatabase.LoadAssetAtPath<Mesh>("Assets/TheForce/terrain/terrainMesh000.asset").vertexCount);
        Assert.Equal(0, second.vertexCount);
        Assert.Empty(second.triangles);
    }

    [Fact]
    public void TrimeshInspectorSortsTrianglesIntoCellsAndTintsTheMesh()
    {
        // two small triangles at opposite corners of an 8-unit cube, each with its own vertices
        Mesh mesh = new Mesh();
        mesh.vertices = new[] { new Vector3(0, 0, 0), new Vector3(0.6f, 0, 0), new Vector3(0, 0, 0.6f),
            new Vector3(8, 8, 8), new Vector3(7.4f, 8, 8), new Vector3(8, 8, 7.4f) };
        mesh.triangles = new[] { 0, 1, 2, 3, 4, 5 };
        TFTrimeshData trimesh = ScriptableObject.CreateInstance<TFTrimeshData>();
        trimesh.mesh = mesh;
        Press(trimesh, "Create From Mesh");

        Assert.Equal(new[] { 0 }, trimesh.GetTouchedPrimitives(new Bounds(Vector3.zero, Vector3.one)));
        Assert.Equal(new[] { 1 }, trimesh.GetTouchedPrimitives(new Bounds(new Vector3(8, 8, 8), Vector3.one)));
        Assert.Empty(trimesh.GetTouchedPrimitives(new Bounds(new Vector3(4, 4, 4), Vector3.one)));
        // a load keeps only the serialized fields; the host's OnAfterDeserialize rebuilds the rest
        TFTrimeshData loaded = ScriptableObject.CreateInstance<TFTrimeshData>();
        loaded.vertices = trimesh.vertices;
        loaded.meshMin = trimesh.meshMin;
        loaded.size = trimesh.size;
        loaded.triangles = trimesh.triangles.Select(t => new TFTrimeshData.Triangle { i0 = t.i0, i1 = t.i1, i2 = t.i2 }).ToArray();
        loaded.cells = trimesh.cells.Select(c =>
        {
            var cell = (TFTrimeshData.Cell)RuntimeHelpers.GetUninitializedObject(typeof(TFTrimeshData.Cell));
            cell.address = c.address;
            cell.triangles = c.triangles;
            cell.childrenIndices = c.childrenIndices;
            return cell;
        }).ToList();
        ((ISerializationCallbackReceiver)loaded).OnAfterDeserialize();
        Assert.Equal(new[] { 1 }, loaded.GetTouchedPrimitives(new Bounds(new Vector3(8, 8, 8), Vector3.one)));
        Assert.Empty(loaded.GetTouchedPrimitives(new Bounds(new Vector3(4, 4, 4), Vector3.one)));

        // each triangle's vertices take the tint of its cell's place in the grid: near 0 by the
        // origin, near 1 at the far corner
        Color32[] colors = mesh.colors32;
        Assert.Equal(6, colors.Length);
        for (int i = 0; i < 6; i++)
            foreach (byte c in new[] { colors[i].r, colors[i].g, colors[i].b })
                Assert.InRange(c, i < 3 ? 0 : 223, i < 3 ? 16 : 255);
    }
}
