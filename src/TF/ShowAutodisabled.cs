/*
 * Tints the first child MeshRenderer each frame by layer: the color captured at Awake on the
 * engine's dynamic layer, disabledColor on its static layer, with no change on any other layer.
 */
using UnityEngine;

namespace TF
{
	/// <summary>
	/// Colors the object according to whether its rigidbody is auto-disabled
	/// </summary>
	[RequireComponent(typeof(TFCollider))]
	public class ShowAutodisabled : MonoBehaviour
	{
	    
	    public Color disabledColor = new Color32(255, 255, 64, 255);
	    Color originalColor = Color.black;
		
		void Awake()
		{
			// Read from sharedMaterial once, before Update writes to the instance material, so the
			// restored color is the starting one.
			originalColor = gameObject.GetComponentInChildren<MeshRenderer>().sharedMaterial.color;
		}

	    void Update() 
		{
			if (gameObject.layer == Singleton<TFEngine>.Instance.LAYER_DYNAMIC)
				gameObject.GetComponentInChildren<MeshRenderer>().material.color = originalColor;
			else if (gameObject.layer == Singleton<TFEngine>.Instance.LAYER_STATIC)
				gameObject.GetComponentInChildren<MeshRenderer>().material.color = disabledColor;
	    }
	}
}
