using UnityEngine;
using System;

namespace TF
{
	/// <summary>
	/// Single-row constraint holding the distance between two end points at the target, pushing
	/// only on the sides whose limit is enabled.
	/// </summary>
	public class TFDistance : TFJoint
	{
		public Transform endPoint0;
		public Transform endPoint1;
		public float targetDistance;
		public float distanceMultiplier;
		public bool lowLimit = true;
		public bool highLimit = true;

		Vector3 anchor1_;
		Vector3 anchor0_;
		Vector3 waxis0;
		float distance0;

		//****************************************************************************
		// distance

		public float TargetDistance
		{
			// A negative target is treated as zero.
			get { return Mathf.Max(targetDistance, 0); }
		}

		public float Distance
		{
			get
			{
				Vector3 direction;
				return GetDistance(out direction);
			}
		}

		public override void getInfo1(ref TFJoint.Info1 info)
		{
			// A row is added only when an enabled limit is exceeded; at exactly the target there
			// is none.
			info.m = 0;
		
			// Cached for getInfo2, which must run after this call in the same step.
			distance0 = GetDistance(out waxis0);
		
			if (lowLimit && distance0 < TargetDistance)
				info.m = 1;

			if (highLimit && distance0 > TargetDistance)
				info.m = 1;
		}

		public Vector3 WorldPos1_
		{
			get
			{
				TFRigidbody body = node1_.body;
				if (body != null)
					return body.transform.TransformPoint(anchor1_);

				if (endPoint1 != null)
					return endPoint1.position;

				return body1.transform.position;
			}
		}

		public Vector3 WorldPos0_
		{
			get
			{
				TFRigidbody body = node0_.body;
				if (body != null)
					return body.transform.TransformPoint(anchor0_);

				if (endPoint0 != null)
					return endPoint0.position;

				return body0.transform.position;
			}
		}

		// compute the distance between the two ends and the unit direction from end 1 to end 0
		public float GetDistance(out Vector3 _waxis0)
		{
			Vector3 p = WorldPos0_ - WorldPos1_;
			float d = p.magnitude;
			// If the ends coincide, d is 0 and any unit direction will do: x is taken.
			_waxis0 = d > 0 ? p / d : Vector3.right;
			return d;
		}

		public override void getInfo2(ArraySegment<TFJoint.Constraint> J)
		{
			// we want: |p1+R1*a1-p0-R0*a0| = dist-distance
			//     p1,p0 = pos of each body
			// R1,R2 = rotation matrix for each body
			//    a1,a0 = anchor point offset from p1,p2 (either or both can be zero)

			TFRigidbody b1 = node1_.body;
			TFRigidbody b0 = node0_.body;

			Vector3 a1 = b1.transform.TransformDirection(anchor1_);
			Vector3 a0 = Vector3.zero;

			J.Array[J.Offset].J1l = waxis0;	// body 1 linear
			J.Array[J.Offset].J1a = Vector3.Cross(a1, waxis0);
			if (b0 != null)
			{
				a0 = b0.transform.TransformDirection(anchor0_);
				J.Array[J.Offset].J2l = -waxis0;			// body 2 linear
				J.Array[J.Offset].J2a = -Vector3.Cross(a0, waxis0);
			}

			float k = Constraint.fps * erp;
			J.Array[J.Offset].cfm = cfm;
			// For example, with target 2, current distance 2.5 and k 10, c is 5.
			J.Array[J.Offset].c = k * (distance0 - TargetDistance);

			// A disabled limit pins that side of the impulse range to zero, so the row can only
			// act one way.
			J.Array[J.Offset].lo = lowLimit ? float.MinValue : 0f;
			J.Array[J.Offset].hi = highLimit ? float.MaxValue : 0f;
		}

		public override void InitAfterResetScales()
		{
			// Without an end point the anchor stays at the body origin.
			anchor1_ = Vector3.zero;
			anchor0_ = Vector3.zero;
			TFRigidbody b1 = node1_.body;
			if (b1 != null)
			{
				if (endPoint1 != null)
					anchor1_ = b1.transform.InverseTransformPoint(endPoint1.position);

				TFRigidbody b0 = node0_.body;
				if (b0 != null && endPoint0 != null)
					anchor0_ = b0.transform.InverseTransformPoint(endPoint0.position);
			}
		}
	}
}
