using UnityEngine;

namespace TF {
	/// <summary>
	/// Inspector hint: show the upper 3x3 block of a Matrix4x4 field.
	/// </summary>
	public class Matrix3x3Attribute : PropertyAttribute {
	}

	/// <summary>
	/// Inspector hint: show an enum field as a set of flags.
	/// </summary>
	public class EnumFlagsFieldAttribute : PropertyAttribute {
	}
}
