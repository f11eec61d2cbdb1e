/*
 * Tests of contact resting heights, wheel contacts, sleeping, scale baking, surface parameters,
 * solver settings and pool shrinking. Each test builds bodies through the Scene helpers or Make,
 * steps the host a set number of 0.02 s frames, and checks positions, velocities, contacts or
 * layers against values traced from that step and gravity 9.81. Surface settings go on the
 * engine's component before the bodies are built. Internal reads private fields that have no
 * public member to check.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using TF;
using Xunit;
using Mode = TF.TFSurfaceParameters.Mode;

public class ContactScaleSleepTests : Scene
{
    /// <summary>
    /// Looked up on the engine object on every access, so each use sees the same component's
    /// current values.
    /// </summary>
    TFSurfaceParameters Surface { get { return engine.GetComponent<TFSurfaceParameters>(); } }

    /// <summary>
    /// GetField finds only a non-public instance field visible on the runtime type; if none matches
    /// it returns null and the GetValue call throws.
    /// </summary>
    static object Internal(object o, string field)
    {
        return o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    }

    // a p(lane), s(phere), b(ox), w(heel: r 0.5, s 0.1) or r(ay, 2 long: down on a body, up when
    // static) at height y, on a body when dynamic
    static GameObject Make(char kind, float y, bool dynamic)
    {
        // A plane comes from Ground(y); every other kind starts as an empty object named after its
        // letter.
        GameObject go = kind == 'p' ? Ground(y) : new GameObject(kind.ToString());
        go.transform.position = new Vector3(0, y, 0);
        switch (kind)
        {
            case 's': go.AddComponent<SphereCollider>(); go.AddComponent<TFSphereCollider>(); break;
            case 'b': go.AddComponent<BoxCollider>(); go.AddComponent<TFBoxCollider>(); break;
            case 'w': go.AddComponent<SphereCollider>(); go.AddComponent<TFWheelCollider>(); break;
            case 'r':
                // LookRotation points local z down for a dynamic ray and up for a static one; the
                // ray runs along z, which is why the host box is centred at z 1 and is 2 long.
                go.transform.rotation = Quaternion.LookRotation(dynamic ? -Vector3.up : Vector3.up);
                BoxCollider host = go.AddComponent<BoxCollider>();
                host.center = new Vector3(0, 0, 1);
                host.size = new Vector3(0.1f, 0.1f, 2);
                go.AddComponent<TFRayCollider>().length = 2;
                break;
        }
        // Bottom shapes are built static and get no body.
        if (dynamic)
        {
            go.AddComponent<TFRigidbody>();
            // with a mass behaviour SetMass keeps the body's rotation (the ray's direction)
            go.AddComponent<TFMassBehaviour>();
        }
        return go;
    }

    /// <summary>
    /// Each height is the resting centre of the top shape: two radius-0.5 spheres rest at 1, a
    /// 2-long ray tip on a box top at 0.5 gives 2.5, and a wheel (0.6) on the 2-long upward ray
    /// gives 2.6.
    /// </summary>
    [Theory]
    [InlineData('s', 's', 1f)]
    [InlineData('s', 'b', 1f)]
    [InlineData('r', 'b', 2.5f)]
    [InlineData('r', 'p', 2f)]
    [InlineData('s', 'r', 2.5f)]
    [InlineData('w', 'p', 0.6f)]
    [InlineData('w', 's', 1.1f)]
    [InlineData('w', 'b', 1.1f)]
    [InlineData('w', 'w', 1.2f)]
    [InlineData('w', 'r', 2.6f)]
    public void BodyComesToRestOnEachPairOfColliders(char top, char bottom, float height)
    {
        Make(bottom, 0, false);
        // Starting 0.05 above rest makes the body fall onto the bottom shape before it settles.
        GameObject body = Make(top, height + 0.05f, true);
        Host.Run(150);

        // where the shapes touch: a ray by its tip, a wheel as a sphere of r + s
        Assert.InRange(body.transform.position.y, height - 0.02f, height);
    }

    [Fact]
    public void WheelLyingFlatInAPlaneTouchesItAtItsCentreAndTwoRingPoints()
    {
        Make('p', 0, false);
        GameObject wheel = Make('w', 0.08f, true);
        wheel.transform.rotation = Quaternion.Euler(-90, 0, 0); // axle up, tube 0.02 deep
        Host.Frame();

        Vector3[] points = engine.collisions.SelectMany(c => c.contactGeoms).Select(c => c.pos).ToArray();
        Assert.Equal(3, points.Length);
        // Horizontal distances from the axis, sorted and rounded to two places, so the order of
        // the contacts does not matter.
        Assert.Equal(new[] { 0f, 0.5f, 0.5f }, points.Select(p => new Vector3(p.x, 0, p.z).magnitude).OrderBy(d => d).Select(d => (float)System.Math.Round(d, 2)));
    }

    [Fact]
    public void BodyAtRestSleepsAfterIdleStepsAndTimeOnTheStaticLayerAndAForceWakesIt()
    {
        Ground();
        TFRigidbody quick = Sphere(new Vector3(0, 1, 0)).GetComponent<TFRigidbody>();
        TFRigidbody slow = Sphere(new Vector3(3, 1, 0)).GetComponent<TFRigidbody>();
        slow.autoDisable.idle_time = 1;
        // a collider on a child changes layer with its body
        GameObject child = new GameObject("Child");
        child.AddComponent<SphereCollider>().radius = 0.1f;
        child.AddComponent<TFSphereCollider>();
        child.transform.parent = slow.transform;
        child.transform.localPosition = Vector3.zero;

        // The first frame each body was seen asleep; 0 means not yet.
        int[] slept = new int[2];
        for (int frame = 1; frame <= 150; frame++)
        {
            Host.Frame();
            if (slept[0] == 0 && !quick.autoEnabled) slept[0] = frame;
            if (slept[1] == 0 && !slow.autoEnabled) slept[1] = frame;
        }
        // both come to rest alike (about frame 34): quick sleeps after 10 idle steps, slow once
        // 1 s of idle time has also run out, 40 steps later
        Assert.InRange(slept[0], 40, 50);
        // One second of idle time at 0.02 s is 50 idle steps; less quick's 10 steps this gives 40,
        // and the range allows one frame of slack.
        Assert.InRange(slept[1] - slept[0], 40, 41);
        Assert.Equal(engine.LAYER_STATIC, slow.gameObject.layer);
        Assert.Equal(engine.LAYER_STATIC, child.layer);

        float y = slow.transform.position.y;
        // A single upward force on the sleeping body must wake it, move its child back to the
        // dynamic layer and lift it within one frame.
        slow.AddForce(Vector3.up * 100);
        Host.Frame();
        Assert.True(slow.autoEnabled);
        Assert.Equal(engine.LAYER_DYNAMIC, child.layer);
        Assert.True(slow.transform.position.y > y + 0.05f);
    }

    [Fact]
    public void ResetScaleBakesTheScaleIntoTheShapesAndKeepsThePose()
    {
        GameObject go = new GameObject("Scaled");
        go.transform.position = new Vector3(1, 2, 3);
        go.transform.rotation = Quaternion.Euler(0, 30, 0);
        go.transform.localScale = new Vector3(2, 3, 4);
        go.AddComponent<BoxCollider>();
        go.AddComponent<SphereCollider>();
        go.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { Vector3.one } };
        TFBoxCollider box = go.AddComponent<TFBoxCollider>();
        TFSphereCollider sphere = go.AddComponent<TFSphereCollider>();
        TFRayCollider ray = go.AddComponent<TFRayCollider>();
        ray.length = 1;
        TFTrimeshCollider trimesh = go.AddComponent<TFTrimeshCollider>();
        TFTerrainCollider terrain = go.AddComponent<TFTerrainCollider>();
        // TFResetScale is added last and does its work on the following frame, after the shapes
        // exist.
        go.AddComponent<TFResetScale>();
        Host.Frame();

        Assert.Equal(new Vector3(2, 3, 4), box.size);
        // radius and ray length along z
        Assert.Equal(2, sphere.radius);
        Assert.Equal(4, ray.length);
        // The single vertex (1, 1, 1) is scaled componentwise by (2, 3, 4).
        Assert.Equal(new Vector3(2, 3, 4), go.GetComponent<MeshFilter>().sharedMesh.vertices[0]);
        // Trimesh and terrain colliders keep their data unchanged and hold the scale in a private
        // field.
        Assert.Equal(new Vector3(2, 3, 4), Internal(trimesh, "worldScale"));
        Assert.Equal(new Vector3(2, 3, 4), Internal(terrain, "worldScale"));
        Assert.Equal(Vector3.one, go.transform.localScale);
        Assert.Equal(new Vector3(1, 2, 3), go.transform.position);
        Assert.Equal(Quaternion.Euler(0, 30, 0), go.transform.rotation);
    }

    [Theory]
    [InlineData((Mode)0, 5f, 0f, 'x', 5f)]
    [InlineData((Mode)0, 5f, 0f, 'z', 5f)]
    [InlineData(Mode.Approx1_1, 0.5f, 0f, 'x', 4.905f)]
    [InlineData(Mode.AxisDependant, 0f, 5f, 'z', 5f)]
    [InlineData(Mode.AxisDependant, 0f, 5f, 'x', 0f)]
    [InlineData(Mode.AxisDependant | Mode.Approx1_2, 5f, 0.5f, 'z', 4.905f)]
    public void FrictionHoldsAPushedBoxBackByMuOrMu2(Mode mode, float mu, float mu2, char axis, float friction)
    {
        // without the pyramid mu is the body's force bound; with it, mu times the normal force
        // (here 9.81 N); mu2 acts across mu when the surface is axis dependant
        Surface.mode |= mode;
        Surface.mu = mu;
        Surface.mu2 = mu2;
        Ground();
        GameObject box = Box(new Vector3(0, 0.5f, 0), Vector3.one, Quaternion.identity);
        // Twenty frames let the box settle on the ground before it is pushed.
        Host.Run(20);

        Vector3 start = box.transform.position, push = axis == 'x' ? Vector3.right : Vector3.forward;
        for (int i = 0; i < 50; i++)
        {
            box.GetComponent<TFRigidbody>().AddForce(push * 6);
            Host.Frame();
        }
        // 50 steps of (6 N - friction) on 1 kg: the Euler steps cover a·h²·n(n+1)/2
        Assert.Equal((6 - friction) * 0.51f, Vector3.Dot(box.transform.position - start, push), 0.01f);
    }

    [Theory]
    [InlineData(Mode.SoftCFM, 0f, 0.2f, 0.01f)]
    [InlineData(Mode.SoftERP | Mode.SoftCFM, 0f, 0.5f, 0.05f)]
    [InlineData(Mode.SoftERP, 0f, 0.5f, 1e-5f)]
    [InlineData(Mode.SoftCFM, 0.02f, 0.2f, 0.01f)]
    public void RestingDepthFollowsSoftErpSoftCfmAndMinDepth(Mode mode, float minDepth, float erp, float cfm)
    {
        // the soft values count only when their mode is set; else the contact's erp 0.2, cfm 1e-5
        engine.handleAutoDisablingOfBodies = false;
        Surface.mode = mode;
        Surface.soft_erp = 0.5f;
        // With SoftCFM off, 0.05 is set so that the test shows it is ignored in favour of the
        // contact's 1e-5.
        Surface.soft_cfm = (mode & Mode.SoftCFM) != 0 ? cfm : 0.05f;
        Surface.min_depth = minDepth;
        Ground();
        GameObject sphere = Sphere(new Vector3(0, 0.5f, 0));
        Host.Run(150);

        // at rest the normal row carries m·g where erp·(depth - min_depth)/h = cfm·m·g
        float m = sphere.GetComponent<TFRigidbody>().mass.mass;
        // The default sphere's radius is 0.5, so 0.5 minus its height is the depth; with SoftCFM,
        // cfm 0.01 and the default erp 0.2 it is 0.00981 · m.
        Assert.Equal(minDepth + cfm * m * 9.81f * 0.02f / erp, 0.5f - sphere.transform.position.y, 0.0001f);
    }

    [Fact]
    public void BounceSendsABodyBackAtItsShareOfTheImpactSpeed()
    {
        Surface.mode = Mode.Bounce;
        Surface.bounce = 0.5f;
        Ground();
        TFRigidbody body = Sphere(new Vector3(0, 1.5f, 0)).GetComponent<TFRigidbody>();

        float impact = 0;
        // The loop stops on the first frame whose vertical velocity is upward, so impact holds the
        // last downward speed before the bounce.
        for (int i = 0; i < 100 && body.velocities.current.linear.y <= 0; i++)
        {
            impact = body.velocities.current.linear.y;
            Host.Frame();
        }
        Assert.Equal(-0.5f * impact, body.velocities.current.linear.y, 0.05f);
    }

    [Fact]
    public void ContactSetupHookGivesOneRollingSphereItsRollingResistance()
    {
        Surface.mu = 5;
        TFSurfaceParameters rolling = new GameObject("Rolling").AddComponent<TFSurfaceParameters>();
        rolling.mode = Mode.Rolling;
        rolling.mu = 5;
        rolling.rho = 0.5f;
        Ground();
        // Both spheres start 0.005 into the ground, already in contact.
        TFRigidbody free = Sphere(new Vector3(0, 0.495f, 0)).GetComponent<TFRigidbody>();
        TFRigidbody braked = Sphere(new Vector3(0, 0.495f, 3)).GetComponent<TFRigidbody>();
        // Only the braked sphere's contacts swap in the rolling surface; the free one keeps the
        // engine's own.
        braked.GetComponent<TFCollider>().contactSetup = (collider, contact) => contact.contactInfo.surface = rolling;
        foreach (TFRigidbody body in new[] { free, braked })
        {
            body.velocities.current.linear = new Vector3(2, 0, 0);
            // Angular (0, 0, -4) with radius 0.5 moves the contact point at (-2, 0, 0), cancelling
            // the linear 2, so both spheres roll without slip.
            body.velocities.current.angular = new Vector3(0, 0, -4);
        }
        Host.Run(50);

        Assert.Equal(2, free.velocities.current.linear.x, 0.01f);
        Assert.InRange(braked.velocities.current.linear.x, 0, 0.5f);
    }

    [Fact]
    public void IterationsGravityAndPauseReachTheSimulation()
    {
        engine.handleAutoDisablingOfBodies = false;
        Ground();
        // The sphere centres are at 0.5, 1.5 and 2.5; the third one is the top of the stack.
        GameObject top = Enumerable.Range(0, 3).Select(i => Sphere(new Vector3(0, 0.5f + i, 0))).ToArray()[2];

        // one solver iteration leaves a stack of three spheres unconverged and sunk
        engine.NumIterations = 1;
        Host.Run(60);
        // A fully converged stack would hold the top at 2.5.
        Assert.InRange(top.transform.position.y, 2.3f, 2.45f);
        engine.NumIterations = 64;
        Host.Run(60);
        Assert.InRange(top.transform.position.y, 2.46f, 2.5f);

        // Placed far from the stack and the ground so that it never touches anything.
        TFRigidbody free = Body(new Vector3(50, 50, 0));
        engine.Gravity = new Vector3(2, 0, 0);
        Host.Run(50);
        // Fifty frames of 0.02 s is one second, so the velocity equals the gravity vector.
        Assert.Equal(0, (free.velocities.current.linear - engine.Gravity).magnitude, 0.0001f);

        engine.enabled = false;
        Vector3 paused = free.transform.position;
        Host.Run(10);
        Assert.Equal(paused, free.transform.position);
        engine.enabled = true;
        Host.Frame();
        // The step updates velocity before position: 2 + 2 · 0.02 = 2.04, times h.
        Assert.Equal(paused.x + 2.04f * 0.02f, free.transform.position.x, 0.0001f);
    }

    [Fact]
    public void PoolsShrinkOnceRealTimeHasMovedThreeSecondsPastTheirUse()
    {
        Ground();
        GameObject box = Box(new Vector3(0, 0.5f, 0), Vector3.one, Quaternion.identity);
        Host.Run(5);
        Object.Destroy(box);
        Host.Run(5);

        // Pooled contact objects sit as children of the engine's first child.
        System.Func<int> contacts = () => engine.transform.GetChild(0).childCount;
        System.Collections.IList collisions = (System.Collections.IList)Internal(engine, "collisionsPool");
        // After the box is gone, its four pooled contacts and one collision remain unused.
        Assert.Equal(4, contacts());
        Assert.Single(collisions);
        // the first shrink keeps what the last 3 s used, the next one finds nothing used
        Host.AdvanceRealTime(3.5f);
        Host.Frame();
        Assert.Equal(4, contacts());
        Host.AdvanceRealTime(3.5f);
        Host.Frame();
        Assert.Equal(0, contacts());
        Assert.Empty(collisions);
    }
}
