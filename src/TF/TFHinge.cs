using UnityEngine;
using System;

namespace TF
{
	/// <summary>
	/// Hinge: three ball rows, two rows keeping the axes aligned, and an optional sixth row for the
	/// limit or motor.
	/// </summary>
	public class TFHinge : TFJoint
	{
		public Axis axis = Axis.Y;

		Vector3 anchor1_; // position of anchor rel to l.body1
		Vector3 anchor0_; // position of anchor rel to l.body0
		Vector3 axis1_; // axis relative to l.body1
		Vector3 axis0_; // axis relative to l.body0
		Quaternion qrel; // initial relative rotation of body1 and 2
		float angle;

		public TFJointLimitMotor limot = new TFJointLimitMotor();

		//****************************************************************************
		// hinge

		public override void getInfo1(ref TFJoint.Info1 info)
		{
			// A sixth row is needed only when the motor has force or a rotational limit is
			// reached.
			info.m = 5;

			if (limot.fmax > 0)
				info.m = 6;

			if (limot.HasRotationalLimits)
			{
				// The angle is in degrees and is computed only when limits exist.
				angle = getHingeAngle(node1_.body, node0_.body, axis1_, qrel) * Mathf.Rad2Deg;
				if (limot.testRotationalLimit(angle))
					info.m = 6;
			}
		}

		void Update()
		{
		}

		public override void getInfo2(ArraySegment<TFJoint.Constraint> J)
		{
			// set three ball-and-socket rows
			setBall(J, anchor1_, anchor0_);

			// set the two hinge rows
			// the hinge axes should be the same in both bodies
			J.Array[J.Offset + 3].cfm = cfm;
			J.Array[J.Offset + 4].cfm = cfm;

			// Assumes node1_ holds a body.
			Vector3 hingeAxis1 = node1_.body.transform.TransformDirection(axis1_);
			Vector3 u, v;
			// a vector perpendicular to hinge axis 1 (in world space)
			Vector3Extension.PlaneSpace(hingeAxis1, out u, out v);
			// here u and v are perpendicular to axis1

			J.Array[J.Offset + 3].J1a = u;
			J.Array[J.Offset + 4].J1a = v;
			if (node0_.body)
			{
				J.Array[J.Offset + 3].J2a = -u;
				J.Array[J.Offset + 4].J2a = -v;
			}

			// compute the two elements of Jacobian that constrain relative rotation along
			// the axes perpendicular to the hinge axis
			Vector3 q;
			if (node0_.body)
			{
				q = node0_.body.transform.TransformDirection(axis0_);
			}
			else
			{
				q = transform.TransformDirection(axis0_);
			}

			// The cross product is zero when the axes are aligned; its components along u and v
			// give the misalignment. With k 10 and 0.02 along u, c is 0.2.
			Vector3 qcrossa1 = Vector3.Cross(hingeAxis1, q);

			float k = Constraint.fps * erp;
			J.Array[J.Offset + 3].c = k * Vector3.Dot(qcrossa1, u);
			J.Array[J.Offset + 4].c = k * Vector3.Dot(qcrossa1, v);

			// The limit/motor row is placed at index 5 and acts about body1's hinge axis.
			limot.addLimot(this, J, 5, hingeAxis1, true);
		}

		public override void InitAfterResetScales()
		{
			TFRigidbody b1 = node1_.body;
			if (b1 != null)
			{
				// Anchors and axes are taken from this joint's transform and its chosen axis,
				// stored in each body's local space.
				anchor1_ = b1.transform.InverseTransformPoint(transform.position);
				axis1_ = b1.transform.InverseTransformDirection(TransformExtension.GetAxis(transform, axis));

				TFRigidbody b0 = node0_.body;
				if (b0 != null)
				{
					anchor0_ = b0.transform.InverseTransformPoint(transform.position);
					axis0_ = b0.transform.InverseTransformDirection(TransformExtension.GetAxis(transform, axis));

					qrel = b1.transform.rotation.transpose() * b0.transform.rotation;
				}
				else
				{
					anchor0_ = Vector3.zero;
					// With no body0, the axis is kept in this joint's local frame, and getInfo2
					// converts it through this transform.
					axis0_ = TransformExtension.GetAxis(axis);

					qrel = b1.transform.rotation.transpose() * transform.rotation;
				}
			}
		}

		/// <summary>
		/// Applies a torque about the hinge axis to body1.
		/// </summary>
		/// <remarks>Equal and opposite torque is applied if body0 is set.</remarks>
		public void AddTorque(float torque)
		{
			if (node1_.body)
			{
				// For example, torque 3 gives a vector of length 3 along the world hinge axis.
				Vector3 hingeAxis1 = node1_.body.transform.TransformDirection(axis1_) * torque;
				node1_.body.AddTorque(hingeAxis1);

				if (node0_.body)
				{
					node0_.body.AddTorque(-hingeAxis1);
				}
			}
		}

		/// <summary>
		/// Angle returned in degrees.
		/// </summary>
		public float GetAngle()
		{
			return getHingeAngle(node1_.body, node0_.body, axis1_, qrel) * Mathf.Rad2Deg;
		}

		public float GetAngleRate()
		{
			// Rate of body1 relative to body0 about body1's hinge axis; 0 without body1.
			if (node1_.body)
			{
				Vector3 vec = node1_.body.transform.TransformDirection(axis1_);
				float angleRate1 = Vector3.Dot(vec, node1_.body.velocities.current.angular);
				if (node0_.body)
				{
					angleRate1 -= Vector3.Dot(vec, node0_.body.velocities.current.angular);
				}
				return angleRate1;
			}
			return 0;
		}
	}
}
