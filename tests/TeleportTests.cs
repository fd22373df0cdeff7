// J11: teleport with the arc from the remote's hand, a floor zone, two hotspots and a wall, set up as a designer
// does on top of the Rig's managers, player and hands; the touchpad of the tracked remote is the teleport button.
using Core;
using Core.Util;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TeleportTests
{
    const OVRInput.Controller Remote = OVRInput.Controller.RTrackedRemote;
    static TeleportManager manager;
    static TeleportHotspot ahead, left;
    static TeleportZone floor;
    static LineRenderer arc;
    static Transform head;

    static Material Tint(string name, float alpha)
    {
        Material m = Scenes.Mat(name);
        m.SetColor("_TintColor", new Color(1f, 1f, 1f, alpha));
        return m;
    }

    static T Area<T>(string name, Vector3 position, Vector3 size) where T : Component
    {
        var go = new GameObject(name);
        go.transform.position = position;
        go.AddComponent<MeshRenderer>().sharedMaterial = Scenes.Mat(name);
        go.AddComponent<BoxCollider>().size = size;
        return go.AddComponent<T>();
    }

    static Transform Marker(string name)
    {
        var go = new GameObject(name);
        go.AddComponent<MeshRenderer>();
        go.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        go.SetActive(false);
        return go.transform;
    }

    /// <summary>The hands are at 1.6 m, the remote 0.5 m lower and 0.3 m ahead: straight ahead its arc lands about
    /// 4.8 m away, on the hotspot there; a wall stands 3 m to the right, the second hotspot 3 m to the left.</summary>
    static void Load()
    {
        Rig.Load(() =>
        {
            // The areas come first: a zone whose Start runs only after the manager's has hidden it would take its
            // visible material again over the first highlight.
            floor = Area<TeleportZone>("Floor", new Vector3(0f, -0.05f, 0f), new Vector3(20f, 0.1f, 20f));
            ahead = Area<TeleportHotspot>("HotspotAhead", new Vector3(0.2f, 0f, 5f), new Vector3(2f, 0.2f, 2f));
            left = Area<TeleportHotspot>("HotspotLeft", new Vector3(-3f, 0f, 0f), new Vector3(1f, 0.2f, 1f));
            manager = new GameObject("TeleportManager").AddComponent<TeleportManager>();
            var teleportArc = new GameObject("TeleportArc").AddComponent<TeleportArc>();
            arc = teleportArc.GetComponent<LineRenderer>();
            arc.sharedMaterial = Scenes.Mat("Arc");
            Scenes.Set(manager, "teleportArc", teleportArc);
            Scenes.Set(manager, "TeleportHandedness", Handedness.Right);
            Scenes.Set(manager, "MobileTeleportButton", Buttons.Touchpad);
            manager.ArcValidColor = Color.green;
            manager.ArcInvalidColor = Color.red;
            manager.ZoneMobileVisibleMaterial = Tint("ZoneVisible", 0.4f);
            manager.ZoneMobileHighlightedMaterial = Tint("ZoneHighlighted", 1f);
            manager.HotspotMobileVisibleMaterial = Tint("HotspotVisible", 0.5f);
            manager.HotspotMobileHighlightedMaterial = Tint("HotspotHighlighted", 1f);
            manager.HotspotMobileInvalidMaterial = Scenes.Mat("Invalid");
            manager.DestinationMarker = Marker("DestinationMarker");
            manager.InvalidMarker = Marker("InvalidMarker");
            var wall = new GameObject("Wall");
            wall.transform.position = new Vector3(3f, 1f, 0f);
            wall.AddComponent<BoxCollider>().size = new Vector3(0.2f, 2f, 4f);
            head = Camera.main.transform;
            head.localPosition = new Vector3(0.3f, 0f, -0.2f); // the head stands off the rig's centre
        });
    }

    static void AssertCameraOver(Vector3 point)
    {
        Assert.Equal(point.x, head.position.x, 3);
        Assert.Equal(point.z, head.position.z, 3);
    }

    [Fact]
    public void J11_Teleport_AimAtHotspotFadesAndMovesPlayer_ManualReticleAndDisable()
    {
        Load();
        Image fade = Player.Instance.FadeImage;
        Assert.False(floor.gameObject.activeSelf); // zones show only while aiming on mobile
        Assert.True(ahead.gameObject.activeSelf);

        Rig.Button(OVRInput.Button.PrimaryTouchpad, true);
        Engine.Run(0.1f);
        Assert.True(arc.enabled);
        Assert.True(floor.gameObject.activeSelf);
        Assert.Same(manager.HotspotMobileHighlightedMaterial, ahead.GetComponent<MeshRenderer>().sharedMaterial);
        Assert.False(manager.DestinationMarker.gameObject.activeSelf); // never on a hotspot
        Assert.False(manager.InvalidMarker.gameObject.activeSelf);

        Rig.Button(OVRInput.Button.PrimaryTouchpad, false);
        Assert.False(arc.enabled);
        Assert.False(floor.gameObject.activeSelf);
        Engine.Run(0.15f);
        Assert.Equal(Color.black, fade.color);
        AssertCameraOver(ahead.transform.position);
        Engine.Run(0.4f);
        Assert.Equal(Color.clear, fade.color);
        Assert.Same(manager.HotspotMobileVisibleMaterial, ahead.GetComponent<MeshRenderer>().sharedMaterial);
        Assert.False(ahead.gameObject.activeSelf); // hotspots within 1 m of the feet hide
        Assert.True(left.gameObject.activeSelf);

        var target = new GameObject("Target").transform;
        target.position = new Vector3(-3f, 0f, 0.8f);
        manager.ManualTeleport(target);
        Engine.Run(0.6f);
        AssertCameraOver(target.position);
        Assert.True(ahead.gameObject.activeSelf);
        Assert.False(left.gameObject.activeSelf);

        manager.ReticleHotspotTeleport(ahead);
        Engine.Run(0.6f);
        AssertCameraOver(ahead.transform.position);

        manager.DisableTeleport();
        Rig.Button(OVRInput.Button.PrimaryTouchpad, true);
        Assert.False(arc.enabled);
        Assert.False(manager.TeleportActive);
        Rig.Button(OVRInput.Button.PrimaryTouchpad, false);
        manager.EnableTeleport();
        Rig.Button(OVRInput.Button.PrimaryTouchpad, true);
        Assert.True(arc.enabled);
        Assert.Empty(Rig.Errors);
    }

    [Fact]
    public void Teleport_InvalidMarkerFacesSurfaceAndScales_ZoneSendsToHitPoint()
    {
        Load();
        OVRInput.SetLocalControllerPose(Remote, new Vector3(0.2f, -0.5f, 0.3f), Quaternion.Euler(0f, 90f, 0f)); // at the wall
        Rig.Button(OVRInput.Button.PrimaryTouchpad, true);
        Engine.Run(0.5f);
        Transform invalid = manager.InvalidMarker;
        Assert.True(invalid.gameObject.activeSelf);
        Assert.False(manager.DestinationMarker.gameObject.activeSelf);
        Assert.Equal(Color.red, arc.material.color);
        Assert.Equal(2.9f, invalid.position.x, 3);
        Assert.True(Vector3.Angle(invalid.up, Vector3.left) < 1f);
        float distance = Vector3.Distance(invalid.position, head.position);
        Assert.Equal(GARTEZA_Util.RemapRangeClamped(distance, 0.4f, 10f, 0.35f, 0.75f), invalid.localScale.x, 4);

        OVRInput.SetLocalControllerPose(Remote, new Vector3(0.2f, -0.5f, 0.3f), Quaternion.Euler(0f, 180f, 0f)); // at the floor
        Engine.Frame();
        Transform marker = manager.DestinationMarker;
        Assert.True(marker.gameObject.activeSelf);
        Assert.False(invalid.gameObject.activeSelf);
        Assert.Equal(Color.green, arc.material.color);
        Assert.Same(manager.ZoneMobileHighlightedMaterial, floor.GetComponent<MeshRenderer>().sharedMaterial);
        Assert.Equal(0f, marker.position.y, 3);
        Vector3 hit = marker.position;
        Rig.Button(OVRInput.Button.PrimaryTouchpad, false);
        Engine.Run(0.6f);
        AssertCameraOver(hit);
        Assert.Empty(Rig.Errors);
    }
}
