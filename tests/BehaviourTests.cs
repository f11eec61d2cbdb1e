/*
 * Each test builds objects, sets the static Input state (mouse position, mouse buttons, keys,
 * named axes and buttons) and advances time with Host.Frame or Host.Run. It then checks what the
 * behaviours left behind: transforms, LineRenderer points, the GUI.drawn records, Debug.lines, a
 * log file or the engine's state. A test sets every key, button and axis back by hand after use. A
 * button that toggles something is let go for a frame before it is pressed again. Near compares
 * vectors by distance, Drag moves the mouse and runs one frame, and Labels collects the texts of
 * the Label records.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using TF;
using Xunit;

/// <summary>The scene behaviours, driven through the stand-in's Input as a player uses them.</summary>
public class BehaviourTests : Scene
{
    /// <summary>
    /// Passes only when the distance between the two vectors is strictly under tolerance, 1e-3 by
    /// default.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f)
    {
        // The message prints the raw components, which Vector3.ToString would round to two
        // decimals.
        Assert.True((expected - actual).magnitude < tolerance, $"expected ({expected.x}, {expected.y}, {expected.z}) got ({actual.x}, {actual.y}, {actual.z})");
    }

    /// <summary>
    /// Places a camera at the given pose; the PhysicsHand test maps the mouse through it with
    /// WorldToScreenPoint and ScreenPointToRay.
    /// </summary>
    static Camera MainCamera(Vector3 position, Quaternion rotation)
    {
        Camera camera = new GameObject("Camera").AddComponent<Camera>();
        camera.transform.position = position;
        camera.transform.rotation = rotation;
        return camera;
    }

    // moves the mouse by (dx, dy) pixels and runs a frame
    static void Drag(float dx, float dy)
    {
        // The offset is added to the current position, so successive drags add up, and the
        // behaviour sees the move in the frame run next.
        Input.mousePosition += new Vector3(dx, dy, 0);
        Host.Frame();
    }

    static string[] Labels()
    {
        // Keeps the order of GUI.drawn, so the tests can assert the order of labels as well as
        // their texts.
        return GUI.drawn.Where(d => d.kind == "Label").Select(d => d.text).ToArray();
    }

    [Fact]
    public void MouseCameraControlRotatesPansDolliesAndMovesOnTheGroundInBothStyles()
    {
        // The frame at (500, 300), run before any button is held, gives the drags below a known
        // starting mouse position.
        Transform cam = new GameObject("Camera").AddComponent<MouseCameraControl>().transform;
        MouseCameraControl control = cam.GetComponent<MouseCameraControl>();
        Input.mousePosition = new Vector3(500, 300, 0);
        Host.Frame();

        // editor style: middle drag pans, Control five times faster; the wheel dollies
        Input.SetMouseButton(2, true);
        Input.SetKey(KeyCode.LeftControl, true);
        Drag(20, 8);
        Input.SetKey(KeyCode.LeftControl, false);
        Drag(20, 0);
        Input.SetMouseButton(2, false);
        Input.mouseScrollDelta = new Vector2(0, 2);
        Host.Frame();
        Input.mouseScrollDelta = new Vector2(0, 0);
        // The expected pan is 0.025 per pixel against the mouse: x = -(20·5 + 20)·0.025 = -3 and y
        // = -(8·5)·0.025 = -1. The wheel's 2 notches give z = 1, that is 0.5 each.
        Near(new Vector3(-3, -1, 1), cam.position);

        // right drag turns: yaw with x, pitch against y
        Input.SetMouseButton(1, true);
        Drag(10, -10);
        // 0.25 degrees per pixel: x +10 gives yaw 2.5, and y -10 gives pitch +2.5.
        Near(new Vector3(2.5f, 2.5f, 0), cam.eulerAngles);
        Input.SetMouseButton(1, false);

        // the other style: left drag turns the other way, right drag moves on the ground
        control.controlType = MouseCameraControl.ControlType.OpenDynamicsEngineStyle;
        cam.rotation = Quaternion.Euler(45, 0, 0);
        cam.position = Vector3.zero;
        Input.SetMouseButton(0, true);
        Drag(4, 0);
        // A left drag of 4 pixels turns the yaw by -1 degree, which eulerAngles reports as 359,
        // while the pitch of 45 stays.
        Near(new Vector3(45, 359, 0), cam.eulerAngles);
        Input.SetMouseButton(0, false);
        cam.rotation = Quaternion.Euler(45, 0, 0);
        Input.SetMouseButton(1, true);
        Drag(0, 10);
        // 10 pixels up give -0.25 along z with y untouched, although the camera is pitched 45
        // degrees.
        Near(new Vector3(0, 0, -0.25f), cam.position);
        Input.SetMouseButton(1, false);
        Input.SetMouseButton(2, true);
        Drag(8, 4);
        // The middle drag pans at -0.025 per pixel along world x and y here: (8, 4) pixels add
        // (-0.2, -0.1, 0) to the previous (0, 0, -0.25).
        Near(new Vector3(-0.2f, -0.1f, -0.25f), cam.position);
    }

    [Fact]
    public void MouseCameraControlKeysMoveAndMouseWaitsTwoFramesAfterFocusReturns()
    {
        Transform cam = new GameObject("Camera").AddComponent<MouseCameraControl>().transform;
        cam.rotation = Quaternion.Euler(0, 90, 0);

        // arrows move in the camera's axes, Page Up lifts; 10 per second for one 0.02 s frame
        Input.SetKey(KeyCode.UpArrow, true);
        Input.SetKey(KeyCode.PageUp, true);
        Host.Frame();
        Input.SetKey(KeyCode.UpArrow, false);
        Input.SetKey(KeyCode.PageUp, false);
        // Yaw 90 turns the camera's forward to world +x, so the Up arrow adds 0.2 on x and Page Up
        // adds 0.2 on y.
        Near(new Vector3(0.2f, 0.2f, 0), cam.position);

        Input.SetMouseButton(1, true);
        Host.SetFocus(false);
        Drag(40, 0);
        Host.SetFocus(true);
        Drag(40, 0);
        Drag(40, 0);
        // The drag made without focus and the first two drags after focus returns change nothing,
        // so the yaw is still the 90 set above.
        Near(new Vector3(0, 90, 0), cam.eulerAngles);
        Drag(40, 0);
        // Only the third drag after focus turns the camera: at 0.25 degrees per pixel, 40 pixels
        // give 10 degrees, taking the yaw from 90 to 100.
        Near(new Vector3(0, 100, 0), cam.eulerAngles);
    }

    [Fact]
    public void CameraControlPadMovesTheCameraKeepsThePoseInItsAssetAndStartPausesTheEngine()
    {
        CameraControl control = new GameObject("Camera").AddComponent<CameraControl>();
        Transform cam = control.transform;
        CameraSavePosRot saved = ScriptableObject.CreateInstance<CameraSavePosRot>();
        saved.position = new Vector3(1, 2, 3);
        control.cameraSavePosRot = saved;
        GameObject sphere = Sphere(new Vector3(0, 10, 0));

        // the right stick turns; the frame time average starts at 0.010 s and moves 1% toward 0.02
        Input.SetAxis("R_X", 1);
        Host.Frame();
        Input.SetAxis("R_X", 0);
        // s1 = 0.010·0.99 + 0.02·0.01 = 0.0101 and s2 = 0.0101·0.99 + 0.0002 ≈ 0.010199 are the
        // averaged frame times after the first and second frames of 0.02 s.
        float s1 = 0.0101f, s2 = s1 * 0.99f + 0.0002f;
        // Full right stick turns 50 degrees per second of averaged frame time: 50 · 0.0101 = 0.505
        // degrees of yaw.
        Near(new Vector3(0, 50 * s1, 0), cam.eulerAngles);
        // the left stick moves forward, the left trigger lifts
        Input.SetAxis("L_Y", -1);
        Input.SetAxis("LTrigger", 1);
        Host.Frame();
        // L_Y at -1 moves along the camera's forward and the trigger along world up, each at 2 per
        // second of averaged time: 2 · 0.010199 ≈ 0.0204 on each.
        Vector3 pose = new Vector3(1, 2, 3) + (cam.forward + Vector3.up) * 2 * s2;
        Near(pose, cam.position);
        // The moved pose is written into the asset too: the position here, the Euler angles in the
        // next check.
        Near(pose, saved.position);
        Near(cam.eulerAngles, saved.eulerAngles);

        // moved elsewhere, the camera comes back to the asset's pose
        Input.SetAxis("L_Y", 0);
        Input.SetAxis("LTrigger", 0);
        cam.position = Vector3.zero;
        // With the sticks at rest, this frame only restores the pose, so the expected value is
        // exactly the earlier pose.
        Host.Frame();
        Near(pose, cam.position);

        // Start acts on the press. Held through the five frames below, it pauses the engine once
        // and the sphere's height does not change. After a frame released, the second press
        // resumes the engine and the sphere's height drops.
        Input.SetButton("Start", true);
        Host.Frame();
        float y = sphere.transform.position.y;
        Host.Run(5);
        Assert.False(engine.enabled);
        Assert.Equal(y, sphere.transform.position.y);
        Input.SetButton("Start", false);
        Host.Frame();
        Input.SetButton("Start", true);
        Host.Run(5);
        Assert.True(engine.enabled);
        Assert.True(sphere.transform.position.y < y);
    }

    [Fact]
    public void PhysicsHandPicksTheBodyUnderTheMouseAndPullsItTowardTheMouseRay()
    {
        // Gravity is off here and on the host Rigidbody below, so the bodies move only under the
        // hand's pull.
        engine.Gravity = Vector3.zero;
        Camera camera = MainCamera(Vector3.zero, Quaternion.identity);
        GameObject hand = new GameObject("Hand");
        hand.AddComponent<SphereCollider>().radius = 0.1f;
        PhysicsHand physicsHand = hand.AddComponent<PhysicsHand>();
        physicsHand.force = 20;
        physicsHand.showHelp = true;
        // The TFRayCollider and LineRenderer read here are on the hand once PhysicsHand is added.
        // The ray is lengthened to 100 so it reaches the bodies at z 5.
        hand.GetComponent<TFRayCollider>().length = 100;
        LineRenderer line = hand.GetComponent<LineRenderer>();
        GameObject sphere = Sphere(new Vector3(0, 0, 5));
        GameObject box = new GameObject("Box");
        box.transform.position = new Vector3(0, 2, 5);
        box.AddComponent<BoxCollider>();
        Rigidbody rigidbody = box.AddComponent<Rigidbody>();
        rigidbody.useGravity = false;

        foreach (Transform picked in new[] { sphere.transform, box.transform })
        {
            // Putting the mouse on the body's projected centre makes the mouse ray pass through
            // that centre.
            Input.mousePosition = camera.WorldToScreenPoint(picked.position);
            Input.SetMouseButton(0, true);
            Host.Run(2);
            // held still, the grab point sits on the mouse ray, on the picked face
            Assert.True(line.enabled);
            Near(line.GetPosition(0), line.GetPosition(1));
            // For both bodies the picked face lies at z 4.5, half a unit in front of their centres
            // at z 5; the check is to three decimals.
            Assert.Equal(4.5f, line.GetPosition(1).z, 3);
            Vector3 start = picked.position;
            Ray ray = camera.ScreenPointToRay(Input.mousePosition);
            // The distance from the ray's origin to the grab point and the grab point in the
            // body's local space are kept to check after the drag.
            float distance = (line.GetPosition(1) - ray.origin).magnitude;
            Vector3 anchor = picked.InverseTransformPoint(line.GetPosition(1));

            Drag(100, 0);
            Host.Run(20);
            ray = camera.ScreenPointToRay(Input.mousePosition);
            // the line runs from the target, on the new ray as far as the grab point was from the
            // near plane, to the grab point, which moved toward it
            Assert.Equal(distance, Vector3.Dot(line.GetPosition(0) - ray.origin, ray.direction), 3);
            // Together the two checks place the line's start on the new ray at the stored
            // distance: its projection on the ray equals that distance and its offset across the
            // ray is zero.
            Assert.Equal(0, Vector3.Cross(line.GetPosition(0) - ray.origin, ray.direction).magnitude, 3);
            // The line's end still sits on the same local anchor of the body, within 0.05, while
            // the body moves right toward the shifted ray.
            Near(picked.TransformPoint(anchor), line.GetPosition(1), 0.05f);
            Assert.True(picked.position.x > start.x + 0.1f);
            Input.SetMouseButton(0, false);
            Host.Frame();
            Assert.False(line.enabled);
        }
        // With showHelp set, the hand draws a help box, found among the GUI records by the start
        // of its text.
        Assert.Contains(GUI.drawn, d => d.kind == "Box" && d.text.StartsWith("PhysicsHand: Left click"));
    }

    [Fact]
    public void HandListsWhatEntersItAndAGrabsAndReleasesIt()
    {
        new GameObject("GUI").AddComponent<TFGUI>();
        GameObject hand = new GameObject("Hand");
        hand.AddComponent<SphereCollider>().isTrigger = true;
        // what is grabbed goes under the hand's palm
        Transform palm = new GameObject("Palm").transform;
        palm.SetParent(hand.transform, false);
        hand.AddComponent<Hand>().grabbed = palm;
        Transform[] things = new[] { "Apple", "Pear", "Rock" }.Select((name, i) =>
        {
            GameObject thing = new GameObject(name);
            // Apple sits at x 0.5 and Pear at x -0.5, inside the hand's trigger; Rock's offset is
            // scaled by 10, putting it at x -15, outside.
            thing.transform.position = new Vector3(0.5f - i, 0, 0) * (i == 2 ? 10 : 1);
            thing.AddComponent<BoxCollider>();
            return thing.transform;
        }).ToArray();
        Host.Frame();
        // Only the two things inside the trigger are labelled, in the order they were created.
        Assert.Equal(new[] { "Apple", "Pear" }, Labels());

        // A takes what is in the hand: it follows the hand, listed in red
        Input.SetButton("A", true);
        Host.Frame();
        hand.transform.position = new Vector3(0, 3, 0);
        Assert.Equal(palm, things[0].parent);
        Assert.Equal(palm, things[1].parent);
        Assert.Null(things[2].parent);
        // As a child of the palm, Pear moves with the hand from y 0 to y 3 without another frame.
        Assert.Equal(3, things[1].position.y);
        // Assert.Equal compares through Color's IEquatable Equals, so every label must be exactly
        // Color.red, not just close to it.
        Assert.All(GUI.drawn.Where(d => d.kind == "Label"), d => Assert.Equal(Color.red, d.color));
        Input.SetButton("A", false);
        Host.Frame();
        // A again lets go
        Input.SetButton("A", true);
        Host.Frame();
        Assert.Null(things[0].parent);
        Assert.Null(things[1].parent);
    }

    [Fact]
    public void TFGUITextsShowForTheirDurationThenGo()
    {
        TFGUI gui = new GameObject("GUI").AddComponent<TFGUI>();
        // AddTextE takes a duration, here 1. AddTextU takes none and, as the next frames show,
        // lasts a single frame.
        gui.AddTextE("event", Color.green, 1);
        gui.AddTextU("update", Color.white);
        Host.Frame();
        // update texts above event texts, 15 pixels apart from y 200
        Assert.Equal(new[] { "update", "event" }, Labels());
        GUIRecord[] drawn = GUI.drawn.Where(d => d.kind == "Label").ToArray();
        Assert.Equal(new[] { 200f, 215f }, drawn.Select(d => d.rect.y));
        // drawn[1] is the event text, and its green is compared exactly through Color's Equals.
        Assert.Equal(Color.green, drawn[1].color);
        Host.Frame();
        // One frame later the update text is gone and the event text stays.
        Assert.Equal(new[] { "event" }, Labels());
        Host.AdvanceRealTime(1);
        Host.Run(2);
        Assert.Equal(new[] { "event" }, Labels());
        Host.Frame();
        // The event text is still listed after the one-second jump plus two frames, and only the
        // following frame drops it.
        Assert.Empty(Labels());
    }

    [Fact]
    public void TFProfilerShowsEachBlocksTimeOverTheLastSecond()
    {
        // TFProfiler is already on the engine object, so the test only looks it up.
        TFProfiler profiler = engine.GetComponent<TFProfiler>();
        Host.AdvanceRealTime(1);
        Host.Frame();
        for (int i = 0; i < 2; i++)
        {
            profiler.Begin("step");
            Host.AdvanceRealTime(0.025f);
            profiler.End("step");
        }
        Host.Frame();
        // The runs just timed are not shown yet: the label reports the last completed second,
        // which had no runs.
        Assert.Contains("step: (0)", Labels());
        Host.AdvanceRealTime(1);
        Host.Frame();
        // 50 ms over 2 runs: 25 ms each, 5% of the second
        Match line = Regex.Match(Labels().Single(l => l.StartsWith("step")), @"^step: (.+)ms (.+)% \(2\)$");
        Assert.InRange(float.Parse(line.Groups[1].Value), 25, 26);
        // 25 ms average and 50 / 1000 = 5%; the upper bounds leave room for a little more measured
        // time than the 50 ms advanced.
        Assert.InRange(float.Parse(line.Groups[2].Value), 5, 5.2f);
        Host.AdvanceRealTime(1);
        Host.Frame();
        // After another second with no runs, the label is back to zero.
        Assert.Contains("step: (0)", Labels());
    }

    [Fact]
    public void FileLoggerAppendsEachMessageWithFrameAndEngineTime()
    {
        // A new directory named with a GUID, so the single log*.txt found below can only come from
        // this test.
        string dir = Path.Combine(Path.GetTempPath(), "FileLoggerTest" + System.Guid.NewGuid());
        Directory.CreateDirectory(dir);
        // The logger's file is looked up in this directory, so dataPath must point here before the
        // logger is added.
        Application.dataPath = dir;
        new GameObject("Logger").AddComponent<FileLogger>();
        Host.Run(3);
        Debug.Log("hello");
        Host.Run(2);
        Debug.LogWarning("ü");
        Object.Destroy(engine.gameObject);
        Host.Frame();
        Debug.Log("no engine");
        // Single() requires that exactly one log file was created.
        string[] lines = File.ReadAllLines(Directory.GetFiles(dir, "log*.txt").Single());
        Directory.Delete(dir, true);

        // the last lines: time, frame, engine step, frame and fixed delta, type, message (ASCII)
        Assert.Matches(@"^\d\d:\d\d:\d\d 000003 000003 0\.02 0\.02 Log: hello; $", lines[^3]);
        // ü is not ASCII and is written as ?, two frames later at 000005.
        Assert.EndsWith(" 000005 000005 0.02 0.02 Warning: ?; ", lines[^2]);
        // with the engine gone its time reads 0
        Assert.EndsWith(" 000006 000000 0.02 0.02 Log: no engine; ", lines[^1]);
    }

    [Fact]
    public void EngineStartDrawsTheLogoInTheBottomRightCorner()
    {
        Host.Frame();
        GUIRecord logo = GUI.drawn.Single(d => d.kind == "DrawTexture");
        Texture2D texture = (Texture2D)logo.texture;
        Assert.Equal(new[] { 1024, 645 }, new[] { texture.width, texture.height });
        Assert.Equal(Color.black, texture.GetPixel(500, 300));
        // Height is 50 and width keeps the texture's aspect, 50 · 1024 / 645 ≈ 79.38. All four
        // values are compared exactly as floats.
        Assert.Equal(new[] { 924, 668, 50 * 1024 / 645f, 50 }, new[] { logo.rect.x, logo.rect.y, logo.rect.width, logo.rect.height });
    }

    [Fact]
    public void TimeSettingsSetTimeAndSpringAndDampingSetTheJointsErpAndCfm()
    {
        TFTimeSettings settings = new GameObject("Time").AddComponent<TFTimeSettings>();
        settings.fixedDeltaTime = 0.01f;
        settings.maximumAllowedTimeStep = 0.1f;
        settings.timeScale = 2;
        settings.timeScaleScaler = 0.25f;
        TFHinge hinge = Joint<TFHinge>(Vector3.zero, Body(Vector3.right));
        SetJointSpringAndDamping spring = hinge.gameObject.AddComponent<SetJointSpringAndDamping>();
        spring.spring = 100;
        spring.damping = 1;
        Host.Run(2);

        // timeScale is 2 · timeScaleScaler 0.25 = 0.5, and maximumAllowedTimeStep shows up as
        // Time.maximumDeltaTime.
        Assert.Equal(new[] { 0.01f, 0.1f, 0.5f }, new[] { Time.fixedDeltaTime, Time.maximumDeltaTime, Time.timeScale });
        // dt·k / (dt·k + c) and 1 / (dt·k + c) with dt·k = 1, c = 1
        Assert.Equal(0.5f, hinge.erp, 5);
        Assert.Equal(0.5f, hinge.cfm, 5);
    }

    [Fact]
    public void TestrbodyTorqueSpinsItsBody()
    {
        engine.Gravity = Vector3.zero;
        TFRigidbody body = Body(Vector3.zero);
        body.gameObject.AddComponent<testrbody>().torque = new Vector3(0, 0, 1);
        // With gravity off only the torque acts: torque 1 for 50 × 0.02 = 1 s over 0.8888 / 6
        // gives 6 / 0.8888 ≈ 6.751 about z.
        Host.Run(51);

        // 50 steps of 0.02 s at 1 / (0.8888 / 6) rad/s²
        Near(new Vector3(0, 0, 6.751f), body.velocities.current.angular, 0.01f);
    }

    [Fact]
    public void DrawHelpersShowDistancePositionAndContactsWhileDrawPhysicsIsOn()
    {
        engine.drawPhysics = true;
        Ground();
        // The sphere's centre is at y 0.45, and its contact with the ground is expected near (4,
        // 0, 0).
        Sphere(new Vector3(4, 0.45f, 0));
        GameObject marker = new GameObject("Marker");
        marker.transform.position = new Vector3(0, 5, 0);
        marker.AddComponent<TFDrawPosition>().color = Color.green;
        DrawTFDistance draw = new GameObject("Distance").AddComponent<DrawTFDistance>();
        // The TFDistance is on the DrawTFDistance object once that is added; it is joined from the
        // marker to a body at (2, 0, 0).
        TFDistance distance = draw.GetComponent<TFDistance>();
        distance.body1 = Body(new Vector3(2, 0, 0));
        distance.endPoint0 = marker.transform;
        Host.Run(3);

        LineRenderer line = draw.GetComponent<LineRenderer>();
        Assert.True(line.enabled);
        Near(marker.transform.position, line.GetPosition(0));
        Near(distance.body1.transform.position, line.GetPosition(1));
        // a 0.1 cross at the marker
        Assert.Equal(3, Debug.lines.Count(l => l.color == Color.green && l.start + l.end == marker.transform.position * 2));
        // the contact: a red cross, its normal and its depth in black
        Assert.Contains(Debug.lines, l => l.color == Color.red && Mathf.Abs(l.start.x - 4) < 0.1f && Mathf.Abs(l.start.y) < 0.1f);
        Assert.Contains(Debug.lines, l => l.color == Color.black && Mathf.Abs(l.start.x - 4) < 0.1f);
        engine.drawPhysics = false;
        Host.Frame();
        // One frame with drawPhysics off leaves no debug lines, so the list holds only the latest
        // frame's lines.
        Assert.Empty(Debug.lines);
    }

    [Fact]
    public void ShowAutodisabledAndShowPhysxSleepingColourTheirObjects()
    {
        Ground();
        GameObject sphere = Sphere(new Vector3(0, 0.5f, 0));
        sphere.AddComponent<MeshRenderer>().sharedMaterial = new Material { color = Color.blue };
        sphere.AddComponent<ShowAutodisabled>();
        GameObject box = new GameObject("Box");
        box.AddComponent<BoxCollider>();
        box.AddComponent<MeshRenderer>().sharedMaterial = new Material { color = Color.blue };
        Rigidbody rigidbody = box.AddComponent<Rigidbody>();
        rigidbody.useGravity = false;
        box.AddComponent<ShowPhysxSleeping>();
        Host.Frame();
        // the still host body sleeps at once; the TF body needs 10 idle steps
        Assert.Equal(Color.blue, sphere.GetComponent<MeshRenderer>().material.color);
        // Color32(128, 128, 128, 255) converts to 128 / 255 per channel, and the exact Equals
        // requires the material to hold those floats.
        Assert.Equal((Color)new Color32(128, 128, 128, 255), box.GetComponent<MeshRenderer>().material.color);
        Host.Run(30);
        // After 30 frames the TF sphere has stayed still for more than the 10 steps it needs, and
        // it shows the yellow (255, 255, 64).
        Assert.Equal((Color)new Color32(255, 255, 64, 255), sphere.GetComponent<MeshRenderer>().material.color);

        sphere.GetComponent<TFRigidbody>().AddForce(Vector3.right);
        rigidbody.AddForce(Vector3.right * 10);
        Host.Frame();
        Assert.Equal(Color.blue, sphere.GetComponent<MeshRenderer>().material.color);
        // A push on each body wakes it, and one frame later both are back to the blue their
        // materials had.
        Assert.Equal(Color.blue, box.GetComponent<MeshRenderer>().material.color);
    }
}
