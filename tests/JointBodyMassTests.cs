using System;
using UnityEngine;
using TF;
using Xunit;

public class JointBodyMassTests : Scene
{
    // the unit-box fallback mass of a body with no collider, and its inertia on each axis
    const float M = 0.8888f, I = M / 6, dt = 0.02f, g = 9.81f;

    static void Near(Vector3 expected, Vector3 actual, float tolerance)
    {
        Assert.True((expected - actual).magnitude < tolerance, $"expected {expected}, got {actual}");
    }

    static float Angle(Vector3 a, Vector3 b)
    {
        return Mathf.Acos(Mathf.Clamp(Vector3.Dot(a.normalized, b.normalized), -1, 1)) * Mathf.Rad2Deg;
    }

    [Fact]
    public void BallPendulumKeepsItsLength()
    {
        TFRigidbody bob = Body(new Vector3(1, 0, 0));
        bob.velocities.current.linear = new Vector3(0, 0, 1);
        Joint<TFBall>(Vector3.zero, bob);
        float lowest = 0;
        for (int i = 0; i < 8; i++)
        {
            Host.Run(10);
            // the error correction lags by about (v·dt)²/(2·erp): 1.5% at the bottom
            Assert.InRange(bob.transform.position.magnitude, 0.995f, 1.02f);
            lowest = Mathf.Min(lowest, bob.transform.position.y);
        }
        Assert.True(lowest < -0.8f);
    }

    [Fact]
    public void HingeTurnsOnlyAboutItsAxisUnderItsTorque()
    {
        TFRigidbody bob = Body(new Vector3(1, 0, 0));
        TFHinge hinge = Joint<TFHinge>(Vector3.zero, bob);
        Host.Frame(); // the joint takes its bodies in Start
        for (int i = 0; i < 25; i++)
        {
            hinge.AddTorque(0.5f);
            bob.AddTorque(new Vector3(2, 0, 2)); // off the axis: the hinge takes it
            Host.Frame();
        }

        // about the hinge the bob's inertia is its own plus m·r²
        float a = 0.5f / (I + M);
        Assert.Equal(a * 0.5f, hinge.GetAngleRate(), 2);
        Near(new Vector3(0, a * 0.5f, 0), bob.velocities.current.angular, 0.01f);
        // semi-implicit Euler: a·dt²·(1 + 2 + ... + 25)
        float angle = a * dt * dt * 325;
        Assert.Equal(angle * Mathf.Rad2Deg, hinge.GetAngle(), 1);
        // +angle about +y carries x toward -z; gravity along the axis is held
        Near(new Vector3(Mathf.Cos(angle), 0, -Mathf.Sin(angle)), bob.transform.position, 0.005f);
    }

    // a chassis welded to the world, its wheel hanging on a TFHinge3 below it
    TFHinge3 Wheel(out TFRigidbody wheel)
    {
        TFRigidbody chassis = Body(new Vector3(0, 1, 0));
        Joint<TFFixed>(chassis.transform.position, chassis);
        wheel = Body(Vector3.zero);
        TFHinge3 hinge = Joint<TFHinge3>(Vector3.zero, wheel, chassis);
        hinge.susp_erp = 0.2f;
        hinge.susp_cfm = 0.05f;
        hinge.susp_preload = 0.1f;
        return hinge;
    }

    [Fact]
    public void WheelSpinsOnItsAxleAndRestsOnItsSuspension()
    {
        TFHinge3 hinge = Wheel(out TFRigidbody wheel);
        hinge.limot1.vel = 5;
        hinge.limot1.fmax = 100;
        Host.Run(100);

        // the suspension is a spring of stiffness erp/(dt·cfm), set below the anchor by the preload
        float sag = M * g * dt * hinge.susp_cfm / hinge.susp_erp;
        Near(new Vector3(0, -hinge.susp_preload - sag, 0), wheel.transform.position, 0.005f);
        // it spins about its axle (the joint's right) only
        Vector3 w = wheel.velocities.current.angular;
        Assert.Equal(5, Mathf.Abs(w.x), 2);
        Near(Vector3.zero, new Vector3(0, w.y, w.z), 0.01f);
        Assert.True(Vector3.Dot(wheel.transform.right, Vector3.right) > 0.999f);
    }

    [Fact]
    public void SteeredWheelStopsAtItsSteeringLimitInDegrees()
    {
        TFHinge3 hinge = Wheel(out TFRigidbody wheel);
        hinge.limot0.vel = 1;
        hinge.limot0.fmax = 10;
        hinge.limot0.lostop = -10;
        hinge.limot0.histop = 10;
        Host.Run(100);

        // 1 rad/s for 2 s would turn it 115°; it stops at 10° about the suspension axis
        Assert.InRange(Angle(wheel.transform.right, Vector3.right), 9, 11);
        Assert.InRange(Mathf.Abs(hinge.MeasureHinge2Angle() * Mathf.Rad2Deg), 9, 11);
        Assert.True(Vector3.Dot(wheel.transform.up, Vector3.up) > 0.999f);
    }

    [Fact]
    public void FixedHoldsToTheWorldAndToABodyAndReportsItsForces()
    {
        // unit boxes of mass 1 (a body with no collider is turned back to identity by SetMass)
        Quaternion turnedA = Quaternion.Euler(0, 30, 0), turnedB = Quaternion.Euler(10, 0, 0);
        TFRigidbody a = Box(new Vector3(0, 2, 0), Vector3.one, turnedA).GetComponent<TFRigidbody>();
        TFRigidbody b = Box(new Vector3(1, 2, 0), Vector3.one, turnedB).GetComponent<TFRigidbody>();
        TFFixed toWorld = Joint<TFFixed>(new Vector3(0, 2, 0), a);
        toWorld.transform.rotation = Quaternion.Euler(0, 0, 20);
        TFFixed toA = Joint<TFFixed>(Vector3.zero, b, a);
        toWorld.feedback = new TFJoint.JointFeedback();
        toA.feedback = new TFJoint.JointFeedback();
        Host.Run(100);

        Near(new Vector3(0, 2, 0), a.transform.position, 0.001f);
        Near(new Vector3(1, 2, 0), b.transform.position, 0.001f);
        Assert.True(Quaternion.Angle(turnedA, a.transform.rotation) < 0.1f);
        Assert.True(Quaternion.Angle(turnedB, b.transform.rotation) < 0.1f);

        // the world carries both weights and B's lever on A; A carries B and passes its lever on
        float w = g;
        Near(new Vector3(0, 2 * w, 0), toWorld.feedback.f1, 0.01f);
        Near(new Vector3(0, 0, w), toWorld.feedback.t1, 0.01f);
        Near(new Vector3(0, w, 0), toA.feedback.f1, 0.01f);
        Near(Vector3.zero, toA.feedback.t1, 0.01f);
        Near(new Vector3(0, -w, 0), toA.feedback.f2, 0.01f);
        Near(new Vector3(0, 0, -w), toA.feedback.t2, 0.01f);
    }

    [Fact]
    public void FixedKeepsItsWeldPointWhileItTurnsTheBodiesBackInLine()
    {
        TFRigidbody a = Body(Vector3.zero), b = Body(new Vector3(1, 0, 0));
        a.noGravity = b.noGravity = true;
        Joint<TFFixed>(Vector3.zero, b, a);
        Host.Frame();
        // b is turned out of line: the rows turn the pair back, b's centre staying on a's x axis
        b.transform.rotation = Quaternion.Euler(0, 30, 0);
        float worst = 0;
        for (int i = 0; i < 50; i++)
        {
            Host.Frame();
            worst = Mathf.Max(worst, (b.transform.position - a.transform.position - a.transform.right).magnitude);
        }
        Assert.True(worst < 0.01f, $"the weld point moved {worst}");
        Assert.True(Quaternion.Angle(a.transform.rotation, b.transform.rotation) < 0.5f);
    }

    [Fact]
    public void DistanceLimitsActEachOnTheirOwnSideBetweenEndPoints()
    {
        Transform anchor = new GameObject("Anchor").transform;
        // a rope (high limit only) lets its body fall past the anchor and catches it below
        TFRigidbody rope = Body(new Vector3(0.1f, 0.5f, 0));
        TFDistance ropeJoint = Joint<TFDistance>(Vector3.zero, rope);
        ropeJoint.lowLimit = false;
        // a strut (low limit only) pushes its body out and holds it above, measured from an end
        // point a quarter below the body's centre
        TFRigidbody strut = Body(new Vector3(0, 0.75f, 0));
        Transform end = new GameObject("End").transform;
        end.SetParent(strut.transform, false);
        end.localPosition = new Vector3(0, -0.25f, 0);
        TFDistance strutJoint = Joint<TFDistance>(Vector3.zero, strut);
        strutJoint.highLimit = false;
        strutJoint.endPoint1 = end;
        foreach (TFDistance d in new[] { ropeJoint, strutJoint })
        {
            d.targetDistance = 1;
            d.endPoint0 = anchor;
        }
        Host.Run(100);

        Assert.Equal(1, ropeJoint.Distance, 2);
        Assert.True(rope.transform.position.y < -0.9f);
        Assert.Equal(1, strutJoint.Distance, 2);
        Near(new Vector3(0, 1.25f, 0), strut.transform.position, 0.01f);

        // ends that coincide are pushed apart along x, to the target
        TFRigidbody start = Body(new Vector3(5, 0, 0));
        start.noGravity = true;
        TFDistance startJoint = Joint<TFDistance>(new Vector3(5, 0, 0), start);
        startJoint.targetDistance = 1;
        startJoint.endPoint0 = startJoint.transform;
        Host.Run(100);
        Assert.Equal(1, startJoint.Distance, 2);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void JoinedBodiesCollideOnlyWhenTheEngineSaysSo(bool collide)
    {
        engine.collisionBetweenConnectedBodies = collide;
        TFRigidbody a = Sphere(Vector3.zero).GetComponent<TFRigidbody>();
        TFRigidbody b = Sphere(new Vector3(0.8f, 0, 0)).GetComponent<TFRigidbody>();
        a.noGravity = b.noGravity = true;
        // a slack rope joins them
        TFDistance rope = Joint<TFDistance>(Vector3.zero, b, a);
        rope.targetDistance = 2;
        rope.lowLimit = false;
        int hits = 0;
        a.onCollision += c => hits++;
        Host.Run(20);

        float distance = (b.transform.position - a.transform.position).magnitude;
        Assert.Equal(collide, distance > 0.95f);
        Assert.Equal(collide, hits > 0);
        if (!collide) Assert.Equal(0.8f, distance, 4);
    }

    [Fact]
    public void EachKindOfForceChangesTheVelocityByItsImpulse()
    {
        Quaternion r = Quaternion.Euler(0, 90, 0);
        Vector3 f = new Vector3(1, 2, 3), t = new Vector3(3, 2, 1);
        var cases = new (Action<TFRigidbody> push, Vector3 force, Vector3 torque)[]
        {
            (x => x.AddForce(f), f, Vector3.zero),
            (x => x.AddForceAtPosition(f, x.transform.position + Vector3.up), f, Vector3.Cross(Vector3.up, f)),
            (x => x.AddRelativeForce(f), r * f, Vector3.zero),
            (x => x.AddRelativeTorque(t), Vector3.zero, r * t),
            (x => x.AddTorque(t), Vector3.zero, t),
        };
        var bodies = new TFRigidbody[cases.Length];
        for (int i = 0; i < cases.Length; i++)
        {
            bodies[i] = Body(new Vector3(3 * i, 0, 0));
            bodies[i].noGravity = true;
        }
        Host.Frame(); // masses are set: the unit-box fallback
        for (int i = 0; i < cases.Length; i++)
        {
            bodies[i].transform.rotation = r;
            cases[i].push(bodies[i]);
        }
        Host.Frame();

        for (int i = 0; i < cases.Length; i++)
        {
            Near(cases[i].force * dt / M, bodies[i].velocities.current.linear, 1e-4f);
            Near(cases[i].torque * dt / I, bodies[i].velocities.current.angular, 1e-3f);
        }
    }

    [Fact]
    public void SpinningDampedBodyTurnsByOmegaDtAndSlowsEachStep()
    {
        TFRigidbody body = Body(Vector3.zero);
        body.noGravity = true;
        body.linearDamping = 0.1f;
        body.velocities.current.linear = new Vector3(1, 0, 0);
        body.velocities.current.angular = new Vector3(0, 2, 0);
        Host.Run(10);

        // 10 steps at 2 rad/s turn it 0.4 rad about y
        Assert.Equal(0.4f * Mathf.Rad2Deg, Quaternion.Angle(Quaternion.identity, body.transform.rotation), 1);
        Assert.Equal(0.4f * Mathf.Rad2Deg, Angle(Vector3.forward, body.transform.forward), 1);
        // each step keeps 0.9 of the speed and then moves by it
        float v = Mathf.Pow(0.9f, 10);
        Assert.Equal(v, body.velocities.current.linear.x, 4);
        Assert.Equal(dt * 0.9f * (1 - v) / 0.1f, body.transform.position.x, 4);
        // a point 1 ahead of the centre along x moves at v + ω × r
        Near(new Vector3(v, 0, -2), body.GetPointVel(body.transform.position + Vector3.right), 1e-4f);
    }

    [Fact]
    public void ColliderMovedUnderAnotherBodyCarriesThatBodyAndReportsToIt()
    {
        TFRigidbody a = Body(new Vector3(5, 5, 0)), b = Body(new Vector3(0, 1, 0));
        a.noGravity = true;
        Ground();
        GameObject sphere = new GameObject("Sphere");
        sphere.AddComponent<SphereCollider>().radius = 0.5f;
        TFCollider collider = sphere.AddComponent<TFSphereCollider>();
        sphere.transform.SetParent(a.transform, false);
        int hitsA = 0, hitsB = 0;
        a.onCollision += c => hitsA++;
        b.onCollision += c => hitsB++;
        Host.Frame();
        Assert.Same(a, collider.tfRigidbody);

        sphere.transform.SetParent(b.transform, false);
        Host.Run(100);

        Assert.Same(b, collider.tfRigidbody);
        Assert.InRange(b.transform.position.y, 0.48f, 0.51f);
        Assert.True(hitsB > 0);
        Assert.Equal(0, hitsA);
    }

    [Fact]
    public void ChildCollidersMassesCombineAboutTheirCentre()
    {
        // a body turned 90° about z, holding a 1x2x1 box of mass 2 at the origin and a sphere of
        // mass 1 at x = 3: their centre is at x = 1
        TFRigidbody body = Body(Vector3.zero);
        body.noGravity = true;
        body.transform.rotation = Quaternion.Euler(0, 0, 90);
        GameObject box = new GameObject("Box"), sphere = new GameObject("Sphere");
        box.AddComponent<BoxCollider>().size = new Vector3(1, 2, 1);
        box.AddComponent<TFBoxCollider>();
        sphere.AddComponent<SphereCollider>().radius = 0.5f;
        sphere.AddComponent<TFSphereCollider>();
        foreach (GameObject child in new[] { box, sphere })
        {
            child.transform.SetParent(body.transform, false);
            TFMassBehaviour m = child.AddComponent<TFMassBehaviour>();
            m.computeMode = TFMassBehaviour.ComputeMode.ValueIsFinalMass;
            m.value = child == box ? 2 : 1;
        }
        sphere.transform.position = new Vector3(3, 0, 0);
        Host.Frame();

        Near(new Vector3(1, 0, 0), body.transform.position, 1e-4f);
        Assert.True(Quaternion.Angle(Quaternion.identity, body.transform.rotation) < 0.01f);
        Near(Vector3.zero, box.transform.position, 1e-4f);
        Near(new Vector3(3, 0, 0), sphere.transform.position, 1e-4f);
        Assert.True(Quaternion.Angle(Quaternion.Euler(0, 0, 90), box.transform.rotation) < 0.01f);

        TFMass mass = body.mass;
        Assert.Equal(3, mass.mass, 4);
        Near(Vector3.zero, mass.cog, 1e-4f);
        // the box's long side lies along x; sphere 0.4·m·r² = 0.1; parallel axes 2·1² + 1·2²
        Assert.Equal(2 / 12f * 2 + 0.1f, mass.I[0, 0], 3);
        Assert.Equal(2 / 12f * 5 + 0.1f + 6, mass.I[1, 1], 3);
        Assert.Equal(2 / 12f * 5 + 0.1f + 6, mass.I[2, 2], 3);
    }

    [Fact]
    public void MassLeavesOutDoNotComputeCollidersAndKeepsThePoseWithoutCountedOnes()
    {
        // a body whose first box is left out: its mass is the second box alone, and it moves there
        TFRigidbody body = Body(Vector3.zero), turned = Body(new Vector3(0, 0, 5));
        body.noGravity = turned.noGravity = true;
        for (int i = 0; i < 2; i++)
        {
            GameObject box = new GameObject("Box");
            box.AddComponent<BoxCollider>().size = new Vector3(1, 1, 1.5f);
            box.AddComponent<TFBoxCollider>();
            box.transform.SetParent(body.transform, false);
            box.transform.position = new Vector3(7 * i, 2 * i, 0);
            box.AddComponent<TFMassBehaviour>().computeMode = i == 0 ? TFMassBehaviour.ComputeMode.DoNotCompute : TFMassBehaviour.ComputeMode.ValueIsDensity;
        }
        // a body with no collider takes the unit-box fallback and stays turned as placed
        turned.transform.rotation = Quaternion.Euler(0, 60, 0);
        Host.Frame();

        Assert.Equal(1.5f, body.mass.mass, 4);
        Near(new Vector3(7, 2, 0), body.transform.position, 1e-4f);
        Assert.Equal(M, turned.mass.mass, 4);
        Assert.True(Quaternion.Angle(Quaternion.Euler(0, 60, 0), turned.transform.rotation) < 0.01f);
    }

    [Fact]
    public void ABodyParentedUnderAMovingBodyIsSteppedAfterIt()
    {
        // the still body is made first, so only its new depth puts it after its parent
        TFRigidbody still = Body(Vector3.zero), moving = Body(new Vector3(0, 0, 5));
        still.noGravity = moving.noGravity = true;
        moving.velocities.current.linear = new Vector3(1, 0, 0);
        still.transform.SetParent(moving.transform, true);
        Host.Run(10);

        Assert.Equal(0.2f, moving.transform.position.x, 4);
        Near(Vector3.zero, still.transform.position, 1e-4f);
    }

    static void Diagonal(TFMass m, float mass, float x, float y, float z)
    {
        Assert.Equal(mass, m.mass, 3);
        Assert.Equal(x, m.I[0, 0], 3);
        Assert.Equal(y, m.I[1, 1], 3);
        Assert.Equal(z, m.I[2, 2], 3);
        Assert.Equal(new Vector4(0, 0, 0, 1), m.I.GetRow(3));
    }

    [Fact]
    public void MassShapesMatchTheirClosedForms()
    {
        TFMass m = new TFMass();
        float pi = Mathf.PI;
        m.SetSphere(2, 0.5f); // 4/3·π·r³·ρ, 2/5·m·r²
        float s = 4 / 3f * pi * 0.125f * 2;
        Diagonal(m, s, 0.1f * s, 0.1f * s, 0.1f * s);
        m.SetBox(2, new Vector3(1, 2, 3));
        Diagonal(m, 12, 13, 10, 5);
        m.SetCylinder(1, 2, 0.5f, 2); // along z: m·r²/2 about it, m·(r²/4 + L²/12) across
        float c = pi * 0.25f * 2;
        Diagonal(m, c, c * (1 / 16f + 1 / 3f), c * (1 / 16f + 1 / 3f), c / 8);
        // along x: a cylinder and two hemispheres of mass h, each at L/2 + 3r/8 with its own
        // (2/5 - 9/64)·(h/2)·r² across
        m.SetCapsule(1, 0, 0.5f, 2);
        float h = 4 / 3f * pi * 0.125f, across = c * (1 / 16f + 1 / 3f) + h * (0.259375f * 0.25f + 1.1875f * 1.1875f);
        Diagonal(m, c + h, (c / 2 + 0.4f * h) * 0.25f, across, across);
        m.SetCapsuleTotal(3, 0, 0.5f, 2);
        float k = 3 / (c + h);
        Diagonal(m, 3, (c / 2 + 0.4f * h) * 0.25f * k, across * k, across * k);
        // a ring of radius 2 around z, tube radius 0.5: volume 2π²·R·s², m·(R² + 3s²/4) about z,
        // m·(R²/2 + 5s²/8) across
        m.SetTorus(1, 2, 2, 0.5f);
        float t = 2 * pi * pi * 2 * 0.25f;
        Diagonal(m, t, t * (2 + 5 / 32f), t * (2 + 5 / 32f), t * (4 + 3 / 16f));
    }

    [Fact]
    public void MassFromAPhysXBodyTurnsItsInertiaByItsPrincipalRotation()
    {
        GameObject go = new GameObject("PhysX");
        go.AddComponent<BoxCollider>().size = new Vector3(1, 2, 3);
        Rigidbody body = go.AddComponent<Rigidbody>();
        body.inertiaTensorRotation = Quaternion.Euler(0, 0, 90); // principal x along y
        TFMass m = new TFMass();
        m.SetFromRigidBody(body);
        Diagonal(m, 1, 10 / 12f, 13 / 12f, 5 / 12f);
        Assert.Equal(0, m.I[0, 1], 3);
        Assert.Equal(0, m.I[1, 0], 3);
    }

    [Fact]
    public void MassMovesTurnsAndAddsByTheParallelAxisRule()
    {
        TFMass a = new TFMass(), b = new TFMass();
        a.SetSphereTotal(1, 0.5f); // 0.1 on each axis
        a.Translate(new Vector3(0, 2, 0));
        Assert.Equal(new Vector3(0, 2, 0), a.cog);
        Diagonal(a, 1, 4.1f, 0.1f, 4.1f);
        a.Rotate(Matrix4x4.TRS(new Vector3(7, 7, 7), Quaternion.Euler(0, 0, 90), Vector3.one));
        Near(new Vector3(-2, 0, 0), a.cog, 1e-5f);
        Diagonal(a, 1, 0.1f, 4.1f, 4.1f);
        a.Adjust(2); // mass 1 to 2 doubles each term
        Diagonal(a, 2, 0.2f, 8.2f, 8.2f);

        b.SetSphereTotal(2, 0.5f);
        a.Add(b);
        Near(new Vector3(-1, 0, 0), a.cog, 1e-5f);
        Diagonal(a, 4, 0.4f, 8.4f, 8.4f);
        // about the joint centre: each sphere at distance 1
        a.Translate(-a.cog);
        Diagonal(a, 4, 0.4f, 4.4f, 4.4f);
    }
}
