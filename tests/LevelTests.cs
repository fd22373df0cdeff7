// J26-J35, J40-J42: a level played through the host: its Boot and Game scenes, typed commands, frames, and what
// the host reports to the player (Program.State).
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Core.RapidPrototype;
using NetworkCollapse;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Tests drive the game through Hub commands, Program.PointAt and direct calls on its managers, and
/// read it back through Hub.State strings, the AudioSource.Played record and scene objects; the
/// static spawn record is only reset in Play, so each test starts with Play or Begin.
/// </summary>
public class LevelTests
{
    /// <summary>Packages seen leaving a spawner (time, colour), noted after every command.</summary>
    static readonly List<(float time, Color colour)> spawns = new List<(float, Color)>();
    /// <summary>
    /// Packages within 0.45 m of any spawner after the previous command; a package is recorded as
    /// spawned only on the command where it first enters this set.
    /// </summary>
    static HashSet<Package> atSpawner = new HashSet<Package>();

    /// <summary>
    /// Spawns are only checked between commands, so a package that arrives at a spawner and leaves
    /// it within one long wait is missed; callers that time spawns wait in 0.1 s steps.
    /// </summary>
    static void Do(params string[] commands)
    {
        foreach (string c in commands)
        {
            Hub.Do(c);
            PackageSpawner[] spawners = Object.FindObjectsOfType<PackageSpawner>();
            var now = new HashSet<Package>(Packages().Where(p => spawners.Any(s => Vector3.Distance(s.transform.position, p.transform.position) < 0.45f)));
            foreach (Package p in now.Except(atSpawner))
                spawns.Add((Time.time, p.PackageColor));
            atSpawner = now;
        }
    }

    static List<string> SoundsSince(float time)
    {
        // Clip names whose recorded play time is at or after time; SoundsSince(0f) gives every
        // clip played so far.
        return AudioSource.Played.Where(p => p.Time >= time).Select(p => p.Clip.name).ToList();
    }

    static Package[] Packages() { return Object.FindObjectsOfType<Package>(); }

    /// <summary>
    /// The colour name used in Hub commands such as "point red Target" and in state keys such as
    /// "Count_red".
    /// </summary>
    static string Colour(Package p) { return Scenes.ColorName(p.PackageColor); }

    static void ClickUntil(Func<bool> done)
    {
        // Half a second and a click per round, checking done first, for at most 60 rounds (30 s of
        // game time); this steps through the text windows, which close on a click.
        for (int i = 0; i < 60 && !done(); i++)
            Do("wait 0.5", "click trigger");
        Assert.True(done());
    }

    /// <summary>Starts the game, clicks through the intro, raises the difficulty as that many finished levels
    /// would, then points at Play and pulls the trigger.</summary>
    static LevelManager Play(int seed, int difficulty = 1)
    {
        // The seed is set after Scenes.Start, so a given seed gives the same level on every run.
        Scenes.Start();
        UnityEngine.Random.InitState(seed);
        spawns.Clear();
        atSpawner.Clear();
        ClickUntil(() => Hub.State("MainMenu") != null);
        // Runs UpdateDifficultyVariables difficulty-1 times: Play(s, 3) raises it twice, to the
        // level where wifi packages come in (J28, J30).
        for (int d = 1; d < difficulty; d++)
            LevelManager.Instance.UpdateDifficultyVariables();
        Do("point Play", "click trigger");
        return LevelManager.Instance;
    }

    /// <summary>Play, then clicks through the level's text windows until the first package comes, the remote
    /// aimed at the floor so that no click grabs one.</summary>
    static LevelManager Begin(int seed, int difficulty = 1)
    {
        LevelManager level = Play(seed, difficulty);
        Program.PointAt(new Vector3(0f, -10f, 1f));
        ClickUntil(() => Packages().Any());
        return level;
    }

    /// <summary>
    /// The right hand's held list; J28 shows a sixth grab refused once five are held.
    /// </summary>
    static bool Held(Package p) { return HandManager.Instance.MultiRightHeld.Contains(p.transform); }

    /// <summary>The package a player would grab next: pickable, not held, on its way, the nearest.</summary>
    static Package Next(Func<Package, bool> which = null)
    {
        Vector3 eye = Camera.main.transform.position;
        // RPC_Pickup is switched off on dropped packages (J31), y above 1 m leaves out those
        // fallen into the hub, and scale above 0.3 leaves out those shrinking into the gun, since
        // spawned ones are 0.4 to 0.9 (J27); the one nearest the camera wins.
        return Packages().Where(p => p.GetComponent<RPC_Pickup>().enabled && !Held(p) && p.transform.position.y > 1f
                && p.transform.localScale.x > 0.3f && (which == null || which(p)))
            .OrderBy(p => (p.transform.position - eye).sqrMagnitude).FirstOrDefault();
    }

    /// <summary>Waits for the next package `which` accepts.</summary>
    static Package WaitForNext(Func<Package, bool> which = null)
    {
        Package p = null;
        // Polls in 0.1 s steps, at most 300 times (30 s), and fails if none turns up.
        for (int i = 0; i < 300 && (p = Next(which)) == null; i++)
            Do("wait 0.1");
        Assert.NotNull(p);
        return p;
    }

    /// <summary>Waits for a package `which` accepts, aims the remote at it and pulls the trigger.</summary>
    static Package Grab(Func<Package, bool> which = null)
    {
        // Grab does not check that the package was taken: J28 uses it for packages that a full or
        // mismatched hand refuses.
        Package p = WaitForNext(which);
        Program.PointAt(p.transform.position);
        Do("wait 0.05", "click trigger", "wait 0.7"); // it shrinks into the gun in 0.55 s
        return p;
    }

    /// <summary>Plays as a player does: grabs each package as it comes, points at the conveyor of its colour and
    /// pulls the trigger.</summary>
    static void Deliver(Func<bool> until)
    {
        // Each round either shoots the first held package at its colour's target, or points at a
        // waiting package by colour and clicks, then waits 0.4 s in four steps so Do records
        // spawns finely, or just waits 0.1 s; after at most 5000 rounds until must hold.
        for (int i = 0; i < 5000 && !until(); i++)
        {
            List<Transform> held = HandManager.Instance.MultiRightHeld;
            if (held.Count > 0)
                Do("point " + Colour(held[0].GetComponent<Package>()) + " Target", "click trigger");
            else if (Next() is Package p)
                Do("point " + Colour(p) + " Package", "click trigger", "wait 0.1", "wait 0.1", "wait 0.1", "wait 0.1");
            else
                Do("wait 0.1");
        }
        Assert.True(until());
    }

    static ConveyorParent Conveyor(string colour)
    {
        // Single fails unless exactly one conveyor has that colour.
        return Object.FindObjectsOfType<ConveyorParent>().Single(c => Scenes.ColorName(c.ConveyorColor) == colour);
    }

    [Fact]
    public void J26_Begin_FadesSetsUpBoardAndConveyorsShowsWindowsThenSpawns()
    {
        LevelManager level = Play(3);
        // 0.3 s after Play the screen is fading to black; 0.5 s later the menu is gone and the
        // level's board and health show.
        Do("wait 0.3");
        Assert.StartsWith("black", Hub.State("screen fade"));
        Do("wait 0.5");
        Assert.Null(Hub.State("MainMenu"));
        // Text states come back wrapped in quotes, so 20 health reads as "20" with the quotes.
        Assert.Equal("\"20\"", Hub.State("Health"));
        Assert.Equal("\"Level 1\"", Hub.State("LevelText"));
        List<PackageRequest> requests = level.CurrentLevelPackageRequests;
        // Level 1 asks for two colours, red and blue, and green is not on the board.
        Assert.Equal(2, requests.Count);
        foreach (PackageRequest r in requests)
            Assert.Equal("\"" + r.RequestSize + "\"", Hub.State("Count_" + Scenes.ColorName(r.PackageColor)));
        Assert.Null(Hub.State("Request_green"));
        foreach (string colour in new[] { "red", "blue" })
        {
            GameObject spot = GameObject.Find("ConveyorSpawn_" + colour);
            // Each colour's conveyor stands at its ConveyorSpawn_ marker, and only two conveyors
            // are out for level 1.
            Assert.Equal(spot.transform.position, Conveyor(colour).transform.position);
            Assert.Equal("[Arrow_" + colour + "]", Hub.State(colour + " conveyor SlideArrow"));
        }
        Assert.Equal(2, Object.FindObjectsOfType<ConveyorParent>().Length);

        // Two seconds on, the fade has cleared and the first text window and its voice line are
        // up.
        Do("wait 2");
        Assert.Null(Hub.State("screen fade"));
        Assert.NotNull(Hub.State("Level1Text1"));
        Assert.Contains("VO_Level1_1", SoundsSince(0f));
        Do("wait 3");
        Assert.Empty(Packages()); // the spawners wait for the windows
        // Clicking through the windows closes them, and only then does the first package appear.
        ClickUntil(() => Packages().Any());
        Assert.Null(Hub.State("Level1Text2"));
    }

    [Fact]
    public void J27_PackageFlow_SpawnsRandomPackagesThatGlideDropAndQuickenForTheLastRequest()
    {
        LevelManager level = Begin(5);
        // Begin stops at the first package, so exactly one exists.
        Package first = Packages().Single();
        Assert.False(first.IsWifiPackage);
        float scale = first.transform.localScale.x;
        Assert.InRange(scale, 0.4f, 0.9f);
        ConveyorParent conveyor = Object.FindObjectsOfType<ConveyorParent>()
            .Single(c => Vector3.Distance(c.PackageSpawner.transform.position, first.transform.position) < 0.5f);
        // A package rides in on a conveyor of a different colour from its own.
        Assert.NotEqual(conveyor.ConveyorColor, first.PackageColor);
        Assert.Equal(first.PackageColor, first.GetComponent<MeshRenderer>().material.color);
        // Exactly one Symbol_ child, named after the package's own colour.
        Assert.Equal(new[] { "Symbol_" + Colour(first) }, first.GetComponentsInChildren<Transform>().Where(t => t.name.StartsWith("Symbol_")).Select(t => t.name));

        // It glides down the in-conveyor, leaves its end and falls into the hub.
        Vector3 end = conveyor.InConveyorBelt.EndPoint.position;
        Do("wait 3");
        // After 3 s it is level with the belt's end, 1 to 3 m short of it, still gliding.
        Assert.Equal(end.y, first.transform.position.y, 2);
        Assert.InRange(Vector3.Distance(first.transform.position, end), 1f, 3f);
        Do("wait 4.5");
        // 4.5 s later it has fallen at least 0.5 m below the belt end, and that drop costs one of
        // the 20 health.
        Assert.True(first.transform.position.y < end.y - 0.5f);
        Assert.Equal(19, level.CurrentHealth);

        // Once only one request is left, its spawner sends packages 0.4 times as far apart (1.5-2 s before).
        spawns.Clear();
        Deliver(() => level.CurrentLevelRemainingPackages.Count(n => n > 0) == 1);
        // Deliver returns as soon as the second-to-last request is filled, so this time marks the
        // switch.
        float quickened = Time.time;
        int open = level.CurrentLevelRemainingPackages.FindIndex(n => n > 0);
        Color last = level.CurrentLevelPackageRequests.Single(r => r.RequestIndex == open).PackageColor;
        Deliver(() => Hub.State("LevelCompleteText1") != null);
        List<float> times = spawns.Where(s => s.colour == last).Select(s => s.time).ToList();
        // Pairs each spawn time after the first with the gap since the one before: times 10, 11.8
        // and 12.5 give (11.8, 1.8) and (12.5, 0.7).
        List<(float at, float gap)> gaps = times.Skip(1).Zip(times, (b, a) => (b, b - a)).ToList();
        // Gaps ending before the switch are the normal 1.5 to 2 s, widened for the 0.1 s steps in
        // which spawns are noted.
        Assert.All(gaps.Where(g => g.at < quickened), g => Assert.InRange(g.gap, 1.4f, 2.2f));
        // Skipping 2 s past the switch leaves out the gap that straddles it; at least two
        // quickened gaps must remain, each 0.5 to 0.9 s around the expected 0.6 to 0.8 s.
        Assert.True(gaps.Count(g => g.at > quickened + 2f) >= 2);
        Assert.All(gaps.Where(g => g.at > quickened + 2f), g => Assert.InRange(g.gap, 0.5f, 0.9f));
    }

    [Fact]
    public void J28_Grab_ShrinksIntoTheGunFillsTheBarAndWarnsWhenFullOrMixed()
    {
        // Seed 2 at difficulty 3 gives a level with wifi packages (J30).
        Begin(2, 3);
        float start = Time.time;
        Package first = Grab(p => p.IsWifiPackage);
        Assert.True(Held(first));
        // Once grabbed, it has shrunk below 0.01 and its colour shows in the gun's preview and in
        // the first slot of the bar.
        Assert.True(first.transform.localScale.x < 0.01f);
        Assert.Contains(SoundsSince(start), s => s.StartsWith("GunSuck"));
        VacuumGun gun = Object.FindObjectOfType<VacuumGun>();
        Assert.Equal(first.PackageColor, gun.GetComponentInChildren<PreviewPackage>().PreviewColor);
        Assert.Equal("[Bar_" + Colour(first) + "]", Hub.State("Slot1"));
        // The bar marks the held type: wifi shown, wired hidden.
        Assert.Equal("shown", Hub.State("WifiSymbol"));
        Assert.Null(Hub.State("WiredSymbol"));
        // Pointed at by colour, a package the player sees is aimed at, not the one shrunk into the gun.
        WaitForNext(p => p.PackageColor == first.PackageColor);
        Do("point " + Colour(first) + " Package");
        Assert.Equal(Colour(first) + " package", Hub.State("pointing at"));

        Package last = null;
        for (int i = 2; i <= 5; i++)
            last = Grab(p => p.IsWifiPackage);
        // Five grabs fill the hand; the sixth is refused with a Hand full label over the package
        // and the Incorrect sound.
        Assert.Equal(5, HandManager.Instance.MultiRightHeld.Count);
        Assert.Equal("[Bar_" + Colour(last) + "]", Hub.State("Slot5"));
        start = Time.time;
        Package sixth = Grab(p => p.IsWifiPackage);
        Assert.False(Held(sixth));
        Assert.Equal("\"Hand full\"", Hub.State(Colour(sixth) + " package HandFull"));
        Assert.Contains("Incorrect", SoundsSince(start));

        start = Time.time;
        // A wired package is refused while the hand holds wifi ones, so held packages must share a
        // type.
        Package wired = Grab(p => !p.IsWifiPackage);
        Assert.False(Held(wired));
        Assert.Equal("\"Type mismatch\"", Hub.State(Colour(wired) + " package TypeMismatch"));
        Assert.Contains("Incorrect", SoundsSince(start));
    }

    [Fact]
    public void J29_Deliver_SendsAPackageDownItsConveyorAndWarnsAtAWrongTarget()
    {
        LevelManager level = Begin(4);
        // No target shows while the hands are empty.
        Assert.Null(Hub.State("red conveyor TargetVisual"));
        Package p = Grab();
        string colour = Colour(p), other = colour == "red" ? "blue" : "red";
        // With a package held, both ordinary targets show as "white 91%", while the wifi target
        // stays hidden for a wired package.
        Assert.Equal("white 91%", Hub.State(colour + " conveyor TargetVisual"));
        Assert.Equal("white 91%", Hub.State(other + " conveyor TargetVisual"));
        Assert.Null(Hub.State(colour + " conveyor WifiTargetVisual"));

        Do("point " + other + " Target");
        // Pointed at, a target takes its conveyor's colour.
        Assert.Equal(other, Hub.State(other + " conveyor TargetVisual"));
        float start = Time.time;
        Do("click trigger");
        // A wrong target keeps the package in the hand and shows the incorrect icon for less than
        // 1.1 s.
        Assert.True(Held(p));
        Assert.Equal("shown", Hub.State(other + " conveyor IncorrectIcon"));
        Assert.Contains("Incorrect", SoundsSince(start));
        Do("wait 1.1");
        Assert.Null(Hub.State(other + " conveyor IncorrectIcon"));

        // The board count and health are noted before delivering, so drops during the wait can be
        // allowed for below.
        int board = int.Parse(Hub.State("Count_" + colour).Trim('"')), health = level.CurrentHealth;
        Do("point " + colour + " Target");
        Assert.Equal(colour, Hub.State(colour + " conveyor TargetVisual"));
        start = Time.time;
        Do("click trigger");
        Assert.Contains(SoundsSince(start), s => s.StartsWith("GunBlow"));
        Assert.Equal("[Bar_empty]", Hub.State("Slot1"));
        Assert.Null(Hub.State(colour + " conveyor TargetVisual")); // empty hands hide the targets
        Assert.Null(Hub.State(other + " conveyor TargetVisual"));
        Do("wait 2");
        Vector3 end = Conveyor(colour).OutConveyorBelt.EndPoint.position; // on its way down the out-conveyor
        // Two seconds after the shot it rides the out-conveyor, at its end's height to one decimal
        // and 1 to 2.9 m short of it.
        Assert.Equal(end.y, p.transform.position.y, 1);
        Assert.InRange(Vector3.Distance(p.transform.position, end), 1f, 2.9f);
        Do("wait 3");
        // Taken by the despawner: the board and the level's count drop for it, and for any package of that colour
        // dropped meanwhile.
        int dropped = health - level.CurrentHealth;
        // For example, a board of 5 and one drop meanwhile make both counts read 3.
        Assert.Equal(board - 1 - dropped, int.Parse(Hub.State("Count_" + colour).Trim('"')));
        Assert.Equal(board - 1 - dropped, level.CurrentLevelRemainingPackages[p.PackageIndex]);
    }

    [Fact]
    public void J30_WifiDelivery_ShootsAHeldWifiPackageThatRisesAndDissolves()
    {
        LevelManager level = Begin(2, 3);
        Package first = Packages().Single();
        Assert.True(first.IsWifiPackage); // the level where wifi comes in starts with the wifi spawner
        string colour = Colour(first);
        int board = int.Parse(Hub.State("Count_" + colour).Trim('"'));
        // Unheld, it flies to the receiver above the hub and costs 1 health there.
        Vector3 receiver = GameObject.Find("WifiReceiver").transform.position;
        float distance = Vector3.Distance(first.transform.position, receiver);
        Do("wait 2");
        Assert.True(Vector3.Distance(first.transform.position, receiver) < distance - 1f);
        while (level.CurrentHealth == 20)
            Do("wait 0.1");
        Assert.True(Vector3.Distance(first.transform.position, receiver) < 1.5f);
        Assert.Equal("\"" + (board - 1) + "\"", Hub.State("Count_" + colour));

        Package p = Grab(q => q.IsWifiPackage);
        // Holding a wifi package shows its colour's wifi target and hides the ordinary one.
        Assert.Equal("white 91%", Hub.State(colour + " conveyor WifiTargetVisual"));
        Assert.Null(Hub.State(colour + " conveyor TargetVisual"));
        Do("point " + colour + " WifiTarget");
        float shot = Time.time;
        Do("click trigger");
        Assert.False(Held(p));
        Assert.Contains(SoundsSince(shot), s => s.StartsWith("GunBlow"));
        // Once shot, it leaves the hand at a scale of 0.4 or more, the low end of package sizes,
        // and rises.
        Assert.True(p.transform.localScale.x >= 0.4f);
        float y = p.transform.position.y;
        Do("wait 0.3");
        Assert.True(p.transform.position.y > y);
        // Waits up to 6 s for the explosion sound, which must come 4 to 5 s after the shot, give
        // or take 0.1 s.
        while (!SoundsSince(shot).Contains("WiFiExplode") && Time.time < shot + 6f)
            Do("wait 0.1");
        Assert.InRange(Time.time - shot, 3.9f, 5.1f);
        PackageDissolveHandler dissolve = Object.FindObjectOfType<PackageDissolveHandler>();
        // The dissolve effect takes the package's colour.
        Assert.Equal(p.PackageColor, dissolve.GetComponent<MeshRenderer>().material.color);
        int dropped = 19 - level.CurrentHealth; // only the wifi spawner has sent packages yet
        // The count falls by two, for the first package and this one, and by one more for each
        // drop since.
        Assert.Equal("\"" + (board - 2 - dropped) + "\"", Hub.State("Count_" + colour));
    }

    [Fact]
    public void J31_Health_DroppedPackagesCostHealthWithLowHealthLinesUntilTheLevelFails()
    {
        LevelManager level = Begin(6);
        Package first = Packages().Single();
        int board = int.Parse(Hub.State("Count_" + Colour(first)).Trim('"'));
        while (level.CurrentHealth == 20)
            Do("wait 0.1");
        // The dropped package turns grey and can no longer be picked up.
        Assert.False(first.GetComponent<RPC_Pickup>().enabled);
        Assert.Equal("grey", Scenes.ColorName(first.GetComponent<MeshRenderer>().material.color));
        Assert.Equal("\"19\"", Hub.State("Health"));
        Assert.Equal("\"" + (board - 1) + "\"", Hub.State("Count_" + Colour(first)));
        // The drop sound played within the last 0.1 s step.
        Assert.Contains("PackageDropped", SoundsSince(Time.time - 0.1f));

        var lowHealth = new List<int>();
        while (level.CurrentHealth > 0)
        {
            // Only clips played during this step are checked, and the health recorded is its value
            // after the step.
            int before = AudioSource.Played.Count;
            Do("wait 0.1");
            if (AudioSource.Played.Skip(before).Any(s => s.Clip.name.StartsWith("VO_LowHealth")))
                lowHealth.Add(level.CurrentHealth);
        }
        // The low-health line plays just twice, when health falls to 7 and to 3.
        Assert.Equal(new[] { 7, 3 }, lowHealth);
        // Shortly after health reaches 0, the fail window opens.
        Do("wait 0.2");
        Assert.NotNull(Hub.State("LevelFailText1"));
    }

    [Fact]
    public void J32_LevelCompleted_ClearsTheLevelAndTheNextOneIsHarder()
    {
        LevelManager level = Begin(7);
        float start = Time.time;
        // Completing a level empties both counts and plays LevelSuccess.
        Deliver(() => Hub.State("LevelCompleteText1") != null);
        Assert.Equal("\"0\"", Hub.State("Count_red"));
        Assert.Equal("\"0\"", Hub.State("Count_blue"));
        Assert.Contains("LevelSuccess", SoundsSince(start));
        // After the completion windows are clicked away and the menu settles, nothing of the level
        // is left: board, health, fade, packages, conveyors and held packages.
        ClickUntil(() => Hub.State("MainMenu") != null);
        Do("wait 1.5");
        Assert.Equal("[MainMenu_LevelCompleted]", Hub.State("MainMenu"));
        Assert.Null(Hub.State("RequestBoard"));
        Assert.Null(Hub.State("Health"));
        Assert.Null(Hub.State("screen fade"));
        Assert.Empty(Packages());
        Assert.Empty(Object.FindObjectsOfType<ConveyorParent>());
        Assert.Empty(HandManager.Instance.MultiRightHeld);
        // Stats counts the completed level, and the difficulty has gone up to 2.
        Do("point Stats", "click trigger");
        Assert.Equal("\"Levels Completed: 1\"", Hub.State("Stat3"));
        Assert.Equal(2, level.CurrentDifficultyLevel);

        // Level 2 adds green, with a third conveyor and its own text windows.
        Do("point Back", "click trigger", "point Play", "click trigger", "wait 3");
        Assert.Equal("\"Level 2\"", Hub.State("LevelText"));
        Assert.NotNull(Hub.State("Count_green"));
        Assert.Equal(3, Object.FindObjectsOfType<ConveyorParent>().Length);
        Assert.NotNull(Hub.State("Level2Text1"));
    }

    [Fact]
    public void J33_LevelFailed_StopsClearsAndCountsTheFailure()
    {
        LevelManager level = Begin(8);
        while (level.CurrentHealth > 0)
            Do("wait 0.2");
        Do("wait 0.2");
        // Health at 0 plays LevelFailed and opens the fail window.
        Assert.Contains("LevelFailed", SoundsSince(Time.time - 0.5f));
        Assert.NotNull(Hub.State("LevelFailText1"));
        // Spawning and the belts stop.
        int spawned = spawns.Count;
        // Packages sitting at belt height, 1.2 m, are the ones on the belts.
        Package[] onBelts = Packages().Where(p => Mathf.Abs(p.transform.position.y - 1.2f) < 0.01f).ToArray();
        Vector3[] where = onBelts.Select(p => p.transform.position).ToArray();
        Do("wait 3");
        // Three seconds on, no package has spawned, none on the belts has moved, and none can be
        // picked up.
        Assert.Equal(spawned, spawns.Count);
        Assert.Equal(where, onBelts.Select(p => p.transform.position));
        Assert.All(onBelts, p => Assert.False(p.GetComponent<RPC_Pickup>().enabled));

        ClickUntil(() => Hub.State("MainMenu") != null);
        Do("wait 1.5");
        Assert.Equal("[MainMenu_LevelFailed]", Hub.State("MainMenu"));
        Assert.Null(Hub.State("RequestBoard"));
        Assert.Empty(Packages());
        Assert.Empty(Object.FindObjectsOfType<ConveyorParent>());
        Do("point Stats", "click trigger");
        Assert.Equal("\"Levels Failed: 1\"", Hub.State("Stat4"));
        // 20 drops, all of the starting health; a failed level leaves the difficulty at 1.
        Assert.Equal("\"Packages Dropped: 20\"", Hub.State("Stat2"));
        Assert.Equal(1, level.CurrentDifficultyLevel);

        // Played again: full health, and level 1's windows are not shown twice.
        Do("point Back", "click trigger", "point Play", "click trigger", "wait 3");
        Assert.Equal("\"20\"", Hub.State("Health"));
        Assert.Null(Hub.State("Level1Text1"));
    }

    [Fact]
    public void J34_QuitLevel_ClearsTheLevelAndReturnsToTheMenu()
    {
        LevelManager level = Begin(9);
        Grab();
        // The search includes inactive children (the true argument), and quitting is raised
        // directly through the button's BeginInteractionEvent, with no pointing or click.
        GameObject quit = Object.FindObjectOfType<PauseMenu>().GetComponentsInChildren<PauseButton>(true).Single(b => b.name == "QuitLevel").gameObject;
        quit.GetComponent<RPC_InteractionBridgeAdvanced>().BeginInteractionEvent.Invoke();
        Do("wait 0.3");
        // Quitting fades the screen, and 1.5 s later the menu is back with the board, held
        // packages and bar cleared and the difficulty unchanged.
        Assert.NotNull(Hub.State("screen fade"));
        Do("wait 1.5");
        Assert.NotNull(Hub.State("MainMenu"));
        Assert.Null(Hub.State("RequestBoard"));
        Assert.Null(Hub.State("held packages"));
        Assert.Equal("[Bar_empty]", Hub.State("Slot1"));
        Assert.Empty(Packages());
        Assert.Empty(Object.FindObjectsOfType<ConveyorParent>());
        Assert.Equal(1, level.CurrentDifficultyLevel);

        // With one health, the first dropped package fails the level.
        Scenes.Set(level, "startingHealth", 1);
        Do("point Play", "click trigger", "wait 3");
        Assert.Equal("\"Level 1\"", Hub.State("LevelText"));
        Assert.Equal(2, Object.FindObjectsOfType<ConveyorParent>().Length);

        // Quit while the fail window is open: the next level still fails when its health runs out.
        void WaitForFailWindow()
        {
            // At most 600 steps of 0.1 s, which is 60 s.
            for (int i = 0; i < 600 && Hub.State("LevelFailText1") == null; i++)
                Do("wait 0.1");
            Assert.NotNull(Hub.State("LevelFailText1"));
        }
        WaitForFailWindow();
        // Quits while the fail window is up, then clicks away any window left over before playing
        // again.
        quit.GetComponent<RPC_InteractionBridgeAdvanced>().BeginInteractionEvent.Invoke();
        Do("wait 2");
        Program.PointAt(new Vector3(0f, -10f, 1f));
        ClickUntil(() => Hub.State("LevelFailText1") == null);
        Do("point Play", "click trigger");
        WaitForFailWindow();
    }

    [Fact]
    public void J35_Difficulty_AddsRequestsWifiAndExtraRequests()
    {
        Play(10);
        LevelManager level = LevelManager.Instance;
        // Request counts for difficulties 1 to 7; at 8 and 9 the count varies with the random
        // extra requests, from 6 to 8.
        int[] counts = { 2, 3, 3, 4, 4, 4, 5 };
        for (int d = 1; d <= 9; d++)
        {
            // Each round prepares the requests for the current difficulty and then raises it,
            // without playing the level.
            level.PreparePackageRequests();
            List<PackageRequest> requests = level.CurrentLevelPackageRequests;
            if (d <= 7)
                Assert.Equal(counts[d - 1], requests.Count);
            else
                Assert.InRange(requests.Count, 6, 8);
            // A wifi request is present exactly from DifficultyToAddWifi on, and the remaining
            // counts add up to the requested sizes.
            Assert.Equal(d >= level.DifficultyToAddWifi, requests.Any(r => r.IsWifiRequest));
            Assert.Equal(requests.Sum(r => r.RequestSize), level.CurrentLevelRemainingPackages.Sum());
            level.UpdateDifficultyVariables();
        }
    }

    [Fact]
    public void J40_Pools_HandOutInactiveCopiesAndEffectsGoBackToThem()
    {
        Begin(11);
        PoolManager pools = PoolManager.Instance;
        ObjectPooler[] all = { pools.PackagePool, pools.ConveyorPool, pools.PreviewPackagePool, pools.PFXDissolvePool,
            pools.PFXWiFiSpawnPool, pools.PFXPackageBurnPool, pools.PFXPackageBlockedPool };
        foreach (ObjectPooler pool in all)
        {
            // Each pool holds amountToPool distinct copies, none of them the prefab itself.
            Assert.Equal(pool.amountToPool, pool.pooledObjects.Distinct().Count());
            Assert.DoesNotContain(pool.objectToPool, pool.pooledObjects);
        }
        // Level 1's two conveyors are out, and GetPooledObject hands out one that is still
        // inactive.
        Assert.Equal(2, pools.ConveyorPool.pooledObjects.Count(g => g.activeSelf));
        Assert.False(pools.ConveyorPool.GetPooledObject().activeSelf);

        // Burn, blocked and spawn effects are placed and coloured, and each goes back to its pool.
        Package p = Packages().Single();
        // Sets off the burn, blocked and wifi spawn effects at once; their placement is checked
        // against the package and the conveyors.
        p.DestroyedByProtections(true, true);
        GameObject burn = pools.PFXPackageBurnPool.pooledObjects.Single(g => g.activeSelf);
        // The burn effect sits 0.35 m above the package.
        Assert.True(Vector3.Distance(p.transform.position + new Vector3(0f, 0.35f, 0f), burn.transform.position) < 1e-4f);
        GameObject blocked = pools.PFXPackageBlockedPool.pooledObjects.Single(g => g.activeSelf);
        Assert.Contains(Object.FindObjectsOfType<ConveyorParent>(), c => Vector3.Distance(c.AntivirusFXSpawnPoint.position, blocked.transform.position) < 1e-4f);
        GameObject spawn = pools.PFXWiFiSpawnPool.pooledObjects.Single(g => g.activeSelf);
        Assert.True(Vector3.Distance(p.transform.position, spawn.transform.position) < 1e-4f);
        Assert.Equal(p.PackageColor, spawn.GetComponent<MeshRenderer>().material.color);
        Do("wait 2.1");
        // Skip(3) leaves only the effect pools: after 2.1 s every effect copy has switched itself
        // off.
        Assert.All(all.Skip(3), pool => Assert.DoesNotContain(pool.pooledObjects, g => g.activeSelf));

        // With every copy out a pool hands out nothing, until one comes back.
        var taken = new List<GameObject>();
        // Takes ten copies in turn, each different, and switches each on so the pool counts it as
        // taken; an eleventh request returns null.
        for (int i = 0; i < 10; i++)
        {
            GameObject g = pools.PFXDissolvePool.GetPooledObject();
            Assert.DoesNotContain(g, taken);
            g.SetActive(true);
            taken.Add(g);
        }
        Assert.Null(pools.PFXDissolvePool.GetPooledObject());
        Do("wait 2.1");
        // Within 2.1 s a taken copy switches off and can be handed out again.
        Assert.NotNull(pools.PFXDissolvePool.GetPooledObject());
    }

    [Fact]
    public void J41_PackageWarning_ScalesWithDistanceAndPackageSize()
    {
        Begin(12);
        // Three seconds in, at least two packages are on their way, at different distances and
        // sizes.
        Do("wait 3");
        Vector3 eye = Camera.main.transform.position;
        var scales = new List<float>();
        foreach (Package p in Packages())
        {
            p.TogglePackageUI(true, false, false);
            Transform ui = p.GetComponentInChildren<PackageUIControl>().transform;
            // 1 at 1.5 m up to 1.75 at 7 m, plus 1 for the smallest package down to 0 for the largest.
            float far = Mathf.Clamp01((Vector3.Distance(ui.position, eye) - 1.5f) / 5.5f);
            float big = Mathf.Clamp01((p.transform.localScale.x - 0.4f) / 0.5f);
            // For example, a warning 4.25 m from the eye on a 0.65 package gives far = 0.5 and big
            // = 0.5, so the scale is 1 + 0.375 + 1 - 0.5 = 1.875.
            Assert.Equal(1f + 0.75f * far + 1f - big, ui.localScale.x, 3);
            scales.Add(ui.localScale.x);
        }
        // At least two distinct scales, so the formula is checked on more than one case.
        Assert.True(scales.Distinct().Count() >= 2);
        Do("wait 1.1");
        // The warning switched on above is gone again 1.1 s later, as no state key ends in
        // HandFull.
        Assert.DoesNotContain(Program.State().Keys, k => k.EndsWith("HandFull"));
    }

    [Fact]
    public void J42_ConveyorAlerts_PlayTheAlertThenTheVoiceLineOncePerLevel()
    {
        LevelManager level = Begin(13);
        ConveyorParent conveyor = Object.FindObjectsOfType<ConveyorParent>().First();
        float start = Time.time;
        // The second alert 2.5 s in plays nothing more, and the ended alert adds only its voice
        // line.
        conveyor.PlayDOSAlert();
        Do("wait 2.5");
        conveyor.PlayDOSAlert();
        conveyor.PlayDOSEndedAlert();
        Do("wait 6");
        List<AudioPlay> alerts = AudioSource.Played.Where(a => a.Source == conveyor.ConveyorAudioSource).ToList();
        Assert.Equal(new[] { "VirusAlert", "VO_DOSDetected", "VO_DOSNeutralized" }, alerts.Select(a => a.Clip.name));
        Assert.InRange(alerts[1].Time - start, 1.75f, 1.85f); // after the 1.5 s alert, 0.25 s apart
        // PlayDOSEndedAlert was called 2.5 s in, so its line comes about 5 s after the call.
        Assert.InRange(alerts[2].Time - start, 7.5f, 7.6f);

        // A new level plays them again.
        level.LevelQuitEarly();
        Do("wait 2", "point Play", "click trigger", "wait 3");
        Assert.True(conveyor.gameObject.activeSelf);
        conveyor.PlayDOSAlert();
        Assert.Equal("VirusAlert", AudioSource.Played.Last(a => a.Source == conveyor.ConveyorAudioSource).Clip.name);
    }
}
