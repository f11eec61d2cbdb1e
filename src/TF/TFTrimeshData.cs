/*
 * Builds and queries an octree-like grid of cells over a mesh so that triangles near a bounding
 * box can be found quickly. CreateFromMesh copies the mesh's vertices and triangles and caches
 * each triangle's bounds and target depth. It then pushes every triangle into a root cell, which
 * splits into 2×2×2 child cells per level until the triangle's depth or maxLevel is reached. Cells
 * live in one flat list, refer to their children by list index, and are found through a dictionary
 * keyed by packed cell address. GetTouchedPrimitives walks that tree from the root, and
 * OnAfterDeserialize rebuilds the caches that are not serialized.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TF
{
    [CreateAssetMenu(fileName="TFTrimeshData")]
    public class TFTrimeshData : ScriptableObject, ISerializationCallbackReceiver
    {
       
        [System.Serializable]
        public struct Triangle
        {
            public ushort i0;       // indice #1 in mesh
            public ushort i1;       // indice #2 ...
            public ushort i2;       // indice #3
            public ushort pad;
            // CACHE
            internal Vector3 min;
            /// <summary>
            /// min and max are the triangle's axis-aligned bounds in mesh space. ComputeMinMax
            /// fills them, and they must be set before ComputeLevel or any cell test runs.
            /// </summary>
            internal Vector3 max;
            /// <summary>
            /// Depth at which the triangle stops descending the cell tree in AddTriangle;
            /// ComputeLevel sets it.
            /// </summary>
            internal int level;
            /// <summary>
            /// Set to the colour of the cell that stores the triangle; CreateFromMesh copies it
            /// onto the triangle's vertices.
            /// </summary>
            internal Color32 color;

            // setup the cache
            public void ComputeMinMax(TFTrimeshData trimeshData)
            {
                // Reads the three vertex positions from the parent's vertices array, so that array
                // must be filled first; i0 seeds both min and max, then i1 and i2 widen them per
                // axis.
                min = trimeshData.vertices[i0];
                min = Vector3.Min(min, trimeshData.vertices[i1]);
                min = Vector3.Min(min, trimeshData.vertices[i2]);
                max = trimeshData.vertices[i0];
                max = Vector3.Max(max, trimeshData.vertices[i1]);
                max = Vector3.Max(max, trimeshData.vertices[i2]);
            }
            public void ComputeLevel(TFTrimeshData trimeshData)
            {
                // Counts how many times the mesh's largest extent can be halved while it stays
                // larger than the triangle's largest extent. Example: a mesh extent of 8 and a
                // triangle extent of 1.5 halve to 4, 2 and 1, so level is 3. It needs min and max
                // from ComputeMinMax and the parent's size, so it runs only after every triangle's
                // bounds are known.
                Vector3 trimeshDataTriSize = max - min;

                float size = Mathf.Max(trimeshDataTriSize.x, trimeshDataTriSize.y, trimeshDataTriSize.z);
                float meshSize = Mathf.Max(trimeshData.size.x, trimeshData.size.y, trimeshData.size.z);

                level = 0;
                // A triangle as large as the mesh along its largest axis gets level 0 and stays in
                // the root cell.
                while (size < meshSize)
                {
                    meshSize /= 2;
                    level++;
                }
            }
        }

        [System.Serializable]
        public class Cell
        {
            public uint address;       // cell level + X + Y + Z
            // CACHE
            internal TFTrimeshData parent;
            /// <summary>
            /// level, X, Y, Z and the geometry fields below are decoded from address by Init and
            /// are not serialized, so they are rebuilt after loading.
            /// </summary>
            internal uint level;
            internal uint X;
            internal uint Y;
            internal uint Z;
            /// <summary>
            /// size is the cell's extent per axis: the mesh size halved level times.
            /// </summary>
            internal Vector3 size;
            /// <summary>
            /// Cell bounds are widened by parent.small on every side, so triangles lying exactly on
            /// a cell face still count as touching it.
            /// </summary>
            internal Vector3 cellMin;
            internal Vector3 cellMax;
            /// <summary>
            /// Debug colour: each channel is the cell's grid coordinate divided by the number of
            /// cells per axis at its level.
            /// </summary>
            internal Color32 color;
            /// <summary>
            /// triangles holds indices into parent.triangles stored at this cell; childrenIndices
            /// holds positions in parent.cells, not addresses.
            /// </summary>
            public List<int> triangles = new List<int>();
            public List<int> childrenIndices = new List<int>();
            
            // setup all derivative variables
            public void Init( TFTrimeshData _parent)
            {
                // Requires parent.size and parent.meshMin to be set, because getSize, getMin and
                // getMax read them; size must be computed before cellMin and cellMax.
                parent = _parent;
                // decode address
                level = getLevel(address);
                X = getX(address);
                Y = getY(address);
                Z = getZ(address);
                // size of the cell
                size = getSize();
                // compute cell extends
                cellMin = getMin();
                cellMax = getMax();
                // Example: level 2 has 4 cells per axis, so X=3, Y=1, Z=0 gives the colour (0.75,
                // 0.25, 0).
                color = new Color((float)X / (1 << (int)level), (float)Y / (1 << (int)level), (float)Z / (1 << (int)level), 1);
            }

            public Cell(TFTrimeshData _parent, uint _address)
            {
                triangles = new List<int>();

                address = _address;
                Init(_parent);
            }

            // test if the triangle can touch this cell
            public bool PartlyContainsTriangle(int _triangleId)
            {
                // extract triangle min max
                TFTrimeshData.Triangle triangle = parent.triangles[_triangleId];
                // The triangle's cached min/max box is tested, not its exact shape, so a cell can
                // be reported as touched when only the box overlaps it.
                Bounds triangleBounds = new Bounds();
                triangleBounds.SetMinMax(triangle.min, triangle.max);

                return !(FullyExcludes(triangleBounds));
            }
            // test if the triangle fits entirely in this cell
            public bool FullyContainsTriangle(int _triangleId)
            {
                // extract triangle min max
                TFTrimeshData.Triangle triangle = parent.triangles[_triangleId];

                // Containment is tested against the padded cell bounds on all three axes.
                if ( (triangle.min.x >= cellMin.x) &&
                       (triangle.min.y >= cellMin.y) &&
                       (triangle.min.z >= cellMin.z) &&
                       (triangle.max.x <= cellMax.x) &&
                       (triangle.max.y <= cellMax.y) &&
                       (triangle.max.z <= cellMax.z))
                    return true;

                return false;
            }
            // test if the bounds are entirely outside this cell
            public bool FullyExcludes(Bounds bounds)
            {

                // Boxes that merely touch a cell face are not excluded, because every comparison
                // is strict.
                if( (bounds.min.x > cellMax.x) ||
                    (bounds.min.y > cellMax.y) ||
                    (bounds.min.z > cellMax.z) ||
                    (bounds.max.x < cellMin.x) ||
                    (bounds.max.y < cellMin.y) ||
                    (bounds.max.z < cellMin.z))
                    return true;

                return false;
            }
            // add a triangle to this cell
            public void AddTriangle(int _triangleId)
            {
                // extract triangle
                TFTrimeshData.Triangle triangle = parent.triangles[_triangleId];
                // store this triangle id if can't split more
                if ((triangle.level > level) && (level+1 < parent.maxLevel)) // the current cell is bigger than the triangle and can enlarge more
                {
                    // recursivelly split to smaller cells and store this triangle in its children in which it fits
                    for (uint x = X * 2; x < X * 2 + 2; x++)
                    {
                        // The children of cell (X, Y, Z) at the next level form the 2×2×2 block
                        // starting at (2X, 2Y, 2Z). Every child whose padded bounds overlap the
                        // triangle's box receives it, so one triangle can end up in several cells.
                        // Descent stops when the triangle's level is reached or the next level
                        // would equal maxLevel; with maxLevel 6 the deepest cells are level 5.
                        for (uint y = Y * 2; y < Y * 2 + 2; y++)
                        {
                            for (uint z = Z * 2; z < Z * 2 + 2; z++)
                            {
                                uint childAddress = getAddress(level + 1, x, y, z);
                                // A temporary Cell is built only to test the overlap; it is
                                // discarded if a cell with that address already exists.
                                Cell child = new Cell(parent, childAddress);

                                // if the triangle fits in the child
                                if (child.PartlyContainsTriangle(_triangleId))
                                {
                                    // The dictionary keeps each address unique, so later triangles
                                    // reuse the same child. A new child is linked into this cell's
                                    // childrenIndices only when it is first created.
                                    if (parent.cellsDictionary.ContainsKey(childAddress))
                                        child = parent.cells[parent.cellsDictionary[childAddress]];
                                    else
                                    {
                                        // recreate a new Cell from the address
                                        parent.cellsDictionary.Add(childAddress, parent.cells.Count);
                                        childrenIndices.Add(parent.cells.Count);
                                        parent.cells.Add(child);
                                    }

                                    // Recursion continues in the stored child, which may split
                                    // again.
                                    child.AddTriangle(_triangleId);
                                }
                            }
                        }
                    }
                }
                else
                {
                    triangles.Add(_triangleId);
                    // Triangle is a struct, so the changed copy must be written back into the
                    // array for the colour to stick; when a triangle lands in several cells, the
                    // last one written wins.
                    triangle.color = color;
                    parent.triangles[_triangleId] = triangle;
                }
            }
            public static uint getAddress(uint _level, uint x, uint y, uint z)
            {
                // Packs 8 bits each for x, y and z, with the level in the top byte, so each
                // coordinate must stay below 256. Example: level 2 with x 3, y 1, z 0 gives
                // 0x02000103.
                return (_level << 24) + (z << 16) + (y << 8) + x;
            }
            public static uint getX(uint _address)
            {
                return (_address & 0x000000ff);
            }
            public static uint getY(uint _address)
            {
                return (_address & 0x0000ff00) >> 8;
            }
            public static uint getZ(uint _address)
            {
                return (_address & 0x00ff0000) >> 16;
            }
            public static uint getLevel(uint _address)
            {
                // For any level below 255 the modulo leaves the value unchanged.
                return (_address >> 24) % 255;
            }
            public Vector3 getSize()
            {
                // divide recursivelly size by 2 
                Vector3 s = parent.size;
                // Example: a parent size of (8, 4, 2) at level 2 gives (2, 1, 0.5).
                for (var i = level; i > 0; i--)
                    s = s / 2;
                return s;
            }
            public Vector3 getMin()
            {
                // The minimum is meshMin plus the grid coordinate times the cell size, minus the
                // padding; getMax uses coordinate + 1 plus the padding.
                return parent.meshMin + Vector3.Scale(size, new Vector3(X, Y, Z)) - new Vector3(parent.small, parent.small, parent.small);
            }
            public Vector3 getMax()
            {
                return parent.meshMin + Vector3.Scale(size, new Vector3(X + 1, Y + 1, Z + 1)) + new Vector3(parent.small, parent.small, parent.small);
            }
            public void GetAllTriangles(Bounds bounds, HashSet<int> touchedPrimitivesHashSet)
            {
                // Adds this cell's own triangles without testing them against bounds, then
                // descends only into children whose padded bounds overlap. The hash set drops
                // duplicates of triangles stored in several cells. The result can include extra
                // triangles: anything stored in the root or in a visited cell is returned even if
                // its box misses the query.
                for (var i = 0; i < triangles.Count; i++)
                {
                    touchedPrimitivesHashSet.Add(triangles[i]);
                }
                if (null != childrenIndices)
                {
                    for (var iChild = 0; iChild < childrenIndices.Count; iChild++)
                    {
                        Cell child = parent.cells[childrenIndices[iChild]];
                        if (!child.FullyExcludes(bounds))
                            child.GetAllTriangles(bounds, touchedPrimitivesHashSet);
                    }
                }
            }
        }
        /// <summary>
        /// Cells deeper than maxLevel - 1 are never created.
        /// </summary>
        public uint maxLevel = 6;
        public Vector3[] vertices;
        public Triangle[] triangles;
        public Mesh mesh;

        // global cache
        public Vector3 meshMin;
        public Vector3 meshMax;
        public Vector3 size;

        /// <summary>
        /// Lists 0 to count - 1 in order.
        /// </summary>
        public List<int> triangleIDs;

        public List<Cell> cells = new List<Cell>();
        /// <summary>
        /// Only cells is serialized; this map from address to index in cells is rebuilt in
        /// OnAfterDeserialize.
        /// </summary>
        private Dictionary<uint, int> cellsDictionary = new Dictionary<uint, int>();
        /// <summary>
        /// Padding, in mesh units, added to each side of every cell's bounds.
        /// </summary>
        public float small = 0.0001f;

        /// <summary>
        /// When false, CreateFromMesh still computes the per-vertex colours but leaves the mesh
        /// unchanged.
        /// </summary>
        public bool modifyMeshColor = true;

        public void CreateFromMesh(ITFUtilsEditor utilsEditor)
        {
            // Requires mesh to be assigned. The order of passes matters: every triangle's bounds
            // are needed before the mesh size is known, and the size is needed before levels and
            // cells can be computed.
            utilsEditor.DisplayProgressBar("Create From Mesh", "", 0.0f);

            cells = new List<Cell>();
            cellsDictionary = new Dictionary<uint, int>();
            int[] indices = mesh.triangles;
            Debug.Log("indices " + indices.Length / 3);
            int count = indices.Length / 3;
            triangles = new Triangle[count];
            // Vertices that belong to no triangle keep the default colour.
            Color32[] colors = new Color32[mesh.vertexCount];

            vertices = mesh.vertices;
            
            // compute min max size
            meshMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            meshMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);

            triangleIDs = new List<int>();
            for (var i = 0; i < count; i++)
            {
                // create actual triangle
                triangles[i].i0 = (ushort)indices[(i * 3)];
                triangles[i].i1 = (ushort)indices[(i * 3) + 1];
                triangles[i].i2 = (ushort)indices[(i * 3) + 2];

                triangles[i].ComputeMinMax(this);

                // cache MINMAX
                meshMin = Vector3.Min(meshMin, triangles[i].min);
                meshMax = Vector3.Max(meshMax, triangles[i].max);

                triangleIDs.Add(i);
            }
            // cache SIZE
            size = meshMax - meshMin;

            // cache LEVELS for all triangles
            for (var i = 0; i < count; i++)
            {
                // create actual triangle
                triangles[i].ComputeLevel(this);
            }

            // create FIRST CELL with dictionary
            Cell firstCell = new Cell(this, 0);
            // The root cell has address 0: level 0 at grid (0, 0, 0), covering the whole mesh
            // bounds plus padding.
            cellsDictionary.Add(0, 0);
            cells.Add(firstCell);

            // second pass
            for (var i = 0; i < count; i++)
            {
                utilsEditor.DisplayProgressBar("Create From Mesh", "Processing triangle " + i + "/" + count, (float)i / count);
                
                // add to cell
                cells[cellsDictionary[0]].AddTriangle( i );

                // The triangle is read after AddTriangle because AddTriangle writes the cell
                // colour back into the array.
                Triangle t = triangles[i];
                // Each vertex takes its triangle's color; a shared vertex keeps the last one's.
                colors[t.i0] = t.color;
                colors[t.i1] = t.color;
                colors[t.i2] = t.color;
            }

            utilsEditor.ClearProgressBar();

            if (modifyMeshColor)
                mesh.colors32 = colors;

        }

        private HashSet<int> touchedPrimitivesHashSet = new HashSet<int>();
        private List<int> touchedPrimitivesList = new List<int>(100);
        /// <summary>
        /// Returns the same list instance on every call, cleared and refilled, so callers must copy
        /// it before querying again. The bounds must be in the mesh's local space, the space of the
        /// vertices, and the cells must already be built.
        /// </summary>
        public List<int> GetTouchedPrimitives(Bounds boundsInTrimeshSpace)
        {
            touchedPrimitivesHashSet.Clear();
            //cell contains triangle 2 index
            cells[0].GetAllTriangles(boundsInTrimeshSpace, touchedPrimitivesHashSet);

            touchedPrimitivesList.Clear();
            touchedPrimitivesList.AddRange(touchedPrimitivesHashSet);

            return touchedPrimitivesList;
        }

        // Forget about serialization
        public void OnBeforeSerialize()
        {
        }

        // Initialize whats's not directly serialized from scene
        public void OnAfterDeserialize()
        {
            // Internal cache fields are not serialized, so cells and triangles are rebuilt here.
            // Each cell's position in the list must match the indices stored in childrenIndices,
            // and a repeated address would make Dictionary.Add throw.
            cellsDictionary = new Dictionary<uint, int>();
            int i = 0;
            foreach (Cell cell in cells)
            {
                // Init relies on meshMin and size, which are serialized fields.
                cell.Init(this);
                cellsDictionary.Add(cell.address, i);
                ++i;
            }
            
            for (i = 0; i < triangles.Length; i++)
            {
                // Bounds come first because ComputeLevel reads them; triangle colours are not
                // restored here.
                triangles[i].ComputeMinMax(this);
                triangles[i].ComputeLevel(this);
            }
        }
    }

} // namespace TF
