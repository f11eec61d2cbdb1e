/*
 * Drives the camera from gamepad axes in both play and edit mode. When a CameraSavePosRot asset is
 * set, the pose is read from it before each move and written back after, so the asset holds the
 * pose. It also toggles the TF engine with Start and asks it to draw contact geometry.
 */
using UnityEngine;
using TF;

[ExecuteInEditMode]
public class CameraControl : MonoBehaviour
{
    public float velLinPad = 2;
    public float velRotPad = 50;
    
    float smoothDeltaTime = 0.010f;

    public CameraSavePosRot cameraSavePosRot;

    void Update()
    {
        if (cameraSavePosRot != null) {
            transform.position = cameraSavePosRot.position;
            transform.eulerAngles = cameraSavePosRot.eulerAngles;
        }

        // Running average that moves 1% toward each frame's unscaled delta, so speeds ignore time
        // scale and single slow frames; starting at 0.010 with 0.016 s frames, the first step
        // gives 0.01006.
        smoothDeltaTime = smoothDeltaTime * 0.99f + Time.unscaledDeltaTime * 0.01f;

        transform.eulerAngles += new Vector3(
            Input.GetAxis("R_Y"),
            Input.GetAxis("R_X"),
            0) * velRotPad * smoothDeltaTime;
        
        transform.position += (transform.right * Input.GetAxis("L_X")
        + new Vector3(0, 1, 0) * (Input.GetAxis("LTrigger") - Input.GetAxis("RTrigger"))
        + transform.forward * -Input.GetAxis("L_Y"))
        * velLinPad*smoothDeltaTime;
        
        if (cameraSavePosRot != null) {
            cameraSavePosRot.position = transform.position;
            cameraSavePosRot.eulerAngles = transform.eulerAngles;
        }
        
        if (TFEngine.Instance != null) {
            if (Input.GetButtonDown("Start")) {
                TFEngine.Instance.enabled = !TFEngine.Instance.enabled;
            }

            TFEngine.Instance.DrawContactGeoms();
        }
    }
}
