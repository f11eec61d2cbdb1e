using UnityEngine;
using System;
using System.Collections.Generic;

namespace TF {

	/// <summary>
	/// Contact geometery structure inspired from ODE.
	/// </summary>
	[Serializable]
	public struct TFContactGeom : IComparable<TFContactGeom> {
		public Vector3 pos;	// contact position
		int pad0;
		public Vector3 normal;	// normal vector
		int pad1;
		public float depth;		// penetration depth
		int pad2;
		IntPtr g1,g2;	// the colliding geoms
		public int side1,side2;

		/// <summary>
		/// Sorts in descending order, so the deepest contact comes first.
		/// </summary>
		public int CompareTo(TFContactGeom other)
		{
			if( depth < other.depth ) {
				return 1;
			}
			if( depth > other.depth ) {
				return -1;
			}
			return 0;  // equals
		}

		
		/// <summary>
		/// If body0 is null the bodies are swapped so that body0 is not null; if both are null,
		/// body0.transform throws.
		/// </summary>
		public Vector3 GetPosAfterRollingFriction( TFRigidbody body0, TFRigidbody body1, float rho ) {
			if( body0 == null ) {
				body0 = body1;
				body1 = null;
			}

			Vector3 newPoint = pos;
			Vector3 r = newPoint - body0.transform.position;
			Vector3 relw = body0.velocities.current.angular;
			if( body1 != null ) {
				relw -= body1.velocities.current.angular;
			}
			float magw = relw.magnitude;
			if( magw > 0.0f ) {

				// Rotates the contact point about body0 by rho radians, against the relative
				// angular velocity.
				r = Quaternion.AngleAxis( -rho * Mathf.Rad2Deg, relw / magw ) * r;

				newPoint = r + body0.transform.position;
			}
			return newPoint;
		}
	}

	/// <summary>
	/// Plane geometry.
	/// </summary>
	public class TFPlaneCollider : TFCollider {
		
		static TFCollider.CanHandleCollisionSwitch canHandleCollisionSwitch;
		static TFCollider.CollideSwitch collideSwitch;
		
		public override	void InitAfterResetScales() {
			base.InitAfterResetScales();
		}
		
		public override void Awake() {
			base.Awake();
			
			// The switches are static and built by the first Awake of this type, then shared by
			// all instances.
			if( canHandleCollisionSwitch == null ) {
				canHandleCollisionSwitch = new TFCollider.CanHandleCollisionSwitch()
					.Case<TFSphereCollider>( (other) => { return true; } )
						.Case<TFBoxCollider>( (other) => { return true; } )
						.Default( false );
				collideSwitch = new TFCollider.CollideSwitch()
					.Case<TFSphereCollider>( (a, b, contactGeoms) => {
						return ((TFPlaneCollider)a).CollideWithSphere( ((TFSphereCollider)b), contactGeoms );
					} )
						.Case<TFBoxCollider>( (a, b, contactGeoms) => { 
						return ((TFPlaneCollider)a).CollideWithBox( ((TFBoxCollider)b), contactGeoms );
					} )
						.Default( 0 );
			}
		}
		
		public override bool CanHandleCollision(TFCollider other) {
			return canHandleCollisionSwitch.Switch(other);
		}
		
		public override int Collide(TFCollider other, System.Collections.Generic.List<TFContactGeom> contactGeoms) {
			return collideSwitch.Switch(this, other, contactGeoms);
		}

		public int CollideWithRay( TFRayCollider ray, List<TFContactGeom> contactGeoms ) {
			return CollideWithRay( ray.GetRay(), contactGeoms );
		}

		/// <summary>
		/// The depth is positive only when the point lies on the back side of the plane. For
		/// example, a point 0.2 below an upward-facing plane gives depth 0.2 and a downward normal.
		/// </summary>
		public static int CollideWithPoint( Plane plane, Vector3 point, List<TFContactGeom> contactGeoms ) {
			int num = 0;
			float depth = -plane.GetDistanceToPoint(point);
			if( depth > 0.0f ) {
				TFContactGeom contact = new TFContactGeom();
				contact.pos = point;
				contact.normal = -plane.normal;
				contact.depth = depth;
				contactGeoms.Add( contact );
				num++;
			}
			return num;
		}

		public int CollideWithRay( TFRayCollider.TFRay ray, List<TFContactGeom> contactGeoms ) {
			
			int num = 0;
			
			Plane plane = GetPlane();
			
			// just check if the ray contacts the plane
			num += CollideWithPoint( plane, ray.origin, contactGeoms);
			// Both ends are tested, so a ray can give up to two contacts.
			num += CollideWithPoint( plane, ray.end, contactGeoms);

			return num;
		}
			
		public int CollideWithSphere( TFSphereCollider sphere, List<TFContactGeom> contactGeoms ) {

			// Uses the plane's up rather than the direction between the centres. For example,
			// radius 1 and a centre 0.5 above the plane put the point 0.5 below it, so the depth
			// is 0.5.
			Vector3 point = sphere.transform.position - transform.up * sphere.radius;
			
			Plane plane = GetPlane();
			float depth = -plane.GetDistanceToPoint(point);
			if( depth > 0.0f ) {
				TFContactGeom contact = new TFContactGeom();
				contact.pos = point;
				contact.normal = -plane.normal;
				contact.depth = depth;
				contactGeoms.Add( contact );
				return 1;
			}
			return 0;
		}

		public int CollideWithBox( TFBoxCollider box2, List<TFContactGeom> contacts) {

			int num = 0;

			Matrix4x4 rot = box2.transform.localToWorldMatrix;

			Plane plane = GetPlane();

			// Each loop runs only for -0.5 and 0.5, so the 8 box corners are tested, giving up to
			// 8 contacts.
			for( float z = -0.5f; z < 0.6f; z++ ) {
				for( float y = -0.5f; y < 0.6f; y++ ) {
					for( float x = -0.5f; x < 0.6f; x++ ) {
						Vector3 point = box2.transform.position + box2.size[0] * rot.GetColumn3(0) * x + box2.size[1] * rot.GetColumn3(1) * y + box2.size[2] * rot.GetColumn3(2) * z;
						num += CollideWithPoint(plane, point, contacts);
					}
				}
			}
			return num;
		}
	}

	/// <summary>
	/// Ray geometry.
	/// </summary>
	public class TFRayCollider : TFCollider {

		[Serializable]
		public struct TFRay {
			public Vector3 origin;
			public Vector3 end;

			public TFRay(Vector3 origin, Vector3 end) {
				this.origin = origin;
				this.end = end;
			}

			/// <summary>
			/// Index 0 gives the origin; any other index gives the end.
			/// </summary>
			public Vector3 this[int index] {
				get { return index==0?origin:end; }
			}
		}

		public float length;

		static TFCollider.CanHandleCollisionSwitch canHandleCollisionSwitch;
		static TFCollider.CollideSwitch collideSwitch;
		
		public override void InitAfterResetScales() {
			base.InitAfterResetScales();
			
			LineRenderer render = gameObject.GetComponent<LineRenderer>();
			if( render != null ) {
				// Local space, so the drawn line follows the transform along its forward axis for
				// the given length.
				render.useWorldSpace = false;
				render.positionCount = 2;
				render.SetPosition( 0, new Vector3(0,0,0) );
				render.SetPosition( 1, new Vector3(0,0,length) );
			}
		}
		
		public override void Awake() {
			base.Awake();
			
			if( canHandleCollisionSwitch == null ) {
				canHandleCollisionSwitch = new TFCollider.CanHandleCollisionSwitch()
					.Case<TFBoxCollider>( (other) => { return true; } )
						.Case<TFPlaneCollider>( (other) => { return true; } )
						.Case<TFSphereCollider>( (other) => { return true; } )
						.Default( false );
				collideSwitch = new TFCollider.CollideSwitch()
					.Case<TFBoxCollider>( (a, b, contactGeoms) => { 
						return dCollideRayBox(((TFRayCollider)a), ((TFBoxCollider)b), contactGeoms);
					} )
						.Case<TFPlaneCollider>( (a, b, contactGeoms) => { 
						return dCollideRayPlane(((TFRayCollider)a), ((TFPlaneCollider)b), contactGeoms);
					} )
						.Case<TFSphereCollider>( (a, b, contactGeoms) => { 
						return dCollideRaySphere(((TFRayCollider)a), ((TFSphereCollider)b), contactGeoms);
					} )
						.Default( 0 );
			}
		}
		
		public override bool CanHandleCollision(TFCollider other) {
			return canHandleCollisionSwitch.Switch(other);
		}
		
		public override int Collide(TFCollider other, System.Collections.Generic.List<TFContactGeom> contactGeoms) {
			return collideSwitch.Switch(this, other, contactGeoms);
		}
		
		public TFRay GetRay() {
			return new TFRay( transform.position, transform.position + transform.forward * length );
		}

		public void GetRay( out Ray ray, out float len ) {
			ray = new Ray( transform.position, transform.forward );
			len = length;
		}
		
		public static int dCollideRayBox (TFRayCollider ray1, TFBoxCollider box2, List<TFContactGeom> contacts)
		{
			int i;
			
			Vector3 pos, R;
			
			Matrix4x4 R_box1to2 = box2.transform.localToWorldMatrix;
			
			// Calculating vector from box2 (pos2) to ray1 (l1.GetPos()) in global coordinate system
			// Then convert that vector to box2's coordinate system (dMultiply1_331 (pos, R2, pos))
			pos = ray1.transform.position - box2.transform.position;
			// Multiplying by the transpose takes the offset into box space; this is the inverse
			// only while the matrix holds no scale.
			pos = R_box1to2.MultiplyVectorByTranspose(pos);
			// Same as above for the ray direction
			R = ray1.transform.forward ;
			R = R_box1to2.MultiplyVectorByTranspose(R);
			
			Vector3 s = new Vector3();
			
			// For each direction x,y,z(i) of Box2 we calculate alpha and tnear's values
			// We use s array instead of three if-else's
			for (i = 0; i < 3; i++) {
				// If component i of ray1's direction vector is negative
				if (R[i] < 0) {
					// We replace ray's origin with its symetric against origin
					// We replace ray's direction with its opposite
					// It won't change anything considering collision
					// but simplifies calculation of tnear & tfar
					pos[i] = -pos[i] ;
					// After mirroring, every direction component is zero or more; s keeps the sign
					// so the face normal can be flipped back.
					R[i] = -R[i] ;
					// We swap face to know which point has been clicked
					s[i] = 1 ;
				} else {
					s[i] = -1 ;
				}
			}
			
			Vector3 halfSize = box2.size * 0.5f;
			// With a non-negative direction, a start beyond a positive face can never come back,
			// so it is rejected early. A zero direction is also rejected.
			if (((pos.x < -halfSize.x) && (R.x <= 0)) ||
			    (pos.x >  halfSize.x) ||
			    ((pos.y < -halfSize.y) && (R.y <= 0)) ||
			    (pos.y >  halfSize.y) ||
			    ((pos.z < -halfSize.z) && (R.z <= 0)) ||
			    (pos.z >  halfSize.z) ||
			    ((R.x == 0) && (R.y == 0) && (R.z == 0))
			    )
				return 0;	/* no contact */
			
			// tnear = t1 (alpha) of box u box intersection if > 0
			// else tnear = 0
			// tfar = t2 (alpha) of box n box intersection, tfar always > 0
			float tnear, tfar ;
			
			// compute intersection interval value
			tnear = float.MinValue;
			tfar = float.MaxValue;
			int faceNear = 0;
			int faceFar = 0;
			
			for (i = 0; i < 3; i++) {
				// Axes the ray runs parallel to are skipped in the slab test.
				if (R[i] == 0) continue ;
				// Calculate the two distances from ray point to the two planes of box 2
				float k = (-halfSize[i] - pos[i]) / R[i];
				// If distance from first plane is smaller, 
				if (k > tnear) {
					// we've got intersection alpha, 
					tnear = k;
					faceNear = i;
				}
				k = (halfSize[i] - pos[i]) / R[i];
				if (k < tfar) {
					tfar = k;
					faceFar = i;
				}
			}
			
			//	Reject if the intersection interval is empty
			if( tnear > tfar ) {
				return 0;
			} else if( tnear >= 0 ) {
				tfar = tnear;
				faceFar = faceNear;
			}
			
			if( tfar < 0 || tfar > ray1.length ) {
				return 0;
			}
			
			TFContactGeom newContact = new TFContactGeom();
			newContact.pos = ray1.transform.position + tfar * ray1.transform.forward;
			newContact.normal = R_box1to2.GetColumn3(faceFar) * s[faceFar];
			// The depth is the part of the ray past the hit: length 2 hitting at t = 0.5 gives 1.5.
			newContact.depth = ray1.length - tfar;
			contacts.Add( newContact );
			return 1 ;
		}

		public static int dCollideRayPlane (TFRayCollider ray1, TFPlaneCollider plane2, List<TFContactGeom> contacts) {

			Plane plane = plane2.GetPlane();

			float alpha = -plane.distance - Vector3.Dot(plane.normal, ray1.transform.position);
			float sign;
			// The sign makes the normal face the side the ray starts on.
			if( alpha > 0 ) {
				// ray starts behind plane
				sign = -1;
			} else {
				// ray starts in front of plane
				sign = 1;
			}
			
			float wdotm = Vector3.Dot(plane.normal, ray1.transform.forward);
			
			// Check if ray direction is parallel to plane
			if ( wdotm == 0 ) {
				return 0; // there are no intersections
			}

			// If not parallel then calculate alpha
			alpha /= wdotm;
			
			// If distance is negative we've got intersection behind the Ray ray1
			// Given the ray is not infinite (p->length) need to check both far end and
			// near end of Ray
			if ( alpha < 0 || alpha > ray1.length ) {
				return 0;
			}

			TFContactGeom newContact = new TFContactGeom();
			newContact.pos = ray1.transform.position + alpha * ray1.transform.forward;
			newContact.normal = sign * plane.normal;
			newContact.depth = ray1.length - alpha;

			contacts.Add( newContact );
			return 1 ;

		}

		static int ray_sphere_helper(TFRayCollider ray, Vector3 sphere_pos, float radius, List<TFContactGeom> contacts, int mode) {
			
			Vector3 diff = ray.transform.position - sphere_pos;
			
			// With a unit direction the hit distances are -a ± sqrt(a² - c). For example, a start
			// 5 from the centre aimed at it with radius 1 gives a = -5, c = 24, k = 1, and a near
			// hit at 4.
			float a = Vector3.Dot(diff,ray.transform.forward);
			
			// c < 0 means the ray start is inside the sphere
			float c = Vector3.Dot(diff,diff) - radius*radius;
			
			float discr = a*a - c;
			
			// discr < 0 means no intersection
			if (discr < 0) {
				return 0;
			}
			float k = Mathf.Sqrt(discr);
			
			float alphaContact;
			
			// A non-zero mode with the start outside takes the far root, which is the exit point.
			if (mode != 0 && c >= 0) {
				alphaContact = -a + k;
				if (alphaContact < 0) {
					// intersection is behind Ray start
					return 0;
				}
			} else {
				alphaContact = -a - k;
				if (alphaContact < 0) {
					alphaContact = -a + k;
					if (alphaContact < 0) {
						// intersection behind the Ray start
						return 0;
					}
				}
			}
			
			// there's no intersection.
			if (alphaContact > ray.length) {
				return 0;
			}
			
			TFContactGeom newContact = new TFContactGeom();
			newContact.pos = ray.transform.position + alphaContact * ray.transform.forward;
			
			// contact normal, flipped when the ray starts inside the sphere
			float s;
			// The normal is flipped when the ray starts inside the sphere or mode is non-zero.
			if (c < 0 || mode != 0) {
				s = -1;
			} else {
				s = 1;
			}
			newContact.normal = (s * (newContact.pos - sphere_pos)).normalized;
			newContact.depth = ray.length - alphaContact;
			
			contacts.Add( newContact );
			return 1;
		}
		
		int dCollideRaySphere( TFRayCollider ray1, TFSphereCollider sphere2, List<TFContactGeom> contacts )
		{
			return ray_sphere_helper (ray1, sphere2.transform.position, sphere2.radius, contacts, 0);
		}
	}

	/// <summary>
	/// TFSphere geometry.
	/// </summary>
	public class TFSphereCollider : TFCollider {
		
		static TFCollider.CanHandleCollisionSwitch canHandleCollisionSwitch;
		static TFCollider.CollideSwitch collideSwitch;
		
		public float radius;

		public override	void Awake() {
			base.Awake();
			
			if( canHandleCollisionSwitch == null ) {
				canHandleCollisionSwitch = new TFCollider.CanHandleCollisionSwitch()
					.Case<TFSphereCollider>( (other) => { return true; } )
						.Case<TFBoxCollider>( (other) => { return true; } )
						.Default( false );
				collideSwitch = new TFCollider.CollideSwitch()
					.Case<TFSphereCollider>( (a, b, contactGeoms) => { 
						return ((TFSphereCollider)a).CollideWithSphere( ((TFSphereCollider)b), contactGeoms );
					} )
						.Case<TFBoxCollider>( (a, b, contactGeoms) => { 
						return dCollideSphereBox( ((TFSphereCollider)a), ((TFBoxCollider)b), contactGeoms);
					} )
						.Default( 0 );
			}
		}
		
		public override bool CanHandleCollision( TFCollider other ) {
			return canHandleCollisionSwitch.Switch( other );
		}
		
		public override int Collide( TFCollider other, List<TFContactGeom> contactGeoms ) {
			return collideSwitch.Switch( this, other, contactGeoms );
		}

		public override void InitAfterResetScales() {
			base.InitAfterResetScales();

			SphereCollider collider = gameObject.GetComponent<SphereCollider>();
			
			if( collider != null ) {
				radius = collider.radius;
			}

			TFMassBehaviour rigidbodyMass = gameObject.GetComponent<TFMassBehaviour>();
			if( rigidbodyMass != null ) {
				switch( rigidbodyMass.computeMode ) {
					case TFMassBehaviour.ComputeMode.ValueIsDensity:
						rigidbodyMass.mass.SetSphere(rigidbodyMass.value, radius );
						break;
						
					case TFMassBehaviour.ComputeMode.ValueIsFinalMass:
						rigidbodyMass.mass.SetSphereTotal(rigidbodyMass.value, radius );
						break;
				}
			}
		}

		public int CollideWithSphere( TFSphereCollider sphere, List<TFContactGeom> contactGeoms ) {
	
			// The normal points from the other sphere toward this one, and the contact lies on the
			// other sphere's surface.
			Vector3 direction = transform.position - sphere.transform.position;
			float depth = -(direction.magnitude - (radius+ sphere.radius));
			if( depth > 0 ) {
				TFContactGeom contactGeom;

				contactGeom = new TFContactGeom();
				contactGeom.normal = direction.normalized;
				contactGeom.pos = sphere.transform.position + contactGeom.normal * sphere.radius;
				contactGeom.depth = depth;
				contactGeoms.Add( contactGeom );
				
				return 1;
			}
			return 0;
		}

		public int CollideWithPoint( Vector3 point, List<TFContactGeom> contactGeoms ) {
	
			Vector3 direction = transform.position - point;
			float depth = -(direction.magnitude - radius);
			if( depth > 0 ) {
				TFContactGeom contactGeom;
				
				contactGeom = new TFContactGeom();
				contactGeom.normal = direction.normalized;
				contactGeom.pos = point;
				contactGeom.depth = depth;
				contactGeoms.Add( contactGeom );
				
				return 1;
			}
			return 0;
		}

		public int CollideWithRay( TFRayCollider ray, List<TFContactGeom> contactGeoms ) {
			int num = 0;
			
			Ray colliderRay;
			float colliderLength;
			ray.GetRay( out colliderRay, out colliderLength );
			
			// Tests the segment point closest to the centre first; the two ends are tested only if
			// that point misses.
			float t = Vector3.Dot(colliderRay.direction, transform.position - colliderRay.origin);
			if( t >= 0 && t <= colliderLength ) {
				num += CollideWithPoint( colliderRay.origin + colliderRay.direction * t, contactGeoms);
			}
			
			if( num == 0 ) {
				TFRayCollider.TFRay rayEnds = ray.GetRay();
				num += CollideWithPoint( rayEnds.origin, contactGeoms);
				num += CollideWithPoint( rayEnds.end, contactGeoms);
			}
			return num;
		}
		
		// sphere1 against box2
		public static int dCollideSphereBox( TFSphereCollider sphere1, TFBoxCollider box2, List<TFContactGeom> contacts ) {
			
			float depth;
			
			// clipped is border condition
			// if clipped = true, the sphere center is out of box
			bool clipped = false;
			
			// d means distance
			// find closest point on surface of cube
			Vector3 d = sphere1.transform.position - box2.transform.position;
			Vector3 halfSizes = new Vector3 ();
			Vector3 closest_p2 = new Vector3 ();
			Matrix4x4 box2_transform = box2.transform.localToWorldMatrix;

			// sizes of x/y/z
			halfSizes.x = box2.size.x * 0.5f;
			// Projects onto the box axes taken from localToWorldMatrix, which carry the box's
			// scale.
			closest_p2.x = Vector3.Dot(d, box2_transform.GetColumn3(0));
			
			// clamp x to [-lx,lx]
			if (closest_p2.x < -halfSizes.x) {
				closest_p2.x = -halfSizes.x;
				clipped = true;
			}
			if (closest_p2.x >  halfSizes.x) {
				closest_p2.x =  halfSizes.x;
				clipped = true;
			}
			
			halfSizes.y = box2.size.y * 0.5f;
			closest_p2.y = Vector3.Dot(d, box2_transform.GetColumn3(1));
			
			// clamp y to [-ly,ly]
			if (closest_p2.y < -halfSizes.y) {
				closest_p2.y = -halfSizes.y;
				clipped = true;
			}
			if (closest_p2.y >  halfSizes.y) {
				closest_p2.y =  halfSizes.y;
				clipped = true;
			}
			
			halfSizes.z = box2.size.z * 0.5f;
			closest_p2.z = Vector3.Dot(d, box2_transform.GetColumn3(2));
			
			// clamp z to [-lz,lz]
			if (closest_p2.z < -halfSizes.z) {
				closest_p2.z = -halfSizes.z;
				clipped = true;
			}
			if (closest_p2.z >  halfSizes.z) {
				closest_p2.z =  halfSizes.z;
				clipped = true;
			}
			
			// With the centre inside the box, the nearest face gives the normal, and the depth is
			// that face distance plus the radius.
			if (!clipped) {
				// we are inside the box
				float mindist = halfSizes.x - Mathf.Abs(closest_p2.x);
				int outa = 0;
				for (int a = 1; a < 3; a++) {
					float dist = halfSizes[a] - Mathf.Abs(closest_p2[a]);
					if (dist < mindist) {
						mindist = dist;
						outa = a;
					}
				}
				
				TFContactGeom contactGeom = new TFContactGeom();
				contactGeom.pos = sphere1.transform.position;

				Vector3 outNormal = Vector3.zero;
				outNormal[outa] = ((closest_p2[outa] > 0) ? 1f : -1f);
				contactGeom.normal = box2_transform.MultiplyVector(outNormal);
				
				contactGeom.depth = mindist + sphere1.radius;
				contacts.Add( contactGeom );
				return 1;
			} else {
				// do nearest point in box
				Vector3 closest = box2_transform.MultiplyVector(closest_p2);
				Vector3 p = d - closest;
				depth = sphere1.radius - p.magnitude;
				
				// A depth of exactly 0 still produces a contact.
				if (depth < 0)	return 0;
				
				TFContactGeom contactGeom = new TFContactGeom();
				contactGeom.pos = closest + box2.transform.position;
				
				contactGeom.normal = p.normalized;
				contactGeom.depth = depth;
				contacts.Add( contactGeom );
				return 1;
			}
		}

		public override Bounds GetBounds( Matrix4x4 worldToTriMesh ) {

			Matrix4x4 colliderToWorldToTriMesh = worldToTriMesh * transform.localToWorldMatrix;
			// Bounds takes a full size, so the diameter is used here.
			float size = radius * 2f;
			return new Bounds( colliderToWorldToTriMesh.MultiplyPoint(Vector3.zero), new Vector3(size,size,size) );
		}
	}
}
