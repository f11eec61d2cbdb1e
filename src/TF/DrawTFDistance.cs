/*
 * Each frame this draws a world-space line between the two points exposed by the TFDistance on the
 * same GameObject, using its LineRenderer; both components are fetched once in Awake.
 */
using UnityEngine;

namespace TF
{
    [RequireComponent(typeof(TFDistance))]
    [RequireComponent(typeof(LineRenderer))]
    public class DrawTFDistance : MonoBehaviour
    {
        private LineRenderer lineRenderer;
        TFDistance tfDistance;
 
        void Awake()
        {
            lineRenderer = gameObject.GetComponent<LineRenderer>();
            tfDistance = gameObject.GetComponent<TFDistance>();
        }
 
        void Update()
        {
            lineRenderer.enabled = true;
            lineRenderer.useWorldSpace = true;
            lineRenderer.SetPosition( 0, tfDistance.WorldPos0_ );
            lineRenderer.SetPosition( 1, tfDistance.WorldPos1_);
        }
    }
} // namespace TF
