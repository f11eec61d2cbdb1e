// The example plays the host's part: it builds a scene in code, as Unity would load it, and runs
// frames through the Unity stand-in in stubs/.
using System;
using System.Linq;
using UnityEngine;
using TF;

static class Program
{
    static void Main()
    {
        // the engine, with its surface parameters and profiler
        new GameObject("TFEngine").AddComponent<TFEngine>();

        // the ground: a plane through the origin facing up, and a large trigger that meets the bodies
        GameObject ground = new GameObject("Ground");
        ground.AddComponent<BoxCollider>().size = new Vector3(100, 1, 100);
        ground.AddComponent<TFPlaneCollider>();

        // a sphere of radius 0.5 and a unit box, slightly tilted, dropped from 2 m
        GameObject sphere = new GameObject("Sphere");
        sphere.transform.position = new Vector3(0, 2, 0);
        sphere.AddComponent<SphereCollider>().radius = 0.5f;
        sphere.AddComponent<TFSphereCollider>();
        sphere.AddComponent<TFRigidbody>();
        sphere.AddComponent<TFMassBehaviour>();

        GameObject box = new GameObject("Box");
        box.transform.position = new Vector3(3, 2, 0);
        box.transform.rotation = Quaternion.Euler(10, 0, 5);
        box.AddComponent<BoxCollider>();
        box.AddComponent<TFBoxCollider>();
        box.AddComponent<TFRigidbody>();
        box.AddComponent<TFMassBehaviour>();

        Console.WriteLine("frame  time   sphere y  box y   box tilt  contacts");
        for (int frame = 1; frame <= 200; frame++)
        {
            Host.Frame();
            if (frame % 10 == 0 || frame <= 5)
            {
                int contacts = TFEngine.Instance.collisions.Sum(c => c.contactGeoms.Count);
                float tilt = Mathf.Acos(Mathf.Clamp(Vector3.Dot(box.transform.up, Vector3.up), -1, 1)) * Mathf.Rad2Deg;
                Console.WriteLine("{0,5}  {1,5:F2}  {2,8:F3}  {3,6:F3}  {4,7:F2}°  {5,8}",
                    frame, Time.time, sphere.transform.position.y, box.transform.position.y, tilt, contacts);
            }
        }
    }
}
