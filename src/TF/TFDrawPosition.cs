/*
 * Each frame, while the engine's drawPhysics flag is set, passes this object's position, size and
 * color to Vector3Extension.Draw.
 */
using UnityEngine;

namespace TF
{
public class TFDrawPosition : MonoBehaviour
{
	[Tooltip("Draw size if drawPhysics")]
	public float size = 0.1f;
	[Tooltip("Color if drawPhysics")]
	public Color color = Color.white;

	void Update()
	{
		if (Singleton<TFEngine>.Instance.drawPhysics)
			Vector3Extension.Draw(transform.position, size, color);
	}
}
}
