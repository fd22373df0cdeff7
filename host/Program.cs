// The host's start: runs the scenes frame by frame and turns typed commands (one per line on standard input) into
// headset and remote input; after each command it prints what changed for the player.
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using NetworkCollapse;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public static class Program
{
    static readonly Vector3 RemoteLocalPosition = new Vector3(0.2f, -0.5f, 0.3f);
    const OVRInput.Controller Remote = OVRInput.Controller.RTrackedRemote;
    static readonly List<string> events = new List<string>();
    static int soundsSeen, hapticsSeen;

    public static int Main()
    {
        // A log line, with where an exception was thrown.
        Application.logMessageReceived += (message, stack, type) =>
            events.Add((type == LogType.Log ? "log: " : type.ToString().ToLower() + ": ") + string.Join(" ",
                message.Split('\n').Select(l => l.Trim()).Where((l, i) => i == 0 || (l.StartsWith("at ") && l.Contains(" in "))).Take(2)));
        Scenes.Start();
        Dictionary<string, string> before = State();
        Console.WriteLine("> (start)");
        foreach (string e in TakeEvents())
            Console.WriteLine("  " + e);
        PrintChanges(new Dictionary<string, string>(), before);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                continue;
            Console.WriteLine("> " + line);
            if (line == "quit")
                break;
            string error = Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            if (error != null)
                Console.WriteLine("  " + error);
            Dictionary<string, string> after = State();
            foreach (string e in TakeEvents())
                Console.WriteLine("  " + e);
            if (line == "show")
                foreach (var pair in after)
                    Console.WriteLine("  " + pair.Key + ": " + pair.Value);
            else
                PrintChanges(before, after);
            before = after;
        }
        return 0;
    }

    /// <summary>Carries out one command; returns an error message, or null.</summary>
    public static string Run(string[] words)
    {
        string arg = string.Join(" ", words.Skip(1));
        switch (words[0])
        {
            case "wait":
                if (!float.TryParse(arg, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float seconds))
                    return "wait needs a number of seconds";
                Engine.Run(seconds);
                return null;
            case "point":
            case "look":
                GameObject target = Find(arg);
                if (target == null)
                    return "nothing called '" + arg + "' is in view";
                if (words[0] == "point")
                    PointAt(AimPoint(target));
                else
                    Camera.main.transform.rotation = Quaternion.LookRotation(AimPoint(target) - Camera.main.transform.position);
                Engine.Run(0.1f);
                return null;
            case "press":
            case "release":
            case "click":
                if (words.Length != 2 || !Button(words[1], words[0] != "release"))
                    return "buttons: trigger, touchpad, back, tap, up, down, left, right";
                Engine.Frame();
                if (words[0] == "click")
                {
                    Button(words[1], false);
                    Engine.Frame();
                }
                return null;
            case "controller":
                if (arg != "on" && arg != "off")
                    return "controller on|off";
                OVRInput.SetControllerConnected(Remote, arg == "on");
                OVRInput.SetActiveController(arg == "on" ? Remote : OVRInput.Controller.Touchpad);
                Engine.Run(0.1f);
                return null;
            case "show":
                return null;
            default:
                return "commands: wait SECONDS, point NAME, look NAME, press|release|click BUTTON, controller on|off, show, quit";
        }
    }

    /// <summary>Holds or lets go of a button: the remote's trigger, touchpad, back and swipes, or the headset's tap.
    /// Without a remote, back and swipes come from the headset's touchpad.</summary>
    static bool Button(string name, bool down)
    {
        bool remote = OVRInput.IsControllerConnected(Remote);
        OVRInput.Controller pad = remote ? Remote : OVRInput.Controller.Touchpad;
        switch (name)
        {
            case "trigger": OVRInput.SetButton(Remote, OVRInput.Button.PrimaryIndexTrigger, down); return true;
            case "touchpad": OVRInput.SetButton(Remote, OVRInput.Button.PrimaryTouchpad, down); return true;
            case "back": OVRInput.SetButton(pad, remote ? OVRInput.Button.Back : OVRInput.Button.Two, down); return true;
            case "tap": Input.SetButton("A_Button", down); return true;
            case "up": OVRInput.SetButton(pad, OVRInput.Button.DpadUp, down); return true;
            case "down": OVRInput.SetButton(pad, OVRInput.Button.DpadDown, down); return true;
            case "left": OVRInput.SetButton(pad, OVRInput.Button.DpadLeft, down); return true;
            case "right": OVRInput.SetButton(pad, OVRInput.Button.DpadRight, down); return true;
        }
        return false;
    }

    /// <summary>Turns the remote so the hand's forward ray goes through the point, allowing for the player rig and
    /// the runtime's recentering.</summary>
    public static void PointAt(Vector3 point)
    {
        Transform rig = HandManager.Instance.RightHand.transform.parent;
        Quaternion wanted = Quaternion.Inverse(rig.rotation) * Quaternion.LookRotation(point - rig.TransformPoint(RemoteLocalPosition));
        OVRInput.SetLocalControllerPose(Remote, RemoteLocalPosition, wanted);
        if (OVRInput.IsControllerConnected(Remote))
        {
            Quaternion recenter = OVRInput.GetLocalControllerRotation(Remote) * Quaternion.Inverse(wanted);
            OVRInput.SetLocalControllerPose(Remote, RemoteLocalPosition, Quaternion.Inverse(recenter) * wanted);
        }
    }

    static Vector3 AimPoint(GameObject g)
    {
        BoxCollider box = g.GetComponent<BoxCollider>();
        return box != null ? g.transform.TransformPoint(box.center) : g.transform.position;
    }

    /// <summary>The shown object called NAME (or "COLOUR NAME" for a conveyor's or package's part), preferring one
    /// that is shown at a size above zero and can be pointed at, then the nearest.</summary>
    public static GameObject Find(string spec)
    {
        string[] words = spec.ToLower().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return null;
        string color = words.Length > 1 && Scenes.Colors.ContainsKey(words[0]) ? words[0] : null;
        string name = string.Join(" ", color == null ? words : words.Skip(1));
        Vector3 eye = Camera.main.transform.position;
        return Object.FindObjectsOfType<GameObject>()
            .Where(g => Bare(g.name).ToLower() == name && (color == null || Label(g).StartsWith(color + " ")))
            .OrderBy(g => g.transform.lossyScale.sqrMagnitude > 0f && g.GetComponent<BoxCollider>() is BoxCollider b && b.enabled
                && !(g.GetComponent<Core.RapidPrototype.RPC_Interactable>() is Behaviour i && !i.enabled) ? 0 : 1)
            .ThenBy(g => (g.transform.position - eye).sqrMagnitude)
            .FirstOrDefault();
    }

    static string Bare(string name) { return name.EndsWith("(Clone)") ? name.Substring(0, name.Length - 7) : name; }

    /// <summary>An object's name as the player tells it apart: parts of a conveyor or package carry its colour.</summary>
    public static string Label(GameObject g)
    {
        ConveyorParent conveyor = g.GetComponentInParent<ConveyorParent>();
        if (conveyor != null)
            return Scenes.ColorName(conveyor.ConveyorColor) + " conveyor " + Bare(g.name);
        Package package = g.GetComponentInParent<Package>();
        if (package != null)
            return Scenes.ColorName(package.PackageColor) + " package" + (g == package.gameObject ? "" : " " + g.name);
        return Bare(g.name);
    }

    /// <summary>What the player sees and hears: shown windows, menus and pictures with their texts, highlights,
    /// the pointer, held packages, fades, music and device state.</summary>
    public static Dictionary<string, string> State()
    {
        var s = new Dictionary<string, string>();
        s["scene"] = SceneManager.GetActiveScene().name;
        foreach (GameObject g in Object.FindObjectsOfType<GameObject>())
        {
            TextMesh text = g.GetComponent<TextMesh>();
            MeshRenderer renderer = g.GetComponent<MeshRenderer>();
            if ((text == null && !Scenes.Watched.Contains(Bare(g.name))) || (renderer != null && !renderer.enabled))
                continue;
            s[Label(g)] = text != null ? "\"" + text.text + "\"" : Describe(renderer);
        }
        GameObject fill = GameObject.Find("RestartFill");
        if (fill != null)
            s["RestartBar"] = "filled " + Mathf.RoundToInt(fill.transform.localScale.x * 100) + "%";
        foreach (Animator a in Object.FindObjectsOfType<Animator>())
            if (!string.IsNullOrEmpty(a.CurrentState))
                s["animation of " + Label(a.gameObject)] = a.CurrentState;
        foreach (Outline o in Object.FindObjectsOfType<Outline>())
            if (o.enabled)
                s["highlighted: " + Label(o.gameObject)] = "yes";
        HandManager hands = HandManager.Instance;
        if (hands != null)
        {
            s["pointer"] = hands.RightHand.GetComponent<LineRenderer>().enabled ? "on" : "off";
            if (hands.RightPointedAtTransform != null)
                s["pointing at"] = Label(hands.RightPointedAtTransform.gameObject);
            if (hands.MultiRightHeld.Count > 0)
                s["held packages"] = string.Join(", ", hands.MultiRightHeld.Select(t => Label(t.gameObject)));
        }
        var packages = Object.FindObjectsOfType<Package>().Where(p => p.transform.position.y > 0f).GroupBy(p => Scenes.ColorName(p.PackageColor)).Select(grp => grp.Count() + " " + grp.Key);
        if (packages.Any())
            s["packages in play"] = string.Join(", ", packages);
        Player player = Player.Instance;
        if (player != null && player.FadeImage.color.a > 0.005f)
            s["screen fade"] = "black " + Mathf.RoundToInt(player.FadeImage.color.a * 100) + "%";
        GameObject music = GameObject.Find("Music");
        if (music != null)
        {
            AudioSource source = music.GetComponent<AudioSource>();
            s["music"] = source.isPlaying ? "playing at volume " + source.volume.ToString("0.0") : "off";
        }
        s["sound volume"] = AudioListener.volume.ToString("0.##");
        if (SoundManager.Instance != null)
            s["voice lines"] = SoundManager.Instance.VoiceOverEnabled ? "on" : "off";
        if (LevelManager.Instance != null)
            s["difficulty"] = LevelManager.Instance.CurrentDifficultyLevel.ToString();
        s["remote"] = OVRInput.IsControllerConnected(Remote) ? "connected" : "off";
        s["display"] = OVRManager.display.displayFrequency + " Hz, foveation " + OVRManager.tiledMultiResLevel;
        if (OVRManager.ConfirmQuitRequests > 0)
            s["quit dialog requests"] = OVRManager.ConfirmQuitRequests.ToString();
        if (Application.QuitRequested)
            s["application"] = "quit";
        return s;
    }

    static string Describe(MeshRenderer renderer)
    {
        Material m = renderer != null ? renderer.sharedMaterial : null;
        if (m == null)
            return "shown";
        Texture picture = m.GetTexture("_MainTex");
        if (picture != null)
            return "[" + picture.name + "]";
        return m.color == default(Color) ? "shown" : Scenes.ColorName(m.color);
    }

    /// <summary>Forgets what an earlier run played (the engine has been reset).</summary>
    public static void ForgetEvents() { events.Clear(); soundsSeen = hapticsSeen = 0; }

    /// <summary>What happened since the last call: log messages, sounds started and haptic pulses.</summary>
    public static List<string> TakeEvents()
    {
        var list = new List<string>(events);
        events.Clear();
        for (; soundsSeen < AudioSource.Played.Count; soundsSeen++)
        {
            AudioPlay play = AudioSource.Played[soundsSeen];
            if (play.Source == null || play.Source.gameObject.activeInHierarchy)
                list.Add("sound: " + play.Clip.name + (play.Source == null ? "" : " [" + Label(play.Source.gameObject) + "]"));
        }
        List<OVRHapticsClip> sent = OVRHaptics.RightChannel.Sent;
        if (sent.Count > hapticsSeen)
            list.Add("haptic: " + (sent.Count - hapticsSeen) + " pulse(s), strength " + sent[sent.Count - 1].Samples.Max());
        hapticsSeen = sent.Count;
        return list;
    }

    static void PrintChanges(Dictionary<string, string> before, Dictionary<string, string> after)
    {
        foreach (var pair in after)
            if (!before.TryGetValue(pair.Key, out string old))
                Console.WriteLine("  + " + pair.Key + ": " + pair.Value);
            else if (old != pair.Value)
                Console.WriteLine("  ~ " + pair.Key + ": " + old + " -> " + pair.Value);
        foreach (var pair in before)
            if (!after.ContainsKey(pair.Key))
                Console.WriteLine("  - " + pair.Key + " (hidden)");
    }
}
