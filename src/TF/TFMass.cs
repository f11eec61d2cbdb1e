/*
 * Holds a rigid body's mass, center of gravity and inertia tensor, plus cached inverses. The
 * tensor lives in the upper-left 3x3 of a 4x4 matrix whose fourth diagonal is kept at 1. Shape
 * setters fill the tensor for primitives from either a density or a total mass. Translate, Rotate
 * and Add move and merge masses so several parts can be combined into one. Every mutating method
 * except SetZero and Set ends in ComputeInverse, so invMass and invI follow mass and I.
 */
using System;
using UnityEngine;

namespace TF
{

////////////////////////////////////////////////
// TFMass
////////////////////////////////////////////////
[Serializable]
public class TFMass {
	
	public float mass;
	[Tooltip("Center of Gravity, Inertia Tensor")]
	public Vector3 cog;
	[Matrix3x3]
	public Matrix4x4 I;
	
	/// <summary>
	/// These are cached inverses; SetZero leaves them at zero rather than inverting a zero mass.
	/// </summary>
	internal Matrix4x4 invI;
	internal float invMass;
	
	public TFMass() {
		SetZero ();
	}

	public void SetZero() {
		mass = 0;
		cog = Vector3.zero;
		I = Matrix4x4.zero;
		invMass = 0;
		invI = Matrix4x4.zero;
		// The fourth diagonal stays 1 so the 4x4 inverse reduces to the 3x3 block and the I[3,3]
		// test in IsValid passes.
		I[3,3] = 1;
	}

	public bool IsValid() {
		// A freshly zeroed mass fails this check, because the mass and all three diagonal moments
		// must be strictly positive.
		return (mass > 0) && (I[0,0] > 0) && (I[1,1] > 0) && (I[2,2] > 0) && (I[3,3] > 0);
	}

	public void Adjust ( float newmass ) {
		// At fixed shape, inertia scales linearly with mass: mass 2 adjusted to 6 gives a factor
		// of 3 and triples every 3x3 entry. The cog is untouched, and the current mass must be
		// nonzero.
		float factor = newmass/mass;
		mass = newmass;
		for (int i=0;i<3;i++)
			for (int j=0;j<3;j++)
				I[i,j] *= factor;
		
		ComputeInverse ();
	}

	private void ComputeInverse () {
		// With the fourth row and column zero apart from the 1, the 4x4 inverse equals the 3x3
		// inverse padded with that 1.
		invI = I.inverse;
		invMass = 1/mass;
	}
	

	public void SetFromRigidBody(Rigidbody body) {
		mass = body.mass;
		cog = body.centerOfMass;
		// The tensor is the diagonal inertia turned into the body's axes by the principal
		// rotation, R*D*R^T; the center of mass stays in cog.
		Matrix4x4 R = Matrix4x4.TRS(Vector3.zero,body.inertiaTensorRotation,Vector3.one);
		I = Matrix4x4.TRS(Vector3.zero,body.inertiaTensorRotation,body.inertiaTensor) * R.transpose;
		ComputeInverse ();
	}

	public void SetCylinder(float density, int direction, float radius, float length) {
		SetCylinderTotal(Mathf.PI * radius * radius * length * density, direction, radius, length);
	}

	public void SetCylinderTotal(float total_mass, int direction, float radius, float length) {
		SetZero ();
		
	    float r2 = radius*radius;
		
		mass = total_mass;
	    // Moments across the axis are m(r²/4 + l²/12) and along it m·r²/2. For example, mass 12,
	    // radius 1 and length 2 give 7 on the cross axes and 6 on direction.
	    float tmp = total_mass * (0.25f*r2 + (1/12.0f)*length*length);
		I[0,0] = tmp;
		I[1,1] = tmp;
		I[2,2] = tmp;
		// direction (0, 1 or 2) picks which diagonal entry is overwritten with the axial moment.
		I[direction,direction] = total_mass * 0.5f * r2;
		I[3,3] = 1;

		ComputeInverse ();
	}

	public void SetCapsule(float density, int direction, float radius, float length) {
		SetZero ();
		
		// The capsule's mass is the cylinder plus its two end caps, which together make one full
		// sphere of the same radius.
		float M_cyl = Mathf.PI * radius*radius * length * density;
		float M_sph = (4.0f/3.0f) * Mathf.PI * radius*radius*radius * density;
		
		mass = M_cyl + M_sph;
		
		// inertia tensor
		float icyl = M_cyl * ( 0.25f*radius*radius + (1/12.0f)*length*length);
		float isph = M_sph * ( 0.4f*radius*radius 
				       + 0.375f*radius*length 
				       + 0.25f*length*length);			
		float tmp = icyl + isph;

		float dir = 
			( M_cyl * 0.5f + M_sph * 0.4f)
			* radius * radius;
		I[0,0] = tmp;
		I[1,1] = tmp;
		I[2,2] = tmp;
		I[direction,direction] = dir;
		I[3,3] = 1;
		
		ComputeInverse ();
		
	}
	
	public void SetCapsuleTotal(float total_mass, int direction, float radius, float length ) {
		// The capsule is built at density 1 only to get the shape's inertia; Adjust then rescales
		// mass and tensor to total_mass.
		SetCapsule (1, direction, radius, length);

		Adjust (total_mass);
	}

	public void SetBox(float density, Vector3 size) {
		SetBoxTotal ( size.x * size.y * size.z * density, size);
	}
	
	public void SetBoxTotal(float total_mass, Vector3 size) {
		SetZero ();
		
		mass = total_mass;
		// For example, mass 12 with size (1,2,3) gives diagonal moments of 13, 10 and 5.
		I[0,0] = (total_mass/12.0f) * (size.y*size.y + size.z*size.z);
		I[1,1] = (total_mass/12.0f) * (size.x*size.x + size.z*size.z);
		I[2,2] = (total_mass/12.0f) * (size.x*size.x + size.y*size.y);
		I[3,3] = 1;
		
		ComputeInverse ();
	}

	public void SetSphere(float density, float radius) {
		SetSphereTotal ( (4.0f/3.0f) * Mathf.PI * radius*radius*radius * density, radius);
	}

	public void SetTorusTotal(float total_mass, int direction, float r, float s) {
	
		SetZero();

		float r2 = r*r;
		float s2 = s*s;
		mass = total_mass;
		float tmp = total_mass*(0.125f) * (5.0f*s2 + 4.0f*r2) ;
		I[0,0] = tmp;
		I[1,1] = tmp;
		I[2,2] = tmp;
		I[direction,direction] = total_mass*(0.250f) * (4.0f*r2 + 3.0f*s2);
		I[3,3] = 1;
	
		ComputeInverse ();
	}
	
	public void SetTorus(float density, int direction, float r, float s) {
		// volume: tube section π·s² times centre circle 2π·r
		SetTorusTotal(Mathf.PI * s*s * (2.0f*Mathf.PI*r) * density, direction, r, s);
	}

	public void SetSphereTotal(float total_mass, float radius) {
		SetZero ();
		mass = total_mass;
		// A solid sphere has 0.4·m·r² on every axis, so mass 5 with radius 1 gives 2 on each.
		float val = (0.4f)*total_mass*radius*radius;
		I[0,0] = val;
		I[1,1] = val;
		I[2,2] = val;
		I[3,3] = 1;

		ComputeInverse ();
	}


	public void Translate(Vector3 trans) {

		Matrix4x4	C1,C2,Acg,B;
	
		// compute the product cogM * cogM:
		// cogM = C + trans
	
		C1 = Matrix4x4Extension.SetCrossMatrixPlus(cog);
		C2 = Matrix4x4Extension.SetCrossMatrixPlus(trans + cog);

		// Adding mass·(C1² − C2²), with C1 built from the old center and C2 from the new one,
		// carries the tensor along as the center moves by trans.
		Acg = Matrix4x4Extension.Multiply3x3(C2,C2);
		B = Matrix4x4Extension.Multiply3x3(C1,C1);
	
		for( int i=0;i<3;i++)
			for( int j=0;j<3;j++)
				I[i,j] += mass*(B[i,j] - Acg[i,j]);

		// re-symmetrise:
		I[1,0] = I[0,1];
		I[2,0] = I[0,2];
		I[2,1] = I[1,2];
	
		cog += trans;

		ComputeInverse ();
	}
	
	public void Rotate(Matrix4x4 R) {
	
		Matrix4x4 B,A;
	
		// R·I·Rᵀ re-expresses the tensor in the rotated frame. MultiplyVector ignores any
		// translation in R, so cog is only turned.
		B = Matrix4x4Extension.Multiply3x3(I,R.transpose);
		A = Matrix4x4Extension.Multiply3x3(R,B);
	
		I = A;
	
		// re-symmetrise:
		I[1,0] = I[0,1];
		I[2,0] = I[0,2];
		I[2,1] = I[1,2];
	
		cog = R.MultiplyVector(cog);

		ComputeInverse ();
	}
	
	public void Add(TFMass other) {
	
		// The new cog is the mass-weighted mean. For example, mass 2 at the origin plus mass 1 at
		// (3,0,0) gives cog (1,0,0) and mass 3; from a zero mass, the first Add simply takes the
		// other's cog.
		cog = (cog* mass + other.cog*other.mass) / (mass + other.mass);
		mass = mass + other.mass;
	
		I = Matrix4x4Extension.Add4x3(I, other.I);
		// The fourth diagonal is reset to 1, the value every setter keeps there.
		I[3,3] = 1.0f;

		ComputeInverse ();
	}
	
	public void Set(TFMass other) {
	
		cog = other.cog;
		mass = other.mass;
		I = other.I;
	
		// The cached inverses are copied rather than recomputed. Matrix4x4 is a struct, so later
		// changes to other do not reach this mass.
		invI = other.invI;
		invMass = other.invMass;
	}

}
}
