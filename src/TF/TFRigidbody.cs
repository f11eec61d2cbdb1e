/*
 * Simulates one body with its own velocities. FixedStep integrates position and rotation from the
 * stored previous pose and keeps running velocity averages. HandleAutoDisabling uses those
 * averages to send idle bodies and their colliders to the engine's static layer. While enabled,
 * the body is registered with the TFEngine singleton; it collects colliders from its subtree
 * without crossing into nested bodies. SetMass merges per-collider TFMassBehaviour masses and
 * moves the transform onto the combined center, and the Add* methods accumulate into facc and tacc
 * and wake the body.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using System;

namespace TF {
/// <summary>
/// Shallower bodies sort first, and ties break by instance ID, so two distinct bodies never compare
/// equal.
/// </summary>
public class TFRigidbody : MonoBehaviour, System.IComparable<TFRigidbody> {

	/// <summary>
	/// FixedStep starts from this pose, not from the current transform, and restores it while the
	/// body is disabled.
	/// </summary>
	internal Vector3 previousPosition;
	internal Quaternion previousRotation;
	public TFMass mass = new TFMass();
	public bool noGravity = false;
	internal int depthInHierarchy;

	[System.Serializable]
	public struct Velocity
	{
		public Vector3 linear;
		public Vector3 angular;
		//angular is axis-angle rep of rotation (angular velocity)
		//scale = ||w||,
		//w /= scale

		public void Zero() {
			linear = Vector3.zero;
			angular = Vector3.zero;
		}
	}
	
	[System.Serializable]
	public struct Velocities
	{
		public Velocity current;
		public Velocity average;
		/// <summary>
		/// This is a moving average with a fixed weight of 0.1, independent of average_samples.
		/// </summary>
		public Velocity average10;

		public void Zero()
		{
			current.Zero();
			average.Zero();
			average10.Zero();
		}
	}
	
	public Velocities velocities;
	
	[System.Serializable]
	public class AutoDisable
	{
		[Tooltip("Enable auto disabling ?")]
		public bool enabled = true;

		[Tooltip("steps the body needs to be idle to auto-disable it")]
		public int idle_steps = 10;
		[Tooltip("time the body needs to be idle to auto-disable it")]
		public float idle_time;
		
		[Tooltip("linear (squared) average velocity threshold")]
		public float linear_average_threshold = 0.0001f;
		[Tooltip("angular (squared) average velocity threshold")]
		public float angular_average_threshold = 0.0001f;
		
		[Tooltip("size of the average_lvel and average_avel buffers")]
		public uint average_samples = 1;
	}
	public AutoDisable autoDisable = new AutoDisable();
	/// <summary>
	/// Both counters reload from autoDisable whenever the body wakes or moves, and both must reach
	/// zero before it is disabled.
	/// </summary>
	internal float autoDisable_timeleft;
	internal int autoDisable_stepsleft;	
	public List<TFJoint.JointNode> jointNodes = new List<TFJoint.JointNode>();
	public List<TFJoint.JointNode> contactNodes = new List<TFJoint.JointNode>();
	
	/// <summary>
	/// Restarting both counters gives a woken body a full idle window before it can sleep again.
	/// </summary>
	public void AutoEnable() {
		autoEnabled = true;
		autoDisable_stepsleft = autoDisable.idle_steps;
		autoDisable_timeleft = autoDisable.idle_time;
	}

	public float linearDamping = 0;
	internal int tag = 0;
	internal Vector3 facc, tacc;
	internal Vector3 cforcel = new Vector3(), cforcea = new Vector3();
	private bool _autoEnabled = true; 
	public bool autoEnabled {
		get {return _autoEnabled; }
		set {
			int layer; 
			_autoEnabled = value;
			// The layer comes from the engine's two constants. Objects change only when it
			// differs, and every collider in Colliders is moved to the same layer.
			if (_autoEnabled)
				layer = Singleton<TFEngine>.Instance.LAYER_DYNAMIC;
			else
				layer = Singleton<TFEngine>.Instance.LAYER_STATIC;

			if (layer != gameObject.layer) {
				gameObject.layer = layer;
				foreach (TFCollider tfc in Colliders) {
					tfc.gameObject.layer = layer;
				}
			}
		}
	}



	[Tooltip("Get the mass from attached MassBehaviours ?")]
	public bool massFromAttachedMassBehaviours = true;

	void Awake() {
		// Binds each collider found in this body's subtree to this body.
		foreach (TFCollider tfc in Colliders) {
			tfc.SetTFRigidbody(this);
		}
	}

	void OnEnable() {
		// CompareTo relies on this cached depth, which is refreshed again when the body is
		// reparented.
		depthInHierarchy = transform.GetDepthInHierarchy();
		Singleton<TFEngine>.Instance.RegisterRigidbody(this);
		
		autoDisable_stepsleft = autoDisable.idle_steps;
		autoDisable_timeleft = autoDisable.idle_time;
		// Going through the property also moves the body and its colliders to the dynamic layer.
		autoEnabled = true;
	}
	
	public bool IsConnectedTo(TFRigidbody body1) {
		for(int i = 0; i < jointNodes.Count; ++i)
			if(jointNodes[i].body == body1) return true;
		return false;
	}
	
	public static bool AreConnected(TFRigidbody body0, TFRigidbody body1) {
		if(body0 != null)
			return (body1 != null && body0.IsConnectedTo(body1));
		else
			return (body1 != null && body0 != null && body1.IsConnectedTo(body0));
	}

	void OnDisable() {
		Singleton<TFEngine>.Instance.UnregisterRigidbody(this);
		
		// Each neighbour reached through a contact node drops its own nodes that point back here
		// before this list is cleared.
		for(int i = 0; i < contactNodes.Count; ++i)
			if(contactNodes[i].body != null)
				contactNodes[i].body.contactNodes.RemoveAll((TFJoint.JointNode jn) => {return jn.body == this;});
		contactNodes.Clear();
		
		// Only the current velocity is zeroed, so a re-enabled body starts at rest while its
		// averages are kept.
		velocities.current.linear = Vector3.zero;
		velocities.current.angular = Vector3.zero;
	}

	public void SetMass () {
		//Compute mass
		if (massFromAttachedMassBehaviours) {
			// Only colliders whose object has a TFMassBehaviour that is not set to DoNotCompute
			// contribute.
			TFCollider[] colliders = Colliders.Where(c => c.gameObject.GetComponent<TFMassBehaviour>() != null && c.gameObject.GetComponent<TFMassBehaviour>().computeMode != TFMassBehaviour.ComputeMode.DoNotCompute).ToArray();

			// A single contributing collider on the body's own object is copied as is, with no
			// change of frame.
			if (colliders.Length == 1 && colliders[0].transform == transform) {
				TFMassBehaviour m = gameObject.GetComponent<TFMassBehaviour>();
				mass.Set(m.mass);
			}
			else if (colliders.Length > 0) {
				mass = new TFMass();
				TFMass colliderMass = new TFMass();
				List<Vector3> posList = new List<Vector3>();
				List<Quaternion> rotList = new List<Quaternion>();

				foreach (TFCollider o in colliders) {
					TFMassBehaviour m = o.gameObject.GetComponent<TFMassBehaviour>();
					colliderMass.Set(m.mass);
					// Each part is turned by its collider's world matrix and shifted by its offset
					// from the body origin. This way every part is summed in world-aligned axes
					// around the body position.
					colliderMass.Rotate(o.transform.localToWorldMatrix);
					colliderMass.Translate(o.transform.position - transform.position);
					mass.Add(colliderMass);
				}
				
				//Move position
				//Store childrens' positions
				for (int i = 0; i < transform.childCount; ++i) {
					// Children's world poses are saved so that moving the body to the center does
					// not carry them along.
					posList.Add( transform.GetChild(i).position);
					rotList.Add( transform.GetChild(i).rotation);
				}
				
				//Move
				Vector3 cog = mass.cog;
				// Identity rotation matches the world-aligned axes the summed tensor was built in,
				// and moving by cog puts the origin on the combined center. The mass is then
				// shifted by −cog so its center sits at that origin.
				transform.rotation = Quaternion.identity;
				transform.position += cog;
				
				//Restore childrens' positions
				for (int i = 0; i < transform.childCount; ++i) {
					transform.GetChild(i).position = posList[i];
					transform.GetChild(i).rotation = rotList[i];
				}
				
				//Move the mass
				mass.Translate(-cog);
			}
		}
		// Any mass still failing IsValid, including the zeroed default, becomes a unit cube with
		// total mass 0.8888.
		if (!mass.IsValid()) mass.SetBoxTotal(0.8888f,Vector3.one);
	}

	void Update() {	}



	//! Collecting all the ColliderInfos into a list
	void addCollider(Transform t, List<TFCollider> colliders, bool addColliderIfTFRigidBodyFound) {
		// The root call passes true so the body's own object is scanned. A deeper object carrying
		// a TFRigidbody ends the walk, leaving its colliders to that body.
		if (!addColliderIfTFRigidBodyFound && t.gameObject.GetComponent<TFRigidbody>())
			return;
		TFCollider ci = t.gameObject.GetComponent<TFCollider>();
		if (ci!=null)
			colliders.Add (ci);
		for (int i=0; i<t.childCount; i++)
			addCollider(t.GetChild(i), colliders, false);
	}
	
	/*! To get all colliders, including hidden ones */
	public TFCollider[] Colliders {
		get {
			List<TFCollider> colliders = new List<TFCollider>();
			// Each get walks the hierarchy again, so the result tracks current children at the
			// cost of a traversal per call.
			addCollider(transform, colliders, true);
			return colliders.ToArray();
		}
	}
	
	///! IT simulation step (Euler integration)
	public void FixedStep() {
		float dt = Time.fixedDeltaTime;
		if (autoEnabled == true) {
			// Each step removes that fraction of the linear velocity; for example, 0.1 turns a
			// speed of 5 into 4.5.
			if(linearDamping != 0) //If linearDamping == 0, the two next lines will do nothing
				velocities.current.linear *= (1.0f - linearDamping);

			//Linear Velocity
			transform.position = previousPosition + velocities.current.linear*dt;

			//Angular velocity
Quaternion q = previousRotation;
// The previous rotation is advanced by the derivative built from the angular velocity, scaled by
// dt, and then renormalised.
Quaternion dq = Vector3Extension.DQfromW(velocities.current.angular, q);
q.MultiplyAdd(dq, dt);

			q = QuaternionExtension.Normalize(q);
			transform.rotation = q;
			
			////////////////////////////
			//Compute the average velocities
			float s = 1.0f/autoDisable.average_samples;
			// This is an exponential average with weight 1/average_samples. With 1 sample it
			// equals the current velocity; with 4, each step moves it a quarter of the way.
			velocities.average.linear = velocities.average.linear * (1.0f - s) + velocities.current.linear * s;
			velocities.average.angular = velocities.average.angular * (1.0f - s) + velocities.current.angular * s;
			
			s = 0.1f;
			velocities.average10.linear  = velocities.average10.linear * (1.0f - s) + velocities.current.linear * s;
			velocities.average10.angular = velocities.average10.angular * (1.0f - s) + velocities.current.angular * s;
			////////////////////////
		}
		else { //If the body is autodisabled, it is not physically simulated. Then its position is the last one
			// While disabled, the body is held at its previous pose, undoing any outside change to
			// the transform.
			transform.position = previousPosition;
			transform.rotation = previousRotation; // Avoids bugs. NO MODIFY TRANSFORM WHEN TFRIGIDBODY IS DESACTIVATED
		}
	}




	//Rigidbody auto-disabling
	public void HandleAutoDisabling() {
		//Don't try to auto disable bodies with no joints and  contacts => no chance to be moved...
		if(jointNodes.Count + contactNodes.Count == 0) return;
		
		if(!autoDisable.enabled || autoDisable.average_samples == 0) return;
		
		bool hasToBeDisabled = true;
		
		// The thresholds compare squared magnitudes. The body counts as idle only if both averages
		// are at or under them, and any busy step reloads both counters.
		if(velocities.average.linear.sqrMagnitude > autoDisable.linear_average_threshold) hasToBeDisabled = false;
		else if(velocities.average.angular.sqrMagnitude > autoDisable.angular_average_threshold) hasToBeDisabled = false;
		
		if(hasToBeDisabled) {
			autoDisable_stepsleft--;
			autoDisable_timeleft -= Time.fixedDeltaTime;
		}
		else {
			autoDisable_stepsleft = autoDisable.idle_steps;
			autoDisable_timeleft = autoDisable.idle_time;
		}
		
		// For example, with idle_steps 10 and idle_time 0, the time counter is at or below zero
		// after the first quiet step. The body then sleeps on the tenth consecutive quiet call.
		if(autoDisable_stepsleft <= 0 && autoDisable_timeleft <= 0) autoEnabled = false;
	}
	
	/// Comparison function for implementing insertion sort when appended to a list
	public int CompareTo(TFRigidbody other) {
		if (depthInHierarchy < other.depthInHierarchy)
			return -1;
		if (depthInHierarchy > other.depthInHierarchy)
			return 1;
		return GetInstanceID().CompareTo(other.GetInstanceID());
	}
    
    //! adding force at center of mass
    public void AddForce (Vector3 force) {
	    // Every force or torque call wakes the body and restarts its idle counters.
	    facc += force;
	    AutoEnable();
    }
    
    //! adding force at position wpos (world position)
    public void AddForceAtPosition(Vector3 force, Vector3 pos) {
	    facc += force;
	    // The lever arm runs from the transform origin, which SetMass places on the center of
	    // gravity when it merges several parts.
	    Vector3 r = pos - transform.position;
	    tacc += Vector3.Cross(r, force);
	    AutoEnable();
    }

    //! adding force given in local frame
    public void AddRelativeForce (Vector3 force) {
	    // TransformVector applies the transform's rotation and scale, so a scaled object also
	    // scales the force.
	    facc += transform.TransformVector(force);
	    AutoEnable();
    }
    
    //! adding torque given in local frame
    public void AddRelativeTorque ( Vector3 torque) {
	    tacc += transform.TransformVector(torque);
	    AutoEnable();
    }
    
    //! adding torque
    public void AddTorque ( Vector3 torque) {
	    tacc += torque;
	    AutoEnable();
    }

////////////////////////////////////////
///	Callbacks & Events
////////////////////////////////////////
	
	/*! Called when parent hierarchy has changed */
	public void OnTransformParentChanged() {
		depthInHierarchy = transform.GetDepthInHierarchy();
		// Both the cached depth and the engine's notification are needed after reparenting.
		Singleton<TFEngine>.Instance.HierarchyHasChanged();
	}
	
	/// <summary>
	/// A changed child set can add or remove colliders, so all of them are rebound.
	/// </summary>
	public void OnTransformChildrenChanged () {
		Singleton<TFEngine>.Instance.HierarchyHasChanged();
		foreach (TFCollider tfc in Colliders) {
			tfc.SetTFRigidbody(this);
		}
	}
	
	///! for given position, get the local velocity
	public Vector3 GetPointVel(Vector3 wpos) {
		Vector3 r = wpos - transform.position;
		// This is the rigid-body point velocity v + ω × r; for example, ω (0,0,1) at r (1,0,0)
		// adds (0,1,0).
		return velocities.current.linear + Vector3.Cross(velocities.current.angular, r);
	}


	
	public delegate void CollisionEventHandler (TFCollision collision);
	public event CollisionEventHandler onCollision;
	internal void OnCollision (TFCollision collision) {
		// onCollision is raised only when someone has subscribed.
		if (onCollision != null)
			onCollision (collision);
	}

}
}
