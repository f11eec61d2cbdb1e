/*
 * Lets the left mouse button drag rigid bodies from both the TF engine and Unity physics. On a
 * click, Update casts the mouse ray against every TF collider and then through Physics.RaycastAll.
 * It keeps the nearest hit on a TF body or a non-kinematic Rigidbody and stores the hit point in
 * that body's local space. While the button is held, FixedUpdate pulls that point toward the spot
 * on the current mouse ray at the grabbed distance, damps its velocity and draws the pull with the
 * LineRenderer. Releasing the button clears the grab.
 */
using System;
using UnityEngine;
using TF;

[RequireComponent(typeof(TFRayCollider))]
[RequireComponent(typeof(LineRenderer))]
public class PhysicsHand : MonoBehaviour
{
    [Range(0, 20)]
    public float force = 0.1f;
    [Range(0, 2)]
    public float friction = 0.1f;

    TFCollision collision = new TFCollision();

    TFRayCollider rayCollider;
    TFRigidbody tfRigidBody;
    Rigidbody physxRigidBody;
    Vector3 anchor;
    float currentDistance;

    public bool showHelp = false;

    LineRenderer lineRenderer;

    void Awake()
    {
        rayCollider = gameObject.GetComponent<TFRayCollider>();
        // Kept disabled; here it serves only the explicit Collide calls in Update.
        rayCollider.enabled = false;
        lineRenderer = gameObject.GetComponent<LineRenderer>();
    }

    void Start()
    {
        lineRenderer.enabled = false;
    }

    void FixedUpdate()
    {
        // the following code is a mouse drag physics example, with a line
        // representing the drag direction/magnitude
        if (Input.GetMouseButton(0))
        {
            if (tfRigidBody != null)
            {
                // The anchor is stored in local space, so the pulled point follows the body as it
                // moves and turns.
                Vector3 worldPoint = tfRigidBody.transform.TransformPoint(anchor);
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                Vector3 worldTarget = ray.origin + ray.direction * currentDistance;
                // The pull grows with distance: with force 0.1, a target 2 units away gives a
                // force of 0.2.
                tfRigidBody.AddForceAtPosition((worldTarget - worldPoint) * force, worldPoint);
                Debug.DrawLine(worldPoint, worldTarget, Color.white);
                Vector3 velocity = tfRigidBody.GetPointVel(worldPoint);
                // Damping opposes the anchor's velocity: 3 units/s at friction 0.1 gives 0.3.
                tfRigidBody.AddForceAtPosition(-velocity * friction, worldPoint);
                
                lineRenderer.enabled = true;
                lineRenderer.useWorldSpace = true;
                lineRenderer.SetPosition(0, worldTarget);
                lineRenderer.SetPosition(1, worldPoint);
            }

            if (physxRigidBody != null)
            {
                Vector3 worldPoint = physxRigidBody.transform.TransformPoint(anchor);
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                Vector3 worldTarget = ray.origin + ray.direction * currentDistance;
                physxRigidBody.AddForceAtPosition((worldTarget - worldPoint) * force, worldPoint);
                Debug.DrawLine(worldPoint, worldTarget, Color.white);
                // Takes the anchor in local space, matching how it was stored.
                Vector3 velocity = physxRigidBody.GetRelativePointVelocity(anchor);
                physxRigidBody.AddForceAtPosition(-velocity * friction, worldPoint);
                
                lineRenderer.enabled = true;
                lineRenderer.useWorldSpace = true;
                lineRenderer.SetPosition(0, worldTarget);
                lineRenderer.SetPosition(1, worldPoint);
            }
        }
        else
        {
            tfRigidBody = null;
            physxRigidBody = null;
            anchor = Vector3.zero;
            // MaxValue stands for no grab, and Update compares new hits against it.
            currentDistance = float.MaxValue;
            lineRenderer.enabled = false;
        }
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            // The ray collider is placed at the ray's origin and aimed along the mouse ray before
            // testing against every engine collider.
            transform.position = ray.origin;
            transform.forward = ray.direction;
            // Starting with no distance limit lets any first hit be accepted.
            currentDistance = float.MaxValue;

            foreach (TFCollider collider in TFEngine.Instance.colliders)
            {
                collision.contactGeoms.Clear();
                if (collision.Collide(rayCollider, collider) > 0)
                {
                    // Only the first contact is used, both to measure distance and to set the
                    // anchor.
                    float distance = (collision.contactGeoms[0].pos - transform.position).magnitude;
                    // Colliders without a TF rigidbody can't be dragged and are skipped.
                    if (distance < currentDistance && collider.tfRigidbody != null)
                    {
                        currentDistance = distance;
                        tfRigidBody = collider.tfRigidbody;
                        anchor = tfRigidBody.transform.InverseTransformPoint(collision.contactGeoms[0].pos);
                    }
                }
            }

            RaycastHit[] hits = Physics.RaycastAll(ray, rayCollider.length);
            foreach (RaycastHit hit in hits)
            {
                // Only hits closer than the best TF hit replace it, so the nearer of the two is
                // grabbed.
                if (hit.distance < currentDistance)
                {
                    Rigidbody rb = hit.collider.attachedRigidbody;
                    if (rb != null && !rb.isKinematic)
                    {
                        currentDistance = hit.distance;
                        physxRigidBody = rb;
                        anchor = physxRigidBody.transform.InverseTransformPoint(hit.point);
                        // Clearing the TF body stops FixedUpdate from pulling both bodies.
                        tfRigidBody = null;
                    }
                }
            }
        }
    }

    void OnGUI()
    {
        if (showHelp)
        {
            GUI.Box(new Rect(0, Screen.height - 25, Screen.width, 25), "PhysicsHand: Left click, move mouse, to move objects around ");
        }
    }
}
