/*
 * Welds body1 to body0, or to this joint's own transform when body0 is absent.
 * InitAfterResetScales records body1's position in that partner frame and their relative rotation.
 * getInfo2 then builds three linear rows from the offset and passes qrel to setFixedOrientation.
 */
using System;
using UnityEngine;

namespace TF
{
	public class TFFixed : TFJoint
	{
		Quaternion qrel; // initial body 1 -> body 2 rotation
		Vector3 offset; // relative offset between the bodies

		//****************************************************************************
		// fixed

		public override void getInfo1(ref TFJoint.Info1 info)
		{
			// Six rows: the three position rows built here plus those set by setFixedOrientation.
			info.m = 6;
		}

		public override void getInfo2(ArraySegment<TFJoint.Constraint> J)
		{
			setFixedOrientation(J, qrel, 3);

			J.Array[J.Offset].J1l = new Vector3(1, 0, 0);
			J.Array[J.Offset+1].J1l = new Vector3(0, 1, 0);
			J.Array[J.Offset+2].J1l = new Vector3(0, 0, 1);

			J.Array[J.Offset].cfm = cfm;
			J.Array[J.Offset+1].cfm = cfm;
			J.Array[J.Offset+2].cfm = cfm;

			TFRigidbody b1 = node1_.body;

			// Without body1, only the unit J1l rows and cfm are written, with no error term.
			if (b1)
			{
				TFRigidbody b0 = node0_.body;

				float k = Constraint.fps * erp;
				Vector3 q;
				if (b0)
				{
					// omega starts as the world point where body1 should sit, so a target of
					// (0,2,0) with body1 at (0,1.9,0) gives q = (0,0.1,0)*k.
					Vector3 omega = b0.transform.TransformPoint(offset);
					q = (omega - b1.transform.position) * k;
					// Subtracting body0's position turns omega into the lever arm from body0's
					// centre.
					omega -= b0.transform.position;
					// Each row is a unit axis crossed with omega, on body0 whose turn moves the weld
					// point.
					J.Array[J.Offset].J2a = new Vector3(0f, -omega.z, omega.y);
					J.Array[J.Offset+1].J2a = new Vector3(omega.z, 0, -omega.x);
					J.Array[J.Offset+2].J2a = new Vector3(-omega.y, omega.x, 0);

					J.Array[J.Offset].J2l = new Vector3(-1f, 0f, 0f);
					J.Array[J.Offset+1].J2l = new Vector3(0f, -1f, 0f);
					J.Array[J.Offset+2].J2l = new Vector3(0f, 0f, -1f);
				}
				else
				{
					// With no body0, the target point stays fixed in this joint's own frame.
					q = (transform.TransformPoint(offset) - b1.transform.position) * k;
				}
				J.Array[J.Offset].c = q.x;
				J.Array[J.Offset+1].c = q.y;
				J.Array[J.Offset+2].c = q.z;
			}
		}

		public override void InitAfterResetScales()
		{
			TFRigidbody b1 = node1_.body;
			if (b1 != null)
			{
				TFRigidbody b0 = node0_.body;
				if (b0 != null)
				{
					// getInfo2 reads offset and qrel, so this must run first.
					offset = b0.transform.InverseTransformPoint(b1.transform.position);
					qrel = b1.transform.rotation.transpose() * b0.transform.rotation;
				}
				else
				{
					offset = transform.InverseTransformPoint(b1.transform.position);
					qrel = b1.transform.rotation.transpose() * transform.rotation;
				}
			}
		}
	}
}
