/*
 * Stores a terrain height grid read from a texture and builds mesh assets from it.
 * CreateFromTexture fills heights row by row (z rows of width samples) and nodeLength, and both
 * must be set before either GetHeight works. It then writes one or more numbered mesh assets
 * through the editor utility, splitting them to stay under a vertex limit, and empties any
 * numbered meshes left beyond the last one it wrote. The float GetHeight interpolates within a
 * cell using the same diagonal split as the terrain collider's triangles.
 */
using UnityEngine;
using System.Collections.Generic;
namespace TF
{
    [CreateAssetMenu(fileName = "TFTerrainData")]

    public class TFTerrainData : ScriptableObject
    {
        public Texture2D heightMap;
        public float length = 512;
        public bool finite = true;
        public float verticalScale = 1;
        /// <summary>
        /// Mesh paths are this prefix, the mesh id as three digits, and ".asset". For example, id 7
        /// gives "terrainMesh007.asset".
        /// </summary>
        private string terrainPath = "Assets/TheForce/terrain/terrainMesh";
        [HideInInspector]
        public float[] heights;//x,z
        [HideInInspector]
        public float nodeLength;
        public float GetHeight(int x, int y)
        {
            // y is the row (z) index. There is no range check, so x must be below width and y
            // below height.
            return heights[y * heightMap.width + x];
        }
        public float GetHeight(float x, float z)
        {
            // The cell is kept within the map, so a point on its far edge uses the last cell.
            int nx = Mathf.Clamp(Mathf.FloorToInt(x / nodeLength), 0, heightMap.width - 2);
            int nz = Mathf.Clamp(Mathf.FloorToInt(z / nodeLength), 0, heightMap.height - 2);
            // pX and pZ are the point's fraction across the cell. They fall outside 0..1 off the
            // map, which makes the result extrapolate.
            float pX = (x - nx * nodeLength) / nodeLength;
            float pZ = (z - nz * nodeLength) / nodeLength;
            float value;
            // pX + pZ < 1 selects the triangle that holds corner (0,0), which matches the v01–v10
            // diagonal. For example, with a00=0, a10=2, a01=4, pX=0.25 and pZ=0.5, the value is 0
            // + 2·0.25 + 4·0.5 = 2.5.
            if (pX + pZ < 1)
            {
                float a00 = GetHeight(nx, nz);
                value = a00 + (GetHeight(nx + 1, nz) - a00) * pX + (GetHeight(nx, nz + 1) - a00) * pZ;
            }
            else
            {
                float a11 = GetHeight(nx + 1, nz + 1);
                value = a11 + (GetHeight(nx + 1, nz) - a11) * (1 - pZ) + (GetHeight(nx, nz + 1) - a11) * (1 - pX);
            }
            return value;
        }
        void SetupMesh(Mesh mesh, List<Vector3> vertices, List<int> triangles)
        {
            // The triangles are cleared before the vertices are replaced, so the old index list
            // never points past the end of a shorter new vertex array.
            mesh.triangles = new int[0];
            mesh.vertices = vertices.ToArray();
            mesh.triangles = triangles.ToArray();
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
        }
        /// <summary>
        /// An existing asset at the path is updated and marked dirty, and otherwise a new asset is
        /// created. Both lists are then cleared so the caller starts the next chunk empty.
        /// </summary>
        void CreateOrUpdateMesh(List<Vector3> vertices, List<int> triangles, int meshId, ITFUtilsEditor utilsEditor)
        {
            string meshPath = terrainPath + meshId.ToString("D3") + ".asset";
            Mesh meshTmp = utilsEditor.LoadAssetAtPath<Mesh>(meshPath);
            if (meshTmp != null)
            {
                SetupMesh(meshTmp, vertices, triangles);
                utilsEditor.SetDirty(meshTmp);
            }
            else
            {
                meshTmp = new Mesh();
                SetupMesh(meshTmp, vertices, triangles);
                utilsEditor.CreateAsset(meshTmp, meshPath);
            }
            vertices.Clear();
            triangles.Clear();
        }
        public void CreateFromTexture(bool smooth, ITFUtilsEditor utilsEditor)
        {
            if (heightMap == null) return;
            Color[] colors = heightMap.GetPixels();
            heights = new float[heightMap.width * heightMap.height];
            for (int y = 0; y < heightMap.height; y++)
            {
                for (int x = 0; x < heightMap.width; x++)
                {
                    var clr = colors[y * heightMap.width + x];
                    // The height is the mean of r, g and b times verticalScale. For example,
                    // r=g=b=0.5 with scale 10 gives 5.
                    heights[y * heightMap.width + x] = (clr.r + clr.g + clr.b) * verticalScale / 3;
                }
            }
            // For example, length 512 with a 256-wide map gives a nodeLength of 2.
            nodeLength = length / heightMap.width;
            List<Vector3> vertices = new List<Vector3>();
            List<int> triangles = new List<int>();
            int vertexCount = 0;
            int meshId = 0;
            if (!smooth)
            {
                // In this mode each cell gets six vertices of its own, which are not shared with
                // neighbours, and two triangles with the same diagonal.
                for (int z = 0; z < heightMap.height; z++)
                {
                    for (int x = 0; x < heightMap.width; x++)
                    {
                        if (x < heightMap.width - 1 && z < heightMap.height - 1)
                        {
                            vertices.Add(new Vector3(x * nodeLength, GetHeight(x, z + 1), (z + 1) * nodeLength));
                            vertices.Add(new Vector3((x + 1) * nodeLength, GetHeight(x + 1, z), z * nodeLength));
                            vertices.Add(new Vector3(x * nodeLength, GetHeight(x, z), z * nodeLength));
                            vertices.Add(new Vector3((x + 1) * nodeLength, GetHeight(x + 1, z + 1), (z + 1) * nodeLength));
                            vertices.Add(new Vector3((x + 1) * nodeLength, GetHeight(x + 1, z), z * nodeLength));
                            vertices.Add(new Vector3(x * nodeLength, GetHeight(x, z + 1), (z + 1) * nodeLength));
                            triangles.Add(vertexCount);
                            triangles.Add(vertexCount + 1);
                            triangles.Add(vertexCount + 2);
                            triangles.Add(vertexCount + 3);
                            triangles.Add(vertexCount + 4);
                            triangles.Add(vertexCount + 5);
                            vertexCount += 6;
                            // The check runs after each group of six, so a chunk ends at 65004
                            // vertices, which is still under the 65536 limit of 16-bit indices.
                            if (vertexCount >= 65000)
                            {
                                CreateOrUpdateMesh(vertices, triangles, meshId, utilsEditor);
                                vertexCount = 0;
                                meshId++;
                            }
                        }
                    }
                }
            }
            else
            {
                int pos = 0;
                // In this mode vertices are shared, and each chunk holds whole rows. For example,
                // width 256 gives 253 rows, or 64768 vertices.
                int unitSize = 65000 / heightMap.width;
                while (pos < heightMap.height)
                {
                    int end = Mathf.Min(heightMap.height, pos + unitSize);
                    for (int z = pos; z < end; z++)
                    {
                        for (int x = 0; x < heightMap.width; x++)
                        {
                            vertices.Add(new Vector3(x * nodeLength, GetHeight(x, z), z * nodeLength));
                            if (x < heightMap.width - 1 && z < end - 1)
                            {
                                // The indices are counted from the chunk's first row pos, because
                                // each chunk is its own mesh.
                                triangles.Add(x + (z + 1 - pos) * heightMap.width);
                                triangles.Add(x + 1 + (z - pos) * heightMap.width);
                                triangles.Add(x + (z - pos) * heightMap.width);
                                triangles.Add(x + 1 + (z + 1 - pos) * heightMap.width);
                                triangles.Add(x + 1 + (z - pos) * heightMap.width);
                                triangles.Add(x + (z + 1 - pos) * heightMap.width);
                            }
                        }
                    }
                    // The last chunk is not written here but by the call after the loop.
                    if (end == heightMap.height)
                    {
                        break;
                    }
                    CreateOrUpdateMesh(vertices, triangles, meshId, utilsEditor);
                    vertexCount = 0;
                    meshId++;
                    // pos moves ahead by one less than the rows written, so a chunk's last row,
                    // which got no triangles, becomes the next chunk's first row and the seam is
                    // filled.
                    pos += unitSize - 1;
                }
            }
            CreateOrUpdateMesh(vertices, triangles, meshId, utilsEditor);
            vertexCount = 0;
            meshId++;
            // Higher-numbered meshes from an earlier build with more chunks are emptied and marked
            // dirty, and the loop stops at the first id with no asset.
            while (true)
            {
                string meshPath = terrainPath + meshId.ToString("D3") + ".asset";
                Mesh meshTmp = utilsEditor.LoadAssetAtPath<Mesh>(meshPath);
                if (meshTmp == null) break;
                meshTmp.triangles = new int[0];
                meshTmp.vertices = new Vector3[0];
                utilsEditor.SetDirty(meshTmp);
                meshId++;
            }
        }
    }
}
