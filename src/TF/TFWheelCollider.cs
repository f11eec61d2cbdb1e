/*
 * A torus-shaped collider: r is the radius of the ring's centre circle and s the radius of the
 * tube, lying in the local XY plane with its axis along local forward. Plane contacts are computed
 * against the torus shape. Collisions with spheres, wheels, boxes and rays use a bounding sphere
 * of radius r + s, built from two hidden static TFSphereCollider helpers that are moved and
 * resized before each test. The first wheel's Awake creates these helpers and the static
 * type-dispatch tables used by CanHandleCollision and Collide, and GenerateMesh builds a matching
 * torus mesh.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TF
{
    // http://www.gamedev.net/topic/633954-torus-mesh-generation/view-all
    public class TFWheelCollider : TFCollider
    {
        // below this a segment is too short to normalize (Vector3.Normalize gives zero)
        const float fEPSILON = 1e-05f;
        public float r = 0.5f;             // large radius
        public float s = 0.1f;               // small radius
        public bool generateMesh = true;    // should the gameObject add a mesh component with a procedural torus mesh ?

        /// <summary>
        /// Shared by every wheel. The approximate collide methods overwrite their position and
        /// radius on each call, so a test depends only on its own arguments, and calls must not
        /// overlap.
        /// </summary>
        static TFSphereCollider sphereColliderA = null;
        static TFSphereCollider sphereColliderB = null;

        /// <summary>
        /// Built once, in the first Awake, and shared by all wheels together with collideSwitch.
        /// </summary>
        private static TFCollider.CanHandleCollisionSwitch canHandleCollisionSwitch;
        public override void InitAfterResetScales()
        {
            base.InitAfterResetScales();
        
            // compute mass if behaviour is present
            var tfMassBehaviour = gameObject.GetComponent<TFMassBehaviour>();
            // Mass comes from the torus radii: value is a density or a total mass depending on
            // computeMode; any other mode leaves the mass untouched.
            if (tfMassBehaviour != null)
            {
                if (tfMassBehaviour.computeMode == TFMassBehaviour.ComputeMode.ValueIsDensity)
                    tfMassBehaviour.mass.SetTorus(tfMassBehaviour.value, 2, r, s);
                else if (tfMassBehaviour.computeMode == TFMassBehaviour.ComputeMode.ValueIsFinalMass)
                    tfMassBehaviour.mass.SetTorusTotal(tfMassBehaviour.value, 2, r, s);
            }

            // generate a mesh for the torus
            if (generateMesh) GenerateMesh(40, 20, null);

            // A Unity SphereCollider on the object is resized to r + s, the same bounding sphere
            // the approximate tests use. Before this, the torus mesh is built with 40 ring and 20
            // tube segments and is not saved as an asset.
            SphereCollider sphereCollider = gameObject.GetComponent<SphereCollider>();
            if (sphereCollider != null)
                // correct sphere collider radius to handle collisions with it either
                sphereCollider.radius = r + s;

        }

        public override void Awake()
        {
            base.Awake();

            // The helpers are created once and parented under the engine object, which must
            // already exist. Both the Unity and TF sphere components are disabled, since they
            // serve only as geometry for the approximate tests.
            if (sphereColliderA == null)
            {
                {
                    GameObject gameObject = new GameObject("WheelHelperA");
                    gameObject.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
                    gameObject.transform.parent = TFEngine.Instance.transform;
                    SphereCollider sphereCollider = gameObject.AddComponent<SphereCollider>();
                    sphereCollider.enabled = false;
                    sphereColliderA = gameObject.AddComponent<TFSphereCollider>();
                    sphereColliderA.enabled = false;
                }

                {
                    GameObject gameObject = new GameObject("WheelHelperB");
                    gameObject.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
                    gameObject.transform.parent = TFEngine.Instance.transform;
                    SphereCollider sphereCollider = gameObject.AddComponent<SphereCollider>();
                    sphereCollider.enabled = false;
                    sphereColliderB = gameObject.AddComponent<TFSphereCollider>();
                    sphereColliderB.enabled = false;
                }
            }

            // Both dispatch tables are filled together in the first wheel's Awake.
            if (canHandleCollisionSwitch == null)
            {
                canHandleCollisionSwitch = new TFCollider.CanHandleCollisionSwitch();
                // Register
                canHandleCollisionSwitch.Case<TFPlaneCollider>(delegate(TFCollider other) { return true; });
                canHandleCollisionSwitch.Case<TFSphereCollider>(delegate(TFCollider other) { return true; });
                canHandleCollisionSwitch.Case<TFWheelCollider>(delegate(TFCollider other) { return true; });
                canHandleCollisionSwitch.Case<TFBoxCollider>(delegate(TFCollider other) { return true; });
                canHandleCollisionSwitch.Case<TFRayCollider>(delegate(TFCollider other) { return true; });
                // Default
                canHandleCollisionSwitch.Default(false);

                collideSwitch = new CollideSwitch();

                // Register 
                collideSwitch.Case<TFPlaneCollider>(delegate(TFCollider a, TFCollider b, List<TFContactGeom> contactGeoms)
                {
                    // A null triangle skips the containment test, so the plane is treated as
                    // unbounded.
                    return ((TFWheelCollider)a).CollideWithPlane(((TFPlaneCollider)b).GetPlane(), contactGeoms, null);
                });
                
                collideSwitch.Case<TFSphereCollider>(delegate(TFCollider a, TFCollider b, List<TFContactGeom> contactGeoms)
                {
                    return TFWheelCollider.FakeCollideWheelSphere((TFWheelCollider)a, (TFSphereCollider)b, contactGeoms);
                });

                collideSwitch.Case<TFWheelCollider>(delegate(TFCollider a, TFCollider b, List<TFContactGeom> contactGeoms)
                {
                    return TFWheelCollider.FakeCollideWheelWheel((TFWheelCollider)a, (TFWheelCollider)b, contactGeoms);
                });

                collideSwitch.Case<TFBoxCollider>(delegate(TFCollider a, TFCollider b, List<TFContactGeom> contactGeoms)
                {
                    return TFWheelCollider.FakeCollideWheelBox((TFWheelCollider)a, (TFBoxCollider)b, contactGeoms);
                });

                collideSwitch.Case<TFRayCollider>(delegate(TFCollider a, TFCollider b, List<TFContactGeom> contactGeoms)
                {
                    return TFWheelCollider.FakeCollideWheelRay((TFWheelCollider)a, (TFRayCollider)b, contactGeoms);
                });

                // Collider types without a registered case yield zero contacts.
                collideSwitch.Default(0);
            }
        }

        

        private int CollideWithRay(TFRayCollider b, List<TFContactGeom> contactGeoms)
        {
            // The ray is treated as a segment from the ray object's position along its forward
            // axis for length units.
            return CollideWithSegment(
                b.transform.position,
                b.transform.position + b.transform.forward * b.length,
                contactGeoms);
        }

        static private int FakeCollideWheelSphere(TFWheelCollider a, TFSphereCollider b, List<TFContactGeom> contactGeoms)
        {
            // Sphere approximation: the helper is centred on the wheel with radius r + s, so the
            // test ignores the hole and the flatness of the torus.
            sphereColliderA.transform.position = a.transform.position;
            sphereColliderA.radius = a.r + a.s;
            return sphereColliderA.CollideWithSphere(b, contactGeoms);
        }

        static private int FakeCollideWheelRay(TFWheelCollider a, TFRayCollider b, List<TFContactGeom> contactGeoms)
        {
            sphereColliderA.transform.position = a.transform.position;
            sphereColliderA.radius = a.r + a.s;
            return sphereColliderA.CollideWithRay(b, contactGeoms);
        }

        static private int FakeCollideWheelWheel(TFWheelCollider a, TFWheelCollider b, List<TFContactGeom> contactGeoms)
        {
            // Uses both helpers so that each wheel gets its own bounding sphere.
            sphereColliderA.transform.position = a.transform.position;
            sphereColliderA.radius = a.r + a.s;
            sphereColliderB.transform.position = b.transform.position;
            sphereColliderB.radius = b.r + b.s;
            return sphereColliderA.CollideWithSphere(sphereColliderB, contactGeoms);
        }

        static private int FakeCollideWheelBox(TFWheelCollider a, TFBoxCollider b, List<TFContactGeom> contactGeoms)
        {
            sphereColliderA.transform.position = a.transform.position;
            sphereColliderA.radius = a.r + a.s;
            return TFSphereCollider.dCollideSphereBox(sphereColliderA, b, contactGeoms);
        }



        public override bool CanHandleCollision(TFCollider other)
        {
            // True only for the five registered collider types; any other type falls to the
            // default false.
            return canHandleCollisionSwitch.Switch(other);
        }

        private static TFCollider.CollideSwitch collideSwitch;
        public override int Collide(TFCollider other, List<TFContactGeom> contactGeoms)
        {
            // Dispatches on the runtime type of other; this wheel is always passed as the first
            // collider.
            return collideSwitch.Switch(this, other, contactGeoms);
        }


        // http://www.gamedev.net/page/resources/_/technical/game-programming/intersection-of-a-line-and-a-plane-r3057
        public static bool findIntersectionPlaneRay(Ray ray, Plane plane, ref Vector3 pos)
        {
            // Unity's Plane satisfies dot(normal, p) + distance = 0, so the ray parameter is
            // (-distance - dot(normal, origin)) / dot(normal, direction). A ray parallel to the
            // plane, or one whose hit lies behind its origin, returns false and leaves pos
            // untouched. Example: the plane y = 0 with normal up, origin (0, 2, 0) and direction
            // down give denominator -1, dist 2 and pos (0, 0, 0).
            var denominator = Vector3.Dot(plane.normal, ray.direction);
            if (denominator == 0.0f) return false;
            var dist = (-plane.distance - Vector3.Dot(plane.normal, ray.origin)) / denominator;
            if (dist < 0.0f) return false;
            pos = ray.origin + dist * ray.direction;
            return true;
        }
        
        private bool inside(Vector3[] triangle, Vector3 normal, Vector3 p)
        {
            {
                // Each edge plane's normal is cross(normal, edge), which points inward when the
                // vertices wind counterclockwise as seen from normal. The point must lie on the
                // inward side of all three edge planes, so points on an edge count as inside; its
                // offset along normal does not matter.
                Plane AB = new Plane(Vector3.Cross(normal, triangle[1] - triangle[0]).normalized, triangle[0]);
                if (AB.GetDistanceToPoint(p) < 0.0f) return false;

                Plane BC = new Plane(Vector3.Cross(normal, triangle[2] - triangle[1]).normalized, triangle[1]);
                if (BC.GetDistanceToPoint(p) < 0.0f) return false;

                Plane CA = new Plane(Vector3.Cross(normal, triangle[0] - triangle[2]).normalized, triangle[2]);
                if (CA.GetDistanceToPoint(p) < 0.0f) return false;
            }

            return true;
        }

        private float lineToPointDistance(Vector3 segA, Vector3 segB, Vector3 pointC, bool isSegment)
        {
            // For a segment, a point beyond either end gets the distance to that endpoint,
            // detected by the sign of the dot product. Otherwise the result is the perpendicular
            // distance to the infinite line: the parallelogram area |AB × AC| divided by the base
            // |AB|. Example: A (0,0,0) and B (2,0,0) with C (1,1,0) give 2/2 = 1; C (3,1,0) lies
            // past B and gives √2.
            if(isSegment)
                if (Vector3.Dot(segB - segA, pointC - segA) < 0)
                    return (pointC - segA).magnitude;
                else if (Vector3.Dot(segA - segB, pointC - segB) < 0)
                    return (pointC - segB).magnitude;

            return Mathf.Abs(Vector3.Cross(segB - segA, pointC - segA).magnitude / (segB - segA).magnitude);
        }

        internal static List<uint> s_collidedSegments = new List<uint>();

        internal int CollideWithSegment(Vector3 segAW, Vector3 segBW, List<TFContactGeom> contactGeoms)
        {
            // Seems to work well in torus but maybe a bit too expensive ... (thinking about other colliders...)
            Vector3 segW = segBW - segAW;
            
            // Early reject: a segment farther from the wheel centre than the bounding radius r + s
            // cannot reach the torus.
            if (lineToPointDistance(segAW, segBW, transform.position, true) < r + s)
            {
                // Sampling runs in local space, where the centre circle is simply radius r in the
                // XY plane; distances found there are compared with r and s directly.
                var segALocal = transform.InverseTransformPoint(segAW);
                var segBLocal = transform.InverseTransformPoint(segBW);
                
                Vector3 pointOnTorusClosestToSegment = new Vector3();
                int iBestIndex = 0;
                float minDist = float.MaxValue;
                // Samples are numbered from 1000 upward; the best one's number becomes side2 and
                // identifies the sample when contacts are merged.
                int index = 1000;
                // Reduce precision with perimeter ratio ?
                for (float angle = 0.0f; angle < 2.0f * Mathf.PI; angle += (Mathf.PI / 50.0f))
                {
                    // Walks the centre circle in steps of π/50 and keeps the sample nearest the
                    // segment; the tube surface lies s away from that sample.
                    Vector3 pointOnInnerCircle = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0.0f) * r;

                    var distMin = lineToPointDistance(segALocal, segBLocal, pointOnInnerCircle, true);

                    if (distMin < minDist)
                    {
                        minDist = distMin;
                        pointOnTorusClosestToSegment = pointOnInnerCircle;
                        iBestIndex = index;
                    }
                    index++;
                }


                // The segment reaches into the tube when its distance to the nearest centre-circle
                // sample is below s.
                if (minDist < s)
                {
                    var contactGeom = default(TFContactGeom);
                    Vector3 worldPointOnTorusClosestToSegment = transform.TransformPoint(pointOnTorusClosestToSegment);
                    if(TFEngine.Instance.drawPhysics) worldPointOnTorusClosestToSegment.Draw(0.1f, Color.black);

                    segW = segBW - segAW;
                    var segWNorm = segW.normalized;
                    // The contact point is the world-space sample projected onto the infinite line
                    // through the segment.
                    contactGeom.pos = segWNorm * Vector3.Dot(worldPointOnTorusClosestToSegment - segAW, segWNorm) + segAW;

                    // prevent segment point collision
                    if ((contactGeom.pos - this.transform.position).magnitude > r)
                    {
                        
                        // Contact points within r of the wheel centre, the ring's hole region,
                        // were dropped by the check just above. The normal points from the
                        // centre-circle sample toward the contact point, and the depth is how far
                        // inside the tube the segment reaches. Example: s 0.1 and minDist 0.04
                        // give a depth of 0.06.
                        segW = contactGeom.pos - worldPointOnTorusClosestToSegment;
                        contactGeom.normal = segW.normalized;
                        contactGeom.depth = s - minDist;
                        contactGeom.side1 = 11;
                        contactGeom.side2 = iBestIndex;

                        // A contact from the same sample already in the list is replaced only when
                        // the new one is deeper; either way the method reports one contact.
                        var i = contactGeoms.Count - 1;
                        for (; i >= 0; --i)
                        {
                            if (contactGeoms[i].side2 == iBestIndex)
                                break;
                        }

                        if (0 <= i)
                        {
                            // keep contactGeom if larger depth
                            if (contactGeom.depth > contactGeoms[i].depth)
                                contactGeoms[i] = contactGeom;
                        }
                        else
                        {
                            contactGeoms.Add(contactGeom);
                            if (TFEngine.Instance.drawPhysics) Debug.DrawLine(segAW, segBW, Color.white);
                        }

                        return 1;
                    }
                }
            }

            return 0;
        }


        internal int CollideWithPlane(Plane plane, List<TFContactGeom> contactGeoms, Vector3[] triangle)
        {
            // two end points of the segment
            Vector3 pos = transform.position - transform.forward * s;
            // The back and front points, the centre minus and plus forward·s, lie on the wheel
            // axis; projecting both onto the plane gives the axis direction within the plane.
            Vector3 posA = pos, posB = pos;
            Vector3 dirBackToFront = transform.position + transform.forward * s;
            Vector3 posD = dirBackToFront;

            // expand plane at origin for correct projection
            plane.distance -= s;
            // segment ends projected onto the plane along its normal, from either side of it
            posB = posA - plane.normal * plane.GetDistanceToPoint(posA);
            // Because distance was lowered by s, this plane sits s along its normal from the
            // original. Testing centre-circle points against it is therefore the same as testing
            // the tube surface against the original plane.
            posD = dirBackToFront - plane.normal * plane.GetDistanceToPoint(dirBackToFront);
            // the resulting projection 
            Vector3 posAB = posB - posD;

            // if null seg -> use transform right dir (good fix)
            if (posAB.magnitude < fEPSILON)
            {
                // When the axis is perpendicular to the plane, both ends project to the same
                // point, so the wheel's right axis is used instead.
                Vector3 right = transform.position + transform.right * s;
                posD = right - plane.normal * plane.GetDistanceToPoint(right);
                posAB = posB - posD;
            }

            // now we cross product the plane normal with wheel normal to obtain a perpendicular vector that has both length and perpendicularity properties
            posAB = Vector3.Cross(Vector3.Cross(plane.normal, posAB), transform.forward);
            posAB.Normalize();
            posAB *= r;        // and we multiply by r
            
            int count = 0; // return value
            // At most three contacts: the centre, then the two rim points at ±posAB. Example: a
            // wheel centred at height h above the floor y = 0 gives depth s - h + r for its lowest
            // rim point, so it touches when h < r + s.
            for (int iPos = 0; iPos < 3; ++iPos)
            {
                Vector3 point = transform.position;
                // iPos to corresponds to the middle of seg, one of its extremity (-seg) or the other (+seg)
                switch (iPos)
                {
                    case 1: point += posAB; break;
                    case 2: point -= posAB; break;
                }

                // take point in plane space
                float distToPoint = -plane.GetDistanceToPoint(point);

                // if the point is in or behind the plane, get a contact
                if (distToPoint > 0.0f) 
                {
                    // check if the point is inside (or intersecting with) the triangle
                    if (triangle == null || inside(triangle, plane.normal, point))
                    {
                        var contactGeom = default(TFContactGeom);
                        contactGeom.depth = distToPoint;
                        // The contact is placed s beyond the centre-circle point against the
                        // normal, on the tube surface.
                        contactGeom.pos = point - (plane.normal * s);
                        contactGeom.side1 = 10;
                        contactGeom.normal = plane.normal;
                        contactGeoms.Add(contactGeom);

                        count++;
                    }
                }
            }
            return count;
        }

        public void GenerateMesh(int nR, int nS, ITFUtilsEditor utilsEditor)
        {
            // Reuses an existing MeshFilter or adds one; the new mesh replaces whatever mesh it
            // held.
            MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();
            if (meshFilter == null)
            {
                meshFilter = gameObject.AddComponent<MeshFilter>();
            }
            List<Vector3> vertices = new List<Vector3>();
            List<int> indices = new List<int>();

            // The tube's cross-section is spanned by the radial direction on the large circle and
            // the local forward axis, both scaled to s.
            Vector3 orthoDirSmall = Vector3.forward * s;

            for (int i = 0; i < nR; i++)
            {
                float angle01 = 2 * Mathf.PI * i / nR;
                Vector3 posOnLargeCircle = new Vector3(r * Mathf.Cos(angle01), r * Mathf.Sin(angle01), 0.0f);

                Vector3 dirSmall = posOnLargeCircle.normalized * s;

                // Ring i's vertices start at i·nS, and the next ring's index wraps to 0 after the
                // last ring, which closes the torus. Example: nR 40 and nS 20 give 800 vertices
                // and 1600 triangles.
                int startA = i * nS;
                int startB = ((i + 1) % nR) * nS;

                for (int j = 0; j < nS; j++)
                {
                    float angle02 = 2 * Mathf.PI * j / nS;
                    var vert = posOnLargeCircle + dirSmall * Mathf.Cos(angle02) + orthoDirSmall * Mathf.Sin(angle02);
                    vertices.Add(vert);

                    // Each (i, j) emits two triangles joining ring i and ring i+1 between tube
                    // steps j and j+1, with j wrapping as well; their winding order decides which
                    // side faces outward.
                    indices.Add(startA + j);
                    indices.Add(startB + ((j + 1) % nS));
                    indices.Add(startA + ((j + 1) % nS));
                    indices.Add(startB + ((j + 1) % nS));
                    indices.Add(startA + j);
                    indices.Add(startB + j);
                }
            }

            var mesh = new Mesh();
            mesh.vertices = vertices.ToArray();
            mesh.triangles = indices.ToArray();
            // Normals are derived from the generated triangles.
            mesh.RecalculateNormals();

            // The asset is written only when an editor helper is passed; InitAfterResetScales
            // passes null.
            if (utilsEditor != null)
                utilsEditor.CreateAsset(mesh, "assets/TheForce/drawstuff/meshes/torus.asset");

            meshFilter.mesh = mesh;
        }
    }
} // namespace TF
