// J12-J18: the RapidPrototype components in small scenes, with the core managers, the player and the hands set up
// as the host's Boot and Game scenes set them (tests/Rig.cs), a tracked remote aimed and clicked through OVRInput.
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Core.RapidPrototype;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds a small scene through Start, moves and clicks the right tracked remote, and
/// most then check that nothing logged an error.
/// </summary>
public class RapidPrototypeTests
{
    const OVRInput.Controller Remote = OVRInput.Controller.RTrackedRemote;
    /// <summary>
    /// Height of the hands above the rig; Aim adds it to the local pose to get the remote's world
    /// position.
    /// </summary>
    static readonly Vector3 HandsHeight = new Vector3(0f, 1.6f, 0f);
    /// <summary>
    /// Set by each Start from HandManager and the main camera.
    /// </summary>
    static Transform hand, head;
    /// <summary>
    /// Error messages logged since the last Start.
    /// </summary>
    static readonly List<string> errors = new List<string>();

    static void OnLog(string text, string stack, LogType type)
    {
        // Only LogType.Error is kept, so warnings and exceptions are not collected.
        if (type == LogType.Error)
            errors.Add(text);
    }

    /// <summary>The host's Boot managers, then "Game": the player rig and hands (tests/Rig.cs), an RPCManager set up
    /// by the caller, then the caller's objects. The right remote is tracked.</summary>
    static void Start(Action<RPCManager> build)
    {
        errors.Clear();
        // Removing first keeps the handler from being added twice when Start runs again; removing
        // one that was never added does nothing.
        Application.logMessageReceived -= OnLog;
        Application.logMessageReceived += OnLog;
        Rig.Load(() =>
        {
            var rpc = new GameObject("RPC").AddComponent<RPCManager>();
            rpc.GrabType = GrabType.PointAt;
            // The caller's build runs after the manager is added and set to PointAt, so it can
            // change the global settings and add the test objects.
            build(rpc);
        });
        hand = HandManager.Instance.RightHand.transform;
        head = Camera.main.transform;
    }

    /// <summary>An object on the interaction layer with a box collider and the given component (placed below the
    /// gaze, which the hidden reticle still follows).</summary>
    static T Thing<T>(string name, Vector3 position) where T : Component
    {
        var go = new GameObject(name);
        go.transform.position = position;
        // The interaction layer and a 0.3 m box collider make the object something the pointer can
        // hit.
        go.layer = Scenes.InteractLayer;
        go.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.3f, 0.3f);
        return go.AddComponent<T>();
    }

    /// <summary>Puts the remote at a local position (the hands sit at MobileOffset) aimed at a world point.</summary>
    static void Aim(Vector3 local, Vector3 target)
    {
        // The look direction runs from the remote's world position, local plus HandsHeight, to the
        // target: local (0, -0.1, 0) aimed at (0, 1.2, 2) looks along (0, -0.3, 2).
        OVRInput.SetLocalControllerPose(Remote, local, Quaternion.LookRotation(target - (local + HandsHeight)));
        // Two frames at 60 per second, for the pose to reach the hand before the caller acts.
        Engine.Run(2f / 60f);
    }

    static void Trigger(bool down) { Rig.Button(OVRInput.Button.PrimaryIndexTrigger, down); }

    static void Click() { Rig.Click(OVRInput.Button.PrimaryIndexTrigger); }

    /// <summary>
    /// At 1000 samples a second, seconds * 1000 samples play for exactly that long: 0.1 s is 100
    /// samples.
    /// </summary>
    static AudioClip Clip(string name, float seconds) { return AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false); }

    static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f)
    {
        Assert.True(Vector3.Distance(expected, actual) <= tolerance, "expected " + expected + ", was " + actual);
    }

    [Fact]
    public void J12_Pickup_AttachesInterpolatesAndReleases()
    {
        RPC_Pickup cup = null, ball = null, box = null;
        Transform shelf = null;
        Start(rpc =>
        {
            rpc.GrabAttachment = GrabAttachment.AttachToHand;
            rpc.ReleaseType = ReleaseType.SnapBack;
            rpc.ReParentOnRelease = true;
            shelf = new GameObject("Shelf").transform;
            shelf.position = new Vector3(0f, 1f, 2f);
            cup = Thing<RPC_Pickup>("Cup", new Vector3(0f, 1.2f, 2f));
            cup.transform.SetParent(shelf, true);
            ball = Thing<RPC_Pickup>("Ball", new Vector3(1f, 1.2f, 2f));
            ball.OverrideGlobal = true;
            ball.GrabType = GrabType.PointAt;
            ball.DontRelease = true;
            ball.ReleaseType = ReleaseType.StayPut;
            box = Thing<RPC_Pickup>("Box", new Vector3(-1f, 1.2f, 2f));
            box.OverrideGlobal = true;
            box.GrabType = GrabType.PointAt;
            box.GrabMotion = GrabMotion.Interpolate;
            box.ReleaseType = ReleaseType.StayPut;
        });
        // The cup does not override, so it reads the global SnapBack; the ball overrides without
        // setting GrabAttachment and reads KeepOffset.
        Assert.Equal(ReleaseType.SnapBack, cup.ReleaseType);
        Assert.Equal(GrabAttachment.KeepOffset, ball.GrabAttachment);

        // Global values: instant, to the hand; released, it snaps back under its shelf.
        Aim(new Vector3(0.2f, -0.5f, 0.3f), cup.Position);
        Trigger(true);
        // With AttachToHand and no interpolation, the trigger parents the cup to the hand and it
        // jumps there.
        Assert.Same(hand, cup.transform.parent);
        Near(hand.position, cup.Position);
        Aim(new Vector3(0.3f, -0.3f, 0.5f), new Vector3(0f, 1.2f, 3f));
        Near(hand.position, cup.Position);
        Trigger(false);
        Engine.Run(1f);
        Assert.Same(shelf, cup.transform.parent);
        // Released, it goes back under the shelf at its old local place, (0, 1.2, 2) minus the
        // shelf's (0, 1, 2).
        Near(new Vector3(0f, 0.2f, 0f), cup.transform.localPosition, 0.001f);

        // Overridden: keeps its offset, and DontRelease keeps it in the hand until the interaction is ended.
        Aim(new Vector3(0.2f, -0.5f, 0.3f), ball.Position);
        Trigger(true);
        Assert.Same(hand, ball.transform.parent);
        // With KeepOffset, the ball is parented to the hand but left where it was.
        Near(new Vector3(1f, 1.2f, 2f), ball.Position);
        // Raising the remote 0.1 m with its rotation unchanged carries the ball up by the same 0.1
        // m.
        OVRInput.SetLocalControllerPose(Remote, new Vector3(0.2f, -0.4f, 0.3f), hand.localRotation);
        Engine.Frame();
        Near(new Vector3(1f, 1.3f, 2f), ball.Position);
        Trigger(false);
        Assert.Same(hand, ball.transform.parent);
        // DontRelease ignores the trigger release; PublicEndInteraction lets the ball go, and
        // StayPut leaves it where it was carried.
        ball.PublicEndInteraction();
        Engine.Run(0.5f);
        Assert.Null(ball.transform.parent);
        Near(new Vector3(1f, 1.3f, 2f), ball.Position);

        // Interpolated to the hand, then left where it is.
        Aim(new Vector3(0.2f, -0.5f, 0.3f), box.Position);
        Trigger(true);
        Assert.True(box.IsInterpolating);
        // With Interpolate, the box is still more than a metre from the hand right after the
        // trigger and arrives within a second.
        Assert.True(Vector3.Distance(hand.position, box.Position) > 1f);
        Engine.Run(1f);
        Assert.False(box.IsInterpolating);
        Assert.Same(hand, box.transform.parent);
        Near(hand.position, box.Position);
        Trigger(false);
        Engine.Run(0.5f);
        Assert.Null(box.transform.parent);
        // StayPut leaves it at the hand's last place: the local (0.2, -0.5, 0.3) raised by
        // HandsHeight.
        Near(new Vector3(0.2f, 1.1f, 0.3f), box.Position);
        Assert.Empty(errors);
    }

    [Fact]
    public void J13_Physics_ThrowsWithAveragedVelocityAndWakesOnCollision()
    {
        RPC_Physics ball = null, can = null, crate = null;
        Rigidbody rock = null;
        Start(rpc =>
        {
            rpc.GrabAttachment = GrabAttachment.AttachToHand;
            rpc.ReleaseType = ReleaseType.SnapBack;
            rpc.SimulateOnCollision = true;
            ball = Thing<RPC_Pickup>("Ball", new Vector3(0f, 1.2f, 2f)).gameObject.AddComponent<RPC_Physics>();
            can = Thing<RPC_Physics>("Can", new Vector3(5f, 0f, 2f));
            rock = Thing<Rigidbody>("Rock", new Vector3(5f, 0f, 0f));
            rock.useGravity = false;
            rock.velocity = new Vector3(0f, 0f, 2f);
            crate = Thing<RPC_Physics>("Crate", new Vector3(-5f, 0f, 0f));
            crate.OverrideGlobal = true;
            crate.SimulateOnPlay = true;
        });
        Rigidbody body = ball.GetComponent<Rigidbody>();
        // At rest the ball is kinematic and stays put.
        Assert.True(body.isKinematic);
        Engine.Run(0.5f);
        Near(new Vector3(0f, 1.2f, 2f), ball.Position);
        Assert.True(crate.Position.y < -1f); // simulated on play: falling

        // Swing the remote forward (0.6 m/s, then 3 m/s for the last five frames held) while turning it at
        // 90 degrees a second, then let go: the throw takes the last 5 and 11 frames' averages.
        Aim(new Vector3(0f, -0.1f, 0f), ball.Position);
        Trigger(true);
        Assert.True(body.isKinematic);
        Quaternion start = hand.localRotation;
        for (int i = 1; i <= 15; i++)
        {
            // z grows by 0.01 a frame up to frame 9 (0.6 m/s at 60 fps) and by 0.05 a frame from
            // frame 10 (3 m/s), while the y rotation turns 1.5 degrees a frame, 90 a second.
            OVRInput.SetLocalControllerPose(Remote, new Vector3(0f, -0.1f, i < 10 ? 0.01f * i : 0.05f * i - 0.36f), Quaternion.Euler(0f, 1.5f * i, 0f) * start);
            // The trigger is held through frame 14 and released on frame 15.
            OVRInput.SetButton(Remote, OVRInput.Button.PrimaryIndexTrigger, i < 15);
            Engine.Frame();
        }
        Assert.Null(ball.transform.parent);
        Assert.False(body.isKinematic);
        // The thrown ball moves forward at 3 m/s and spins at pi/2 rad/s about y.
        Near(new Vector3(0f, 0f, 3f), body.velocity, 0.05f);
        Near(new Vector3(0f, Mathf.PI / 2f, 0f), body.angularVelocity, 0.05f);
        float z = ball.Position.z;
        Engine.Run(0.5f);
        // Half a second at 3 m/s carries it 1.5 m further along z.
        Assert.Equal(z + 1.5f, ball.Position.z, 1);

        // The rock reached the resting can: the can wakes with the rock's velocity.
        Assert.False(can.GetComponent<Rigidbody>().isKinematic);
        Assert.True(can.IsSimulatingPhysics);
        Assert.True(can.Position.z > 2.5f);
        Assert.Empty(errors);
    }

    [Fact]
    public void J14_Animation_MovesAlongAxisAndBackOrPlaysAnimator()
    {
        RPC_Animation drawer = null, lamp = null, broken = null;
        Start(rpc =>
        {
            // With no animator, the drawer moves half a metre along z, from 2 to 2.5, over
            // AnimDuration.
            drawer = Thing<RPC_Interactable>("Drawer", new Vector3(0f, 1.2f, 2f)).gameObject.AddComponent<RPC_Animation>();
            drawer.AnimDuration = 0.5f;
            lamp = Thing<RPC_Interactable>("Lamp", new Vector3(1f, 1.2f, 2f)).gameObject.AddComponent<RPC_Animation>();
            lamp.UseAnimator = true;
            lamp.Animator = lamp.gameObject.AddComponent<Animator>();
            lamp.AnimName = "Glow";
            broken = Thing<RPC_Interactable>("Broken", new Vector3(-1f, 1.2f, 2f)).gameObject.AddComponent<RPC_Animation>();
            broken.UseAnimator = true;
        });
        Aim(new Vector3(0f, -0.1f, 0f), drawer.Position);
        Click();
        for (int i = 0; i < 13; i++)
            Engine.Frame();
        Assert.Equal(2.25f, drawer.Position.z, 2); // half the time, half the way on the ease-in-out curve
        Engine.Run(0.5f);
        Near(new Vector3(0f, 1.2f, 2.5f), drawer.Position, 0.0001f);
        // A second click runs it back to where it started.
        Click();
        Engine.Run(0.6f);
        Near(new Vector3(0f, 1.2f, 2f), drawer.Position, 0.0001f);

        Aim(new Vector3(0f, -0.1f, 0f), lamp.Position);
        Click();
        // With UseAnimator set, a click plays AnimName on the animator.
        Assert.Equal("Glow", lamp.Animator.CurrentState);
        Aim(new Vector3(0f, -0.1f, 0f), broken.Position);
        Click();
        // Broken sets UseAnimator with no Animator, so its click logs this error, the only one in
        // the test.
        Assert.Equal(new[] { "Missing supplied Animator component." }, errors);
    }

    [Fact]
    public void J15_SFX_PlaysInteractionSoundsWithPlaybackBuffer()
    {
        RPC_SFX button = null, quiet = null;
        Start(rpc =>
        {
            rpc.PlaySelectSFX = rpc.PlayUnSelectSFX = true;
            rpc.SelectSFX = Clip("Select", 0.1f);
            rpc.UnSelectSFX = Clip("Unselect", 0.1f);
            rpc.HighlightSFX = Clip("Highlight", 0.1f);
            rpc.UnHighlightSFX = Clip("Unhighlight", 0.1f);
            button = Thing<RPC_Interactable>("Button", new Vector3(0f, 1.2f, 2f)).gameObject.AddComponent<RPC_SFX>();
            quiet = Thing<RPC_Interactable>("Quiet", new Vector3(1f, 1.2f, 2f)).gameObject.AddComponent<RPC_SFX>();
            Scenes.Set(quiet, "OverrideGlobal", true);
            Scenes.Set(quiet, "ignoreInteractions", true);
        });
        // Aiming plays Highlight; the quick click plays only Select.
        Aim(new Vector3(0f, -0.1f, 0f), button.Position);
        Click(); // the release within the playback buffer stays silent
        Engine.Run(0.3f);
        // A press held 0.3 s, past the buffer, plays Select and then Unselect on release.
        Trigger(true);
        Engine.Run(0.3f);
        Trigger(false);
        Engine.Run(0.3f);
        // Looking away plays Unhighlight.
        Aim(new Vector3(0f, -0.1f, 0f), new Vector3(0f, 5f, 2f));
        // Quiet overrides with ignoreInteractions, so aiming at it and clicking play nothing, but
        // ManualPlaySFX still plays, at the given volume.
        Aim(new Vector3(0f, -0.1f, 0f), quiet.Position);
        Click();
        quiet.ManualPlaySFX(Clip("Manual", 0.1f), 0.5f);
        Assert.Equal(new[] { "Highlight", "Select", "Select", "Unselect", "Unhighlight", "Manual" }, AudioSource.Played.Select(p => p.Clip.name));
        Assert.Equal(0.5f, AudioSource.Played.Last().Volume);
    }

    [Fact]
    public void J16_VoiceOver_PlaysClipsInOrderWithDelays()
    {
        RPC_VO guide = null, radio = null;
        Start(rpc =>
        {
            guide = Thing<RPC_Interactable>("Guide", new Vector3(0f, 1.2f, 2f)).gameObject.AddComponent<RPC_VO>();
            guide.VoiceOverToPlay = new List<AudioClip> { Clip("VO1", 1f), Clip("VO2", 2f) };
            guide.InitialDelay = 0.5f;
            guide.DelayBetweenClips = 0.25f;
            guide.PlayOnce = true;
            radio = Thing<RPC_Interactable>("Radio", new Vector3(1f, 1.2f, 2f)).gameObject.AddComponent<RPC_VO>();
            radio.VoiceOverToPlay = new List<AudioClip> { Clip("VO3", 1f) };
            radio.IgnoreInteractions = true;
        });
        Aim(new Vector3(0f, -0.1f, 0f), guide.Position);
        Trigger(true);
        float t0 = Time.time;
        Trigger(false);
        Engine.Run(4f);
        Click(); // played once already
        Aim(new Vector3(0f, -0.1f, 0f), radio.Position);
        Click(); // ignores interactions
        Engine.Run(4f);
        Assert.Equal(new[] { "VO1", "VO2" }, AudioSource.Played.Select(p => p.Clip.name));
        // VO1 starts after the 0.5 s initial delay; VO2 follows VO1's 1 s and the 0.25 s gap, at
        // 1.75 s.
        Assert.Equal(t0 + 0.5f, AudioSource.Played[0].Time, 1);
        Assert.Equal(t0 + 0.5f + 1.25f, AudioSource.Played[1].Time, 1);
        // The clips play through the guide's own AudioSource.
        Assert.Same(guide.GetComponent<AudioSource>(), AudioSource.Played[0].Source);
        // ManualPlayVoiceOver plays even with IgnoreInteractions set.
        radio.ManualPlayVoiceOver();
        Engine.Run(0.1f);
        Assert.Equal("VO3", AudioSource.Played.Last().Clip.name);
    }

    [Fact]
    public void J17_CameraTracking_FacesAndFollowsCameraThroughUpdateManager()
    {
        RPC_CameraTracking sign = null;
        RPCUpdateManager updates = null;
        Start(rpc =>
        {
            updates = rpc.gameObject.AddComponent<RPCUpdateManager>();
            // Faces the camera smoothly, keeps level in y and stays in view 2 m out, 0.5 m right
            // of centre and 0.2 m below it.
            rpc.FaceCamera = rpc.FaceCameraInterpolate = rpc.ConstrainY = rpc.KeepInView = true;
            rpc.DistanceFromCamera = 2f;
            rpc.OffsetFromCenter = new Vector2(0.5f, -0.2f);
            sign = new GameObject("Sign").AddComponent<RPC_CameraTracking>();
            sign.transform.position = new Vector3(3f, 0f, 0f);
        });
        Engine.Run(2f);
        // From the head at (0, 1.6, 0) looking along z: 2 m ahead, 0.5 m right and 0.2 m down,
        // facing back along (-0.5, 0, -2) with no tilt.
        Near(new Vector3(0.5f, 1.4f, 2f), sign.Position);
        Near(new Vector3(-0.5f, 0f, -2f).normalized, sign.transform.forward);

        head.localRotation = Quaternion.Euler(0f, 90f, 0f); // the offset turns with the camera
        Engine.Run(2f);
        // Turned 90 degrees, ahead is +x and right is -z, so the sign moves to (2, 1.4, -0.5).
        Near(new Vector3(2f, 1.4f, -0.5f), sign.Position);
        Near(new Vector3(-2f, 0f, 0.5f).normalized, sign.transform.forward);

        // With the update manager disabled the sign stops following, so its updates run only
        // through RPCUpdateManager.
        updates.enabled = false;
        head.localRotation = Quaternion.identity;
        Engine.Run(1f);
        Near(new Vector3(2f, 1.4f, -0.5f), sign.Position);
    }

    [Fact]
    public void J18_InteractionBridges_RaiseInteractionAndHighlightEvents()
    {
        var log = new List<string>();
        RPC_Interactable lever = null, toggle = null;
        Start(rpc =>
        {
            lever = Thing<RPC_Interactable>("Lever", new Vector3(0f, 1.2f, 2f));
            var advanced = lever.gameObject.AddComponent<RPC_InteractionBridgeAdvanced>();
            advanced.BeginInteractionEvent.AddListener(() => log.Add("begin"));
            advanced.EndInteractionEvent.AddListener(() => log.Add("end"));
            advanced.BeginHighlightEvent.AddListener(() => log.Add("highlight"));
            advanced.EndHighlightEvent.AddListener(() => log.Add("unhighlight"));
            toggle = Thing<RPC_Interactable>("Toggle", new Vector3(1f, 1.2f, 2f));
            var bridge = toggle.gameObject.AddComponent<RPC_InteractionBridge>();
            bridge.BeginInteractionEvent.AddListener(() => log.Add("toggle begin"));
            bridge.EndInteractionEvent.AddListener(() => log.Add("toggle end"));
        });
        Aim(new Vector3(0f, -0.1f, 0f), lever.Position);
        Click();
        Aim(new Vector3(0f, -0.1f, 0f), toggle.Position);
        Click();
        // Every interactable hears every release: one not grabbed ends its interaction too.
        Assert.Equal(new[] { "highlight", "begin", "unhighlight", "end", "highlight", "toggle end", "unhighlight", "toggle begin", "end", "toggle end" }, log);
    }
}
