// J7, J9: overlap and distance grabs of RPC interactables and the controller highlight mesh, with the Rig's managers,
// player and hands, the tracked remote moved and clicked through the OVRInput stand-in.
using System.Collections.Generic;
using Core;
using Core.RapidPrototype;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

public class HandsTests
{
    const OVRInput.Controller Remote = OVRInput.Controller.RTrackedRemote;

    /// <summary>A grabbable cube as a designer sets one up: trigger box, kinematic body, interactable and a bridge
    /// whose events write to the log.</summary>
    static RPC_Interactable Cube(string name, GrabType grabType, Vector3 position, List<string> log)
    {
        var go = new GameObject(name);
        go.transform.position = position;
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = new Vector3(0.2f, 0.2f, 0.2f);
        box.isTrigger = true;
        go.AddComponent<Rigidbody>().isKinematic = true;
        var bridge = go.AddComponent<RPC_InteractionBridge>();
        bridge.BeginInteractionEvent.AddListener(() => log.Add(name + " grabbed"));
        bridge.EndInteractionEvent.AddListener(() => log.Add(name + " released"));
        var interactable = go.AddComponent<RPC_Interactable>();
        interactable.GrabType = grabType;
        return interactable;
    }

    [Fact]
    public void J7_OverlapAndDistanceGrabs_GrabbableInReachThenGrabbedWithTrigger()
    {
        var log = new List<string>();
        RPC_Interactable overlap = null, distance = null, button = null;
        VRController hand = null;
        Transform tip = null;
        Rig.Load(() =>
        {
            // The remote sits 0.5 m below and 0.3 m before the hands (at 1.6 m): overlap cube on it, distance cube 1 m right.
            overlap = Cube("Overlap", GrabType.Overlap, new Vector3(0.2f, 1.1f, 0.3f), log);
            distance = Cube("Distance", GrabType.Distance, new Vector3(1.2f, 1.1f, 0.3f), log);
            hand = HandManager.Instance.RightHand;
            hand.ControllerMeshTransform.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.1f, 0.1f);
            tip = new GameObject("Tip").transform;
            tip.SetParent(hand.transform, false);
            tip.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.1f, 0.1f);
            button = Cube("Button", GrabType.PointAt, new Vector3(3f, 1.1f, 2f), new List<string>());
            button.gameObject.layer = distance.gameObject.layer = Scenes.InteractLayer;
        });
        Engine.Run(0.1f);
        tip.localPosition = new Vector3(0f, 0f, 1f); // another collider of the hand leaves; the mesh stays
        Engine.Run(0.1f);
        Assert.Equal(new[] { overlap }, hand.GrabbableInteractables);
        Assert.True(hand.ControllerMeshTransform.GetComponent<Outline>().enabled);

        // Every interactable hears the trigger; only one in reach is grabbed, and the release ends each one.
        Rig.Click(OVRInput.Button.PrimaryIndexTrigger);
        Assert.Equal(new[] { "Overlap grabbed", "Overlap released", "Distance released" }, log);

        log.Clear();
        OVRInput.SetLocalControllerPose(Remote, new Vector3(1.0f, -0.5f, 0.3f), Quaternion.identity);
        Engine.Run(0.1f);
        Assert.Equal(new[] { distance }, hand.GrabbableInteractables);
        Rig.Click(OVRInput.Button.PrimaryIndexTrigger);
        Assert.Equal(new[] { "Distance grabbed", "Overlap released", "Distance released" }, log);

        log.Clear();
        OVRInput.SetLocalControllerPose(Remote, new Vector3(2.0f, -0.5f, 0.3f), Quaternion.identity);
        Engine.Run(0.1f);
        Assert.Empty(hand.GrabbableInteractables);
        Assert.False(hand.ControllerMeshTransform.GetComponent<Outline>().enabled);
        Rig.Button(OVRInput.Button.PrimaryIndexTrigger, true);
        Assert.Empty(log);

        // The pointer moves from a point-at cube onto one of another grab type: the hand lets the first go.
        OVRInput.SetLocalControllerPose(Remote, new Vector3(3f, -0.5f, 0.3f), Quaternion.identity);
        Engine.Run(0.1f);
        Assert.Equal(new[] { button }, hand.GrabbableInteractables);
        OVRInput.SetLocalControllerPose(Remote, new Vector3(3f, -0.5f, 0.3f), Quaternion.Euler(0f, -90f, 0f));
        Engine.Run(0.1f);
        Assert.Same(distance.transform, HandManager.Instance.RightPointedAtTransform);
        Assert.Empty(hand.GrabbableInteractables);
        Assert.Empty(Rig.Errors);
    }

    [Fact]
    public void J9_ControllerHighlight_BuildsHiddenCopyShownOnRequest()
    {
        Rig.Load(null);
        Transform remote = HandManager.Instance.RightHand.ControllerMeshTransform;
        var highlight = remote.GetComponent<VRControllerHighlight>();
        Transform copy = remote.Find("HandHighlight");
        var renderer = copy.GetComponent<MeshRenderer>();
        Assert.StartsWith("OculusGoController", copy.GetComponent<MeshFilter>().mesh.name);
        Assert.Equal("ControllerHighlight", renderer.sharedMaterial.name);
        Assert.Equal(ShadowCastingMode.Off, renderer.shadowCastingMode);
        Assert.False(renderer.receiveShadows);
        Assert.False(renderer.enabled);
        highlight.ShowHighlight();
        Assert.True(renderer.enabled);
        highlight.HideHighlight();
        Assert.False(renderer.enabled);
        Assert.Empty(Rig.Errors);
    }
}
