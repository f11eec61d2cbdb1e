/*
 * Holds shared float tolerances, unit axis vectors and helpers that take absolute values per
 * component of a vector or of a matrix's 3x3 part.
 */
using UnityEngine;

namespace TF
{
public enum Axis { X, Y, Z }

internal class TFMath
{
	public const float SMALL = 1e-3f;
	public const float VERYSMALL = 1e-9f;
	/// <summary>
	/// This is float machine epsilon, 2^-23, the gap between 1 and the next larger float.
	/// </summary>
	public const float Epsilon = 1.192092896e-07F;

	/// <summary>
	/// Each access builds a new vector, so callers can't alter a shared value.
	/// </summary>
	public static Vector3 UnitX
	{
		get { return new Vector3(1, 0, 0); }
	}
	public static Vector3 UnitY
	{
		get { return new Vector3(0, 1, 0); }
	}
	public static Vector3 UnitZ
	{
		get { return new Vector3(0, 0, 1); }
	}

	/// <summary>
	/// Only the upper-left 3x3 block is made positive. The translation column and bottom row pass
	/// through, so m00 = -0.5 becomes 0.5 while m03 = -5 stays -5.
	/// </summary>
	public static Matrix4x4 Abs3x3(Matrix4x4 m)
	{
		Matrix4x4 result;
		result.m00 = Mathf.Abs(m.m00);
		result.m01 = Mathf.Abs(m.m01);
		result.m02 = Mathf.Abs(m.m02);
		result.m03 = m.m03;

		result.m10 = Mathf.Abs(m.m10);
		result.m11 = Mathf.Abs(m.m11);
		result.m12 = Mathf.Abs(m.m12);
		result.m13 = m.m13;

		result.m20 = Mathf.Abs(m.m20);
		result.m21 = Mathf.Abs(m.m21);
		result.m22 = Mathf.Abs(m.m22);
		result.m23 = m.m23;

		result.m30 = m.m30;
		result.m31 = m.m31;
		result.m32 = m.m32;
		result.m33 = m.m33;
		return result;
	}

	public static Vector3 Abs3(Vector3 v)
	{
		Vector3 result;
		result.x = Mathf.Abs(v.x);
		result.y = Mathf.Abs(v.y);
		result.z = Mathf.Abs(v.z);
		return result;
	}
}
}
