/*
 * Asset holding a saved camera position and Euler rotation.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New CameraSavePosRot")]
public class CameraSavePosRot : ScriptableObject {
    public Vector3 position;
    public Vector3 eulerAngles;
}
