/*
 * Each frame, converts spring and damping into the joint's erp and cfm using the ODE spring-damper
 * formulas; with a 0.02 s step, spring 1 and damping 1, erp ≈ 0.0196 and cfm ≈ 0.98.
 */
using UnityEngine;
using TF;

public class SetJointSpringAndDamping : MonoBehaviour {
    TFJoint joint;
    public float spring = 1;
    public float damping = 1;
	void Start () {
        joint = gameObject.GetComponent<TFJoint>();
	}
	
	void Update () {
        float erp = (Time.fixedDeltaTime * spring) / (Time.fixedDeltaTime * spring + damping);
        float cfm = 1.0f / (Time.fixedDeltaTime * spring + damping);
        joint.cfm = cfm;
        joint.erp = erp;
    }
}
