/*
 * Ties body1's position to an anchor fixed on body0, keeps body0's up axis and body1's right axis
 * at right angles, and can limit or drive rotation about each axis. InitAfterResetScales must run
 * first, storing the anchor, both axes in their bodies' local frames, rake, and the reference
 * vectors v0 and v1. Each step, getInfo1 counts rows (four fixed, plus optional limot rows) and
 * getInfo2 fills them in the same order: three positional rows from setBall3, the hinge row, then
 * limot0 and limot1.
 */
using System;
using UnityEngine;

namespace TF {
  public class TFHinge3 : TFJoint {
    private Vector3 anchor0;
    private Vector3 axis0;
    private Vector3 axis1;
    private float c0;
    private float s0;
    private Vector3 v0;
    private Vector3 v1;

    public float rake;
    /// <summary>
    /// Blend weight in HINGE3_GET_AXIS_INFO: 0 makes wforward the cross product of the axes, 1 the
    /// direction from body0's axis line to body1.
    /// </summary>
    public float rotToPos;

    [Tooltip("suspension parameters (erp,cfm)")]
    public float susp_erp;
    [Tooltip("suspension parameters (erp,cfm)")]
    public float susp_cfm;
    [Tooltip("suspension parameters (erp,cfm)")]
    public float susp_preload;

    public TFJointLimitMotor limot0 = new TFJointLimitMotor();
    public TFJointLimitMotor limot1 = new TFJointLimitMotor();

    /// <summary>
    /// AttachSwapped stores body0 in node1_ and body1 in node0_, so these swapped getters give
    /// back node0.body == body0 and node1.body == body1.
    /// </summary>
    private JointNode node0 { get { return this.node1_; } }
    private JointNode node1 { get { return this.node0_; } }

    public override void getInfo1(ref Info1 info) {
      info.m = 4;

      // see if we're at a joint limit.
      int limit = 0;
      if (limot0.HasRotationalLimits) {
        // measure extra Hinge2 angle, in degrees as the stops are
        float angle = MeasureHinge2Angle() * Mathf.Rad2Deg;
        if (limot0.testRotationalLimit(angle)) {
          limit = 1;
        }
      }

      // if we're at the low limit then we must have an inequality row
      if (limit != 0 || limot0.fmax > 0f) {
        info.m += 1;
      }

      // limot1 never counts a stop: its limit flag is cleared and it takes a row only when fmax is
      // positive.
      limot1.limit = 0;

      if (limot1.fmax > 0f) {
        info.m += 1;
      }
    }

    /// <summary>
    /// Gives body1's axis angle about body0's axis against v0 and v1 in body0's frame, sign
    /// reversed. Right after makeHinge2V0andV1 the projection lies along v0, giving 0; lying along
    /// v1 gives -atan2(1, 0) = -π/2.
    /// </summary>
    public float MeasureHinge2Angle() {
      // extra angle measurement
      Vector3 ax1 = node1.body.transform.TransformDirection(axis1);
      Vector3 proj = node0.body.transform.InverseTransformDirection(ax1);
      float dp = Vector3.Dot(v0, proj);
      float cross = Vector3.Dot(v1, proj);
      return -Mathf.Atan2(cross, dp);
    }

    private void HINGE2_GET_AXIS_INFO(out Vector3 wax0, out Vector3 wax1, out Vector3 wforward, out float sin_angle, out float cos_angle) {
      wax0 = node0.body.transform.TransformDirection(axis0);
      wax1 = node1.body.transform.TransformDirection(axis1);
      wforward = Vector3.Cross(wax0, wax1);
      sin_angle = wforward.magnitude;
      cos_angle = Vector3.Dot(wax0, wax1);
      wforward.Normalize();
    }

    public Vector3 WorldAxis0 { get { return node0.body.transform.TransformDirection(axis0); } }

    private void HINGE3_GET_AXIS_INFO(out Vector3 wax0, out Vector3 wax1, out Vector3 wforward, out float sin_angle, out float cos_angle) {
      wax0 = node0.body.transform.TransformDirection(axis0);
      wax1 = node1.body.transform.TransformDirection(axis1);
      Vector3 xx = Vector3.Cross(wax0, wax1);
      sin_angle = xx.magnitude;
      cos_angle = Vector3.Dot(wax0, wax1);

      // get an axis which is perpendicular with ax1 and ax2
      // and points from body1 to body2 at the rolling position.

      // project body2-to-body1 vector onto the wheel plane and normalize
      Vector3 b1 = node0.body.transform.TransformPoint(anchor0);
      // Nearest point to body1 on the line through the world anchor along wax0, so temp points
      // from that line to body1 at right angles to wax0.
      Vector3 relative_pos = Vector3.Dot(node1.body.transform.position - b1, wax0) * wax0 + b1;
      Vector3 temp = node1.body.transform.position - relative_pos;
      temp.Normalize();

      wforward = xx * (1f - rotToPos) + temp * rotToPos;
      wforward.Normalize();
    }

    public override void getInfo2(ArraySegment<Constraint> J) {
      float sin_angle, cos_angle;
      Vector3 wax0, wax1, wforward;
      // Outputs are passed crosswise: wax1 here receives body0's world axis (from the joint's up)
      // and wax0 body1's (from the joint's right), matching setBall3's wup and wright.
      HINGE3_GET_AXIS_INFO(out wax1, out wax0, out wforward, out sin_angle, out cos_angle);
      wforward.Normalize();

      // set the 3 ball-and-socket rows
      setBall3(J, anchor0, rake, wax0, wax1, wforward, susp_erp, susp_cfm, susp_preload);
      J.Array[J.Offset + 3].J1a = wforward;
      if (node1.body != null)
        J.Array[J.Offset + 3].J2a = -wforward;

      // set the Hinge rows
      float k = Constraint.fps * erp;
      // With c0 = 0 and s0 = 1 this is -k·cos_angle, pushing the axes back to perpendicular.
      // Example: fps 60, erp 0.2, cos 0.05 gives c = -0.6.
      J.Array[J.Offset + 3].c = k * (c0 * sin_angle - s0 * cos_angle);
      J.Array[J.Offset + 3].cfm = cfm;

      // limot0 acts about body0's axis, limot1 about body1's; adding addLimot's return value to
      // the start index places limot1's row after limot0's, as getInfo1 counted them.
      int rowi = 4 + limot0.addLimot(this, J, 4, wax1, true);
      rowi += limot1.addLimot(this, J, rowi, wax0, true);
    }

    public override void InitAfterResetScales() {
      TFRigidbody body0 = this.node0.body;
      TFRigidbody body1 = this.node1.body;
      if (body0 == null || body1 == null) {
        return;
      }

      anchor0 = body0.transform.InverseTransformPoint(this.transform.position);
      rake = this.transform.InverseTransformPoint(body1.transform.position).z;

      axis0 = body0.transform.InverseTransformDirection(this.transform.up);
      axis1 = body1.transform.InverseTransformDirection(this.transform.right);

      s0 = 1f;
      c0 = 0f;

      // set Hinge2 vector
      makeHinge2V0andV1();
    }

    /// <summary>
    /// Builds an orthonormal pair v0, v1 in body0's frame, at right angles to axis0, with v0 along
    /// body1's current axis, so MeasureHinge2Angle reads 0 in this pose.
    /// </summary>
    private void makeHinge2V0andV1() {
      Vector3 axis0 = this.node0.body.transform.TransformDirection(this.axis0);
      Vector3 axis1 = this.node1.body.transform.TransformDirection(this.axis1);

      if (axis0 == Vector3.zero || axis1 == Vector3.zero || axis0 == axis1) return;

      // Removes axis1's part along the unit axis0. Example: axis0 (0,1,0), axis1 (1,0,0) leaves
      // axis1 unchanged and gives axis2 = (0,0,-1).
      float proj = Vector3.Dot(axis0, axis1);
      axis1 -= proj * axis0;
      axis1.Normalize();
      Vector3 axis2 = Vector3.Cross(axis0, axis1);
      v0 = this.node0.body.transform.InverseTransformDirection(axis1);
      v1 = this.node0.body.transform.InverseTransformDirection(axis2);
    }

    /// <summary>
    /// Writes rows 0 to 2, each comparing body1's position with the world anchor on body0 along
    /// wup, wright or wforward. Row 0 takes the passed erp1, cfm1 and preload1, so it can be
    /// softer; rows 1 and 2 use the joint's erp and cfm.
    /// </summary>
    internal void setBall3(ArraySegment<Constraint> J, Vector3 anchor0, float rake, Vector3 wright, Vector3 wup, Vector3 wforward, float erp1, float cfm1, float preload1) {
      J.Array[J.Offset + 0].J1l = wup;
      J.Array[J.Offset + 1].J1l = wright;
      J.Array[J.Offset + 2].J1l = wforward;
      Vector3 n = wforward * -rake;

      Vector3 temp = node0.body.transform.TransformDirection(anchor0);
      J.Array[J.Offset + 0].J1a = Vector3.Cross(temp, wup);
      J.Array[J.Offset + 1].J1a = Vector3.Cross(temp, wright);
      J.Array[J.Offset + 2].J1a = Vector3.Cross(temp, wforward);

      float erp2 = Constraint.fps * erp1;
      float erp3 = Constraint.fps * erp;

      temp += node0.body.transform.position;

      J.Array[J.Offset + 0].J2l = -wup;
      J.Array[J.Offset + 1].J2l = -wright;
      J.Array[J.Offset + 2].J2l = -wforward;

      J.Array[J.Offset + 0].J2a = Vector3.zero;
      J.Array[J.Offset + 1].J2a = Vector3.Cross(n, wright);
      J.Array[J.Offset + 2].J2a = Vector3.zero;

      Vector3 b = node1.body.transform.position;

      // Example: fps 60 and erp1 0.2 give erp2 = 12; body1 0.05 past the anchor along wup with no
      // preload gives c = 0.6.
      J.Array[J.Offset + 0].c = erp2 * (Vector3.Dot(wup, b) - Vector3.Dot(wup, temp) + preload1);
      J.Array[J.Offset + 1].c = erp3 * (Vector3.Dot(wright, b) - Vector3.Dot(wright, temp));
      J.Array[J.Offset + 2].c = erp3 * (Vector3.Dot(wforward, b) - Vector3.Dot(wforward, temp) + rake);

      J.Array[J.Offset + 0].cfm = cfm1;
      J.Array[J.Offset + 1].cfm = cfm;
      J.Array[J.Offset + 2].cfm = cfm;
    }

    protected override void Attach() {
      this.AttachSwapped();
    }
  }
}
