// J2, J4, J5: headset tracking, swipes and the debug listeners, in the Rig's Boot and Game scenes driven through the
// XR tracking and OVRInput stand-ins.
using System.Collections.Generic;
using Core;
using Core.Input;
using UnityEngine;
using UnityEngine.XR;
using Xunit;

/// <summary>
/// Every test starts from Rig.Load and ends by asserting that Rig.Errors is empty, so an error
/// logged anywhere during the scripted input fails it.
/// </summary>
public class InputTests
{
    [Fact]
    public void J2_HeadsetTracking_EyeNodesSetIsTracking()
    {
        // Only eye nodes move the flag: the right hand and the head leave it as it was, and losing
        // the right eye clears it even though the left eye was last reported tracked, so the flag
        // follows the latest eye event.
        Rig.Load(null);
        PlatformManager platform = PlatformManager.Instance;
        Assert.False(platform.IsTracking);
        InputTracking.SetTracked(XRNode.RightHand, true);
        Assert.False(platform.IsTracking);
        InputTracking.SetTracked(XRNode.LeftEye, true);
        Assert.True(platform.IsTracking);
        InputTracking.SetTracked(XRNode.Head, false);
        Assert.True(platform.IsTracking);
        InputTracking.SetTracked(XRNode.RightEye, false);
        Assert.False(platform.IsTracking);
        Assert.Empty(Rig.Errors);
    }

    [Fact]
    public void J4_Swipes_ActiveControllerDpadBecomesSwipeAction()
    {
        Rig.Load(null);
        var swipes = new List<(Direction, Controller)>();
        // Records every swipe with its direction and controller; the handler is removed in the
        // finally block because SwipeAction is static and would otherwise keep collecting in later
        // tests.
        InputTypeManager.SwipeEvent record = (d, c) => swipes.Add((d, c));
        InputTypeManager.SwipeAction += record;
        try
        {
            Rig.Button(OVRInput.Button.DpadUp, true);
            Engine.Frame(); // held: one swipe only
            Rig.Button(OVRInput.Button.DpadUp, false);
            Rig.Click(OVRInput.Button.DpadDown);
            Rig.Click(OVRInput.Button.DpadLeft);
            Rig.Click(OVRInput.Button.DpadRight);
            Rig.Click(OVRInput.Button.DpadLeft, OVRInput.Controller.Touchpad); // not the active controller
            // After the switch the touchpad's dpad counts, and its swipe is still reported as
            // Controller.Mobile, the same as the remote's.
            OVRInput.SetActiveController(OVRInput.Controller.Touchpad);
            Rig.Click(OVRInput.Button.DpadRight, OVRInput.Controller.Touchpad);
        }
        finally
        {
            InputTypeManager.SwipeAction -= record;
        }
        // Five swipes: one for the held up press, one per click on the active controller, and none
        // for the touchpad click made while it was inactive.
        Assert.Equal(new[] { (Direction.Up, Controller.Mobile), (Direction.Down, Controller.Mobile), (Direction.Left, Controller.Mobile),
            (Direction.Right, Controller.Mobile), (Direction.Right, Controller.Mobile) }, swipes);
        Assert.Empty(Rig.Errors);
    }

    [Fact]
    public void J5_DebugListeners_PrintInputAndShowControllerState()
    {
        MobileReactor reactor = null;
        Rig.Load(() =>
        {
            // Only Listener sets ListenForInput; the log expected below holds each input line
            // twice.
            new GameObject("Listener").AddComponent<TestListener>().ListenForInput = true;
            new GameObject("Quiet").AddComponent<TestListener>();
            reactor = new GameObject("Reactor").AddComponent<MobileReactor>();
            reactor.ListenForButtons = reactor.ListenForSwipes = true;
            reactor.cube = new GameObject("Cube").transform;
            reactor.coordText = new GameObject("Text1").AddComponent<TextMesh>();
            reactor.coordText2 = new GameObject("Text2").AddComponent<TextMesh>();
            reactor.coordText3 = new GameObject("Text3").AddComponent<TextMesh>();
        });
        // Right after loading, the texts show the active controller, the headset and the connected
        // remote.
        Assert.Equal(new[] { "RTrackedRemote", "Oculus Go", "RTrackedRemote" },
            new[] { reactor.coordText.text, reactor.coordText2.text, reactor.coordText3.text });

        // Handlers added after the reactor's see its texts before its Update rewrites them.
        var lines = new List<string>();
        var shown = new List<string>();
        Application.LogCallback log = (text, stack, type) => lines.Add(text);
        // TriggerRPress fires on both press and release, so two clicks give four entries, each
        // catching the text the reactor's own handler has just written.
        InputManager.PressEvent trigger = pressed => shown.Add(reactor.coordText3.text);
        // A swipe shows the direction text and its count, so "Right" and "1" read as "Right 1".
        InputTypeManager.SwipeEvent swipe = (d, c) => shown.Add(reactor.coordText.text + " " + reactor.coordText2.text);
        Application.logMessageReceived += log;
        InputManager.TriggerRPress += trigger;
        InputTypeManager.SwipeAction += swipe;
        try
        {
            Rig.Click(OVRInput.Button.PrimaryIndexTrigger);
            Rig.Click(OVRInput.Button.PrimaryIndexTrigger);
            Rig.Click(OVRInput.Button.Back);
            Rig.Click(OVRInput.Button.PrimaryTouchpad);
            Rig.Click(OVRInput.Button.DpadRight);
            // Disconnecting the remote and switching the active controller only show in the texts
            // after the next frame.
            OVRInput.SetControllerConnected(OVRInput.Controller.RTrackedRemote, false);
            OVRInput.SetActiveController(OVRInput.Controller.Touchpad);
            Engine.Frame();
            Assert.Equal(new[] { "Touchpad", "Oculus Go", "No GearVR Controller Is Connected." },
                new[] { reactor.coordText.text, reactor.coordText2.text, reactor.coordText3.text });
            UnityEngine.Input.SetButton("A_Button", true); // the headset tap, now that no remote is tracked
            Engine.Frame();
            // Released and run for a frame so the press ends before the handlers are removed.
            UnityEngine.Input.SetButton("A_Button", false);
            Engine.Frame();
        }
        finally
        {
            Application.logMessageReceived -= log;
            InputManager.TriggerRPress -= trigger;
            InputTypeManager.SwipeAction -= swipe;
        }
        // Two trigger clicks give four TRIGGER lines and one back click gives two B lines, so each
        // input is printed twice; the touchpad tap is the only click with no line.
        Assert.Equal(new[] { "TRIGGER RIGHT", "TRIGGER RIGHT", "TRIGGER RIGHT", "TRIGGER RIGHT", "B PRESSED", "B PRESSED",
            "JOYSTICK RIGHT", "JOYSTICK RIGHT", "A PRESSED", "A PRESSED" }, lines);
        Assert.Equal(new[] { "C Down 1", "C Up 1", "C Down 2", "C Up 2", "Right 1" }, shown);
        // Two trigger presses +0.5 x, a back press +0.25 y, a tap -0.25 y.
        Assert.Equal(new Vector3(0.5f, 0f, 0f), reactor.cube.position);
        Assert.Empty(Rig.Errors);
    }
}
