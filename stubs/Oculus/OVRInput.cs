// Stand-in for the headset runtime's controller input (OVRInput): the headset touchpad and the
// left/right tracked remote. The host sets which controllers are connected, which is active, the
// buttons held, the touchpad axis and each controller's local pose; a disconnected controller
// reads as released and at rest. GetDown/GetUp compare this frame's snapshot with the previous
// one, taken at the first poll of each frame, so they hold for exactly one frame.
using System.Collections.Generic;
using UnityEngine;

public static class OVRInput
{
    public enum Controller { None, Touchpad, LTrackedRemote, RTrackedRemote, Active }

    public enum Button { PrimaryIndexTrigger, PrimaryTouchpad, Back, Two, DpadUp, DpadDown, DpadLeft, DpadRight }

    public enum Axis2D { PrimaryTouchpad }

    private static readonly HashSet<Controller> connected = new HashSet<Controller>();
    private static readonly HashSet<(Controller, Button)> held = new HashSet<(Controller, Button)>();
    private static HashSet<(Controller, Button)> current = new HashSet<(Controller, Button)>();
    private static HashSet<(Controller, Button)> previous = new HashSet<(Controller, Button)>();
    private static readonly Dictionary<Controller, Vector2> touchpads = new Dictionary<Controller, Vector2>();
    private static readonly Dictionary<Controller, (Vector3, Quaternion)> poses = new Dictionary<Controller, (Vector3, Quaternion)>();
    private static readonly Dictionary<Controller, float> recenterYaw = new Dictionary<Controller, float>();
    private static Controller active;
    private static int polledFrame = -1;

    // Host side: drive the devices.
    public static void SetControllerConnected(Controller controller, bool isConnected)
    {
        if (isConnected) connected.Add(controller); else connected.Remove(controller);
    }

    public static void SetActiveController(Controller controller)
    {
        active = controller;
    }

    public static void SetButton(Controller controller, Button button, bool isHeld)
    {
        if (isHeld) held.Add((controller, button)); else held.Remove((controller, button));
    }

    public static void SetAxis2D(Controller controller, Axis2D axis, Vector2 value)
    {
        touchpads[controller] = value;
    }

    public static void SetLocalControllerPose(Controller controller, Vector3 position, Quaternion rotation)
    {
        poses[controller] = (position, rotation);
    }

    // Called by Engine.Reset: a fresh headset.
    internal static void ResetState()
    {
        connected.Clear(); held.Clear(); current.Clear(); previous.Clear();
        touchpads.Clear(); poses.Clear(); recenterYaw.Clear();
        active = Controller.None;
        polledFrame = -1;
    }

    // Runtime side: what the code calls.
    public static void Update()
    {
        // Extra calls in the same frame change nothing here, because GetDown and GetUp poll by
        // calling Update themselves. In the Oculus runtime, OVRManager calls OVRInput.Update once
        // per frame, and GetDown and GetUp only read the state that call stored.
        if (polledFrame == Time.frameCount)
        {
            return;
        }
        polledFrame = Time.frameCount;
        HashSet<(Controller, Button)> swap = previous;
        previous = current;
        current = swap;
        current.Clear();
        foreach ((Controller, Button) key in held)
        {
            if (connected.Contains(key.Item1))
            {
                current.Add(key);
            }
        }
    }

    public static void FixedUpdate()
    {
        Update();
    }

    public static Controller GetActiveController()
    {
        return active;
    }

    public static bool IsControllerConnected(Controller controller)
    {
        return connected.Contains(Resolve(controller));
    }

    public static bool GetDown(Button button, Controller controller)
    {
        Update();
        (Controller, Button) key = (Resolve(controller), button);
        return current.Contains(key) && !previous.Contains(key);
    }

    public static bool GetUp(Button button, Controller controller)
    {
        Update();
        (Controller, Button) key = (Resolve(controller), button);
        return !current.Contains(key) && previous.Contains(key);
    }

    public static Vector2 Get(Axis2D axis, Controller controller)
    {
        controller = Resolve(controller);
        Vector2 value;
        return connected.Contains(controller) && touchpads.TryGetValue(controller, out value) ? value : Vector2.zero;
    }

    /// <summary>Makes the controller's present heading read as straight ahead.</summary>
    public static bool RecenterController(Controller controller)
    {
        controller = Resolve(controller);
        if (!connected.Contains(controller))
        {
            return false;
        }
        recenterYaw[controller] = 0f;
        recenterYaw[controller] = -GetLocalControllerRotation(controller).eulerAngles.y;
        return true;
    }

    public static Vector3 GetLocalControllerPosition(Controller controller)
    {
        controller = Resolve(controller);
        (Vector3, Quaternion) pose;
        return connected.Contains(controller) && poses.TryGetValue(controller, out pose) ? pose.Item1 : Vector3.zero;
    }

    public static Quaternion GetLocalControllerRotation(Controller controller)
    {
        controller = Resolve(controller);
        (Vector3, Quaternion) pose;
        if (!connected.Contains(controller) || !poses.TryGetValue(controller, out pose))
        {
            return Quaternion.identity;
        }
        float yaw;
        recenterYaw.TryGetValue(controller, out yaw);
        return Quaternion.AngleAxis(yaw, Vector3.up) * pose.Item2;
    }

    private static Controller Resolve(Controller controller)
    {
        return controller == Controller.Active ? active : controller;
    }
}
