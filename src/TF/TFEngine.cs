using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Serialization;

namespace TF
{
	/// <summary>
	/// Physics engine singleton. It steps the registered rigidbodies, collisions and joints
	/// on every fixed update.
	/// </summary>
	[RequireComponent ( typeof(TF.TFSurfaceParameters) )]
	[RequireComponent ( typeof(TF.TFProfiler) )]
	public class TFEngine : Singleton<TFEngine>
	{
		public int LAYER_STATIC = 8;

		public int LAYER_DYNAMIC = 9;

		/// <summary>
    	 /// This is the number of iterations that the QuickStep method performs per step. More iterations will give
    	 /// a more accurate solution, but will take longer to compute.
    	 /// </summary>
		[Tooltip("Set the number of iterations that the QuickStep method performs per step. More iterations will give a more accurate solution, but will take longer to compute.")]
		public int numIterations = 64;
   	   	
		/// <summary>
		/// Automatically disable (sleep) the TFRigidbody that don't move
		/// </summary>
		[Tooltip("Allow TFRigidBodies to sleep ?")]
		public bool handleAutoDisablingOfBodies = true;

		/// <summary>
		/// For physics debugging. Draws the contact points (red), the contact normals and the
		/// penetration depths (black).
		/// </summary>
		[Tooltip("Draw physics contacts and joints in scene view.")]
		public bool drawPhysics;

		/// <summary>
   		/// When rigidbodies are connected with joints other than TFContact, should they collide ?
   		/// </summary>
		[FormerlySerializedAsAttribute("CollisionBetweenConnectedBodies")]
		[Tooltip("When TFRigidbodies are connected with joints other than TFContact, should they collide ? Set to true to avoid collision or avoid testing jointNodes.")]
		public bool collisionBetweenConnectedBodies;

		/// <summary>
		/// The world's global gravity vector. Depends on which unit system you are using.
		/// </summary>
		[Tooltip("Set the world's global gravity vector. Depends on which unit system you are using.")]
		public Vector3 Gravity = new Vector3(0, -9.81f, 0);
	
		private ProcessIslandsStruct p;
		private QuickStepperStruct p2;

		public struct QuickStepParameters
		{
			public int num_iterations;
			public float w;
		}

		private QuickStepParameters qs;
		private int numQuickSteps;

		internal List<TFResetScale> resetScales = new List<TFResetScale>();
		public List<TFCollider> colliders = new List<TFCollider>(); 
		internal List<TFCollider> collidersToInitAfterResetScales = new List<TFCollider>(); 
		public List<TFRigidbody> rigidbodies = new List<TFRigidbody>();
		internal List<TFRigidbody> rigidbodiesToSetMassOn = new List<TFRigidbody>();
		public List<TFCollision> collisions = new List<TFCollision>();
		public List<TFJoint> joints = new List<TFJoint>();
		internal List<TFJoint> jointsToInitAfterResetScales = new List<TFJoint>();
		
		internal int currentContact;
		internal int maxNumContacts;
		internal List<TFContact> contactsPool = new List<TFContact>(); 

		internal int currentCollision;
		internal int maxNumCollisions;
		internal List<TFCollision> collisionsPool = new List<TFCollision>(); 
		private const int INITIALCOLLISIONTABLESIZE = 100;
		private int collisionTableSize = INITIALCOLLISIONTABLESIZE;
		private int[,] collisionTable = new int[INITIALCOLLISIONTABLESIZE, INITIALCOLLISIONTABLESIZE];
		private int currentColliderId;
		
		internal float reducingPoolsTime;
		internal TFSurfaceParameters defaultSurfaceParameters;
   
		private struct BodyInfo {
			internal Matrix4x4 invI; //!< body inverted inertia in the global frame
  			internal float invMass;	//<! body inverted mass
  			internal Vector3 tmp1l, tmp1a; //<! temp velocity buffer
  			internal Vector3 cforcel,cforcea; //<! computed constraint force
		};

		private GameObject contacts;
		
		private bool needToSortRigidbodies;
		
		/// <summary>
		/// Make sure all the auto-disabled rigidbodies are disabled
		/// </summary>
		private void InternalHandleAutoDisabling()
		{
			foreach (TFRigidbody body in rigidbodies)
				body.HandleAutoDisabling();
		}

		/// <summary>
		/// Step the engine
		/// </summary>
		private void ProcessIslands()
		{
			int nb = rigidbodies.Count;
			if (nb <= 0)
				return;
			
			if (handleAutoDisablingOfBodies)
				InternalHandleAutoDisabling();

			int nj = joints.Count + contactsPool.Count;
			
			// Preallocate working structures with a big enough size.
			List<TFRigidbody> body = p.body;
			if(body.Capacity < nb)
				body.Capacity = nb;
			
			List<TFJoint> joint = p.joint;
			if(joint.Capacity < nj)
				joint.Capacity = nj;

			// tag 0 marks an unvisited body, joint or contact for the island search below; every
			// tag must be cleared before the search starts.
			foreach (TFRigidbody body2 in rigidbodies) body2.tag = 0;
			foreach (TFJoint joint2 in joints) joint2.tag = 0;
			foreach (TFContact joint2 in contactsPool) joint2.tag = 0;

			List<TFRigidbody> stack = p.stack;
			int luSize = Mathf.Min(nb, nj);
			
			if(stack.Capacity < luSize)
				stack.Capacity = luSize;

			// Only awake bodies seed an island. A sleeping body can still be pulled into an island
			// through a joint or contact node below, because that check does not look at
			// autoEnabled.
			foreach (TFRigidbody b in rigidbodies) {
				// do nothing if body was already processed.
   	         	// b may be at rest and may not be added
   		        // lcp will take care of its velocity update. 
				if (b.tag == 0 && b.autoEnabled) {
					b.tag = 1;
					
					body.Clear();
					joint.Clear();

					// sp is the top of the depth-first stack. Entries past sp are stale and are
					// never read, because Insert at sp shifts them up and a pop reads stack[--sp].
					int sp = 0;
					TFRigidbody bd = b;
					body.Add(bd);

					while (true) {
     	                // Process any joint or contact connected to the rigidbody bd
       	              	// Add any connected non-processed body to the stack
						for (int i = 0; i < bd.jointNodes.Count; i++) {
							TFJoint.JointNode node = bd.jointNodes[i];
							if (node.joint.tag == 0) {
								// A null node body stands for the fixed world. Such a joint is
								// still solved but adds no body to the island; a node whose body
								// is inactive is left out entirely.
								if (node.body == null || node.body.isActiveAndEnabled) {
   	        			            // That node wasn't processed yet
     	           	           			node.joint.tag = 1;
									joint.Add(node.joint);
									
									// The body is tagged as it is pushed rather than as it is
									// popped, so a body reached through several nodes, or a node
									// that points back to bd, is pushed only once.
									if (node.body != null && node.body.tag == 0) {
       	     	        			        // Process that body later
     	           	           				// Control end of iteration in case nodes point to self
     	           	           				node.body.tag = 1;
     	           	           				stack.Insert(sp++, node.body);
     	           	           			}
								}
     	           	           	}
       	           	      	}

							for (int i = 0; i < bd.contactNodes.Count; i++) {
								TFJoint.JointNode node = bd.contactNodes[i];
								if (node.joint.tag == 0) {
									if (node.body == null || node.body.isActiveAndEnabled) {
										// That node wasn't processed yet
										node.joint.tag = 1;
										joint.Add(node.joint);
										
										if (node.body != null && node.body.tag == 0) {
											// Process that body later
											// Control end of iteration in case nodes point to self
											node.body.tag = 1;
											stack.Insert(sp++, node.body);
										}
									}
								}
							}

							if (sp <= 0)
								break;
							
							bd = stack[--sp];	
							body.Add(bd);
						}
						
						// QuickStepper overwrites each body's tag with its index in the island.
						// The first body then gets 0, which would read as unvisited, so the loop
						// below sets every tag back to 1.
						QuickStepper(body, joint);
						
						foreach(TFRigidbody bd2 in body)
						{
							bd2.tag = 1;
							// Stepping an island wakes all of its members, including sleeping
							// bodies that were reached through a node.
							bd2.autoEnabled = true;
						}
						
						foreach(TFJoint j2 in joint)
						{
							j2.tag = 1;
						}
						
						
					}
				}

				body.Clear();
				joint.Clear();
				stack.Clear();
			}
		
		/// <summary>
 	    ///  multiply_1_12q1 A set two vector3 to J1l*v and J1a*v for each row.
		/// </summary>
		private static void Multiply1_12q11(ref Vector3 A0, ref Vector3 A1, ArraySegment<TFJoint.Constraint> J)
		{
		 	int cnt = J.Count;
			float sum;
			int i;
			
			sum = 0.0f;
			for (i = 0; i < cnt; ++i) {
				sum += J.Array[J.Offset + i].Copy.J1l.x * J.Array[J.Offset + i].lambda;
			}
			A0.x = sum;
			
			sum = 0.0f;
			for (i = 0; i < cnt; ++i) {
				sum += J.Array[J.Offset + i].Copy.J1l.y * J.Array[J.Offset + i].lambda;
			}
			A0.y = sum;
			
			sum = 0.0f;
			for (i = 0; i < cnt; ++i) {
				sum += J.Array[J.Offset + i].Copy.J1l.z * J.Array[J.Offset + i].lambda;
			}
			A0.z = sum;
			
			// compute A1 = J1a*v 
			sum = 0.0f;
			for (i = 0; i < cnt; ++i) {
				sum += J.Array[J.Offset + i].Copy.J1a.x * J.Array[J.Offset + i].lambda;
			}
			A1.x = sum;
		 	
			sum = 0.0f;
		 	for(i = 0; i < cnt; ++i) {
			   	sum += J.Array[J.Offset + i].Copy.J1a.y * J.Array[J.Offset + i].lambda;
			}
			A1.y = sum;
			
			sum = 0.0f;
			for (i = 0; i < cnt; ++i) {
				sum += J.Array[J.Offset + i].Copy.J1a.z * J.Array[J.Offset + i].lambda;
			}
			A1.z = sum;
		}


		/// <summary>
		/// Dotted product of some quantities by the Jacobian
		/// </summary>
		private static void Multiply1_12q12(ref Vector3 A0, ref Vector3 A1, ArraySegment<TFJoint.Constraint> J)
		{
			int cnt = J.Count; 
			float sum;
			int i;
			
			// Compute A0 = J2l*v
			sum = 0.0f;
			for (i = 0; i < cnt; ++i) {
				sum += J.Array[J.Offset + i].Copy.J2l.x * J.Array[J.Offset + i].lambda;
			}
			A0.x = sum;
		 	
			sum = 0.0f;
			for (i = 0; i < cnt; ++i) {
				sum += J.Array[J.Offset + i].Copy.J2l.y * J.Array[J.Offset + i].lambda;
			}
			A0.y = sum;
			
			sum = 0.0f;
			for (i = 0; i < cnt; ++i) {
				sum += J.Array[J.Offset + i].Copy.J2l.z * J.Array[J.Offset + i].lambda;
			}
			A0.z = sum;
			
			// Compute A1 = J2a*v
			sum = 0.0f;
			for (i = 0; i < cnt; ++i) {
				sum += J.Array[J.Offset + i].Copy.J2a.x * J.Array[J.Offset + i].lambda;
			}
			A1.x = sum;
			
			sum = 0.0f;
			for (i = 0; i < cnt; ++i) {
				sum += J.Array[J.Offset + i].Copy.J2a.y * J.Array[J.Offset + i].lambda;
			}
			A1.y = sum;
			
			sum = 0.0f;
			for (i = 0; i < cnt; ++i) {
				sum += J.Array[J.Offset + i].Copy.J2a.z * J.Array[J.Offset + i].lambda;
			}
			A1.z = sum;
		}

		/// <summary>
		/// Multiply J * v
		/// </summary>
		private static void multiply_J(int m, TFJoint.Constraint[] J, BodyInfo[] binfo) {
		  	for (int i = 0; i < m; ++i) {
		    	int b1 = J[i].b1, b2 = J[i].b2;
		    	float sum = 0;
		    	
				sum += Vector3.Dot(J[i].J1l, binfo[b1].tmp1l) + Vector3.Dot(J[i].J1a, binfo[b1].tmp1a);

				if (b2 >= 0)
					sum += Vector3.Dot(J[i].J2l, binfo[b2].tmp1l) + Vector3.Dot(J[i].J2a, binfo[b2].tmp1a);

		    	J[i].rhs = sum;	
			}
		}
		
		/// <summary>
		/// Process the joints using a fast lcp solver based on Successive projection on constraints. 
		/// </summary>
		/// <param name='body'>
		/// Array of physics rigidbodies.
		/// </param>
		/// <param name='jointOri'>
		/// Array of physics joints.
		/// </param>
		/// <description>
		/// -TFEngine iterates on constraints using a fast lcp solver based on Successive 
		/// Over Relaxations (SOR). It reuses arrays whose size grows according to the 
		///  params passed (number of joints and rigidbodies). 
		/// 
		/// -There are five main functions which are: SOR_LCP_Managed, compute_invM_JT, multiply_invM_JT, 
		///  multiply_J and QuickStepper.
		/// The first four functions aim at solving the constraints. The last function has much code:
		///  it sets everything to be re-used by the first functions but in the end it also applies 
		///  forces.
		/// </description>
		private void QuickStepper(List<TFRigidbody> body, List<TFJoint> jointOri) {
		  	int nb = body.Count;
			int nloOri = jointOri.Count;
		  	float stepSize = Time.fixedDeltaTime;
		  	
		  	// Give a tag to bodies so that the index is used in the loops
		  	for (int i = 0; i < nb; ++i)
		    	body[i].tag = i;
			
			// Reuse the joint list between steps
			List<TFJoint> joint = p2.joint;
			joint.Clear();

			if (p2.binfo == null || p2.binfo.Length < nb)
				p2.binfo = new BodyInfo[nb];
			BodyInfo[] binfo = p2.binfo;
			
			if (p2.jinfo == null || p2.jinfo.Length < nloOri)
				p2.jinfo = new TFJoint.Info1[nloOri];
			TFJoint.Info1[] jinfo = p2.jinfo;
			
			// Allocate temporary ressources
			Matrix4x4 I = new Matrix4x4();
			
			// Get total mass number and its inertia tensor
			for (int i = 0; i < nb; ++i) {
				numQuickSteps++;
			  	TFRigidbody bd_i = body[i];
			  	
				// Compute the global inverted inertia tensor
				I = bd_i.mass.invI * bd_i.transform.worldToLocalMatrix;
				binfo[i].invI = bd_i.transform.localToWorldMatrix * I;
				binfo[i].invMass = bd_i.mass.invMass;
			}
			
			// Add gravity to all bodies
			Vector3 g = Singleton<TFEngine>.Instance.Gravity;
						
			// Gravity is added as a force (mass * g) to facc. It is turned into velocity below,
			// together with the other accumulated forces.
			foreach (TFRigidbody bd_i in body)
			{
				if (bd_i.noGravity) continue;
				bd_i.facc += bd_i.mass.mass * g;
			}

			// Get all the valid joints
			int nlo = 0;
			for (int i = 0; i < nloOri; i++) {
			    // Info1 is written into slot nlo rather than i, so a joint with no constraint rows
			    // is overwritten by the next joint and jinfo stays packed in step with the joint
			    // list.
			    jointOri[i].getInfo1(ref jinfo[nlo]);
			    if (jinfo[nlo].m > 0) {
       	        	// The joint has one or more constraints
     	          	joint.Add(jointOri[i]);
			      	nlo++;
			    }
			}
			nloOri = nlo;
			
			int n = 0;
			// Each joint's rows take a contiguous block of J. For joints with m = 3, 2 and 4, ofs
			// is 0, 3 and 5, and n is 9.
			for (int i = 0; i < nloOri; ++i) {
				jinfo[i].ofs = n;
				n += jinfo[i].m;
			}

			if (p2.J == null || p2.J.GetLength(0) < n)
				p2.J = new TFJoint.Constraint[n];
			TFJoint.Constraint[] J = p2.J;

		  	if (n > 0) {
				// Every row starts unbounded with no friction link; getInfo2 narrows lo and hi and
				// sets findex where a row needs it.
				for (int i = 0; i < n; ++i) {
					J[i] = new TFJoint.Constraint();
					J[i].lo = float.MinValue;
					J[i].hi = float.MaxValue;
					J[i].findex = -1;
				}
				
				// fps is static and shared by all joints, so it must be set before any getInfo2
				// call in this step.
				TFJoint.Constraint.fps = 1f/stepSize;
				// Get all constraints for the joints and setup J
   		       	for (int i = 0; i < nloOri; ++i)
					joint[i].getInfo2(new ArraySegment<TFJoint.Constraint>(J, jinfo[i].ofs, jinfo[i].m));
				
	   		    // Calculate the offsets for the findex. Findex is used in friction calculation.
   		   		// If findex >= 0, then it is a constraint inside the same 'joint', and the
     	   		// index is to be increased by the value of ofs.
   		 		for (int i = 0; i < nloOri; ++i)
   		 			for(int j = 0; j < jinfo[i].m; j++)
      				if (J[jinfo[i].ofs + j].findex >= 0) 
       		  		    J[jinfo[i].ofs + j].findex += jinfo[i].ofs;
				
				// Set rows to jacboian
   				int k = 0;
   				for (int i = 0; i < nloOri; i++)
   					for(int j = 0; j < jinfo[i].m; j++)
      					{
						// b1 comes from node1_ and b2 from node0_. A missing body gives -1, which
						// every solver loop treats as the fixed world.
						J[k].b1 = (joint[i].node1_.body != null) ? joint[i].node1_.body.tag : -1;
						J[k].b2 = (joint[i].node0_.body != null) ? joint[i].node0_.body.tag : -1;
						// The solver scales J in place; the feedback below reads this copy.
						J[k].CopyJ();
						k++;
					}

				// Calculate rhs for step 1 but don't find new forces here.
   		 		// The current accelerations and velocities are stored in tmp1l and tmp1a.
   		 		for (int i = 0; i < nb; i++) { 		
   		 			TFRigidbody bdd = body[i];
   		 			float invmass = bdd.mass.invMass;
					// tmp1 holds a + v/h, the velocity that would be reached without constraints,
					// divided by h. With v = 2, h = 0.02 and no force, tmp1l = 100.
					binfo[i].tmp1l = bdd.facc * invmass + bdd.velocities.current.linear * 1f/stepSize;
					binfo[i].tmp1a = binfo[i].invI.MultiplyVector(bdd.tacc) + bdd.velocities.current.angular * 1f/stepSize;
 		    	}

			    // multiply J with v
			    multiply_J(n, J, binfo);
			    
				// Change rhs and cfm to suit the way they are used in this lcp solver.
   		 		for (int i = 0; i < n; i++) {
   		 			// rhs becomes c/h - J(a + v/h), the correction the constraint impulses have to
   		 			// supply. cfm is scaled by 1/h so that it matches these units.
   		 			J[i].rhs = J[i].c * 1f/stepSize - J[i].rhs;
   		   			J[i].cfm *= 1f/stepSize;
			   		J[i].lambda = 0;
   		 		}
   		 	
   		 		// Call LCP solver
   		 		SOR_LCP_Managed(n, J, nb, binfo, qs);
			
				// Apply constraint forces. These forces have to be calculated right after the constraints are 
				// resolved.
   		 		for (int i = 0; i < nb; i++) {
   		 			TFRigidbody bdd = body[i];
   		 			// Constraint forces with an invalid component are dropped for the body, so the
   		 			// solver's output cannot corrupt its velocity; the step then moves it by
   		 			// external forces only.
   		 			if(Vector3Extension.IsValid(binfo[i].cforcel) && Vector3Extension.IsValid(binfo[i].cforcea))
   		 			{
					bdd.cforcel = binfo[i].cforcel;
					bdd.cforcea = binfo[i].cforcea;
   		   	     	bdd.velocities.current.linear += stepSize * binfo[i].cforcel;
   		   	     	bdd.velocities.current.angular += stepSize * binfo[i].cforcea;
   		 			}
   		 		}	
   		 		
   		 		// Get the feedback: each body's share of J'*lambda, the force and torque the joint
   		 		// applies.
   		 		for (int i = 0; i < nloOri; ++i) {
   		 			if (joint[i].feedback != null)
   		 			{
	   		 			TFJoint.JointFeedback fb = joint[i].feedback;
			      		Multiply1_12q11(ref fb.f1, ref fb.t1, new ArraySegment<TFJoint.Constraint>(J, jinfo[i].ofs, jinfo[i].m));
			      		// Only joints attached to a second body get f2 and t2; for joints attached
			      		// to the world they keep their previous values.
			      		if (joint[i].node0_.body != null)
	      		   			Multiply1_12q12(ref fb.f2, ref fb.t2, new ArraySegment<TFJoint.Constraint>(J, jinfo[i].ofs, jinfo[i].m));
   		 			}
   		 		}
   			}
			
			// External forces and torques are integrated after the constraint forces and then
			// cleared, so forces must be added again before every step.
			for (int i = 0; i < nb; i++) {
				TFRigidbody bdd = body[i];
   		     	bdd.velocities.current.linear += bdd.facc * stepSize * bdd.mass.invMass;
   		     	bdd.tacc *= stepSize;
   		     	
   		     	Vector3 result = binfo[i].invI * bdd.tacc;
   		     	bdd.velocities.current.angular += result;
   		     	bdd.facc = Vector3.zero;
   		     	bdd.tacc = Vector3.zero;
			}

			joint.Clear();
		}

		/// <summary>
 	    ///	Compute iMJ = inv(M)*J' for each constraint row.
		/// </summary>
		private static void compute_invM_JT(int m, TFJoint.Constraint[] J, int nb, BodyInfo[] binfo) {
			for (int i = 0; i < m; i++) {
				int b1 = J[i].b1;
				int b2 = J[i].b2;

				// first body
				float k = binfo[b1].invMass;
				J[i].iMJ.J1l = k * J[i].J1l;
				J[i].iMJ.J1a = binfo[b1].invI.MultiplyVector(J[i].J1a);
				
				// second body
				if (b2 >= 0) {
					k = binfo[b2].invMass;
					J[i].iMJ.J2l = k * J[i].J2l;
					J[i].iMJ.J2a = binfo[b2].invI.MultiplyVector(J[i].J2a);	
				}
	  		}
		}

		/// <summary>
		/// Computes the constraint forces inv(M)*J'*lambda of every body.
		/// </summary>
		private static void multiply_invM_JT(int m, TFJoint.Constraint[] J, int nb, BodyInfo[] binfo) {
          	 // Reset forces
		  	for (int i = 0; i < nb; ++i) {
		    	binfo[i].cforcel = Vector3.zero;
				binfo[i].cforcea = Vector3.zero;
		  	}

			// Compute cforce for each rigidbody
		 	for (int i = 0; i < m; ++i) {
				int b1 = J[i].b1;
				int b2 = J[i].b2;
				float k = J[i].lambda;

				// Linear and angular forces for body 1
		   		binfo[b1].cforcel += J[i].iMJ.J1l*k;
				binfo[b1].cforcea += J[i].iMJ.J1a*k;
					
				// body 2
				if (b2 >= 0) {
					binfo[b2].cforcel += J[i].iMJ.J2l*k;
					binfo[b2].cforcea += J[i].iMJ.J2a*k;
				}
		  	}
		}

		/**
		 * SOR_LCP_Managed is one of the main functions used by QuickStepper (see above).
 		 * - J, binfo, qs : inputs
 		 * - cforcel, cforcea : outputs stored in binfo
		 */
		private static void SOR_LCP_Managed(int m, TFJoint.Constraint[] J, int nb, BodyInfo[] binfo, QuickStepParameters qs)
		{
 	  		int numiter = qs.num_iterations;
 	  		float w = qs.w;

 	  		// Warm start the lambdas and keep a copy of hi
 	  		for (int i = 0; i < m; ++i) {
				// Scales whatever lambda the row holds by 0.9 and keeps the unscaled hi, because
				// friction rows overwrite hi on every iteration.
				J[i].lambda *= 0.9f;	
		 	    J[i].Copy.hi = J[i].hi;
 	  		}

 	  		// Precompute iMJ = inv(M)*J'
 	  		compute_invM_JT(m, J, nb, binfo);

 	  		// Compute the constraint forces from the current lambdas
 	  		multiply_invM_JT(m, J, nb, binfo);

 	  		// Compute diagonal of A
  			for (int i = 0; i < m; ++i) {
				float sum = 0;

		   		// first body
		   		sum += Vector3.Dot(J[i].iMJ.J1l, J[i].J1l) + Vector3.Dot(J[i].iMJ.J1a, J[i].J1a);

		   		// ignore the second body if b2 == -1
		   		if (J[i].b2 >= 0) {
		   		 	sum += Vector3.Dot(J[i].iMJ.J2l, J[i].J2l) + Vector3.Dot(J[i].iMJ.J2a, J[i].J2a);
				}

				// Ad = w / (J inv(M) J' + cfm) is the relaxed inverse of the diagonal. With w =
				// 1.3, a diagonal of 2 and cfm of 0.6, Ad = 0.5.
				J[i].Ad = w / (sum + J[i].cfm);
  			}
  	
   		 	// Scale J and rhs with factors to be used during iteration
			for (int i = 0; i < m; i++) {
				// J and rhs are pre-multiplied by Ad, so a delta below already has the Ad factor
				// applied and needs no divide in the inner loop.
				float k = J[i].Ad;
				J[i].J1l *= k;
				J[i].J1a *= k;
			   	J[i].J2l *= k;
		   	 	J[i].J2a *= k;
		   	 	J[i].rhs *= k;
   		 	}
		
  	 		// From here on, Ad holds Ad * cfm, the damping term used in delta.
  	 		for (int i = 0; i < m; i++)
    	 		J[i].Ad *= J[i].cfm;

			// Order the constraints: those without findex first, then the friction ones.
			
			int k_ = 0;
			// Add all indices that don't need to be reordered
			for (int i = 0; i < m; i++) {
				if (J[i].findex < 0) {
					J[k_].order = i;
					k_ += 1;
				}
			}
			for (int i = 0; i < m; i++) {
				if (J[i].findex >= 0) {
					J[k_].order = i;
					k_ += 1;
				}
			}

			// The shuffle below runs on iterations 0, 8, 16 and so on. Random is seeded with 0 in
			// Awake, so the order sequence repeats from run to run.
			for(int iter = 0; iter < numiter; ++iter) {
				// Randomly permute the indices every 8 iterations
				if((iter & 7) == 0) {					
					for(int j = 1; j < m; ++j) {
					int tmp = J[j].order;
					int change = UnityEngine.Random.Range(0, j + 1);
					J[j].order = J[change].order;
					J[change].order = tmp;
					}
				}
				
				for (int j = 0; j < m; j++) {
					// Solve unit constraint and update body forces
					int index = J[j].order;

				  	// A friction row's bounds follow the current normal force: with a copied hi of
				  	// 0.5 and a normal lambda of 10, the row is clamped to the range -5 to 5.
				  	if (J[index].findex >= 0) {
   		 		    	J[index].hi = Mathf.Abs(J[index].Copy.hi * J[J[index].findex].lambda);
						J[index].lo = -J[index].hi;
				  	}
				      
					int b1 = J[index].b1;
				   	int b2 = J[index].b2;
				    float delta = (J[index].rhs - J[index].lambda * J[index].Ad);
				
					delta -= Vector3.Dot(binfo[b1].cforcel, J[index].J1l) + Vector3.Dot(binfo[b1].cforcea, J[index].J1a);
				
				 	if (b2 >= 0)
					 	delta -= Vector3.Dot(binfo[b2].cforcel, J[index].J2l) + Vector3.Dot(binfo[b2].cforcea, J[index].J2a);

	 	  		 	// Clamping correction (required for stick/slip like simulations)
   				 	float new_lambda = J[index].lambda + delta;
	 	   		 	// After clamping, delta is set to the change actually applied, so the forces
	 	   		 	// added below stay equal to inv(M)J'lambda.
	 	   		 	if (new_lambda < J[index].lo){
					 	delta = J[index].lo - J[index].lambda;
					 	J[index].lambda = J[index].lo;
					} else if (new_lambda > J[index].hi) {
		        		delta = J[index].hi - J[index].lambda;
	    	    		J[index].lambda = J[index].hi;	
					} else
					     J[index].lambda = new_lambda;
					
					// Update cforce
   					binfo[b1].cforcel += delta * J[index].iMJ.J1l;
     	   			binfo[b1].cforcea += delta * J[index].iMJ.J1a;
					
					if (b2 >= 0) {
	     		  		binfo[b2].cforcel += delta * J[index].iMJ.J2l;
	     		  		binfo[b2].cforcea += delta * J[index].iMJ.J2a;
					}
				}
			}
		}


		//
		// END OF QuickStepper
		//
		
		public void HierarchyHasChanged()
		{
			needToSortRigidbodies = true;
		}

		/// <summary>
		/// Pooled objects are reused by index. currentCollision goes back to 0 every FixedUpdate,
		/// and maxNumCollisions records the highest count reached, which is used when the pool is
		/// shrunk.
		/// </summary>
		internal TFCollision getNextCollision()
		{
			TFCollision collision = null;
			if(currentCollision == collisionsPool.Count)
			{
				collision = new TFCollision();
				collisionsPool.Add(collision);
			}
			else
				collision = collisionsPool[currentCollision];
			currentCollision++;
			maxNumCollisions = Mathf.Max(currentCollision, maxNumCollisions);
			return collision;
		}

		public void RegisterCollision(TFCollider col0, TFCollider col1)
		{
			// A cell holding EngineTime + 2 means the pair was already handled in this step. The
			// table is written both ways, so the pair is handled once per step whatever the
			// argument order. At EngineTime 5 the cell holds 7.
			if(collisionTable[col0.colliderId, col1.colliderId] != EngineTime + 2)
			{
				TFCollision col = getNextCollision();
				col.Set(col0, col1);
				collisions.Add(col);
				if(col.GenerateContactGeoms_Managed() > 0)
				{
					col.SetupContact(this);
					if(col0.tfRigidbody != null)
						col0.tfRigidbody.OnCollision(col);
					if(col1.tfRigidbody != null)
						col1.tfRigidbody.OnCollision(col);
				}
				
				collisionTable[col0.colliderId, col1.colliderId] = EngineTime + 2;
				collisionTable[col1.colliderId, col0.colliderId] = EngineTime + 2;
			}
		}


		/// <summary>
		/// How many iterations should the solver run per step ? More iterations means better precision, but slower calculation.
		/// </summary>
		public int NumIterations 
		{
			get { return numIterations; }
			// qs only takes the value here and in Awake; a later direct write to numIterations
			// does not reach the solver.
			set {
				numIterations = value;
				qs.num_iterations = value;
			}
		}

		// Initialize the process islands
		private void initWorkStructs() {
				p.body =   new List<TFRigidbody>(10);
				p.joint =  new List<TFJoint>(10);
				p.stack =  new List<TFRigidbody>(10);
	
  				p2.joint = new List<TFJoint>(10);
  				p2.jinfo = new TFJoint.Info1[10];
  				p2.binfo = new BodyInfo[10];
  				p2.J     = new TFJoint.Constraint[10];
		}
		

		/// <summary>
		/// the Awake is used for initialization of this engine 
		/// </summary>
		protected override void Awake() {	
			new Logo();
			
			base.Awake();
			
			initWorkStructs();
			
			defaultSurfaceParameters = GetComponent<TFSurfaceParameters>();

			qs.num_iterations = numIterations;
			// w is the SOR relaxation factor used for the diagonal in SOR_LCP_Managed.
			qs.w = 1.3f;

			UnityEngine.Random.InitState(0);

			if(LAYER_STATIC != LayerMask.NameToLayer("Static"))
				Debug.LogWarning("Layer " + LAYER_STATIC + " is used by TFEngine and should be named Static");
			if(LAYER_DYNAMIC != LayerMask.NameToLayer("Dynamic"))
				Debug.LogWarning("Layer " + LAYER_DYNAMIC + " is used by TFEngine and should be named Dynamic");
			
			Debug.Log("TFEngine Awake");
		}
		
		void OnEnable()
		{
			Debug.Log("TFEngine OnEnable");
		}
		
		void Start()
		{
			ResetTransformsAndInitColliders();
			contacts = new GameObject("Contacts");
			contacts.transform.parent = transform;
			reducingPoolsTime = Time.realtimeSinceStartup;
		}
		
		void OnDestroy()
		{
			Destroy(contacts);
			contacts = null;
		}
		
		public int EngineTime { get; private set; }
		
		void Update()
		{
		}

		void FixedUpdate()
		{
			ResetTransformsAndInitColliders();
			
			// The sort is done only after a register or unregister, and before islands are built.
			if (needToSortRigidbodies)
			{
				rigidbodies.Sort();
				needToSortRigidbodies = false;
			}

			foreach(TFRigidbody r in rigidbodies)
			{
				// The pose is stored before stepping so that the previous pose is available after
				// the step.
				r.previousPosition = r.transform.position;
				r.previousRotation = r.transform.rotation;
			}
			ProcessIslands();
		
			// Collisions and contact nodes last one step; the pools are rewound rather than freed.
			foreach(TFCollision c in collisions)
				c.Clear();
			collisions.Clear();
			
			currentCollision = 0;

			foreach(TFRigidbody r in rigidbodies)
				r.contactNodes.Clear();
			
			currentContact = 0;

			foreach(TFRigidbody r in rigidbodies)
				r.FixedStep();
			
			// If a pool is unused for a time, shrink it
			if(Time.realtimeSinceStartup - reducingPoolsTime > 3)
			{
				while(collisionsPool.Count > maxNumCollisions * 1.5f)
				{
					collisionsPool.RemoveAt(collisionsPool.Count - 1);	
				}
				maxNumCollisions = 0;
				
				while(contactsPool.Count > maxNumContacts * 1.5f)
				{
					// Contacts are GameObjects, so they must be destroyed as well as removed from
					// the list.
					Destroy(contactsPool[contactsPool.Count - 1].gameObject);
					contactsPool.RemoveAt(contactsPool.Count - 1);	
				}
				maxNumContacts = 0;
				
				reducingPoolsTime = Time.realtimeSinceStartup;
			}
			
			EngineTime++;
		}
		
		internal TFContact getNextContact()
		{
			TFContact contact = null;
			if(currentContact == contactsPool.Count)
			{
				// New contacts are parented under the Contacts object that Start creates, so this
				// must not be called before Start.
				contact = new GameObject("Contact " + contactsPool.Count.ToString("d03")){transform = {parent = contacts.transform}}.AddComponent<TFContact>();
				contactsPool.Add(contact);
			}
			else
				contact = contactsPool[currentContact];
			currentContact++;
			maxNumContacts = Mathf.Max(currentContact, maxNumContacts);
			return contact;
		}
		
		public void RegisterResetScale(TFResetScale resetScale)
		{
			resetScales.Add(resetScale);
		}
		
		public void UnregisterResetScale(TFResetScale resetScale)
		{
		}

		public void RegisterRigidbody(TFRigidbody rigidbody)
		{
			rigidbodies.Add(rigidbody);
			rigidbodiesToSetMassOn.Add(rigidbody);
			HierarchyHasChanged();
		}
		
		public void UnregisterRigidbody(TFRigidbody rigidbody)
		{
			rigidbodies.Remove(rigidbody);
			rigidbodiesToSetMassOn.Remove(rigidbody);
			HierarchyHasChanged();
		}
		
		public void RegisterCollider(TFCollider collider)
		{
			colliders.Add(collider);
			collidersToInitAfterResetScales.Add(collider);
			
			// every collider must have a unique ID. This ID is used in a very light collision detector !
			if(collider.colliderId < 0)
			{
				collider.colliderId = currentColliderId;
				// if the collider is unluckily the biggest one ever, we resize the colliders table 
				if(currentColliderId >= collisionTableSize)
				{
					// The previous entries of the collisionTable are not copied to the new table
					collisionTableSize = (currentColliderId * 3) / 2;
					collisionTable = new int[collisionTableSize, collisionTableSize];
				}
				currentColliderId++;
			}
		}

		public void UnregisterCollider(TFCollider collider)
		{
			colliders.Remove(collider);
		}

		public void RegisterJoint(TFJoint joint)
		{
			joints.Add(joint);
			jointsToInitAfterResetScales.Add(joint);
		}
		
		public void UnregisterJoint(TFJoint joint)
		{
			joints.Remove(joint);
		}
		
		private void ResetTransformsAndInitColliders()
		{
			// Restore all local scales that where flattened
			// loop 1 
			if(resetScales.Count > 0)
			{
				// Depth is refreshed before sorting, and saving happens in a separate pass before
				// any scale is reset, so each transform is saved before the others change.
				foreach(TFResetScale rs in resetScales.ToArray())
				{
					rs.depthInHierarchy = rs.transform.GetDepthInHierarchy();
				}
				resetScales.Sort();
				
				// loop 2
				foreach(TFResetScale rs in resetScales)
				{
					rs.SaveTransform();
				}
				
		
				// loop 3
				foreach(TFResetScale rs in resetScales)
				{
					rs.ResetTheScale();
				}
				
				resetScales.Clear();
			}
			
			// Initialize new colliders once the scales are reset
			if(collidersToInitAfterResetScales.Count > 0)
			{
				foreach(TFCollider tfCollider in collidersToInitAfterResetScales)
				{
					tfCollider.InitAfterResetScales();
				}
				collidersToInitAfterResetScales.Clear();
			}
		
			// Set mass on new rigidbodies
			if(rigidbodiesToSetMassOn.Count > 0)
			{
				foreach(TFRigidbody tfRigidbody in rigidbodiesToSetMassOn)
				{
					tfRigidbody.SetMass();
				}
				rigidbodiesToSetMassOn.Clear();
			}
		
			// Initialize joints once all transform scales are normalized and colliders are setup
			if(jointsToInitAfterResetScales.Count > 0)
			{
				foreach(TFJoint tfJoint in jointsToInitAfterResetScales)
				{
					tfJoint.InitAfterResetScales();
				}
				jointsToInitAfterResetScales.Clear();
			}
		}	
		
		void LateUpdate()
		{
		  	DrawContactGeoms();
		}
	
		/// <summary>
		/// For physics debugging. Draws the contact points (red), the contact normals and the
		/// penetration depths (black).
		/// Can be called in Update() or LateUpdate() without an issue.
		/// </summary>
		public void DrawContactGeoms()
		{
			if(drawPhysics)
			{
				foreach(TFCollision c in collisions)
				{
					for(int i=0; i<c.contactGeoms.Count; i++)
					{
						TFContactGeom g = c.contactGeoms[i];
						g.pos.Draw(0.1f, Color.red);
						Color col = Color.white;
						// Contacts with side1 of 10 or 11 are drawn with their own normal colour.
						if(g.side1 == 10)
							col = new Color32(255, 128, 0, 255);
						if(g.side1 == 11)
							col = new Color32(255, 255, 0, 255);
						Debug.DrawLine(g.pos, g.pos + g.normal * 0.2f, col);
						Debug.DrawLine(g.pos, g.pos + g.normal * g.depth, Color.black);
					}
				}
			}
		}
		
	    private struct ProcessIslandsStruct {
			public List<TFRigidbody> body;
			public List<TFJoint> joint;
			public List<TFRigidbody> stack;
		}

		private struct QuickStepperStruct {
			internal List<TFJoint> joint;
			internal TFJoint.Info1[] jinfo;
			internal BodyInfo[] binfo;
			internal TFJoint.Constraint[] J;
		};
	}
}
