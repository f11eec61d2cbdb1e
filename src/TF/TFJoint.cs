/*
 * Base for joints that feed rows to a constraint solver kept by the TFEngine singleton. Unity's
 * lifecycle drives registration: Awake points both nodes at the joint, OnEnable and Start call
 * Attach, OnDisable calls Detach, and the attached flag makes repeated calls do nothing. A joint
 * reports its row count in getInfo1 and fills that many Constraint entries in getInfo2; setBall
 * and setFixedOrientation write shared three-row blocks scaled by Constraint.fps times erp.
 * getHingeAngle turns two bodies' relative rotation into a signed angle about an axis.
 */
using System;
using UnityEngine;

namespace TF {
  public abstract class TFJoint : MonoBehaviour {
    [Tooltip("Body 0 can be null")]
    public TFRigidbody body0;
    [Tooltip("Body 1 cannot be null")]
    public TFRigidbody body1;
    /// <summary>
    /// Bodies are set by Attach or AttachSwapped; each body's jointNodes list receives the node
    /// holding the other body, so a body reaches its neighbour through the joint.
    /// </summary>
    [HideInInspector]
    public JointNode node1_;
    [HideInInspector]
    public JointNode node0_;
    public JointFeedback feedback;

    internal int tag;
    [Tooltip("Error Reduction Parameter")]
    public float erp = DEFAULT_ERP;
    [Tooltip("Constraint Force Mixing")]
    public float cfm = DEFAULT_CFM;

    // defaults

    public const float DEFAULT_ERP = 0.2f;
    public const float DEFAULT_CFM = 1e-5f;
    public const float DEFAULT_LIMOT_STOP_CFM = 0.0001f;

    // internal

    protected bool attached;

    // abstract

    public abstract void getInfo1(ref Info1 info);
    public abstract void getInfo2(ArraySegment<Constraint> J);
    public abstract void InitAfterResetScales();

    /// <summary>
    /// Unity calls OnEnable before Start, so this only does work if the earlier Attach returned
    /// early, for instance because both bodies were null then.
    /// </summary>
    protected virtual void Start() {
      this.Attach();
    }

    protected virtual void Attach() {
      if (attached) return;
      // With no bodies the joint is neither registered nor marked attached, so a later call can
      // try again.
      if (body0 == null && body1 == null) return;

      Singleton<TFEngine>.Instance.RegisterJoint(this);
      node0_.body = body0;
      node1_.body = body1;

      // A null body0 is allowed: node0_.body stays null and setBall then anchors body1 to the
      // joint's own position.
      if (body0 != null)
        body0.jointNodes.Add(node1_);

      if (body1 != null)
        body1.jointNodes.Add(node0_);

      attached = true;
    }

    /// <summary>
    /// Same as Attach with the bodies crossed between nodes; each body's list still receives the
    /// node holding the other body.
    /// </summary>
    protected void AttachSwapped() {
      if (attached) return;
      if (this.body0 == null && this.body1 == null) return;

      Singleton<TFEngine>.Instance.RegisterJoint(this);
      TFRigidbody body0 = this.body0;
      TFRigidbody body1 = this.body1;
      node0_.body = body1;
      node1_.body = body0;

      if (body1 != null)
        body1.jointNodes.Add(node1_);

      if (body0 != null)
        body0.jointNodes.Add(node0_);

      attached = true;
    }

    private void Detach() {
      if (!attached) return;
      if (body0 == null && body1 == null) return;

      Singleton<TFEngine>.Instance.UnregisterJoint(this);

      // Undoes whichever of Attach or AttachSwapped ran. The list of each node's body holds the
      // other node.
      if (node1_.body != null)
        node1_.body.jointNodes.Remove(node0_);

      if (node0_.body != null)
        node0_.body.jointNodes.Remove(node1_);

      attached = false;
    }

    /// <summary>
    /// Runs before OnEnable, so the nodes already point at this joint when Attach adds copies of
    /// them to the bodies' lists.
    /// </summary>
    protected virtual void Awake() {
      node1_.joint = this;
      node0_.joint = this;
    }

    protected virtual void OnDestroy() {

    }

    protected virtual void OnEnable() {
      this.Attach();
    }

    protected virtual void OnDisable() {
      this.Detach();
    }

    /// <summary>
    /// Writes rows 0 to 2 pinning _anchor1 on node1_'s body to _anchor0 on node0_'s body, or to the
    /// joint's world position when node0_ has no body. Each J1a row is r × e_i for world offset r,
    /// so J1a·ω gives component i of ω × r.
    /// </summary>
    protected void setBall(ArraySegment<Constraint> J, Vector3 _anchor1, Vector3 _anchor0) {
      J.Array[J.Offset + 0].cfm = cfm;
      J.Array[J.Offset + 1].cfm = cfm;
      J.Array[J.Offset + 2].cfm = cfm;
      J.Array[J.Offset + 0].J1l = new Vector3(1, 0, 0);
      J.Array[J.Offset + 1].J1l = new Vector3(0, 1, 0);
      J.Array[J.Offset + 2].J1l = new Vector3(0, 0, 1);

      TFRigidbody body1 = node1_.body;
      Vector3 temp = body1.transform.TransformDirection(_anchor1);
      J.Array[J.Offset + 0].J1a = new Vector3(0, temp.z, -temp.y);
      J.Array[J.Offset + 1].J1a = new Vector3(-temp.z, 0, temp.x);
      J.Array[J.Offset + 2].J1a = new Vector3(temp.y, -temp.x, 0);

      // k turns a position error into a velocity target. Example: fps 50 and erp 0.2 give k = 10,
      // so a 0.01 gap yields c = 0.1.
      float k = Constraint.fps * erp;
      TFRigidbody body2 = node0_.body;
      if (body2 != null) {
        J.Array[J.Offset + 0].J2l = new Vector3(-1, 0, 0);
        J.Array[J.Offset + 1].J2l = new Vector3(0, -1, 0);
        J.Array[J.Offset + 2].J2l = new Vector3(0, 0, -1);
        Vector3 temp2 = body2.transform.TransformDirection(_anchor0);
        J.Array[J.Offset + 0].J2a = new Vector3(0, -temp2.z, temp2.y);
        J.Array[J.Offset + 1].J2a = new Vector3(temp2.z, 0, -temp2.x);
        J.Array[J.Offset + 2].J2a = new Vector3(-temp2.y, temp2.x, 0);

        J.Array[J.Offset + 0].c = k * (temp2.x + body2.transform.position.x - temp.x - body1.transform.position.x);
        J.Array[J.Offset + 1].c = k * (temp2.y + body2.transform.position.y - temp.y - body1.transform.position.y);
        J.Array[J.Offset + 2].c = k * (temp2.z + body2.transform.position.z - temp.z - body1.transform.position.z);
      } else {
        J.Array[J.Offset + 0].J2l = new Vector3();
        J.Array[J.Offset + 1].J2l = new Vector3();
        J.Array[J.Offset + 2].J2l = new Vector3();
        J.Array[J.Offset + 0].J2a = new Vector3();
        J.Array[J.Offset + 1].J2a = new Vector3();
        J.Array[J.Offset + 2].J2a = new Vector3();
        J.Array[J.Offset + 0].c = k * (transform.position.x - temp.x - body1.transform.position.x);
        J.Array[J.Offset + 1].c = k * (transform.position.y - temp.y - body1.transform.position.y);
        J.Array[J.Offset + 2].c = k * (transform.position.z - temp.z - body1.transform.position.z);
      }

      // Unbounded force limits make these equality rows.
      J.Array[J.Offset + 0].lo = float.MinValue;
      J.Array[J.Offset + 0].hi = float.MaxValue;
      J.Array[J.Offset + 1].lo = float.MinValue;
      J.Array[J.Offset + 1].hi = float.MaxValue;
      J.Array[J.Offset + 2].lo = float.MinValue;
      J.Array[J.Offset + 2].hi = float.MaxValue;
    }

    /// <summary>
    /// Writes three angular rows from start_index holding node1_'s body at orientation qrel
    /// relative to node0_'s body, or to the joint transform when there is none.
    /// </summary>
    protected void setFixedOrientation(ArraySegment<Constraint> J, Quaternion qrel, int start_index) {
      start_index += J.Offset;

      // axis 0
      J.Array[start_index + 0].J1a = new Vector3(1, 0, 0);
      // axis 1
      J.Array[start_index + 1].J1a = new Vector3(0, 1, 0);
      // axis 2
      J.Array[start_index + 2].J1a = new Vector3(0, 0, 1);

      if (node0_.body != null) {
        J.Array[start_index + 0].J2a = new Vector3(-1, 0, 0);
        J.Array[start_index + 1].J2a = new Vector3(0, -1, 0);
        J.Array[start_index + 2].J2a = new Vector3(0, 0, -1);
      }

      Quaternion quaternion;
      if (node0_.body != null) {
        quaternion = node1_.body.transform.rotation.transpose() * this.node0_.body.transform.rotation * qrel.transpose();
      } else {
        quaternion = node1_.body.transform.rotation.transpose() * this.transform.rotation * qrel.transpose();
      }

      if (quaternion.w < 0f) {
        quaternion.invert_xyz();
      }

      float k = Constraint.fps * erp;
      // For an error rotation θ the xyz part has length sin(θ/2), about θ/2 when small, so
      // doubling gives about θ. Example: θ = 0.1 and k = 10 give c of length about 1 along the
      // error axis.
      Vector3 temp = node1_.body.transform.TransformDirection(quaternion.xyz()) * 2f * k;
      J.Array[start_index + 0].c = temp.x;
      J.Array[start_index + 1].c = temp.y;
      J.Array[start_index + 2].c = temp.z;

      J.Array[start_index + 0].cfm = cfm;
      J.Array[start_index + 1].cfm = cfm;
      J.Array[start_index + 2].cfm = cfm;
    }

    /// <summary>
    /// Builds the relative rotation as setFixedOrientation does, using the joint transform when
    /// body0_ is missing or destroyed, per Unity's object truth test.
    /// </summary>
    public float getHingeAngle(TFRigidbody body1_, TFRigidbody body0_, Vector3 axis, Quaternion q_initial) {
      Quaternion qrel;
      if (body0_) {
        qrel = body1_.transform.rotation.transpose() * body0_.transform.rotation * q_initial.transpose();
      } else {
        qrel = body1_.transform.rotation.transpose() * this.transform.rotation * q_initial.transpose();
      }

      return getHingeAngleFromRelativeQuat(qrel, axis);
    }

    /// <summary>
    /// Picks the sign of w so the angle is taken about axis, wraps it into (-π, π] and negates it.
    /// Example: xyz = sin(0.25)·axis, w = cos(0.25) gives 0.5, returns -0.5; with xyz =
    /// -sin(0.25)·axis the raw 2π - 0.5 wraps to -0.5, returning 0.5.
    /// </summary>
    protected static float getHingeAngleFromRelativeQuat(Quaternion qrel, Vector3 axis) {
      float w = qrel.w;
      float mag = qrel.xyz().magnitude;
      float angle = Vector3.Dot(qrel.xyz(), axis) >= 0f ? 2f * Mathf.Atan2(mag, w) : 2f * Mathf.Atan2(mag, -w);
      if (angle > Mathf.PI) {
        angle -= 2f * Mathf.PI;
      }
      angle = -angle;
      return angle;
    }

    [Serializable]
    public struct JointNode {
      /// <summary>
      /// the joint on this node
      /// </summary>
      public TFJoint joint;

      /// <summary>
      /// the body on this node
      /// </summary>
      public TFRigidbody body;
    }

    public class JointFeedback {
      public Vector3 f1;
      public Vector3 t1;
      public Vector3 f2;
      public Vector3 t2;
    }

    // non-thread-safe data structures for computation only.
    public struct Info1 {
      public int m; // number of rows
      public int ofs; // indexing
    }

    public struct Constraint {
      /// <summary>
      /// Shared by every row; setBall, setFixedOrientation and the hinge rows multiply erp by it to
      /// get a correction rate.
      /// </summary>
      public static float fps;

      public Vector3 J1l; // Jacobian, "J"
      public Vector3 J1a;
      public Vector3 J2l;
      public Vector3 J2a;
      public float c; // right hand side, "c"
      public float cfm; // constraint force mixing, "C"
      public float lo; // constraint force low bounds, "lo"
      public float hi; // constraint force high bounds, "hi"
      public int findex; // findex
      public float rhs; // rhs
      public float lambda;
      public int b1;
      public int b2;
      internal ConstraintCopy Copy;
      internal ConstraintiMJ iMJ;
      public float Ad;
      public int order;

      /// <summary>
      /// Keep a copy of the Jacobian.
      /// </summary>
      internal void CopyJ() {
        Copy.J1l = J1l;
        Copy.J1a = J1a;
        Copy.J2l = J2l;
        Copy.J2a = J2a;
      }
    }
    internal struct ConstraintCopy {
      internal Vector3 J1l; // Jacobian, "J"
      internal Vector3 J1a;
      internal Vector3 J2l;
      internal Vector3 J2a;
      internal float hi; // constraint force high bounds, "hi"
    }
    internal struct ConstraintiMJ {
      internal Vector3 J1l; // Jacobian, "J"
      internal Vector3 J1a;
      internal Vector3 J2l;
      internal Vector3 J2a;
    }
  }
}
