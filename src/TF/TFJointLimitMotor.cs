using System;
using UnityEngine;

namespace TF {
	/// <summary>
	/// Limit and motor of a joint's extra constraint row. Stops are in the unit the joint measures
	/// its angle in (TFHinge and TFHinge3: degrees); the row's error is in radians.
	/// </summary>
	[Serializable]
	public class TFJointLimitMotor {
		[Tooltip("Motor target velocity")]
		public float vel;
		[Tooltip("Maximum motor force or torque; above 0 the joint is powered")]
		public float fmax;
		[Tooltip("Low stop")]
		public float lostop = float.NegativeInfinity;
		[Tooltip("High stop")]
		public float histop = float.PositiveInfinity;
		[Tooltip("Scales the motor force when powered away from a stop")]
		public float fudge_factor = 1;
		[Tooltip("Motor constraint force mixing")]
		public float normal_cfm = TFJoint.DEFAULT_CFM;
		[Tooltip("Stops error reduction parameter")]
		public float stop_erp = TFJoint.DEFAULT_ERP;
		[Tooltip("Stops constraint force mixing")]
		public float stop_cfm = TFJoint.DEFAULT_LIMOT_STOP_CFM;
		[Tooltip("Bounciness of the stops")]
		public float bounce;

		// 0 free, 1 at the low stop, 2 at the high stop
		internal int limit;
		// how far past the stop
		internal float limit_err;

		public bool HasRotationalLimits {
			get { return lostop > float.NegativeInfinity || histop < float.PositiveInfinity; }
		}

		/// <summary>
		/// Records in limit and limit_err whether angle has passed a stop.
		/// </summary>
		public bool testRotationalLimit(float angle) {
			if (angle <= lostop) {
				limit = 1;
				limit_err = angle - lostop;
				return true;
			}
			if (angle >= histop) {
				limit = 2;
				limit_err = angle - histop;
				return true;
			}
			limit = 0;
			return false;
		}

		/// <summary>
		/// Fills row as a limit and/or motor about (or along) ax1; returns the rows written, 0 or 1.
		/// </summary>
		public int addLimot(TFJoint joint, ArraySegment<TFJoint.Constraint> J, int row, Vector3 ax1, bool rotational) {
			bool powered = fmax > 0;
			if (!powered && limit == 0)
				return 0;

			int i = J.Offset + row;
			TFRigidbody body1 = joint.node1_.body;
			TFRigidbody body0 = joint.node0_.body;
			if (rotational) {
				J.Array[i].J1a = ax1;
				if (body0 != null)
					J.Array[i].J2a = -ax1;
			} else {
				J.Array[i].J1l = ax1;
				if (body0 != null)
					J.Array[i].J2l = -ax1;
			}

			// limited low and high at once: the motor can't act
			if (limit != 0 && lostop == histop)
				powered = false;

			if (powered) {
				J.Array[i].cfm = normal_cfm;
				if (limit == 0) {
					J.Array[i].c = vel;
					J.Array[i].lo = -fmax;
					J.Array[i].hi = fmax;
				} else {
					// Powered at a stop: the row only holds the stop, so the motor's force is
					// applied to the bodies directly, scaled when it pulls away from the stop.
					float fm = fmax;
					if (vel > 0 || (vel == 0 && limit == 2))
						fm = -fm;
					if ((limit == 1 && vel > 0) || (limit == 2 && vel < 0))
						fm *= fudge_factor;
					if (rotational) {
						if (body0 != null)
							body0.AddTorque(fm * ax1);
						body1.AddTorque(-fm * ax1);
					} else {
						if (body0 != null)
							body0.AddForce(fm * ax1);
						body1.AddForce(-fm * ax1);
					}
				}
			}

			if (limit != 0) {
				float err = rotational ? limit_err * Mathf.Deg2Rad : limit_err;
				J.Array[i].c = -TFJoint.Constraint.fps * stop_erp * err;
				J.Array[i].cfm = stop_cfm;
				if (lostop == histop) {
					J.Array[i].lo = float.MinValue;
					J.Array[i].hi = float.MaxValue;
				} else {
					if (limit == 1) {
						J.Array[i].lo = 0;
						J.Array[i].hi = float.MaxValue;
					} else {
						J.Array[i].lo = float.MinValue;
						J.Array[i].hi = 0;
					}
					if (bounce > 0) {
						// relative velocity along the row; bounce only on an incoming one
						float v = rotational ? Vector3.Dot(body1.velocities.current.angular, ax1) : Vector3.Dot(body1.velocities.current.linear, ax1);
						if (body0 != null)
							v -= rotational ? Vector3.Dot(body0.velocities.current.angular, ax1) : Vector3.Dot(body0.velocities.current.linear, ax1);
						if (limit == 1 && v < 0) {
							float newc = -bounce * v;
							if (newc > J.Array[i].c) J.Array[i].c = newc;
						} else if (limit == 2 && v > 0) {
							float newc = -bounce * v;
							if (newc < J.Array[i].c) J.Array[i].c = newc;
						}
					}
				}
			}
			return 1;
		}
	}
}
