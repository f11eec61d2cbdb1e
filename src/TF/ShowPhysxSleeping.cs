/*
 * Tints the mesh with sleepingColor while the collider's attached Unity Rigidbody sleeps.
 * Otherwise it restores the shared material's color read in Awake, writing each frame through the
 * per-renderer material.
 */
using UnityEngine;

namespace TF {
	
	[RequireComponent(typeof(Collider))]
	[RequireComponent(typeof(MeshRenderer))]
	public class ShowPhysxSleeping : MonoBehaviour {

		public Color sleepingColor = new Color32(128,128,128,255);
		private Color originalColor = Color.black;
		void Awake()
		{
			originalColor = gameObject.GetComponent<MeshRenderer>().sharedMaterial.color;	
		}

		void Update ()
		{
			if(gameObject.GetComponent<Collider>().attachedRigidbody.IsSleeping()) {
				gameObject.GetComponent<MeshRenderer>().material.color = sleepingColor;
			}
			else {
				gameObject.GetComponent<MeshRenderer>().material.color = originalColor;
			}
		}
		
	}
}
