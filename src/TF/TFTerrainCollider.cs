/*
 * Collides a heightmap terrain with box, sphere and wheel colliders. It finds the grid cells under
 * the other collider's bounds, splits each cell into two triangles and hands them to the
 * triangle-mesh routines, adding up the contacts they return. Awake builds two static lookup
 * tables, shared by every terrain collider, and CanHandleCollision and Collide use them to pick a
 * routine by the other collider's type. Any other type gets false and 0 contacts. Every routine
 * first checks whether the bounds' centre lies below the terrain and, if so, reports one contact
 * without testing triangles.
 */
using UnityEngine;
using System.Collections.Generic;
namespace TF
{
    public class TFTerrainCollider : TFCollider
    {
        public TFTerrainData terrainData;
        /// <summary>
        /// These are built in the first Awake of any terrain collider and reused afterwards,
        /// because of the null check.
        /// </summary>
        static CanHandleCollisionSwitch canHandleCollisionSwitch;
        static CollideSwitch collideSwitch;
        internal Vector3 worldScale = Vector3.one;
        public override void InitAfterResetScales()
        {
            base.InitAfterResetScales();
            // An error is logged when HasScale reports a scale on this terrain at a 1e-6
            // tolerance.
            if(worldScale.HasScale(1e-6f))
            {
                Debug.LogError("Terrain Has Scale");
            }
        }
        /// <summary>
        /// These are scratch buffers on the instance. getTwoTriangles overwrites them for each
        /// cell, and the triangle routines read them only while that cell is being tested.
        /// </summary>
        Vector3[] dvl = new Vector3[3];
        Vector3[] dvr = new Vector3[3];
        ushort[] idl = new ushort[3];
        ushort[] idr = new ushort[3];

        public override void Awake()
        {
            base.Awake();
            if (canHandleCollisionSwitch == null)
            {
                canHandleCollisionSwitch = new CanHandleCollisionSwitch()
                    .Case<TFBoxCollider>((other) => { return true; })
                    .Case<TFSphereCollider>((other) => { return true; })
                    .Case<TFWheelCollider>((other) => { return true; })
                    .Default(false);
                collideSwitch = new CollideSwitch()
                    .Case<TFBoxCollider>((a, b, contactGeoms) => { return dCollideTerrainBox((TFTerrainCollider)a, (TFBoxCollider)b, contactGeoms); })
                    .Case<TFSphereCollider>((a, b, contactGeoms) => { return dCollideTerrainSphere((TFTerrainCollider)a, (TFSphereCollider)b, contactGeoms); })
                    .Case<TFWheelCollider>((a, b, contactGeoms) => { return dCollideTerrainWheel((TFTerrainCollider)a, (TFWheelCollider)b, contactGeoms); })
                    .Default(0);
            }
        }
        /// <summary>
        /// The low 8 bits of x go in the high byte and the low 8 bits of z in the low byte. For
        /// example, x=3, z=5 gives 0x0305 = 773, and x=259 gives the same id as x=3.
        /// </summary>
        ushort getId(int x, int z)
        {
            return (ushort)(((x & 0xff) << 8) + (z & 0xff));
        }
        /// <summary>
        /// The corners come from height samples spaced nodeLength apart in terrain-local space and
        /// are then moved to world space. Both triangles share the v01–v10 diagonal, and each id
        /// array lines up with its vertex array by position. It reads samples at x+1 and z+1, which
        /// the callers' loops keep inside the map.
        /// </summary>
        void getTwoTriangles(int x, int z, Vector3[] dvl, Vector3[] dvr, ushort[] idl, ushort[] idr)
        {
            Vector3 v00, v01, v10, v11;
            float nodeLength = terrainData.nodeLength;
            v00 = transform.TransformPoint(new Vector3(x * nodeLength, terrainData.GetHeight(x, z), z * nodeLength));
            v01 = transform.TransformPoint(new Vector3((x + 1) * nodeLength, terrainData.GetHeight(x + 1, z), z * nodeLength));
            v10 = transform.TransformPoint(new Vector3(x * nodeLength, terrainData.GetHeight(x, z + 1), (z + 1) * nodeLength));
            v11 = transform.TransformPoint(new Vector3((x + 1) * nodeLength, terrainData.GetHeight(x + 1, z + 1), (z + 1) * nodeLength));
            dvl[0] = v00;
            dvl[1] = v10;
            dvl[2] = v01;
            dvr[0] = v01;
            dvr[1] = v10;
            dvr[2] = v11;
            idl[0] = getId(x, z);
            idl[1] = getId(x, z + 1);
            idl[2] = getId(x + 1, z);
            idr[0] = getId(x + 1, z);
            idr[1] = getId(x, z + 1);
            idr[2] = getId(x + 1, z + 1);
        }
        int collideTerrainUnitSphere(TFSphereCollider sphere, int x, int z, List<TFContactGeom> contactGeoms)
        {
            int numc = 0;
            getTwoTriangles(x, z, dvl, dvr, idl, idr);
            // The 0 or 1 tells the triangle routine which half of the cell it is testing, and numc
            // is updated by the routine through ref.
            TFTrimeshCollider.dCollideSTL(dvl, 0, sphere, contactGeoms, ref numc);
            TFTrimeshCollider.dCollideSTL(dvr, 1, sphere, contactGeoms, ref numc);
            return numc;
        }
        int collideTerrainUnitBox(int x, int z, TFTrimeshCollider.TrimeshBoxColliderData cData)
        {
            int numc = 0;
            getTwoTriangles(x, z, dvl, dvr, idl, idr);
            // The running count is passed in, and only the contacts added for this triangle are
            // returned and summed.
            numc += cData.TestCollisionForSingleTriangle(numc, 0, dvl);
            numc += cData.TestCollisionForSingleTriangle(numc, 1, dvr);
            return numc;
        }
        int collideTerrainUnitWheel(List<uint> collidedSegments, TFWheelCollider wheel, int x, int z, List<TFContactGeom> contactGeoms, ref int saving)
        {
            int numc = 0;
            getTwoTriangles(x, z, dvl, dvr, idl, idr);
            // collidedSegments and saving are shared across every cell of one terrain-wheel call,
            // so state from earlier cells reaches later ones.
            numc += TFTrimeshCollider.dCollideWTL(dvl, idl, collidedSegments, wheel, contactGeoms, ref saving);
            numc += TFTrimeshCollider.dCollideWTL(dvr, idr, collidedSegments, wheel, contactGeoms, ref saving);
            return numc;
        }
        void getMinMax(TFCollider b, out Bounds bounds, out int nMinX, out int nMaxX, out int nMinZ, out int nMaxZ)
        {
            // The bounds are taken in terrain-local space so that dividing by nodeLength gives
            // cell indices directly.
            bounds = b.GetBounds(transform.worldToLocalMatrix);
            float nodeLength = terrainData.nodeLength;
            // The range is kept within the map's cells, one fewer than its samples each way.
            nMinX = Mathf.Max(0, Mathf.FloorToInt(bounds.min.x / nodeLength));
            // For example, with nodeLength 2 and bounds x from 3.5 to 6.1, nMinX=1 and nMaxX=4.
            // The callers then loop over x=1..3, and cell 3 covers 6..8, which holds 6.1.
            nMaxX = Mathf.Min(terrainData.heightMap.width - 1, Mathf.FloorToInt(bounds.max.x / nodeLength) + 1);
            nMinZ = Mathf.Max(0, Mathf.FloorToInt(bounds.min.z / nodeLength));
            nMaxZ = Mathf.Min(terrainData.heightMap.height - 1, Mathf.FloorToInt(bounds.max.z / nodeLength) + 1);
        }
        bool testDeepPenetration(TFCollider b, Bounds bounds, List<TFContactGeom> contactGeoms)
        {
            // The terrain is sampled at the local bounds centre, and a positive difference means
            // the centre is below the surface. Outside the map, GetHeight(float, float) uses the
            // edge cell.
            float currentSampleHeight = terrainData.GetHeight(bounds.center.x, bounds.center.z) - bounds.center.y;
            if (currentSampleHeight > 0)
            {
                TFContactGeom contact = new TFContactGeom();
                // The depth is capped at the bounds' height, the position is the other collider's
                // world position, and the normal points down along the terrain.
                contact.depth = Mathf.Min(currentSampleHeight, bounds.size.y);
                contact.pos = b.transform.position;
                contact.normal = -transform.up;
                contactGeoms.Add(contact);
                return true;
            }
            else return false;
        }
        /// <summary>
        /// Returns 1 on deep penetration without testing any triangles. When the bounds lie wholly
        /// outside the map, nMin is at least nMax, the loops do not run, and the result is 0.
        /// </summary>
        public static int dCollideTerrainSphere(TFTerrainCollider terrain, TFSphereCollider sphere, List<TFContactGeom> contactGeoms)
        {
            Bounds bounds;
            int nMinX, nMaxX, nMinZ, nMaxZ;
            terrain.getMinMax(sphere, out bounds, out nMinX, out nMaxX, out nMinZ, out nMaxZ);
            if (terrain.testDeepPenetration(sphere, bounds, contactGeoms))
            {
                return 1;
            }
            int numc = 0;
            for (int x = nMinX; x < nMaxX; x++)
            {
                for (int z = nMinZ; z < nMaxZ; z++)
                {
                    numc += terrain.collideTerrainUnitSphere(sphere, x, z, contactGeoms);
                }
            }
            return numc;
        }
        public static int dCollideTerrainBox(TFTerrainCollider terrain, TFBoxCollider box, List<TFContactGeom> contactGeoms)
        {
            Bounds bounds;
            int nMinX, nMaxX, nMinZ, nMaxZ;
            terrain.getMinMax(box, out bounds, out nMinX, out nMaxX, out nMinZ, out nMaxZ);
            if (terrain.testDeepPenetration(box, bounds, contactGeoms))
            {
                return 1;
            }
            // One box context is set up with the box and the contact list and reused for every
            // cell.
            TFTrimeshCollider.TrimeshBoxColliderData cData = new TFTrimeshCollider.TrimeshBoxColliderData();
            cData.SetupInitialContext(box, contactGeoms);
            int numc = 0;
            for (int x = nMinX; x < nMaxX; x++)
            {
                for (int z = nMinZ; z < nMaxZ; z++)
                {
                    numc += terrain.collideTerrainUnitBox(x, z, cData);
                }
            }
            return numc;
        }
        public static int dCollideTerrainWheel(TFTerrainCollider terrain, TFWheelCollider wheel, List<TFContactGeom> contactGeoms)
        {
            Bounds bounds;
            int nMinX, nMaxX, nMinZ, nMaxZ;
            terrain.getMinMax(wheel, out bounds, out nMinX, out nMaxX, out nMinZ, out nMaxZ);
            if (terrain.testDeepPenetration(wheel, bounds, contactGeoms))
            {
                return 1;
            }
            // This list is static, so it is cleared here to start each terrain-wheel call with no
            // recorded segments.
            TFWheelCollider.s_collidedSegments.Clear();
            int numc = 0;
            int saving = 0;
            for (int x = nMinX; x < nMaxX; x++)
            {
                for (int z = nMinZ; z < nMaxZ; z++)
                {
                    numc += terrain.collideTerrainUnitWheel(TFWheelCollider.s_collidedSegments, wheel, x, z, contactGeoms, ref saving);
                }
            }
            return numc;
        }
        public override bool CanHandleCollision(TFCollider other)
        {
            // The tables are static and set only in Awake, so Awake must have run on some terrain
            // collider first.
            return canHandleCollisionSwitch.Switch(other);
        }
        public override int Collide(TFCollider other, List<TFContactGeom> contactGeoms)
        {
            return collideSwitch.Switch(this, other, contactGeoms);
        }
    }
}
