using UnityEngine;

namespace TF {
	/// <summary>
	/// Box geometry. The plane, sphere, ray, terrain, wheel and trimesh colliders collide with it;
	/// it handles no pair itself.
	/// </summary>
	public class TFBoxCollider : TFCollider {

		// full edge lengths in the box's own frame
		public Vector3 size = Vector3.one;

		public override void InitAfterResetScales() {
			base.InitAfterResetScales();

			BoxCollider collider = gameObject.GetComponent<BoxCollider>();
			if( collider != null ) {
				size = collider.size;
			}

			TFMassBehaviour rigidbodyMass = gameObject.GetComponent<TFMassBehaviour>();
			if( rigidbodyMass != null ) {
				switch( rigidbodyMass.computeMode ) {
					case TFMassBehaviour.ComputeMode.ValueIsDensity:
						rigidbodyMass.mass.SetBox(rigidbodyMass.value, size );
						break;

					case TFMassBehaviour.ComputeMode.ValueIsFinalMass:
						rigidbodyMass.mass.SetBoxTotal(rigidbodyMass.value, size );
						break;
				}
			}
		}
	}
}
