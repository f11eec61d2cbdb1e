/*
 * Checks the engine against closed-form physics: each test builds objects through the Scene
 * helpers, advances frames with Host, then compares positions, velocities, masses and joint angles
 * with hand-computed values.
 */
using UnityEngine;
using TF;
using Xunit;

public class EngineStartTests : Scene
{
    [Fact]
    public void FreeFallOverOneSecondMatchesGravity()
    {
        GameObject sphere = Sphere(new Vector3(0, 10, 0));
        // 50 frames of 0.02 s give t = 1 s, so y should be 10 - 9.81·1·1.02/2 ≈ 4.997.
        Host.Run(50);

        // 50 steps of 0.02 s; the semi-implicit Euler step falls g·t·(t + dt)/2
        float t = 1f, dt = 0.02f, g = 9.81f;
        Assert.Equal(10 - g * t * (t + dt) / 2, sphere.transform.position.y, 3);
        // Each step adds -g·dt to the velocity, so 50 steps give exactly -9.81.
        Assert.Equal(-g * t, sphere.GetComponent<TFRigidbody>().velocities.current.linear.y, 3);
    }

    [Fact]
    public void SphereAndBoxComeToRestOnTheGroundAndStay()
    {
        Ground();
        GameObject sphere = Sphere(new Vector3(0, 2, 0));
        GameObject box = Box(new Vector3(3, 2, 0), Vector3.one, Quaternion.Euler(10, 0, 5));
        // 200 frames (4 s) let both settle; 0.5 is the sphere's radius and half the unit box's
        // height.
        Host.Run(200);

        // The checks repeat after 100 more frames, so the bodies must stay at rest rather than
        // just pass through it.
        for (int i = 0; i < 2; i++)
        {
            Assert.InRange(sphere.transform.position.y, 0.48f, 0.51f);
            Assert.InRange(box.transform.position.y, 0.48f, 0.51f);
            // on a face: its up axis is vertical
            Assert.InRange(Mathf.Abs(Vector3.Dot(box.transform.up, Vector3.up)), 0.999f, 1.001f);
            Assert.True(box.GetComponent<TFRigidbody>().velocities.current.linear.magnitude < 0.05f);
            Host.Run(100);
        }
    }

    [Fact]
    public void BoxMassFromDensityAndBoxColliderSize()
    {
        GameObject box = Box(Vector3.zero, new Vector3(1, 2, 3), Quaternion.identity);
        // The default mode reads 2 as density: 2·(1·2·3) = 12.
        box.GetComponent<TFMassBehaviour>().value = 2;
        Host.Frame();

        TFMass mass = box.GetComponent<TFRigidbody>().mass;
        Assert.Equal(12, mass.mass, 4);
        // solid box: m/12 (b² + c²) on each axis
        Assert.Equal(13, mass.I[0, 0], 3);
        Assert.Equal(10, mass.I[1, 1], 3);
        Assert.Equal(5, mass.I[2, 2], 3);
    }

    [Fact]
    public void WheelColliderBuildsItsTorusMeshMassAndSphere()
    {
        GameObject wheel = new GameObject("Wheel");
        wheel.AddComponent<SphereCollider>();
        TFWheelCollider torus = wheel.AddComponent<TFWheelCollider>();
        wheel.AddComponent<TFRigidbody>();
        wheel.AddComponent<TFMassBehaviour>();
        Host.Frame();

        Assert.Equal(0.6f, wheel.GetComponent<SphereCollider>().radius, 5);
        // a ring of 40 x 20 vertices, each s from the circle of radius r in the x-y plane
        Mesh mesh = wheel.GetComponent<MeshFilter>().mesh;
        // 40·20 = 800 vertices; 4800 indices are 800 quads of two triangles of three indices.
        Assert.Equal(800, mesh.vertexCount);
        Assert.Equal(4800, mesh.triangles.Length);
        foreach (Vector3 v in mesh.vertices)
            Assert.Equal(torus.s, new Vector3(Mathf.Sqrt(v.x * v.x + v.y * v.y) - torus.r, v.z, 0).magnitude, 4);
        // a solid torus of density 1: volume pi s^2 * 2 pi r, axis z
        TFMass mass = wheel.GetComponent<TFRigidbody>().mass;
        float m = 2 * Mathf.PI * Mathf.PI * torus.r * torus.s * torus.s;
        Assert.Equal(m, mass.mass, 5);
        Assert.Equal(m * (4 * torus.r * torus.r + 3 * torus.s * torus.s) / 4, mass.I[2, 2], 5);
    }

    [Fact]
    public void HingePendulumComesToRestAtItsStop()
    {
        TFRigidbody bob = Body(new Vector3(1, 0, 0));
        TFHinge hinge = Joint<TFHinge>(Vector3.zero, bob);
        hinge.axis = Axis.Z;
        // Gravity swings the bob down about z from x = 1, past the 30° stop, so it settles against
        // that stop.
        hinge.limot.lostop = -30;
        hinge.limot.histop = 30;
        Host.Run(300);

        Assert.InRange(Mathf.Abs(hinge.GetAngle()), 28f, 32f);
        Assert.InRange(hinge.GetAngleRate(), -0.05f, 0.05f);
        // the bob stays on its circle about the hinge
        Assert.Equal(1, bob.transform.position.magnitude, 2);
    }

    [Theory]
    [InlineData(1000f, 1.9f, 2.1f)]
    [InlineData(0.0001f, -0.1f, 0.1f)]
    public void PoweredHingeReachesItsTargetRateOnlyWithEnoughForce(float fmax, float low, float high)
    {
        TFRigidbody body = Body(new Vector3(1, 0, 0));
        TFHinge hinge = Joint<TFHinge>(Vector3.zero, body);
        // About y the swing is horizontal, so gravity does not drive it and only the motor turns
        // the body.
        hinge.axis = Axis.Y;
        hinge.limot.vel = 2;
        hinge.limot.fmax = fmax;
        Host.Run(50);

        // With fmax 1000 the motor reaches its rate of 2; with 0.0001 the body barely moves.
        Assert.InRange(hinge.GetAngleRate(), low, high);
    }
}
