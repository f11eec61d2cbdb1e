/*
 * Tracks the objects touching this trigger. On the A button it either parents them under grabbed
 * or detaches everything from it, and each frame it lists the tracked names through TFGUI.
 */
using UnityEngine;
using System.Collections.Generic;
using TF;

public class Hand : MonoBehaviour {

    List<GameObject> gameObjects = new List<GameObject>();
    bool grabbing = false;
    public Transform grabbed;

    void Update () {
	    if (Input.GetButtonDown("A")) {
            grabbing = !grabbing;
            if (grabbing) {
                foreach (GameObject gameObject in gameObjects) {
                    gameObject.transform.parent = grabbed;
                }
            } else {
                // Detaches every child of grabbed, including any it had before grabbing.
                grabbed.DetachChildren();
            }
        }
       foreach (GameObject gameObject in gameObjects) {
            // Red marks objects parented to grabbed; others are listed in white.
            if (gameObject.transform.parent == grabbed) {
                TFGUI.Instance.AddTextU(gameObject.name, Color.red, 0f);
            } else {
                TFGUI.Instance.AddTextU(gameObject.name, Color.white, 0f);
            }
        }
	}

    public virtual void OnTriggerEnter(Collider other) {
        // An object with several colliders is added once per collider, and each exit removes one
        // entry.
        gameObjects.Add(other.gameObject);
    }

    public virtual void OnTriggerExit(Collider other) {
        gameObjects.Remove(other.gameObject);
    }
}
