// J3, J6, J8, J10, J19, J21-J25: the hub as a player uses it, through the host's scenes and typed commands.
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Core.Input;
using Core.RapidPrototype;
using NetworkCollapse;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Drives the host as a player does: its scenes, its commands and what it shows.</summary>
public static class Hub
{
    /// <summary>
    /// Counts the AudioSource.Played entries that Sounds has already handed out. Start sets it back
    /// to zero.
    /// </summary>
    static int heard;

    /// <summary>
    /// Starts the host through Scenes.Start and resets the sound count, so the next Sounds call
    /// reads from the start of the play log.
    /// </summary>
    public static void Start(bool remote = true)
    {
        Scenes.Start(remote);
        heard = 0;
    }

    /// <summary>
    /// The command is split on spaces, so "wait 0.5" reaches Program.Run as ["wait", "0.5"]. Any
    /// non-null return fails the test at the calling line.
    /// </summary>
    public static void Do(string command) { Assert.Null(Program.Run(command.Split(' '))); }

    /// <summary>What the host shows under that name, or null when it is not shown.</summary>
    public static string State(string key) { return Program.State().TryGetValue(key, out string v) ? v : null; }

    /// <summary>The clips played since the last call (as the host reports them: not those of pooled copies).</summary>
    public static string[] Sounds()
    {
        // Skips the entries already reported and keeps those with no source or an active one. It
        // then moves the count to the end of the log, so each play is reported only once.
        string[] names = AudioSource.Played.Skip(heard).Where(p => p.Source == null || p.Source.gameObject.activeInHierarchy).Select(p => p.Clip.name).ToArray();
        heard = AudioSource.Played.Count;
        return names;
    }

    /// <summary>Starts with the intro skipped (the designer's tick on the intro): the game menu shows.</summary>
    public static void ToMenu(bool remote = true)
    {
        Start(remote);
        // One frame is run before IntroManager.Instance is read.
        Engine.Frame();
        IntroManager intro = IntroManager.Instance;
        // The tick is written while the intro is inactive, and the intro is then reactivated, so
        // whatever it does on activation sees skipIntro set.
        intro.gameObject.SetActive(false);
        Scenes.Set(intro, "skipIntro", true);
        intro.gameObject.SetActive(true);
        Do("wait 0.5");
        Assert.Equal("[MainMenu]", State("MainMenu"));
        // Drains the clips played while starting, so a test's first Sounds call sees only its own
        // clips.
        Sounds();
    }
}

/// <summary>
/// Every test first restarts the host, through Hub.ToMenu, Hub.Start or Rig.Load, because the input
/// and host state they use is reached through static members.
/// </summary>
public class HubTests
{
    [Fact]
    public void J6_Pointer_HandFollowsTheRemote_HighlightsTheOptionPointedAt_AndLetsGo()
    {
        Hub.ToMenu();
        VRController hand = HandManager.Instance.RightHand;
        LineRenderer pointer = hand.GetComponent<LineRenderer>();
        Hub.Do("point Stats");
        // The hand's local rotation is expected to equal the remote's exactly.
        Assert.Equal(OVRInput.GetLocalControllerRotation(OVRInput.Controller.RTrackedRemote), hand.transform.localRotation);
        Assert.True(pointer.enabled);
        GameObject stats = Program.Find("Stats");
        Assert.Equal(stats.transform.position.z - 0.025f, pointer.GetPosition(1).z, 2); // drawn to the option's face
        // Pointing at Stats highlights both the option and the remote, plays one Highlight clip
        // and sends one haptic clip.
        Assert.Equal("yes", Hub.State("highlighted: Stats"));
        Assert.Equal("yes", Hub.State("highlighted: Remote"));
        Assert.Equal(new[] { "Highlight" }, Hub.Sounds());
        Assert.Single(OVRHaptics.RightChannel.Sent);

        // Pointing at (0, 10, 3), above the menu, clears both highlights.
        Program.PointAt(new Vector3(0f, 10f, 3f));
        Hub.Do("wait 0.1");
        Assert.Null(Hub.State("highlighted: Stats"));
        Assert.Null(Hub.State("highlighted: Remote"));
        Assert.Equal(2, OVRHaptics.RightChannel.Sent.Count); // the unhighlight pulse
        Assert.Equal(hand.transform.position + hand.transform.forward * 0.2f, pointer.GetPosition(1)); // idle length

        Hub.Do("point Stats");
        // DisableHands switches the pointer off and drops the highlight at once. After
        // EnableHands, a 0.1 s wait is enough for both to come back while the hand still points at
        // Stats.
        HandManager.Instance.DisableHands();
        Assert.Equal("off", Hub.State("pointer"));
        Assert.Null(Hub.State("highlighted: Stats"));
        HandManager.Instance.EnableHands();
        Hub.Do("wait 0.1");
        Assert.Equal("on", Hub.State("pointer"));
        Assert.Equal("yes", Hub.State("highlighted: Stats"));
    }

    [Fact]
    public void J21_Menu_OptionsOpenTheirMenus_BackReturns_BackButtonAsksTheQuitDialogAtTheMain()
    {
        Hub.ToMenu();
        foreach (string option in new[] { "Controls", "Stats", "Options" })
        {
            Hub.Do("point " + option);
            Hub.Do("click trigger");
            Assert.NotNull(Hub.State(option + "Menu"));
            Assert.Null(Hub.State("MainMenu"));
            if (option == "Controls")
                Assert.Equal("[Controls_OculusGo]", Hub.State("ControlsMenu")); // the Go's picture
            Hub.Do("point Back");
            Hub.Do("click trigger");
            Assert.Equal("[MainMenu]", Hub.State("MainMenu"));
        }
        // Credits opens from Options. The back button then steps back one menu at a time: from
        // Credits to Options, then to the main menu.
        Hub.Do("point Options");
        Hub.Do("click trigger");
        Hub.Do("point Credits");
        Hub.Do("click trigger");
        Assert.NotNull(Hub.State("CreditsMenu"));
        Hub.Do("click back");
        Assert.NotNull(Hub.State("OptionsMenu")); // from Credits back to Options
        Hub.Do("click back");
        Assert.Equal("[MainMenu]", Hub.State("MainMenu"));
        // At the main menu there is no menu to go back to, so the back button leaves the main menu
        // shown and a quit dialog request appears.
        Assert.Null(Hub.State("quit dialog requests"));
        Hub.Do("click back");
        Assert.Equal("[MainMenu]", Hub.State("MainMenu"));
        Assert.NotNull(Hub.State("quit dialog requests"));
    }

    [Fact]
    public void J3_ControllerEvents_ButtonsTapTrackingAndActiveController()
    {
        // Only one frame is run after starting, with no skip to the menu, before the handlers are
        // attached.
        Hub.Start();
        Engine.Frame();
        var heard = new List<string>();
        InputManager.PressEvent trigger = down => heard.Add("trigger " + down), touchpad = down => heard.Add("touchpad " + down);
        InputManager.PressEvent a = down => heard.Add("A " + down), b = down => heard.Add("B " + down);
        InputManager.InputEvent any = () => heard.Add("any");
        InputManager.TrackingEvent tracking = on => heard.Add("tracking " + on);
        InputManager.ControllerEvent active = c => heard.Add("active " + c);
        // These events are static on InputManager. The finally block detaches every handler even
        // when an assert fails, so none of them leak into later tests.
        InputManager.TriggerRPress += trigger;
        InputManager.JoystickRPress += touchpad;
        InputManager.APress += a;
        InputManager.BPress += b;
        InputManager.AnyInputMade += any;
        InputManager.MobileControllerTrackingUpdated += tracking;
        InputManager.ActiveControllerChanged += active;
        try
        {
            // With the remote on, trigger and touchpad each give press, any, release. Back gives
            // B's press and release with no any, and tap gives nothing.
            foreach (string button in new[] { "trigger", "touchpad", "back", "tap" })
                Hub.Do("click " + button);
            Assert.Equal(new[] { "trigger True", "any", "trigger False", "touchpad True", "any", "touchpad False", "B True", "B False" }, heard);
            heard.Clear();
            // Turning the remote off switches the active controller to Touchpad and reports
            // tracking lost. Tap then arrives as A and back as B, each with any. Turning it on
            // again switches back and reports tracking.
            Hub.Do("controller off");
            Hub.Do("click tap");
            Hub.Do("click back"); // the headset's own touchpad
            Hub.Do("controller on");
            Assert.Equal(new[] { "active Touchpad", "tracking False", "A True", "any", "A False", "B True", "any", "B False", "active RTrackedRemote", "tracking True" }, heard);
        }
        finally
        {
            InputManager.TriggerRPress -= trigger;
            InputManager.JoystickRPress -= touchpad;
            InputManager.APress -= a;
            InputManager.BPress -= b;
            InputManager.AnyInputMade -= any;
            InputManager.MobileControllerTrackingUpdated -= tracking;
            InputManager.ActiveControllerChanged -= active;
        }
        // The axes are read after a frame. The Trigger_Right and Grip_Left input axes feed the
        // right trigger and left grip values, and the remote's touchpad feeds JoystickRAxis.
        Input.SetAxis("Trigger_Right", 0.75f);
        Input.SetAxis("Grip_Left", 0.25f);
        OVRInput.SetAxis2D(OVRInput.Controller.RTrackedRemote, OVRInput.Axis2D.PrimaryTouchpad, new Vector2(0.5f, -0.3f));
        Engine.Frame();
        InputManager input = InputManager.Instance;
        Assert.Equal(0.75f, input.TriggerRAxis);
        Assert.Equal(0.25f, input.GripLAxis);
        Assert.Equal(new Vector2(0.5f, -0.3f), input.JoystickRAxis);
    }

    [Fact]
    public void J8_Reticle_ShowsWithoutRemote_GazeHighlights_TapOpens_RemoteHidesIt()
    {
        // Started without the remote, the reticle shows from the first frame. ToMenu then starts
        // again with the remote, which hides it.
        Rig.Load(null, false);
        Assert.Equal("shown", Hub.State("Reticle"));
        Assert.Empty(Rig.Errors); // the Boot frame, before the player registers, gazes through Boot's camera
        Hub.ToMenu();
        Assert.Null(Hub.State("Reticle"));
        Hub.Do("controller off");
        Assert.Equal("shown", Hub.State("Reticle"));
        Reticle reticle = Reticle.Instance;
        // The reticle canvas renders in front of the main camera at a distance of 1.5 and is 75 by
        // 75.
        Assert.Equal(RenderMode.ScreenSpaceCamera, reticle.ReticleCanvas.renderMode);
        Assert.Same(Camera.main, reticle.ReticleCanvas.worldCamera);
        Assert.Equal(1.5f, reticle.ReticleCanvas.planeDistance);
        Assert.Equal(new Vector2(75f, 75f), reticle.ReticleRectTransform.sizeDelta);

        // Looking at Stats first and then draining the sounds leaves only the one Highlight clip
        // from moving to Options.
        Hub.Do("look Stats");
        Hub.Sounds();
        Hub.Do("look Options");
        Assert.Equal("yes", Hub.State("highlighted: Options"));
        Assert.Null(Hub.State("highlighted: Stats"));
        Assert.Equal(new[] { "Highlight" }, Hub.Sounds());
        Hub.Do("controller on");
        Hub.Do("controller off");
        Assert.Equal("yes", Hub.State("highlighted: Options")); // gazed again once the reticle is back
        // A tap opens the option under the gaze, replacing the main menu.
        Hub.Do("click tap");
        Assert.NotNull(Hub.State("OptionsMenu"));
        Assert.Null(Hub.State("MainMenu"));
        Hub.Do("look Back");
        Hub.Do("click tap");
        Assert.Null(Hub.State("highlighted: Options")); // the tap's release re-shows the reticle and keeps tracking

        // Turning the remote back on hides the reticle again.
        Hub.Do("controller on");
        Assert.Null(Hub.State("Reticle"));
    }

    [Fact]
    public void J10_Haptics_HighlightGrabAndRelease_SendTheRemappedForce()
    {
        Hub.ToMenu();
        // The last assertion reads this same list and expects it to hold four clips by then.
        List<OVRHapticsClip> sent = OVRHaptics.RightChannel.Sent;
        Hub.Do("point Stats");
        Assert.Equal(new byte[] { 0, 190, 0, 190, 0, 190, 0, 190, 0, 190 }, sent.Single().Samples); // highlight force 75 of 100
        // A press and release on the pointed option grabs and releases it, which adds the three
        // further clips counted below.
        Hub.Do("press trigger");
        Hub.Do("release trigger");
        // Grab (force 75), unhighlight as the option goes (50), release heard by the shown Back option (50).
        Assert.Equal(new[] { 190, 190, 126, 126 }, sent.Select(c => (int)c.Samples.Max()));
    }

    [Fact]
    public void J19_Restart_MenuRestartSkipsTheIntro_HeldButtonsReload_LettingGoEarlyCancels()
    {
        // Restart from the menu reloads the scene with intros skipped, so after 0.5 s the main
        // menu is back and no IntroManager exists.
        Hub.ToMenu();
        int scene = SceneManager.GetActiveScene().handle;
        Hub.Do("point Restart");
        Hub.Do("click trigger");
        Hub.Do("wait 0.5");
        // The old handle is evaluated before the assignment, so the assertion compares old against
        // new, and scene then holds the new handle for later checks.
        Assert.NotEqual(scene, scene = SceneManager.GetActiveScene().handle);
        Assert.True(RestartDemo.Instance.SkipIntros);
        Assert.Equal("[MainMenu]", Hub.State("MainMenu"));
        Assert.Null(IntroManager.Instance);

        Program.PointAt(new Vector3(0f, 10f, 3f)); // away from the menu
        // Trigger and touchpad held together for 2.6 s reload the scene with SkipIntros false, so
        // the intro plays and the menu does not show.
        Hub.Do("press trigger");
        Hub.Do("press touchpad"); // the tethered hold
        Hub.Do("wait 2.6");
        Assert.NotEqual(scene, scene = SceneManager.GetActiveScene().handle);
        Assert.False(RestartDemo.Instance.SkipIntros);
        Assert.NotNull(IntroManager.Instance); // a hard restart plays the intro
        Assert.Null(Hub.State("MainMenu"));
        // The buttons are released so their held state does not carry into the next step.
        Hub.Do("release trigger");
        Hub.Do("release touchpad");

        // With the remote off, a tap held for 1.5 s and let go neither shows the bar nor reloads,
        // even 3 s later, and the reticle stays shown.
        Hub.Do("controller off");
        Hub.Do("press tap");
        Hub.Do("wait 1.5");
        Hub.Do("release tap");
        Hub.Do("wait 3");
        Assert.Null(Hub.State("RestartBar"));
        Assert.Equal("shown", Hub.State("Reticle"));
        Assert.Equal(scene, SceneManager.GetActiveScene().handle);

        // Tap held again: at 2.1 s the reticle is gone and the bar shows at 0%, 1.5 s later the
        // bar is about half full, and by 4.7 s the scene has reloaded, the bar is gone and the
        // reticle is back.
        Hub.Do("press tap");
        Hub.Do("wait 2.1");
        Assert.Null(Hub.State("Reticle"));
        Assert.Equal("filled 0%", Hub.State("RestartBar"));
        Hub.Do("wait 1.5");
        // Splitting on space and percent turns "filled 52%" into ["filled", "52", ""], so index 1
        // holds the number.
        Assert.InRange(int.Parse(Hub.State("RestartBar").Split(' ', '%')[1]), 45, 65);
        Hub.Do("wait 1.1");
        Assert.NotEqual(scene, SceneManager.GetActiveScene().handle);
        Assert.Null(Hub.State("RestartBar"));
        Assert.Equal("shown", Hub.State("Reticle"));
    }

    [Fact]
    public void J22_Options_SoundAndVoiceToggles_MuteAndShowTheFourPictures()
    {
        Hub.ToMenu();
        Hub.Do("point Options");
        Hub.Do("click trigger");
        Assert.Equal("[Options_SoundOn_VoiceOn]", Hub.State("OptionsMenu"));
        // Each click toggles one setting. The four steps visit every picture and end back at both
        // on.
        string[] steps = { "SFXToggle", "VoiceToggle", "SFXToggle", "VoiceToggle" };
        string[] pictures = { "SoundOff_VoiceOn", "SoundOff_VoiceOff", "SoundOn_VoiceOff", "SoundOn_VoiceOn" };
        for (int i = 0; i < steps.Length; i++)
        {
            Hub.Do("point " + steps[i]);
            Hub.Do("click trigger");
            Assert.Equal("[Options_" + pictures[i] + "]", Hub.State("OptionsMenu"));
            // The sound setting sets the listener volume to 1 or 0. The voice setting decides
            // whether a level voice line plays at all, checked after draining the sounds.
            Assert.Equal(pictures[i].StartsWith("SoundOn") ? 1f : 0f, AudioListener.volume);
            Hub.Sounds();
            SoundManager.Instance.PlayLevel01VO(0);
            Assert.Equal(pictures[i].EndsWith("VoiceOn") ? new[] { "VO_Level1_1" } : new string[0], Hub.Sounds());
        }
    }

    [Fact]
    public void J23_Credits_ArrowsPageThroughThePictures_WrappingRound()
    {
        Hub.ToMenu();
        Hub.Do("point Options");
        Hub.Do("click trigger");
        Hub.Do("point Credits");
        Hub.Do("click trigger");
        Assert.Equal("[Credits1]", Hub.State("CreditsMenu"));
        // Forward pages through 2, 3 and 4, then wraps to 1, and BackArrow from 1 wraps to 4.
        foreach (int page in new[] { 2, 3, 4, 1 })
        {
            Hub.Do("point ForwardArrow");
            Hub.Do("click trigger");
            Assert.Equal("[Credits" + page + "]", Hub.State("CreditsMenu"));
        }
        Hub.Do("point BackArrow");
        Hub.Do("click trigger");
        Assert.Equal("[Credits4]", Hub.State("CreditsMenu"));
    }

    [Fact]
    public void J24_Stats_CountsOfAPlayedLevelShow()
    {
        // The seed makes the level's package requests repeatable.
        UnityEngine.Random.InitState(3);
        Hub.ToMenu();
        Hub.Do("point Play");
        Hub.Do("click trigger");
        Program.PointAt(new Vector3(0f, 10f, 3f)); // up at the sky
        // Nobody sorts: the packages fall into the hub until the level fails.
        for (int i = 0; i < 60 && Hub.State("LevelFailText1") == null; i++)
        {
            // Waits and clicks once a second for at most 60 s, stopping as soon as the
            // level-failed text shows.
            Hub.Do("wait 1");
            Hub.Do("click trigger");
        }
        // After the failure, one more click and a 4 s wait return to the menu showing the failed
        // picture.
        Hub.Do("wait 1");
        Hub.Do("click trigger");
        Hub.Do("wait 4");
        Assert.Equal("[MainMenu_LevelFailed]", Hub.State("MainMenu"));
        // The expected total is the sum of the request sizes of the level just played, and 20 is
        // the dropped count the failed run must reach.
        int total = LevelManager.Instance.CurrentLevelPackageRequests.Sum(r => r.RequestSize);
        Hub.Do("point Stats");
        Hub.Do("click trigger");
        Assert.Equal("\"Total Packages: " + total + "\"", Hub.State("Stat1"));
        Assert.Equal("\"Packages Dropped: 20\"", Hub.State("Stat2"));
        Assert.Equal("\"Levels Completed: 0\"", Hub.State("Stat3"));
        Assert.Equal("\"Levels Failed: 1\"", Hub.State("Stat4"));

        Hub.Do("point Back");
        Hub.Do("click trigger");
        Hub.Do("point Play");
        Hub.Do("click trigger");
        Program.PointAt(new Vector3(0f, 10f, 3f));
        Hub.Do("wait 5");
        // The second level's requests are added to the running total, and LevelComplete is called
        // directly to end it as a win.
        total += LevelManager.Instance.CurrentLevelPackageRequests.Sum(r => r.RequestSize);
        LevelManager.Instance.LevelComplete(); // as the last delivery calls it
        for (int i = 0; i < 5; i++)
        {
            Hub.Do("wait 1");
            Hub.Do("click trigger");
        }
        Hub.Do("wait 4");
        Hub.Do("point Stats");
        Hub.Do("click trigger");
        // The total now covers both levels, and the completed count shows one.
        Assert.Equal("\"Total Packages: " + total + "\"", Hub.State("Stat1"));
        Assert.Equal("\"Levels Completed: 1\"", Hub.State("Stat3"));
    }

    [Fact]
    public void J25_PauseButtons_ReturnQuitLevelQuitGame_HoverScales_DisabledIconShowsForAWhile()
    {
        Hub.ToMenu();
        Transform panel = PauseMenu.Instance.transform.Find("PausePanel");
        // Finds a button under the pause panel by name and returns its bridge, whose events the
        // test raises directly.
        RPC_InteractionBridgeAdvanced Bridge(string name) => panel.Find(name).GetComponent<RPC_InteractionBridgeAdvanced>();
        panel.gameObject.SetActive(true); // as if it were opened
        // Hovering scales Return to 1.25, and ending the hover restores 1. Interacting closes the
        // panel and clears PauseMenuActive.
        Bridge("Return").BeginHighlightEvent.Invoke();
        Assert.Equal(1.25f, panel.Find("Return").localScale.x);
        Bridge("Return").EndHighlightEvent.Invoke();
        Assert.Equal(1f, panel.Find("Return").localScale.x);
        Bridge("Return").BeginInteractionEvent.Invoke();
        Assert.False(panel.gameObject.activeSelf);
        Assert.False(PauseMenu.Instance.PauseMenuActive);

        Hub.Do("point Play");
        Hub.Do("click trigger");
        Hub.Do("wait 3");
        Assert.Null(Hub.State("MainMenu"));
        // During a level, QuitLevel returns to the menu within 3 s and clears the request board
        // and the packages in play.
        Bridge("QuitLevel").BeginInteractionEvent.Invoke();
        Hub.Do("wait 3");
        Assert.NotNull(Hub.State("MainMenu"));
        Assert.Null(Hub.State("RequestBoard"));
        Assert.Null(Hub.State("packages in play"));

        // The host reports QuitGame under the application key as quit.
        Bridge("QuitGame").BeginInteractionEvent.Invoke();
        Assert.Equal("quit", Hub.State("application"));

        // The icon is still shown at 1.4 s and gone by 1.6 s.
        PauseMenu.Instance.TogglePauseDisabledIcon(true);
        Assert.Equal("shown", Hub.State("PauseDisabledIcon"));
        Hub.Do("wait 1.4");
        Assert.Equal("shown", Hub.State("PauseDisabledIcon"));
        Hub.Do("wait 0.2");
        Assert.Null(Hub.State("PauseDisabledIcon"));
    }
}
