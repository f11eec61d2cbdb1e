/*
 * Bakes an object's world scale into its mesh vertices and collider sizes so its transform can
 * keep unit scale. Instances register with TFEngine while enabled. SaveTransform must record the
 * world pose before ResetTheScale runs. ResetTheScale zeroes position and rotation, applies the
 * saved scale, converts geometry through that transform and passes the scale to trimesh and
 * terrain colliders. It then restores position and rotation with scale one.
 */
using UnityEngine;

namespace TF
{
public class TFResetScale : MonoBehaviour, System.IComparable<TFResetScale>
{
	/// <summary>
	/// Captured in Awake, so each reset scales from the authored box size rather than an already
	/// scaled one.
	/// </summary>
	internal Vector3 originalBoxSize = Vector3.one;
	public int depthInHierarchy;

	/// <summary>
	/// Keeps OnEnable and OnDisable from registering twice or unregistering an object that isn't
	/// registered.
	/// </summary>
	bool registered = false;
	public Vector3 worldPosition;
	public Quaternion worldRotation;
	public Vector3 worldScale;

	void Awake()
	{
		BoxCollider box = gameObject.GetComponent<BoxCollider>();
		if (box != null)
			originalBoxSize = box.size;
	}

	void OnEnable()
	{
		if (registered)
			return;
		Singleton<TFEngine>.Instance.RegisterResetScale(this);
		registered = true;
	}

	void OnDisable()
	{
		if (!registered)
			return;
		Singleton<TFEngine>.Instance.UnregisterResetScale(this);
		registered = false;
	}

	public void SaveTransform()
	{
		worldPosition = transform.position;
		worldRotation = transform.rotation;
		// lossyScale includes the parents' scale, and ResetTheScale applies this value as
		// localScale.
		worldScale = transform.lossyScale;
	}

	public void ResetTheScale() // to unity_identity
	{
		transform.position = Vector3.zero;
		transform.localScale = worldScale;
		transform.rotation = Quaternion.identity;
		
		MeshFilter mf = gameObject.GetComponent<MeshFilter>();
		if (mf != null)
		{
			// mf.mesh gives this renderer its own mesh instance, so rewriting vertices doesn't
			// touch the shared asset.
			Mesh mesh = mf.mesh;
			Vector3[] verts = new Vector3[mesh.vertexCount];
			for (int j = 0; j < mesh.vertexCount; ++j)
				verts[j] = transform.TransformPoint(mesh.vertices[j]);
			mesh.vertices = verts;
			mesh.RecalculateBounds();
			mesh.RecalculateBounds();
		}
		
		BoxCollider box = gameObject.GetComponent<BoxCollider>();
		if (box != null)
			box.size = transform.TransformVector(originalBoxSize);

		TFRayCollider ray = gameObject.GetComponent<TFRayCollider>();
		if (ray != null)
			ray.length = transform.TransformVector(new Vector3(0, 0, ray.length)).z;

		SphereCollider sphere = gameObject.GetComponent<SphereCollider>();
		if (sphere != null)
			sphere.radius = transform.TransformVector(new Vector3(0, 0, sphere.radius)).z;

		TFTrimeshCollider trimesh = gameObject.GetComponent<TFTrimeshCollider>();
		if (trimesh != null)
			trimesh.worldScale = worldScale;

		TFTerrainCollider terrain = gameObject.GetComponent<TFTerrainCollider>();
		if (terrain != null)
			terrain.worldScale = worldScale;

		// Scale goes back to one because it now lives in the geometry. Position and rotation come
		// from the values SaveTransform stored.
		transform.localScale = Vector3.one;
		transform.position = worldPosition;
		transform.rotation = worldRotation;
	}

	/// <summary>
	/// Sorting a list with this puts smaller depthInHierarchy values first.
	/// </summary>
	public int CompareTo(TFResetScale other)
	{
		if (this.depthInHierarchy > other.depthInHierarchy)
			return 1;
		if (this.depthInHierarchy < other.depthInHierarchy)
			return -1;
		return 0;
	}
}
}
