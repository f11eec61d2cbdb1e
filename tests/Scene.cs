using System;
using UnityEngine;
using TF;
using Xunit;

// The scene and the stand-in's frame loop are static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of the scene tests: each starts from an empty scene holding a TFEngine, built in code as
/// Unity would load it, and runs frames through the stand-in's Host.
/// </summary>
public abstract class Scene : IDisposable
{
    protected readonly TFEngine engine;

    protected Scene()
    {
        Host.Reset();
        engine = new GameObject("TFEngine").AddComponent<TFEngine>();
    }

    public void Dispose()
    {
        Host.Reset();
    }

    // a plane through y facing up, with a large trigger that meets the bodies above it
    protected static GameObject Ground(float y = 0)
    {
        GameObject ground = new GameObject("Ground");
        ground.transform.position = new Vector3(0, y, 0);
        ground.AddComponent<BoxCollider>().size = new Vector3(100, 1, 100);
        ground.AddComponent<TFPlaneCollider>();
        return ground;
    }

    protected static GameObject Sphere(Vector3 position, float radius = 0.5f)
    {
        GameObject sphere = new GameObject("Sphere");
        sphere.transform.position = position;
        sphere.AddComponent<SphereCollider>().radius = radius;
        sphere.AddComponent<TFSphereCollider>();
        sphere.AddComponent<TFRigidbody>();
        sphere.AddComponent<TFMassBehaviour>();
        return sphere;
    }

    protected static GameObject Box(Vector3 position, Vector3 size, Quaternion rotation)
    {
        GameObject box = new GameObject("Box");
        box.transform.position = position;
        box.transform.rotation = rotation;
        box.AddComponent<BoxCollider>().size = size;
        box.AddComponent<TFBoxCollider>();
        box.AddComponent<TFRigidbody>();
        box.AddComponent<TFMassBehaviour>();
        return box;
    }

    // a body with no collider: its mass is the unit-box fallback
    protected static TFRigidbody Body(Vector3 position)
    {
        GameObject body = new GameObject("Body");
        body.transform.position = position;
        return body.AddComponent<TFRigidbody>();
    }

    protected static T Joint<T>(Vector3 position, TFRigidbody body1, TFRigidbody body0 = null) where T : TFJoint
    {
        GameObject joint = new GameObject(typeof(T).Name);
        joint.transform.position = position;
        T t = joint.AddComponent<T>();
        t.body1 = body1;
        t.body0 = body0;
        return t;
    }
}
