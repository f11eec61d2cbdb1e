/*
 * Turns one contact point into solver constraint rows. getInfo1 counts the rows the surface
 * parameters need, and getInfo2 fills them: a normal row first, then up to two friction rows and
 * up to three rolling rows. getInfo2 reads the field m that getInfo1 stores, and the node bodies
 * and reverse flag that AttachContact sets, so a contact must be attached and then queried with
 * getInfo1 before getInfo2. DetachContact undoes the contactNodes entries that AttachContact
 * added.
 */
using UnityEngine;
using System;

namespace TF
{
	public class TFContact : TFJoint
	{
		public TFContact()
		{
			erp = CONTACT_ERP;
			cfm = CONTACT_CFM;
		}
		public const float CONTACT_ERP = 0.2f;
		public const float CONTACT_CFM = 1e-5f;
		/// <summary>
		/// Stored by getInfo1 so that getInfo2 can stop after the normal row when no friction or
		/// rolling rows were counted.
		/// </summary>
		int m; // number of rows (usually 1 or 2)
		public TFContactGeom contactGeom;
		public TFContactInfo contactInfo;
		internal bool reverse; //< normal vector is reversed
		internal float oneOverNumContacts = 1;	// 1 / (number of contacts for this body)

		//****************************************************************************
		// contact

		public override void getInfo1(ref TFJoint.Info1 info)
		{
			// This local shadows the field. One row is always counted for the normal, then one per
			// active friction or rolling direction. For example, mu 0.5 without AxisDependant
			// counts both friction rows (m = 3), because the second direction reuses mu.
			int m = 1;

			// see if we're powering this contact
			contactInfo.surface.mu = Mathf.Max(contactInfo.surface.mu, 0);
			if (contactInfo.surface.mu > 0)
				m++;
			if (((contactInfo.surface.mode & TFSurfaceParameters.Mode.AxisDependant) != 0 ? contactInfo.surface.mu2 : contactInfo.surface.mu) > 0)
				m++;

			// see if we're doing rolling friction
			if ((contactInfo.surface.mode & TFSurfaceParameters.Mode.Rolling) != 0)
			{
				if (contactInfo.surface.rho > 0)
					m++;
				if (((contactInfo.surface.mode & TFSurfaceParameters.Mode.AxisDependant) != 0 ? contactInfo.surface.rho2 : contactInfo.surface.rho) > 0)
					m++;
				// The third rolling row, about the normal, uses rhoN only with AxisDependant and
				// otherwise falls back to rho.
				if (((contactInfo.surface.mode & TFSurfaceParameters.Mode.AxisDependant) != 0 ? contactInfo.surface.rhoN : contactInfo.surface.rho) > 0)
					m++;
			}

			this.m = m;
			info.m = m;
		}

		public override void getInfo2(ArraySegment<TFJoint.Constraint> J)
		{
			int row = 1;

			// get normal, with sign adjusted for body1/body2 polarity
			Vector3 normal;
			// reverse is set by AttachContact when the second body was moved into the first slot.
			// Flipping the normal keeps its sign tied to the body that now sits in node1_.
			if (reverse)
				normal = -contactGeom.normal;	// -ve normal means -ve z
			else
				normal = contactGeom.normal;
 
			// Anchors are the contact point relative to each body's position. node1_.body must be
			// set here, which AttachContact ensures whenever either body exists.
			Vector3 anchor1 = contactGeom.pos - node1_.body.transform.position;
			Vector3 anchor2 = default(Vector3);

			// Row 0 is the normal row. The J1 terms act on the node1_ body, and the negated J2
			// terms are filled only when a second body exists.
			J.Array[J.Offset].J1l = normal;
			J.Array[J.Offset].J1a = Vector3.Cross(anchor1, normal);
			if (node0_.body != null)
			{
				anchor2 = contactGeom.pos - node0_.body.transform.position;
				J.Array[J.Offset].J2l = -normal;
				J.Array[J.Offset].J2a = -Vector3.Cross(anchor2, normal);
			}

			// set right hand side and cfm value for normal
			float erp = this.erp;
			if ((contactInfo.surface.mode & TFSurfaceParameters.Mode.SoftERP) != 0)
				erp = contactInfo.surface.soft_erp;
			// The correction is fps times erp times the depth beyond min_depth. With fps 60, erp
			// 0.2, depth 0.01 and min_depth 0, c is 0.12 plus any motionN.
			float k = Constraint.fps * erp;
			float depth = contactGeom.depth - contactInfo.surface.min_depth;
			// Penetration shallower than min_depth gives no correcting push.
			depth = Mathf.Max(depth, 0);
			float cfm_n = cfm;
			if ((contactInfo.surface.mode & TFSurfaceParameters.Mode.SoftCFM) != 0)
				cfm_n = contactInfo.surface.soft_cfm;
			J.Array[J.Offset].cfm = cfm_n;
			float motion_n = 0;
			if ((contactInfo.surface.mode & TFSurfaceParameters.Mode.MotionN) != 0)
				motion_n = contactInfo.surface.motionN;
			J.Array[J.Offset].c = k * depth + motion_n;

			// deal with bounce
			if ((contactInfo.surface.mode & TFSurfaceParameters.Mode.Bounce) != 0)
			{
				// calculate outgoing velocity (-ve for incoming contacts)
				float outgoing = Vector3.Dot(J.Array[J.Offset].J1l, node1_.body.velocities.current.linear) +
								 Vector3.Dot(J.Array[J.Offset].J1a, node1_.body.velocities.current.angular);
				if (node0_.body != null)
				{
					outgoing += Vector3.Dot(J.Array[J.Offset].J2l, node0_.body.velocities.current.linear) +
								Vector3.Dot(J.Array[J.Offset].J2a, node0_.body.velocities.current.angular);
				}
				outgoing -= motion_n;	// remove component for set velocity
				// only apply bounce if the outgoing velocity is great enough
				if ((contactInfo.surface.bounce_vel >= 0) && (-outgoing > contactInfo.surface.bounce_vel))
				{
					float newVel = (-contactInfo.surface.bounce * outgoing) + motion_n;	// restitution bc
					if (newVel > J.Array[J.Offset].c)
						J.Array[J.Offset].c = newVel;
				}
			}

			// set LCP bounds and friction index. this depends on the
			// approximation mode
			J.Array[J.Offset].lo = 0;
			// The normal impulse may only push the bodies apart, never pull them together.
			J.Array[J.Offset].hi = float.MaxValue;

			if (m == 1) return;

			Vector3 ax, q;
			// SetupContact resets fdir1 to zero, so this branch needs a contact setup that sets
			// fdir1 as well as the FDir1 mode bit.
			if ((contactInfo.surface.mode & TFSurfaceParameters.Mode.FDir1) != 0 && contactInfo.fdir1 != Vector3.zero)
			{
				ax = contactInfo.fdir1;
				q = Vector3.Cross(normal, ax);
			}
			else
			{
				// Without a usable fdir1, two axes perpendicular to the normal are derived from
				// it.
				Vector3Extension.PlaneSpace(normal, out ax, out q);
			}

			bool isMu = contactInfo.surface.mu > 0;

			if (isMu)
			{
				// first friction direction
				J.Array[J.Offset + 1].cfm = this.cfm;
				J.Array[J.Offset + 1].J1l = ax;
				J.Array[J.Offset + 1].J1a = Vector3.Cross(anchor1, ax);
				if (node0_.body != null)
				{
					J.Array[J.Offset + 1].J2l = -ax;
					J.Array[J.Offset + 1].J2a = -Vector3.Cross(anchor2, ax);
				}

				if ((contactInfo.surface.mode & TFSurfaceParameters.Mode.Motion1) != 0)
				{
					J.Array[J.Offset + 1].c = contactInfo.surface.motion1;
				}

				// Bounds are split across the body's contacts: mu 1 with 4 contacts gives ±0.25
				// per row. The pyramid scales mu by this contact's own normal force: no split.
				J.Array[J.Offset + 1].lo = -contactInfo.surface.mu * oneOverNumContacts;
				J.Array[J.Offset + 1].hi = contactInfo.surface.mu * oneOverNumContacts;
				if ((contactInfo.surface.mode & TFSurfaceParameters.Mode.Approx1_1) != 0)
				{
					// With findex 0, this row's bound is tied to row 0, the normal row.
					J.Array[J.Offset + 1].findex = 0;
					J.Array[J.Offset + 1].hi = contactInfo.surface.mu;
				}
				if ((contactInfo.surface.mode & TFSurfaceParameters.Mode.Slip1) != 0)
					J.Array[J.Offset + 1].cfm = contactInfo.surface.slip1;
				row++;
			}

			float mu2 = (contactInfo.surface.mode & TFSurfaceParameters.Mode.AxisDependant) != 0 ? contactInfo.surface.mu2 : contactInfo.surface.mu;
			if (mu2 > 0)
			{
				// second friction direction, on the next free row (row 1 when mu is 0)
				J.Array[J.Offset + row].cfm = this.cfm;
				J.Array[J.Offset + row].J1l = q;
				J.Array[J.Offset + row].J1a = Vector3.Cross(anchor1, q);
				if (node0_.body != null)
				{
					J.Array[J.Offset + row].J2l = -q;
					J.Array[J.Offset + row].J2a = -Vector3.Cross(anchor2, q);
				}

				if ((contactInfo.surface.mode & TFSurfaceParameters.Mode.Motion2) != 0)
				{
					J.Array[J.Offset + row].c = contactInfo.surface.motion2;
				}

				// Same split as the first direction: mu2 1 with 2 contacts gives ±0.5.
				J.Array[J.Offset + row].lo = -mu2 * oneOverNumContacts;
				J.Array[J.Offset + row].hi = mu2 * oneOverNumContacts;
				if ((contactInfo.surface.mode & TFSurfaceParameters.Mode.Approx1_2) != 0)
				{
					J.Array[J.Offset + row].findex = 0;
					J.Array[J.Offset + row].hi = mu2;
				}
				if ((contactInfo.surface.mode & TFSurfaceParameters.Mode.Slip2) != 0)
					J.Array[J.Offset + row].cfm = contactInfo.surface.slip2;
				row++;
			}

			// now do rolling
			if ((contactInfo.surface.mode & TFSurfaceParameters.Mode.Rolling) != 0)
			{
				// Rolling rows act only on angular terms (J1a/J2a), about ax, q and the normal in
				// that order. Only directions with rho above zero take a row, matching the count
				// from getInfo1.
				float[] rho = new float[3];
				Vector3[] dirs = new Vector3[3];
				bool[] approx = new bool[3];
				rho[0] = contactInfo.surface.rho;
				if ((contactInfo.surface.mode & TFSurfaceParameters.Mode.AxisDependant) != 0)
					rho[1] = contactInfo.surface.rho2;
				else
					rho[1] = contactInfo.surface.rho;
				if ((contactInfo.surface.mode & TFSurfaceParameters.Mode.AxisDependant) != 0)
					rho[2] = contactInfo.surface.rhoN;
				else
					rho[2] = contactInfo.surface.rho;

				dirs[0] = ax;
				dirs[1] = q;
				dirs[2] = normal;

				approx[0] = (contactInfo.surface.mode & TFSurfaceParameters.Mode.Approx1_1) != 0;
				approx[1] = (contactInfo.surface.mode & TFSurfaceParameters.Mode.Approx1_2) != 0;
				approx[2] = (contactInfo.surface.mode & TFSurfaceParameters.Mode.Approx1_N) != 0;

				Vector3 avel = node1_.body.velocities.current.angular;
				if (node0_.body != null)
					avel -= node0_.body.velocities.current.angular;

				for (int i = 0; i < 3; i++)
				{
					if (rho[i] > 0)
					{
						J.Array[J.Offset + row].cfm = this.cfm;
						J.Array[J.Offset + row].J1a = dirs[i];
						if (node0_.body != null)
						{
							J.Array[J.Offset + row].J2a = -dirs[i];
						}

						// The bound scales with the current relative spin about the axis. rho 0.1,
						// spin 2 and 2 contacts give ±0.1, and zero spin gives a zero bound.
						float kk = Mathf.Abs(Vector3.Dot(avel, dirs[i]));

						J.Array[J.Offset + row].lo = -rho[i] * kk * oneOverNumContacts;
						J.Array[J.Offset + row].hi = rho[i] * kk * oneOverNumContacts;
						if (approx[i])
						J.Array[J.Offset + row].findex = 0;

						row++;
					}
				}
			}
		}

		protected override void Awake()
		{
			// add pointers to joint to the two nodes (the nodes are structs)
			node1_.joint = this;
			node0_.joint = this;
		}

		protected override void OnDestroy()
		{
		}

		protected override void Start()
		{
		}

		protected override void OnEnable()
		{
		}

		protected override void OnDisable()
		{
		}

		public override void InitAfterResetScales()
		{
		}

		// attach body1 and body2 to the appropriate nodes
		public void AttachContact()
		{
			// With no bodies nothing is attached, so the node bodies stay unset.
			if (body0 == null && body1 == null)
				return;

			// If only the second body exists, it moves into the first slot so node1_ always holds
			// a body. reverse records the swap for getInfo2.
			if (body0 == null)
			{
				body0 = body1;
				body1 = null;
				reverse = true;
			}
			else
			{
				reverse = false;
			}

			node1_.body = body0;	// node[1] is the first body (first rigidbody in older terms)
			node0_.body = body1;	// node[0] is the second body

			// Each body's list receives the node holding the other side: body0 gets node0_, whose
			// body is body1.
			if (body0 != null)
				body0.contactNodes.Add(node0_);
			if (body1 != null)
				body1.contactNodes.Add(node1_);
		}

		/// <summary>
		/// Removes the same node entries that AttachContact added, found through the node bodies
		/// set there. It relies on those fields being unchanged since attaching.
		/// </summary>
		public void DetachContact()
		{
			if (body0 == null && body1 == null)
				return;
			if (node1_.body != null)
				node1_.body.contactNodes.Remove(node0_);
			if (node0_.body != null)
				node0_.body.contactNodes.Remove(node1_);
		}
	}
}
