/*
 * Copies its fields into Unity's Time settings every frame, so inspector edits apply at runtime.
 * The effective time scale is timeScale multiplied by the 0–1 timeScaleScaler.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace TF {
public class TFTimeSettings : MonoBehaviour {
	[FormerlySerializedAs("stepSize")]
	public float fixedDeltaTime = 0.02f;
	public float maximumAllowedTimeStep = 0.02f;
	
	public float timeScale = 1;
	[Range(0,1)]
	public float timeScaleScaler = 1;	
	
	void Start () {
		Time.fixedDeltaTime =  fixedDeltaTime;
	}
	
	// Update is called once per frame
	void Update () {
		Time.fixedDeltaTime =  fixedDeltaTime;
		Time.maximumDeltaTime =  maximumAllowedTimeStep;
		Time.timeScale = timeScale*timeScaleScaler;
	}
}}
