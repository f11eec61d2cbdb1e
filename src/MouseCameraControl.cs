/*
 * Moves the attached camera with the mouse, in one of two button layouts, and with the arrow and
 * page keys, in both play and edit mode. Mouse movement is the change in mousePosition since the
 * previous Update, which stores the position at the end of each frame. After the window regains
 * focus, mouse handling pauses for two frames so the jump across the switch isn't applied. Holding
 * Control multiplies pan and wheel speed by five.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TF;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class MouseCameraControl : MonoBehaviour
{
    bool hasFocus = true;
    /// <summary>
    /// Clears focusWasLost after waiting two frames; it is started only when focus returns.
    /// </summary>
    IEnumerator focusOK() {
        yield return null;
        yield return null;
        focusWasLost = false;
    }

    Vector3 mousePreviousPosition;

    void OnApplicationFocus(bool focusStatus) {
        // Resetting the stored position here drops any movement that happened while the window was
        // unfocused.
        mousePreviousPosition = Input.mousePosition;
        if (!hasFocus & focusStatus) {
            focusWasLost = true;
            StartCoroutine(focusOK());
        }
        hasFocus = focusStatus; 
    }

    bool focusWasLost = false;

    [Range(0, 1)]
    public float rotationSpeed = 0.25f;
    [Range(0, 0.1f)]
    public float translationSpeed = 0.025f;
    [Range(0, 40)]
    public float translationSpeedKeyboard = 10f;
    [Range(0, 2)]
    public float wheelSpeed = 0.5f;

    /// <summary>
    /// With Control held, 0.025 becomes 0.125 units of pan per pixel.
    /// </summary>
    private float TranslationSpeed { get { return (Input.GetKey (KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) ? (translationSpeed * 5) : (translationSpeed); } }
    private float WheelSpeed { get { return (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) ? (wheelSpeed * 5) : (wheelSpeed); } }

    public enum ControlType { UnityEditorStyle, OpenDynamicsEngineStyle }

    public ControlType controlType = ControlType.UnityEditorStyle;

    void Update()
    {
        if (hasFocus && !focusWasLost && gameObject.GetComponent<Camera>().enabled)
        {
            Vector3 delta = Input.mousePosition - mousePreviousPosition;
            
            switch (controlType) {
            case ControlType.UnityEditorStyle:
                if (Input.GetMouseButton (1))
                {
                    // Example: a 40-pixel drag to the right at 0.25 adds 10 degrees of yaw; an
                    // upward drag lowers the x angle.
                    Vector3 ea = transform.eulerAngles;
                    ea.y += delta.x * rotationSpeed;
                    ea.x -= delta.y * rotationSpeed;
                    transform.eulerAngles = ea;
                }
                
                if (Input.GetMouseButton (2))
                {
                    transform.position += transform.right * delta.x * -TranslationSpeed;
                    transform.position += Vector3.up * delta.y * -TranslationSpeed;
                }
                break;
            case ControlType.OpenDynamicsEngineStyle:
                if (Input.GetMouseButton (0))
                {
                    Vector3 ea = transform.eulerAngles;
                    // The signs are flipped relative to the editor style.
                    ea.y -= delta.x * rotationSpeed;
                    ea.x += delta.y * rotationSpeed;
                    transform.eulerAngles = ea;
                }
                
                if (Input.GetMouseButton (1))
                {
                    transform.position += transform.right * delta.x * -TranslationSpeed;
                    Vector3 forwardDir = transform.forward;
                    // Flattening keeps this pan horizontal. Looking straight up or down leaves a
                    // zero vector, which Normalize keeps at zero, so vertical drag then does
                    // nothing.
                    forwardDir.y = 0;
                    forwardDir.Normalize();
                    transform.position += forwardDir * delta.y * -TranslationSpeed;
                }
                else if (Input.GetMouseButton (2))
                {
                    transform.position += transform.right * delta.x * -TranslationSpeed;
                    transform.position += Vector3.up * delta.y * -TranslationSpeed;
                }
                break;
            }
            
            // The wheel zooms along the view direction in both layouts, but only while the mouse
            // is being handled.
            transform.position += transform.forward * Input.mouseScrollDelta.y * WheelSpeed;
        }
        
        // Keyboard movement runs even without focus or with the camera disabled.
        moveWithKeyboard ();
        
        mousePreviousPosition = Input.mousePosition;

        if (TF.Singleton<TFEngine>.Instance != null) {
            TF.Singleton<TFEngine>.Instance.DrawContactGeoms();
        }
    }
    
    void moveWithKeyboard()
    {
        Vector3 translation = new Vector3 ();
        float lift = 0.0f;
        
        if (Input.GetKey(KeyCode.RightArrow)) {
            translation += Vector3.right;
        }
        if (Input.GetKey(KeyCode.LeftArrow)) {
            translation -= Vector3.right;
        }
        if (Input.GetKey(KeyCode.UpArrow)) {
            translation += Vector3.forward;
        }
        if (Input.GetKey(KeyCode.DownArrow)) {
            translation -= Vector3.forward;
        }
        
        if (Input.GetKey(KeyCode.PageUp)) {
            lift += 1f;
        }
        if (Input.GetKey(KeyCode.PageDown)) {
            lift -= 1f;
        }
        
        // Arrow keys move along the camera's local axes and page keys along world up, in units per
        // second; two arrows held together give a length of √2.
        transform.position += (transform.TransformDirection(translation) + new Vector3(0f, lift, 0f)) * translationSpeedKeyboard * Time.deltaTime;
    }    
}
