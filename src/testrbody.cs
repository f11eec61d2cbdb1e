/*
 * Passes the torque field to the required TFRigidbody's AddRelativeTorque every frame.
 */
using UnityEngine;
using TF;

[RequireComponent(typeof(TFRigidbody))]
public class testrbody : MonoBehaviour
{
    public Vector3 torque;

    void Start()
    {
        
    }
    
    void Update()
    {
        gameObject.GetComponent<TFRigidbody>().AddRelativeTorque(torque);
    }
}
