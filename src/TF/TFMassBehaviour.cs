using UnityEngine;

namespace TF {
public class TFMassBehaviour: MonoBehaviour {
	
	public enum ComputeMode {
		ValueIsDensity,		// Compute mass from TFMass.Set* functions
		/// <summary>
		/// DoNotCompute: the collider and this behaviour are left out of the rigid mass
		/// computation.
		/// </summary>
		ValueIsFinalMass,	// TFMass.Set*Total, and adapte collider COG
		DoNotCompute		// rigid mass will computed using its attached mass behaviours & collider It
							// will be ignored (in rigid mass computation)
	};
	
	public ComputeMode computeMode = ComputeMode.ValueIsDensity;
	public float	value = 1.0f;
	public TFMass mass = new TFMass();
	
	/// <summary>
	/// Guards against a non-positive value that would yield zero or negative mass.
	/// </summary>
	public void Awake () {
		if (computeMode != ComputeMode.DoNotCompute)
			if (value <= 0) value = 1.0f;
	}
}
}
