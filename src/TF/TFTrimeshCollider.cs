using UnityEngine;
using System.Collections.Generic;
namespace TF
{
    /// <summary>
    /// Triangle-mesh collider over a TFTrimeshData octree; handles boxes, spheres and wheels only.
    /// Its per-triangle tests are shared with TFTerrainCollider. Contacts follow the mesh-as-handler
    /// convention: depth above zero, normal pointing from the other collider into the mesh, pos on
    /// the other collider's surface (so the mesh surface point is pos - normal * depth), except the
    /// wheel's edge contacts, which lie on the edge. A triangle's outer side is that of
    /// Cross(v1 - v0, v2 - v0), and a body is only ever pushed toward it.
    /// </summary>
    public class TFTrimeshCollider : TFCollider
    {
        public TFTrimeshData trimeshData;
        static CanHandleCollisionSwitch canHandleCollisionSwitch;
        static CollideSwitch collideSwitch;
        /// <summary>
        /// Scale baked out of the transform by TFResetScale; the mesh vertices are multiplied by it
        /// before the transform is applied.
        /// </summary>
        internal Vector3 worldScale = Vector3.one;

        /// <summary>
        /// Two contacts closer than this, with nearly the same normal, count as one.
        /// </summary>
        const float sameContactDistance = 1e-4f;
        const float sameContactNormalDot = 0.999f;
        /// <summary>
        /// side2 of sphere and box contacts: whether the normal is the triangle's inner face normal
        /// or comes from an edge, a vertex, a box face or an edge pair.
        /// </summary>
        const int faceContact = 1;
        const int edgeContact = 2;
        /// <summary>
        /// side1 that TFWheelCollider gives its face (CollideWithPlane) and edge
        /// (CollideWithSegment) contacts; its edge contacts also carry a ring sample index from
        /// 1000 up in side2, its face contacts a side2 of zero.
        /// </summary>
        const int wheelFaceContact = 10;
        const int wheelEdgeContact = 11;
        const int wheelFirstSample = 1000;
        /// <summary>
        /// An edge contact no more than this in front of a face contact's plane is dropped.
        /// </summary>
        const float innerEdgeTolerance = 1e-4f;

        /// <summary>
        /// Scratch buffers reused by every triangle test, so one collider instance must not run
        /// tests concurrently.
        /// </summary>
        Vector3[] tri = new Vector3[3];
        ushort[] ids = new ushort[3];
        TrimeshBoxColliderData boxData = new TrimeshBoxColliderData();

        public override void Awake()
        {
            base.Awake();
            // The switch tables are static and built once by the first trimesh to wake, then
            // shared by all trimeshes.
            if (canHandleCollisionSwitch == null)
            {
                canHandleCollisionSwitch = new CanHandleCollisionSwitch()
                    .Case<TFBoxCollider>((other) => { return true; })
                    .Case<TFSphereCollider>((other) => { return true; })
                    .Case<TFWheelCollider>((other) => { return true; })
                    .Default(false);
                collideSwitch = new CollideSwitch()
                    .Case<TFBoxCollider>((a, b, contactGeoms) => { return dCollideTrimeshBox((TFTrimeshCollider)a, (TFBoxCollider)b, contactGeoms); })
                    .Case<TFSphereCollider>((a, b, contactGeoms) => { return dCollideTrimeshSphere((TFTrimeshCollider)a, (TFSphereCollider)b, contactGeoms); })
                    .Case<TFWheelCollider>((a, b, contactGeoms) => { return dCollideTrimeshWheel((TFTrimeshCollider)a, (TFWheelCollider)b, contactGeoms); })
                    .Default(0);
            }
        }

        /// <summary>
        /// Mesh space to world: worldScale first, then the (unscaled) transform.
        /// </summary>
        Matrix4x4 getMeshToWorld()
        {
            return transform.localToWorldMatrix * Matrix4x4.TRS(Vector3.zero, Quaternion.identity, worldScale);
        }

        /// <summary>
        /// Ids of the triangles near the other collider, from its bounds in trimesh space. The list
        /// is the one reused by TFTrimeshData.GetTouchedPrimitives, so it is only valid until the
        /// next query.
        /// </summary>
        List<int> getTouchedTriangles(TFCollider other, Matrix4x4 meshToWorld, out Bounds bounds)
        {
            bounds = other.GetBounds(meshToWorld.inverse);
            // GetBounds maps only the centre into trimesh space and keeps a world-sized box, which
            // is too small when the mesh is scaled down, so it is grown by the smallest scale.
            float minScale = Mathf.Min(Mathf.Abs(worldScale.x), Mathf.Abs(worldScale.y), Mathf.Abs(worldScale.z));
            if (minScale > 0f && minScale < 1f)
            {
                bounds.extents = bounds.extents / minScale;
            }
            return trimeshData.GetTouchedPrimitives(bounds);
        }

        /// <summary>
        /// False when the mesh asset is missing or was never built with CreateFromMesh.
        /// </summary>
        bool hasTriangles()
        {
            return trimeshData != null && trimeshData.triangles != null && trimeshData.cells != null && trimeshData.cells.Count > 0;
        }

        /// <summary>
        /// Loads triangle triIndex into the world-space scratch triangle and its vertex ids. Returns
        /// false when its mesh-space box misses the bounds, since the octree returns the triangles of
        /// a touched cell unfiltered.
        /// </summary>
        bool getTriangle(int triIndex, Matrix4x4 meshToWorld, Bounds bounds)
        {
            TFTrimeshData.Triangle triangle = trimeshData.triangles[triIndex];
            Vector3 min = bounds.min;
            Vector3 max = bounds.max;
            if (triangle.max.x < min.x || triangle.max.y < min.y || triangle.max.z < min.z ||
                triangle.min.x > max.x || triangle.min.y > max.y || triangle.min.z > max.z)
            {
                return false;
            }
            tri[0] = meshToWorld.MultiplyPoint3x4(trimeshData.vertices[triangle.i0]);
            tri[1] = meshToWorld.MultiplyPoint3x4(trimeshData.vertices[triangle.i1]);
            tri[2] = meshToWorld.MultiplyPoint3x4(trimeshData.vertices[triangle.i2]);
            ids[0] = triangle.i0;
            ids[1] = triangle.i1;
            ids[2] = triangle.i2;
            // A mirroring scale flips the winding, so two vertices are swapped to keep the outer
            // side on the mesh's outside.
            if (worldScale.x * worldScale.y * worldScale.z < 0f)
            {
                Vector3 v = tri[1]; tri[1] = tri[2]; tri[2] = v;
                ushort id = ids[1]; ids[1] = ids[2]; ids[2] = id;
            }
            return true;
        }

        public static int dCollideTrimeshSphere(TFTrimeshCollider trimesh, TFSphereCollider sphere, List<TFContactGeom> contactGeoms)
        {
            if (!trimesh.hasTriangles())
            {
                return 0;
            }
            Matrix4x4 meshToWorld = trimesh.getMeshToWorld();
            Bounds bounds;
            List<int> touched = trimesh.getTouchedTriangles(sphere, meshToWorld, out bounds);
            int numc = 0;
            for (int i = 0; i < touched.Count; i++)
            {
                if (trimesh.getTriangle(touched[i], meshToWorld, bounds))
                {
                    dCollideSTL(trimesh.tri, touched[i], sphere, contactGeoms, ref numc);
                }
            }
            return numc;
        }

        public static int dCollideTrimeshBox(TFTrimeshCollider trimesh, TFBoxCollider box, List<TFContactGeom> contactGeoms)
        {
            if (!trimesh.hasTriangles())
            {
                return 0;
            }
            Matrix4x4 meshToWorld = trimesh.getMeshToWorld();
            Bounds bounds;
            List<int> touched = trimesh.getTouchedTriangles(box, meshToWorld, out bounds);
            // Box context is set up once and shared across all triangles so duplicates are found
            // across them.
            TrimeshBoxColliderData cData = trimesh.boxData;
            cData.SetupInitialContext(box, contactGeoms);
            int numc = 0;
            for (int i = 0; i < touched.Count; i++)
            {
                if (trimesh.getTriangle(touched[i], meshToWorld, bounds))
                {
                    numc += cData.TestCollisionForSingleTriangle(numc, touched[i], trimesh.tri);
                }
            }
            return numc;
        }

        public static int dCollideTrimeshWheel(TFTrimeshCollider trimesh, TFWheelCollider wheel, List<TFContactGeom> contactGeoms)
        {
            if (!trimesh.hasTriangles())
            {
                return 0;
            }
            Matrix4x4 meshToWorld = trimesh.getMeshToWorld();
            Bounds bounds;
            List<int> touched = trimesh.getTouchedTriangles(wheel, meshToWorld, out bounds);
            // Shared static list of edges already tested, cleared per call so an edge shared by
            // two triangles is tested once.
            TFWheelCollider.s_collidedSegments.Clear();
            int numc = 0;
            int saving = 0;
            for (int i = 0; i < touched.Count; i++)
            {
                if (trimesh.getTriangle(touched[i], meshToWorld, bounds))
                {
                    numc += dCollideWTL(trimesh.tri, trimesh.ids, TFWheelCollider.s_collidedSegments, wheel, contactGeoms, ref saving);
                }
            }
            return numc;
        }

        /// <summary>
        /// Adds contact unless the list already holds, from index first on, one at the same point
        /// with the same normal; that one then keeps the larger depth. Returns true if added.
        /// </summary>
        static bool addContact(List<TFContactGeom> contactGeoms, int first, TFContactGeom contact)
        {
            for (int i = first; i < contactGeoms.Count; i++)
            {
                TFContactGeom other = contactGeoms[i];
                if ((other.pos - contact.pos).sqrMagnitude < sameContactDistance * sameContactDistance &&
                    Vector3.Dot(other.normal, contact.normal) > sameContactNormalDot)
                {
                    if (contact.depth > other.depth)
                    {
                        other.depth = contact.depth;
                        contactGeoms[i] = other;
                    }
                    return false;
                }
            }
            contactGeoms.Add(contact);
            return true;
        }

        static bool isWheelEdgeContact(TFContactGeom contact)
        {
            return contact.side1 == wheelEdgeContact && contact.side2 >= wheelFirstSample;
        }

        static bool isFaceContact(TFContactGeom contact)
        {
            return contact.side2 == faceContact || (contact.side1 == wheelFaceContact && contact.side2 == 0);
        }

        static bool isEdgeContact(TFContactGeom contact)
        {
            return contact.side2 == edgeContact || isWheelEdgeContact(contact);
        }

        /// <summary>
        /// The contact's point on the mesh surface.
        /// </summary>
        static Vector3 meshPoint(TFContactGeom contact)
        {
            if (isWheelEdgeContact(contact))
            {
                return contact.pos;
            }
            return contact.pos - contact.normal * contact.depth;
        }

        /// <summary>
        /// Removes, from index first on, the edge contacts whose mesh point lies on or behind the
        /// plane of a face contact. Each triangle is tested alone, so where the body rests on one
        /// face, the shared edge of a coplanar or convex neighbour (or any edge below that face)
        /// would also report a contact with a slanted normal and push the body sideways; the face
        /// contact already holds the body there. Returns the number removed.
        /// </summary>
        static int removeInnerEdgeContacts(List<TFContactGeom> contactGeoms, int first)
        {
            int removed = 0;
            for (int i = contactGeoms.Count - 1; i >= first; i--)
            {
                if (!isEdgeContact(contactGeoms[i]))
                {
                    continue;
                }
                Vector3 edgePoint = meshPoint(contactGeoms[i]);
                for (int j = first; j < contactGeoms.Count; j++)
                {
                    TFContactGeom face = contactGeoms[j];
                    // the face plane is through its mesh point, facing away from the normal
                    if (isFaceContact(face) && Vector3.Dot(edgePoint - meshPoint(face), -face.normal) <= innerEdgeTolerance)
                    {
                        contactGeoms.RemoveAt(i);
                        removed++;
                        break;
                    }
                }
            }
            return removed;
        }

        /// <summary>
        /// Closest point of triangle (a, b, c) to p. onFace is true only when it lies strictly
        /// inside the triangle; on an edge or a vertex it is false.
        /// </summary>
        static Vector3 closestPointOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c, out bool onFace)
        {
            onFace = false;
            Vector3 ab = b - a;
            Vector3 ac = c - a;
            Vector3 ap = p - a;
            float d1 = Vector3.Dot(ab, ap);
            float d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f)
            {
                return a;
            }
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp);
            float d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3)
            {
                return b;
            }
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f)
            {
                return a + ab * (d1 / (d1 - d3));
            }
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp);
            float d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6)
            {
                return c;
            }
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f)
            {
                return a + ac * (d2 / (d2 - d6));
            }
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && (d4 - d3) >= 0f && (d5 - d6) >= 0f)
            {
                return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            }
            onFace = true;
            float denom = 1f / (va + vb + vc);
            return a + ab * (vb * denom) + ac * (vc * denom);
        }

        /// <summary>
        /// Sphere against one world-space triangle; numc is raised by the change in the number of
        /// contacts. Over the face the normal is the inner face normal and the depth is measured
        /// from the face plane, so a centre slightly behind the face is still pushed out to the
        /// outer side; near an edge or a vertex the normal runs from the centre to the closest
        /// point of the triangle. pos is the sphere's deepest point, as for TFPlaneCollider, and
        /// side1 the triangle index, as in ODE. A sphere wholly behind the face plane is left
        /// alone.
        /// </summary>
        public static void dCollideSTL(Vector3[] tri, int triIndex, TFSphereCollider sphere, List<TFContactGeom> contactGeoms, ref int numc)
        {
            Vector3 normal = Vector3.Cross(tri[1] - tri[0], tri[2] - tri[0]);
            float length = normal.magnitude;
            // degenerate triangle
            if (length < 1e-12f)
            {
                return;
            }
            normal /= length;
            Vector3 centre = sphere.transform.position;
            float radius = sphere.radius;
            float distance = Vector3.Dot(centre - tri[0], normal);
            if (distance >= radius || distance <= -radius)
            {
                return;
            }
            bool onFace;
            Vector3 closest = closestPointOnTriangle(centre, tri[0], tri[1], tri[2], out onFace);
            // A centre right above an edge or a vertex meets it at the face plane: that is a face
            // contact, else no face contact would drop the slanted edges of coplanar neighbours.
            if ((closest - (centre - normal * distance)).sqrMagnitude < sameContactDistance * sameContactDistance)
            {
                onFace = true;
            }
            TFContactGeom contact = new TFContactGeom();
            if (onFace)
            {
                contact.normal = -normal;
                contact.depth = radius - distance;
                contact.side2 = faceContact;
            }
            else
            {
                Vector3 toClosest = closest - centre;
                float dist = toClosest.magnitude;
                if (dist >= radius)
                {
                    return;
                }
                // A centre on the edge itself gives no direction, so the face normal is used.
                contact.normal = dist > 1e-6f ? toClosest / dist : -normal;
                contact.depth = radius - dist;
                contact.side2 = edgeContact;
            }
            contact.pos = centre + contact.normal * radius;
            contact.side1 = triIndex;
            if (addContact(contactGeoms, 0, contact))
            {
                numc++;
                numc -= removeInnerEdgeContacts(contactGeoms, 0);
            }
        }

        /// <summary>
        /// Wheel against one world-space triangle: the face through the wheel's CollideWithPlane,
        /// then each edge through CollideWithSegment unless collidedSegments already names it, in
        /// which case saving is raised instead. An edge is named by its two vertex ids, smaller id
        /// in the high half. Returns the change in the number of contacts: a segment contact that
        /// only replaces a shallower one is not counted, and edge contacts dropped for lying on a
        /// face (see removeInnerEdgeContacts) are taken off, even those of earlier triangles, so
        /// the sum over all triangles is the number of contacts made.
        /// </summary>
        public static int dCollideWTL(Vector3[] tri, ushort[] ids, List<uint> collidedSegments, TFWheelCollider wheel, List<TFContactGeom> contactGeoms, ref int saving)
        {
            Vector3 normal = Vector3.Cross(tri[1] - tri[0], tri[2] - tri[0]);
            // degenerate triangle
            if (normal.sqrMagnitude < 1e-24f)
            {
                return 0;
            }
            normal.Normalize();
            Plane plane = new Plane(normal, tri[0]);
            // A wheel wholly behind the face plane is left alone, as for spheres and boxes.
            if (plane.GetDistanceToPoint(wheel.transform.position) <= -(wheel.r + wheel.s))
            {
                return 0;
            }
            int first = contactGeoms.Count;
            // The plane keeps the outer normal, since the wheel measures depth behind it and its
            // inside() test needs the normal that matches the winding.
            wheel.CollideWithPlane(plane, contactGeoms, tri);
            // CollideWithPlane was written for the wheel as handler and gives the outer normal;
            // here the mesh handles the pair, so the normal is turned into the mesh.
            for (int i = first; i < contactGeoms.Count; i++)
            {
                TFContactGeom contact = contactGeoms[i];
                contact.normal = -contact.normal;
                contactGeoms[i] = contact;
            }
            // CollideWithSegment already points its normal from the ring toward the edge, that is
            // into the mesh.
            for (int k = 0; k < 3; k++)
            {
                int k1 = (k + 1) % 3;
                ushort a = ids[k];
                ushort b = ids[k1];
                uint segment = a < b ? ((uint)a << 16) | b : ((uint)b << 16) | a;
                if (collidedSegments.Contains(segment))
                {
                    saving++;
                    continue;
                }
                collidedSegments.Add(segment);
                wheel.CollideWithSegment(tri[k], tri[k1], contactGeoms);
            }
            if (contactGeoms.Count > first)
            {
                removeInnerEdgeContacts(contactGeoms, 0);
            }
            return contactGeoms.Count - first;
        }

        /// <summary>
        /// Box against triangles, one at a time. Each test is a separating-axis test in box space
        /// over the triangle normal, the three box axes and the nine box-axis x triangle-edge
        /// crosses. The box may only be pushed toward the triangle's outer side. The axis needing
        /// the least push gives the contacts: for the triangle normal the facing box face clipped to
        /// the triangle, for a box axis the triangle clipped to that box face, for an edge pair
        /// one contact between the two edges.
        /// </summary>
        public class TrimeshBoxColliderData
        {
            /// <summary>
            /// A box face must need less than this share of the push of the triangle normal to be
            /// chosen, and an edge pair less than edgeBias of that, so resting contacts do not flip
            /// between axes of nearly equal depth. The triangle normal is favoured strongly: a box
            /// lying almost flat on a face is then pushed along the face normal rather than along
            /// its own slightly tilted axis, which would make it slide.
            /// </summary>
            const float faceBias = 0.7f;
            const float edgeBias = 0.9f;
            /// <summary>
            /// Normals with more than this component along the outer normal would push the box
            /// through the triangle, so they are refused.
            /// </summary>
            const float sideTolerance = 1e-3f;
            const int maxContactsPerTriangle = 4;

            List<TFContactGeom> contactGeoms;
            int firstContact;
            Vector3 centre;
            Vector3[] axes = new Vector3[3];
            Vector3 half;

            // scratch, in box space
            Vector3[] p = new Vector3[3];
            List<Vector3> polygon = new List<Vector3>(8);
            List<Vector3> clipped = new List<Vector3>(8);
            List<float> depths = new List<float>(8);
            List<int> chosen = new List<int>(maxContactsPerTriangle);

            /// <summary>
            /// Takes the box pose, and the list position from which contacts for this box start, so
            /// duplicates are looked for across all triangles tested after it.
            /// </summary>
            public void SetupInitialContext(TFBoxCollider box, List<TFContactGeom> contactGeoms)
            {
                this.contactGeoms = contactGeoms;
                firstContact = contactGeoms.Count;
                centre = box.transform.position;
                // Corners are placed as TFPlaneCollider.CollideWithBox does, size times the
                // matrix columns, so a scale left on the transform is applied.
                Matrix4x4 boxToWorld = box.transform.localToWorldMatrix;
                for (int i = 0; i < 3; i++)
                {
                    Vector3 column = boxToWorld.GetColumn3(i);
                    float length = column.magnitude;
                    axes[i] = column / length;
                    half[i] = 0.5f * box.size[i] * length;
                }
            }

            /// <summary>
            /// Tests one world-space triangle and returns the change in the number of contacts (edge
            /// contacts of earlier triangles dropped for lying on a face, see
            /// removeInnerEdgeContacts, are taken off, so the sum over all triangles is the number
            /// of contacts made); numc is the count made so far, and nothing is added once it
            /// reaches TFCollision.NUMC_MASK. pos is on the box, side1 the triangle index.
            /// </summary>
            public int TestCollisionForSingleTriangle(int numc, int triIndex, Vector3[] tri)
            {
                if (numc >= TFCollision.NUMC_MASK)
                {
                    return 0;
                }
                for (int k = 0; k < 3; k++)
                {
                    Vector3 d = tri[k] - centre;
                    p[k] = new Vector3(Vector3.Dot(d, axes[0]), Vector3.Dot(d, axes[1]), Vector3.Dot(d, axes[2]));
                }
                Vector3 n = Vector3.Cross(p[1] - p[0], p[2] - p[0]);
                float length = n.magnitude;
                // degenerate triangle
                if (length < 1e-12f)
                {
                    return 0;
                }
                n /= length;

                // Triangle normal, one-sided: the box can only leave toward the outer side. A box
                // wholly behind the face plane is left alone.
                float radius = boxRadius(n);
                float planeOffset = Vector3.Dot(p[0], n);
                float bestDepth = radius + planeOffset;
                if (bestDepth <= 0f || bestDepth >= 2f * radius)
                {
                    return 0;
                }
                Vector3 bestNormal = -n;
                float bestScore = bestDepth;
                int bestBoxAxis = -1;
                int bestTriEdge = -1;

                // box faces
                for (int i = 0; i < 3; i++)
                {
                    Vector3 axis = Vector3.zero;
                    axis[i] = 1f;
                    float depth;
                    Vector3 normal;
                    if (!testAxis(axis, half[i], n, out depth, out normal))
                    {
                        return 0;
                    }
                    if (depth / faceBias < bestScore)
                    {
                        bestScore = depth / faceBias;
                        bestDepth = depth;
                        bestNormal = normal;
                        bestBoxAxis = i;
                    }
                }

                // box edges against triangle edges
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        Vector3 edge = p[(j + 1) % 3] - p[j];
                        Vector3 boxAxis = Vector3.zero;
                        boxAxis[i] = 1f;
                        Vector3 axis = Vector3.Cross(boxAxis, edge);
                        float axisLength = axis.magnitude;
                        // parallel edges give no axis of their own
                        if (axisLength < 1e-5f * edge.magnitude)
                        {
                            continue;
                        }
                        axis /= axisLength;
                        float depth;
                        Vector3 normal;
                        if (!testAxis(axis, boxRadius(axis), n, out depth, out normal))
                        {
                            return 0;
                        }
                        if (depth / (faceBias * edgeBias) < bestScore)
                        {
                            bestScore = depth / (faceBias * edgeBias);
                            bestDepth = depth;
                            bestNormal = normal;
                            bestBoxAxis = i;
                            bestTriEdge = j;
                        }
                    }
                }

                int added = 0;
                if (bestTriEdge >= 0)
                {
                    added = edgePairContact(triIndex, bestBoxAxis, bestTriEdge, bestNormal, bestDepth);
                }
                else if (bestBoxAxis >= 0)
                {
                    added = boxFaceContacts(triIndex, bestBoxAxis, bestNormal);
                }
                else
                {
                    added = triangleFaceContacts(triIndex, n, planeOffset);
                }
                if (added > 0)
                {
                    added -= removeInnerEdgeContacts(contactGeoms, firstContact);
                }
                return added;
            }

            /// <summary>
            /// Half the box's extent along a unit box-space axis.
            /// </summary>
            float boxRadius(Vector3 axis)
            {
                return half.x * Mathf.Abs(axis.x) + half.y * Mathf.Abs(axis.y) + half.z * Mathf.Abs(axis.z);
            }

            /// <summary>
            /// Overlap of the box, of the given radius about the origin, and the triangle along a
            /// unit axis. False when the axis separates them. Otherwise depth is the push the box
            /// needs along -normal, with normal the allowed sign of axis that needs the least.
            /// </summary>
            bool testAxis(Vector3 axis, float radius, Vector3 n, out float depth, out Vector3 normal)
            {
                float t0 = Vector3.Dot(p[0], axis);
                float t1 = Vector3.Dot(p[1], axis);
                float t2 = Vector3.Dot(p[2], axis);
                float tMin = Mathf.Min(t0, t1, t2);
                float tMax = Mathf.Max(t0, t1, t2);
                // normal +axis: the box leaves along -axis; normal -axis: along +axis
                float depthPositive = radius - tMin;
                float depthNegative = radius + tMax;
                if (depthPositive <= 0f || depthNegative <= 0f)
                {
                    depth = 0f;
                    normal = Vector3.zero;
                    return false;
                }
                float side = Vector3.Dot(axis, n);
                bool positiveAllowed = side <= sideTolerance;
                bool negativeAllowed = -side <= sideTolerance;
                if (positiveAllowed && (!negativeAllowed || depthPositive <= depthNegative))
                {
                    depth = depthPositive;
                    normal = axis;
                }
                else
                {
                    depth = depthNegative;
                    normal = -axis;
                }
                return true;
            }

            /// <summary>
            /// Triangle normal chosen: the box face turned most toward the triangle is clipped to the
            /// triangle's prism; its points behind the face plane are the contacts, on the box.
            /// </summary>
            int triangleFaceContacts(int triIndex, Vector3 n, float planeOffset)
            {
                int a = 0;
                for (int i = 1; i < 3; i++)
                {
                    if (Mathf.Abs(n[i]) > Mathf.Abs(n[a]))
                    {
                        a = i;
                    }
                }
                int b = (a + 1) % 3;
                int c = (a + 2) % 3;
                float s = n[a] > 0f ? -1f : 1f;
                polygon.Clear();
                for (int k = 0; k < 4; k++)
                {
                    Vector3 corner = Vector3.zero;
                    corner[a] = s * half[a];
                    // corners in order round the face: (+,+), (+,-), (-,-), (-,+)
                    corner[b] = (k < 2 ? 1f : -1f) * half[b];
                    corner[c] = (k == 0 || k == 3 ? 1f : -1f) * half[c];
                    polygon.Add(corner);
                }
                // With the winding matching n, Cross(n, edge) points into the triangle.
                for (int k = 0; k < 3 && polygon.Count > 0; k++)
                {
                    Vector3 inward = Vector3.Cross(n, p[(k + 1) % 3] - p[k]);
                    clip(inward, Vector3.Dot(inward, p[k]));
                }
                depths.Clear();
                for (int k = 0; k < polygon.Count; k++)
                {
                    depths.Add(planeOffset - Vector3.Dot(polygon[k], n));
                }
                return addContacts(triIndex, -n, faceContact, false);
            }

            /// <summary>
            /// Box face chosen: the triangle is clipped to that face's slab; its points inside the
            /// face give the contacts, moved out onto the face.
            /// </summary>
            int boxFaceContacts(int triIndex, int a, Vector3 normal)
            {
                int b = (a + 1) % 3;
                int c = (a + 2) % 3;
                float s = normal[a];
                polygon.Clear();
                polygon.Add(p[0]);
                polygon.Add(p[1]);
                polygon.Add(p[2]);
                for (int k = 0; k < 2 && polygon.Count > 0; k++)
                {
                    int axis = k == 0 ? b : c;
                    Vector3 direction = Vector3.zero;
                    direction[axis] = 1f;
                    clip(direction, -half[axis]);
                    if (polygon.Count > 0)
                    {
                        clip(-direction, -half[axis]);
                    }
                }
                depths.Clear();
                for (int k = 0; k < polygon.Count; k++)
                {
                    depths.Add(half[a] - s * polygon[k][a]);
                }
                return addContacts(triIndex, normal, edgeContact, true);
            }

            /// <summary>
            /// Edge pair chosen: one contact on the box edge along axis i that lies furthest toward
            /// the triangle, at its closest point to triangle edge j.
            /// </summary>
            int edgePairContact(int triIndex, int i, int j, Vector3 normal, float depth)
            {
                Vector3 edgeStart = Vector3.zero;
                for (int k = 0; k < 3; k++)
                {
                    if (k != i)
                    {
                        edgeStart[k] = (normal[k] >= 0f ? 1f : -1f) * half[k];
                    }
                }
                Vector3 edgeEnd = edgeStart;
                edgeStart[i] = -half[i];
                edgeEnd[i] = half[i];
                Vector3 onBox, onTriangle;
                closestPointsOfSegments(edgeStart, edgeEnd, p[j], p[(j + 1) % 3], out onBox, out onTriangle);
                polygon.Clear();
                polygon.Add(onBox);
                depths.Clear();
                depths.Add(depth);
                return addContacts(triIndex, normal, edgeContact, false);
            }

            /// <summary>
            /// Keeps the part of polygon where Dot(direction, x) >= offset (Sutherland-Hodgman).
            /// </summary>
            void clip(Vector3 direction, float offset)
            {
                clipped.Clear();
                int count = polygon.Count;
                for (int k = 0; k < count; k++)
                {
                    Vector3 from = polygon[k];
                    Vector3 to = polygon[(k + 1) % count];
                    float dFrom = Vector3.Dot(direction, from) - offset;
                    float dTo = Vector3.Dot(direction, to) - offset;
                    if (dFrom >= 0f)
                    {
                        clipped.Add(from);
                    }
                    if ((dFrom >= 0f) != (dTo >= 0f))
                    {
                        clipped.Add(from + (to - from) * (dFrom / (dFrom - dTo)));
                    }
                }
                List<Vector3> swap = polygon;
                polygon = clipped;
                clipped = swap;
            }

            /// <summary>
            /// Adds the polygon points with positive depth as world-space contacts of the given
            /// kind, at most maxContactsPerTriangle of them: the deepest, then each time the point
            /// furthest from those already taken. Points on the mesh are moved out onto the box by
            /// their depth.
            /// </summary>
            int addContacts(int triIndex, Vector3 normal, int kind, bool onMesh)
            {
                chosen.Clear();
                int deepest = -1;
                for (int k = 0; k < polygon.Count; k++)
                {
                    if (depths[k] > 0f && (deepest < 0 || depths[k] > depths[deepest]))
                    {
                        deepest = k;
                    }
                }
                if (deepest < 0)
                {
                    return 0;
                }
                chosen.Add(deepest);
                while (chosen.Count < maxContactsPerTriangle)
                {
                    int furthest = -1;
                    float furthestDistance = 0f;
                    for (int k = 0; k < polygon.Count; k++)
                    {
                        if (depths[k] <= 0f || chosen.Contains(k))
                        {
                            continue;
                        }
                        float distance = float.MaxValue;
                        for (int m = 0; m < chosen.Count; m++)
                        {
                            distance = Mathf.Min(distance, (polygon[k] - polygon[chosen[m]]).sqrMagnitude);
                        }
                        if (furthest < 0 || distance > furthestDistance)
                        {
                            furthest = k;
                            furthestDistance = distance;
                        }
                    }
                    if (furthest < 0)
                    {
                        break;
                    }
                    chosen.Add(furthest);
                }
                Vector3 worldNormal = toWorldVector(normal);
                int added = 0;
                for (int m = 0; m < chosen.Count; m++)
                {
                    Vector3 point = polygon[chosen[m]];
                    if (onMesh)
                    {
                        point += normal * depths[chosen[m]];
                    }
                    TFContactGeom contact = new TFContactGeom();
                    contact.pos = centre + toWorldVector(point);
                    contact.normal = worldNormal;
                    contact.depth = depths[chosen[m]];
                    contact.side1 = triIndex;
                    contact.side2 = kind;
                    if (addContact(contactGeoms, firstContact, contact))
                    {
                        added++;
                    }
                }
                return added;
            }

            Vector3 toWorldVector(Vector3 v)
            {
                return axes[0] * v.x + axes[1] * v.y + axes[2] * v.z;
            }

            /// <summary>
            /// Closest points of segments p1-q1 and p2-q2 (both of non-zero length here).
            /// </summary>
            static void closestPointsOfSegments(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
            {
                Vector3 d1 = q1 - p1;
                Vector3 d2 = q2 - p2;
                Vector3 r = p1 - p2;
                float a = Vector3.Dot(d1, d1);
                float e = Vector3.Dot(d2, d2);
                float f = Vector3.Dot(d2, r);
                float c = Vector3.Dot(d1, r);
                float b = Vector3.Dot(d1, d2);
                float denom = a * e - b * b;
                // parallel segments: any s will do, take the start
                float s = denom > 1e-12f ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                float t = (b * s + f) / e;
                if (t < 0f)
                {
                    t = 0f;
                    s = Mathf.Clamp01(-c / a);
                }
                else if (t > 1f)
                {
                    t = 1f;
                    s = Mathf.Clamp01((b - c) / a);
                }
                c1 = p1 + d1 * s;
                c2 = p2 + d2 * t;
            }
        }

        public override bool CanHandleCollision(TFCollider other)
        {
            return canHandleCollisionSwitch.Switch(other);
        }
        public override int Collide(TFCollider other, List<TFContactGeom> contactGeoms)
        {
            return collideSwitch.Switch(this, other, contactGeoms);
        }
    }
}
