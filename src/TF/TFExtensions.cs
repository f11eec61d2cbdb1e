using UnityEngine;

namespace TF {
	public static class Vector3Extension {

		/// <summary>
		/// False when a component is NaN or infinite.
		/// </summary>
		public static bool IsValid(Vector3 v) {
			return !(float.IsNaN(v.x) || float.IsNaN(v.y) || float.IsNaN(v.z) ||
			         float.IsInfinity(v.x) || float.IsInfinity(v.y) || float.IsInfinity(v.z));
		}

		/// <summary>
		/// Two unit vectors p and q perpendicular to n and to each other, so that (n, p, q) is a
		/// basis.
		/// </summary>
		public static void PlaneSpace(Vector3 n, out Vector3 p, out Vector3 q) {
			if (Mathf.Abs(n.z) > 0.7071067f) {
				// p in the y-z plane
				float a = n.y * n.y + n.z * n.z;
				float k = 1f / Mathf.Sqrt(a);
				p = new Vector3(0, -n.z * k, n.y * k);
				q = new Vector3(a * k, -n.x * p.z, n.x * p.y);
			} else {
				// p in the x-y plane
				float a = n.x * n.x + n.y * n.y;
				float k = 1f / Mathf.Sqrt(a);
				p = new Vector3(-n.y * k, n.x * k, 0);
				q = new Vector3(-n.z * p.y, n.z * p.x, a * k);
			}
		}

		/// <summary>
		/// Time derivative of the rotation q under the world angular velocity w: 0.5 * (0, w) * q.
		/// </summary>
		public static Quaternion DQfromW(Vector3 w, Quaternion q) {
			return new Quaternion(
				0.5f * ( w.x * q.w + w.y * q.z - w.z * q.y),
				0.5f * (-w.x * q.z + w.y * q.w + w.z * q.x),
				0.5f * ( w.x * q.y - w.y * q.x + w.z * q.w),
				0.5f * (-w.x * q.x - w.y * q.y - w.z * q.z));
		}

		/// <summary>
		/// Draws a small cross of the given size at this point.
		/// </summary>
		public static void Draw(this Vector3 pos, float size, Color color) {
			float h = size * 0.5f;
			Debug.DrawLine(pos - Vector3.right * h, pos + Vector3.right * h, color);
			Debug.DrawLine(pos - Vector3.up * h, pos + Vector3.up * h, color);
			Debug.DrawLine(pos - Vector3.forward * h, pos + Vector3.forward * h, color);
		}

		/// <summary>
		/// True when a component of this scale differs from one by more than epsilon.
		/// </summary>
		public static bool HasScale(this Vector3 scale, float epsilon) {
			return Mathf.Abs(scale.x - 1f) > epsilon || Mathf.Abs(scale.y - 1f) > epsilon || Mathf.Abs(scale.z - 1f) > epsilon;
		}
	}

	public static class QuaternionExtension {

		// conjugate, the inverse of a unit quaternion
		public static Quaternion transpose(this Quaternion q) {
			return new Quaternion(-q.x, -q.y, -q.z, q.w);
		}

		public static void invert_xyz(ref this Quaternion q) {
			q.x = -q.x;
			q.y = -q.y;
			q.z = -q.z;
		}

		public static Vector3 xyz(this Quaternion q) {
			return new Vector3(q.x, q.y, q.z);
		}

		// q += dq * s
		public static void MultiplyAdd(ref this Quaternion q, Quaternion dq, float s) {
			q.x += dq.x * s;
			q.y += dq.y * s;
			q.z += dq.z * s;
			q.w += dq.w * s;
		}

		public static Quaternion Normalize(Quaternion q) {
			float l = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
			if (l <= 0) return Quaternion.identity;
			return new Quaternion(q.x / l, q.y / l, q.z / l, q.w / l);
		}
	}

	public static class Matrix4x4Extension {

		/// <summary>
		/// The cross-product matrix of a (A * v = a x v) in the upper 3x3, with m33 = 1.
		/// </summary>
		public static Matrix4x4 SetCrossMatrixPlus(Vector3 a) {
			Matrix4x4 m = Matrix4x4.zero;
			m[0, 1] = -a.z; m[0, 2] = a.y;
			m[1, 0] = a.z; m[1, 2] = -a.x;
			m[2, 0] = -a.y; m[2, 1] = a.x;
			m[3, 3] = 1;
			return m;
		}

		/// <summary>
		/// Product of the upper 3x3 blocks, with m33 = 1 and the rest zero.
		/// </summary>
		public static Matrix4x4 Multiply3x3(Matrix4x4 a, Matrix4x4 b) {
			Matrix4x4 m = Matrix4x4.zero;
			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 3; j++)
					m[i, j] = a[i, 0] * b[0, j] + a[i, 1] * b[1, j] + a[i, 2] * b[2, j];
			m[3, 3] = 1;
			return m;
		}

		/// <summary>
		/// Sum of the upper three rows; the bottom row is a's.
		/// </summary>
		public static Matrix4x4 Add4x3(Matrix4x4 a, Matrix4x4 b) {
			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 4; j++)
					a[i, j] += b[i, j];
			return a;
		}

		// transpose of the upper 3x3 times v
		public static Vector3 MultiplyVectorByTranspose(this Matrix4x4 m, Vector3 v) {
			return new Vector3(
				m.m00 * v.x + m.m10 * v.y + m.m20 * v.z,
				m.m01 * v.x + m.m11 * v.y + m.m21 * v.z,
				m.m02 * v.x + m.m12 * v.y + m.m22 * v.z);
		}

		public static Vector3 GetColumn3(this Matrix4x4 m, int i) {
			return new Vector3(m[0, i], m[1, i], m[2, i]);
		}
	}

	public static class TransformExtension {

		// the transform's world axis named by axis
		public static Vector3 GetAxis(this Transform t, Axis axis) {
			switch (axis) {
				case Axis.X: return t.right;
				case Axis.Y: return t.up;
				default: return t.forward;
			}
		}

		// the unit axis named by axis
		public static Vector3 GetAxis(Axis axis) {
			switch (axis) {
				case Axis.X: return Vector3.right;
				case Axis.Y: return Vector3.up;
				default: return Vector3.forward;
			}
		}

		// number of ancestors, 0 for a root
		public static int GetDepthInHierarchy(this Transform t) {
			int depth = 0;
			for (Transform p = t.parent; p != null; p = p.parent)
				depth++;
			return depth;
		}
	}
}
