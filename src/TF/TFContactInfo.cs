/*
 * Plain data pairing a contact's surface parameters with a direction vector.
 */
using UnityEngine;

namespace TF
{
public struct TFContactInfo
{
	public TFSurfaceParameters surface;
	public Vector3 fdir1;
};
}
