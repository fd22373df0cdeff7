// Test-side scene builder for the framework jobs: the Core managers, the player rig and the hands set up as the
// host's Boot and Game scenes set them, so a test adds only its own components to the "Game" scene.
using System;
using System.Collections.Generic;
using Core;
using Core.Input;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.XR;

public static class Rig
{
    /// <summary>Errors logged since the last Load (the engine logs a script's exception as an error).</summary>
    public static readonly List<string> Errors = new List<string>();

    static Rig()
    {
        Application.logMessageReceived += (text, stack, type) =>
        {
            if (type == LogType.Error)
                Errors.Add(text);
        };
    }

    /// <summary>Resets the engine, gives the player a Go (its right remote connected and active unless told
    /// otherwise), loads "Boot" (the managers) whose ApplicationManager then loads "Game": the player rig with its
    /// hands, then what game adds. Returns after both scenes have run a frame.</summary>
    public static void Load(Action game, bool remote = true)
    {
        Engine.Reset();
        Errors.Clear();
        Engine.AddScene("Boot", () => Managers());
        Engine.AddScene("Game", () =>
        {
            Hands(Player().transform);
            game?.Invoke();
        });
        OVRPlugin.productName = "Oculus Go";
        OVRInput.SetControllerConnected(OVRInput.Controller.Touchpad, true);
        OVRInput.SetControllerConnected(OVRInput.Controller.RTrackedRemote, remote);
        OVRInput.SetActiveController(remote ? OVRInput.Controller.RTrackedRemote : OVRInput.Controller.Touchpad);
        OVRInput.SetLocalControllerPose(OVRInput.Controller.RTrackedRemote, new Vector3(0.2f, -0.5f, 0.3f), Quaternion.identity);
        SceneManager.LoadScene("Boot");
        Engine.Run(3 * Engine.FrameTime);
    }

    /// <summary>The Boot root kept across loads: ApplicationManager (loading "Game"), PlatformManager, InputManager
    /// (trigger of the right hand grabs), InputTypeManager, HandHaptics and the Reticle with its canvas.</summary>
    public static GameObject Managers()
    {
        var root = new GameObject("Boot");
        var app = root.AddComponent<ApplicationManager>();
        var platform = root.AddComponent<PlatformManager>();
        var input = root.AddComponent<InputManager>();
        var swipes = root.AddComponent<InputTypeManager>();
        root.AddComponent<HandHaptics>();
        var reticle = root.AddComponent<Reticle>();
        Scenes.Set(app, "platformManagerRef", platform);
        Scenes.Set(app, "inputManagerRef", input);
        Scenes.Set(app, "OverrideDefaultScene", true);
        Scenes.Set(app, "DefaultSceneOverride", "Game");
        platform.ApplicationManager = app;
        Scenes.Set(input, "defaultInteractionButton", Buttons.Trigger);
        Scenes.Set(input, "defaultInteractionHand", Handedness.Right);
        input.InteractionLayerMask = Scenes.InteractMask;
        Scenes.Set(swipes, "inputManagerRef", input);

        var canvas = new GameObject("Reticle");
        canvas.transform.SetParent(root.transform, false);
        canvas.AddComponent<RectTransform>();
        reticle.ReticleCanvas = canvas.AddComponent<Canvas>();
        var image = new GameObject("ReticleImage");
        image.transform.SetParent(canvas.transform, false);
        reticle.ReticleRectTransform = image.AddComponent<RectTransform>();
        reticle.ReticleImage = image.AddComponent<Image>();
        return root;
    }

    /// <summary>The player rig: Player with its sound sources, CameraParent/Head (camera tagged MainCamera) and the
    /// clear fade image on the head.</summary>
    public static Core.Player Player()
    {
        var go = new GameObject("Player");
        var player = go.AddComponent<Core.Player>();
        player.SFXAudioSource = Child(go.transform, "SFX").AddComponent<AudioSource>();
        player.VoiceAudioSource = Child(go.transform, "Voice").AddComponent<AudioSource>();
        GameObject head = Child(Child(go.transform, "CameraParent").transform, "Head");
        head.tag = "MainCamera";
        head.AddComponent<Camera>();
        player.FadeImage = Child(head.transform, "Fade").AddComponent<Image>();
        player.FadeImage.color = Color.clear;
        return player;
    }

    /// <summary>The HandManager with its left and right VRController hands (pointer line on the hand; controller
    /// mesh "Remote" with outline and VRControllerHighlight), controller meshes and materials.</summary>
    public static HandManager Hands(Transform parent)
    {
        var hands = Child(parent, "Hands");
        var hm = hands.AddComponent<HandManager>();
        hm.OculusGoControllerMesh = new Mesh { name = "OculusGoController" };
        hm.GearVRControllerMesh = new Mesh { name = "GearVRController" };
        hm.OculusGoControllerMaterials = new List<Material> { Mat("OculusGoController") };
        hm.GearVRControllerMaterials = new List<Material> { Mat("GearVRController") };
        hm.MobilePointerMaterial = hm.TetheredPointerMaterial = Mat("Pointer");
        hm.LeftHand = Hand(hands, "LeftHand", XRNode.LeftHand);
        hm.RightHand = Hand(hands, "RightHand", XRNode.RightHand);
        return hm;
    }

    static VRController Hand(GameObject hands, string name, XRNode node)
    {
        GameObject go = Child(hands.transform, name);
        var hand = go.AddComponent<VRController>();
        go.AddComponent<LineRenderer>();
        Scenes.Set(hand, "hand", node);
        GameObject remote = Child(go.transform, "Remote");
        remote.AddComponent<MeshFilter>();
        remote.AddComponent<MeshRenderer>();
        remote.AddComponent<Outline>();
        remote.AddComponent<VRControllerHighlight>().HighlightMaterial = Mat("ControllerHighlight");
        hand.ControllerMeshTransform = remote.transform;
        hand.CustomPointerPosition = go.transform;
        return hand;
    }

    public static GameObject Child(Transform parent, string name)
    {
        var go = new GameObject(name);
        if (parent != null)
            go.transform.SetParent(parent, false);
        return go;
    }

    public static Material Mat(string name) { return new Material(Shader.Register("Standard")) { name = name }; }

    /// <summary>Holds or lets go a button of a controller (the right remote unless told), then runs one frame.</summary>
    public static void Button(OVRInput.Button button, bool held, OVRInput.Controller controller = OVRInput.Controller.RTrackedRemote)
    {
        OVRInput.SetButton(controller, button, held);
        Engine.Frame();
    }

    /// <summary>Presses and releases a button, a frame each.</summary>
    public static void Click(OVRInput.Button button, OVRInput.Controller controller = OVRInput.Controller.RTrackedRemote)
    {
        Button(button, true, controller);
        Button(button, false, controller);
    }
}
