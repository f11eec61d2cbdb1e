using System;
using System.Collections.Generic;
using UnityEngine;

namespace TF {

	/// <summary>
	/// Holds pairs of TFColliders and generates TFContacts between them
	/// </summary>
	[Serializable]
	public class TFCollision  {
		
		// colliders
		public TFCollider col0;
		public TFCollider col1;

		// allocate contactGeoms once, reuse
		public List<TFContactGeom> contactGeoms = new List<TFContactGeom>();
		
		
		// one and only way to set up the collision
		public void Set(TFCollider col0, TFCollider col1) {
			this.col0 = col0;
			this.col1 = col1;
		}

		public void Clear() {
			col0 = null;
			col1 = null;
			contactGeoms.Clear();
		}
		
		// after Set(), dispatch the collide function
		public int Collide(TFCollider col0, TFCollider col1) {
			Set(col0, col1);
			return GenerateContactGeoms_Managed();
		}

		/// <summary>
		/// The first collider that can handle the other generates the contacts; if neither can, the
		/// result is 0 and the list is left unchanged.
		/// </summary>
		public int GenerateContactGeoms_Managed() {

			int num = 0;
			if (col0.CanHandleCollision(col1)) {
				num = col0.Collide(col1, contactGeoms);
			}
			else if (col1.CanHandleCollision(col0)) {
				// The swap is kept in the fields, so SetupContact later assigns body0 and body1 in
				// the same order the contact normals were made for.
				TFCollider swap = col0; col0 = col1; col1 = swap;
				num = col0.Collide(col1, contactGeoms);
			}

			return num;
		}

		// mask for number of contacts (!)
		public const int NUMC_MASK = (0xffff);

		// generates a contact out of each contact geom
		// and lets the colliders' contact setups modify it
		internal void SetupContact( TFEngine engine ) {
			
			// With no contact geoms this gives infinity, but the loop below then never runs.
			float oneOverNumContacts = 1.0f / contactGeoms.Count;

			for (int i = 0; i < contactGeoms.Count; i++) {
				
				TFContactGeom cgeom = contactGeoms[i];

				TFContact contact = engine.getNextContact();
				contact.body0 = col0.tfRigidbody;
				contact.body1 = col1.tfRigidbody;
				contact.contactGeom = cgeom;
				
				contact.contactInfo.surface = engine.defaultSurfaceParameters;
				contact.transform.position = cgeom.pos;
				// Position and facing are set before AttachContact, so the contact is attached
				// with the final pose.
				contact.transform.forward = cgeom.normal;
				contact.AttachContact();

				contact.contactInfo.fdir1 = Vector3.zero;
				contact.oneOverNumContacts = oneOverNumContacts;

				// col0's hook runs first, so col1's hook sees its changes and can override them.
				if (col0.contactSetup != null) {
					col0.contactSetup(col0, contact);
				}
				if (col1.contactSetup != null) {
					col1.contactSetup(col1, contact);
				}
			}
		}

		// relative velocity between bodies
		public Vector3 RelativeVelocity {
			get {
				// A static side has no TFRigidbody and counts as zero velocity.
				return (col0.tfRigidbody?col0.tfRigidbody.velocities.current.linear:Vector3.zero) -
					(col1.tfRigidbody?col1.tfRigidbody.velocities.current.linear:Vector3.zero);
			}
		}
	}
}
