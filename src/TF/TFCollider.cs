using UnityEngine;
using System;
using System.Collections.Generic;

namespace TF {
	/// <summary>
	/// Colliders are attached to rigidbodies to detect collisions with other bodies.<br>
	/// Colliders have setups to modify contacts where a collision occurred.<br>
	/// Geometries include Sphere, Box, Plane and Ray. All collisions are
	/// of the form type1 vs. type2. All other combinations should be automatically handled
	/// by swapping contact1 and contact2.
	/// </summary>
	[RequireComponent(typeof(Collider))]
	public abstract class TFCollider : MonoBehaviour {

		public delegate void ContactSetup( TFCollider collider, TFContact contact );
		public TFCollider.ContactSetup contactSetup = null;

		public TFRigidbody tfRigidbody;

		/// <summary>
		/// Forces any Rigidbody to kinematic and box, sphere and capsule colliders to triggers, so
		/// Unity's own solver never moves these objects and overlaps reach this class only through
		/// OnTriggerEnter and OnTriggerStay.
		/// </summary>
		public virtual void InitAfterResetScales() {
			Rigidbody body = gameObject.GetComponent<Rigidbody>();
			if( body != null ) {
				body.isKinematic = true;
			}

			// set all trigger colliders to true
			Collider col = gameObject.GetComponent<Collider>();
			// Exact type comparison, so subclasses of these collider types and any other collider
			// type keep their isTrigger setting.
			if( col.GetType() == typeof(BoxCollider) ||
			    col.GetType() == typeof(SphereCollider) ||
			    col.GetType() == typeof(CapsuleCollider) ) {
				col.isTrigger = true;
			}
		}

		/// <summary>
		/// Changing the owning body must re-run the layer choice, since static and moving colliders
		/// sit on different layers.
		/// </summary>
		internal void SetTFRigidbody(TFRigidbody tfRigidbody) {
			this.tfRigidbody = tfRigidbody;
			updateLayer();
		}

		public virtual void Awake() {
			tfRigidbody = GetTFRigidbody();
			updateLayer();
		}

		/// <summary>
		/// Layer follows ownership: no TFRigidbody means the static layer, otherwise the dynamic
		/// layer.
		/// </summary>
		private void updateLayer() {
			if( tfRigidbody == null ) {
				// if the collider has no parent rigidbody register it with the static layer
				gameObject.layer = TFEngine.Instance.LAYER_STATIC;
			} else {
				// parent rigidbody means register with the dynamic layer
				gameObject.layer = TFEngine.Instance.LAYER_DYNAMIC;
			}
		}

		public virtual void OnDisable() {
			// The engine instance can be gone during teardown, so unregistering is skipped then.
			if( TFEngine.Instance != null ) {
				TFEngine.Instance.UnregisterCollider(this);
			}
		}

		public virtual void OnEnable() {
			if( TFEngine.Instance != null ) {
				TFEngine.Instance.RegisterCollider(this);
			}
		}

		/// <summary>
		/// Two colliders on the same body are skipped, and so are two static colliders, since both
		/// bodies are null there.
		/// </summary>
		private void registerCollision(Collider otherCollider) {

			// must be enabled, must have a TFCollider, not part of the same rigidbody
			TFCollider otherTFCollider = otherCollider.gameObject.GetComponent<TFCollider>();
			if( otherTFCollider != null && enabled && otherTFCollider.enabled ) {
				TFRigidbody body1 = tfRigidbody;
				TFRigidbody body2 = otherTFCollider.tfRigidbody;
				if( body1 != body2 ) {

					// if the collision check is OK, register the collision
					if( TFEngine.Instance.collisionBetweenConnectedBodies || !TFRigidbody.AreConnected(body1, body2) ) {
						TFEngine.Instance.RegisterCollision( this, otherTFCollider );
					}
				}
			}
		}

		public virtual void OnTriggerEnter(Collider otherCollider) {
			registerCollision( otherCollider );
		}

		/// <summary>
		/// Stay fires on every physics step while the overlap lasts, so the engine receives the
		/// same pair again each step.
		/// </summary>
		public virtual void OnTriggerStay(Collider otherCollider) {
			registerCollision( otherCollider );
		}

		/// <summary>
		/// The search starts on this object itself and walks up, so the nearest TFRigidbody wins;
		/// null means the collider is static.
		/// </summary>
		public TFRigidbody GetTFRigidbody() {
			
			Transform t = this.transform;
			
			do {
				TFRigidbody rigidbody =  t.gameObject.GetComponent<TFRigidbody>();
				if( rigidbody != null ) {
					return rigidbody;
				}
				t = t.parent;
			} while( t != null );
			
			return null;
		}

		string debugName {
			get {
				return GetType().ToString() + " " + gameObject.name + ": ";
			}
		}

		internal int colliderId = -1;

		// dispatches an action on the runtime type of the argument
		public class TypeSwitch {
		    Dictionary<Type, Action<object>> matches = new Dictionary<Type, Action<object>>();
		    public TypeSwitch Case<T>(Action<T> action) { matches.Add(typeof(T), (x) => action((T)x)); return this; }
		    /// <summary>
		    /// The lookup uses the exact runtime type, so an unregistered type, including a
		    /// subclass of a registered one, throws KeyNotFoundException.
		    /// </summary>
		    public void Switch(object x) { matches[x.GetType()](x); }
		}

		// counterpart to TypeSwitch, all these take TFColliders as the first argument, return bool
		public class CanHandleCollisionSwitch {
		    Dictionary<Type, Func<TFCollider, bool>> matches = new Dictionary<Type, Func<TFCollider, bool>>();
			bool defaultValue;
		    public CanHandleCollisionSwitch Case<T>(Func<TFCollider, bool> func) { matches.Add(typeof(T), (x) => func(x)); return this; }
			public CanHandleCollisionSwitch Default(bool defaultValue) { this.defaultValue = defaultValue; return this; }
		    public bool Switch(TFCollider x) { 
				Type t = x.GetType();
				if (matches.ContainsKey(t)) {
					return matches[t](x); 
				}
				return defaultValue;
			}
		}

		// counterpart to TypeSwitch, all these take TFColliders as the first two arguments and the contact list, return int
		public class CollideSwitch {
		    Dictionary<Type, Func<TFCollider, TFCollider, List<TFContactGeom>, int>> matches = new Dictionary<Type, Func<TFCollider, TFCollider, List<TFContactGeom>, int>>();
			int defaultValue;
		    public CollideSwitch Case<T>(Func<TFCollider, TFCollider, List<TFContactGeom>, int> func) { matches.Add(typeof(T), (x, y, z) => func(x, y, z)); return this; }
			public CollideSwitch Default(int defaultValue) { this.defaultValue = defaultValue; return this; }
		    public int Switch(TFCollider x, TFCollider y, List<TFContactGeom> z) { 
				// Dispatch is on the type of the second collider; the first one is always the
				// owner of this switch.
				Type t = y.GetType();
				if (matches.ContainsKey(t)) {
					return matches[t](x, y, z); 
				}
				return defaultValue;
			}
		}

		// return true if this collider can generate contacts with the other collider
		public virtual bool CanHandleCollision(TFCollider other) {
			return false;
		}

		public virtual int Collide(TFCollider other, List<TFContactGeom> contactGeoms) {
			return 0;
		}

		/// <summary>
		/// Reparenting can change the owning body, so the body and layer are looked up again.
		/// </summary>
		public void OnTransformParentChanged() {
			tfRigidbody = GetTFRigidbody();
			updateLayer();
		}

		public virtual Bounds GetBounds( Matrix4x4 worldToTriMesh ) {

			Bounds bounds = gameObject.GetComponent<Collider>().bounds;
			// Only the x scale is divided out, so this radius matches the true size only under
			// uniform scale.
			float radius = bounds.extents.magnitude / transform.lossyScale.x;

			Matrix4x4 colliderToWorldToTriMesh = worldToTriMesh * transform.localToWorldMatrix;
			// Bounds takes a full size, so the diameter is used here.
			return new Bounds( colliderToWorldToTriMesh.MultiplyPoint(Vector3.zero), new Vector3(radius,radius,radius) * 2f );
		}

		public Plane GetPlane() {
			// The plane passes through this transform's position with its local up as the normal.
			return new Plane(transform.up, -Vector3.Dot(transform.up, transform.position) );	
		}
	}
}
