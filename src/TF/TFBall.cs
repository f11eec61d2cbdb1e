/*
 * A ball joint that stores the joint's world position as a local anchor on each body. If the first
 * node has no body, that anchor stays a world point. It then hands both anchors and three
 * constraint rows to setBall.
 */
using UnityEngine;
using System;

namespace TF {
//! Ball-in-socket joint. Constrains the position of 2 anchor points.
public class TFBall : TFJoint {
	private Vector3 anchor1_, anchor0_; //temporary storage
	public override void InitAfterResetScales() {
		if(node1_.body != null) {
			anchor1_ = node1_.body.transform.InverseTransformPoint(transform.position);
			if(node0_.body != null) anchor0_ = node0_.body.transform.InverseTransformPoint(transform.position);
			else anchor0_ = transform.position;
		}
	}
	public override void getInfo1(ref Info1 info) { info.m = 3; }
	public override void getInfo2(ArraySegment<Constraint> J) { setBall(J, anchor1_, anchor0_); }
}	

}
