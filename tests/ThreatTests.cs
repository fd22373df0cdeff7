// J36-J39: the threats of the higher levels (DOS attacks and the firewall, viruses and the antivirus, the conveyors'
// protections panel), played through the host's scenes with typed commands. The Game scene's LevelManager is set to
// the difficulty a player reaches by completing levels (its inspector value baseDifficultyLevel); the test player
// delivers nothing, so it also starts with more health (startingHealth) to see an attack through.
using System;
using System.Collections.Generic;
using System.Linq;
using Core.RapidPrototype;
using NetworkCollapse;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class ThreatTests
{
    static readonly List<string> heard = new List<string>();
    static readonly Dictionary<Package, Color> active = new Dictionary<Package, Color>();
    /// <summary>Packages as they came into play: DOS or not, colour, whether they could be picked up, where.</summary>
    static readonly List<(Package p, bool dos, Color colour, bool pickable, Vector3 at)> arrived = new List<(Package, bool, Color, bool, Vector3)>();

    /// <summary>Starts the program with the Game scene's LevelManager at that difficulty and health (and every
    /// request that many packages, if given) and the intro skipped, points at Play and pulls the trigger; returns
    /// once the level's text window is open.</summary>
    static LevelManager StartLevel(int difficulty, int seed, int health = 20, int requestSize = 0)
    {
        Scenes.Start();
        UnityEngine.Random.InitState(seed);
        Engine.AddScene("Game", () =>
        {
            Scenes.BuildGame();
            LevelManager level = Object.FindObjectOfType<LevelManager>();
            Scenes.Set(level, "baseDifficultyLevel", difficulty);
            Scenes.Set(level, "startingHealth", health);
            if (requestSize > 0)
                foreach (string range in new[] { "smallRequestSizeRange", "mediumRequestSizeRange", "largeRequestSizeRange" })
                    Scenes.Set(level, range, new Vector2(requestSize, requestSize));
            Scenes.Set(Object.FindObjectOfType<IntroManager>(), "skipIntro", true);
        });
        heard.Clear();
        active.Clear();
        arrived.Clear();
        Do("wait 3", "point Play", "click trigger", "wait 3");
        return LevelManager.Instance;
    }

    /// <summary>Runs commands, noting what was heard and the packages that came into play.</summary>
    static void Do(params string[] commands)
    {
        foreach (string c in commands)
        {
            Hub.Do(c);
            heard.AddRange(Program.TakeEvents());
            foreach (Package p in active.Keys.Where(p => !p.gameObject.activeInHierarchy).ToList())
                active.Remove(p);
            // A pooled package handed out again within the command shows as new by its new colour.
            foreach (Package p in Object.FindObjectsOfType<Package>())
                if (!active.TryGetValue(p, out Color was) || was != p.PackageColor)
                {
                    active[p] = p.PackageColor;
                    arrived.Add((p, p.IsDOSAttackPackage, p.PackageColor, p.GetComponent<RPC_Pickup>().enabled, p.transform.position));
                }
        }
    }

    /// <summary>Waits until a sound whose line contains `what` is heard; returns the colour of its conveyor.</summary>
    static string WaitFor(string what, float seconds = 60f)
    {
        for (float t = 0f; t < seconds; t += 0.25f)
        {
            string line = heard.FirstOrDefault(e => e.Contains(what));
            if (line != null)
                return line.Substring(line.IndexOf('[') + 1).Split(' ')[0];
            Do("wait 0.25");
        }
        throw new Xunit.Sdk.XunitException("not heard: " + what);
    }

    /// <summary>Points at the named object until the pointer rests on it (a passing package may be in the way).</summary>
    static void PointAt(string name)
    {
        for (int i = 0; i < 30 && Hub.State("pointing at") != Program.Label(Program.Find(name)); i++)
            Do("point " + name);
        Assert.Equal(Program.Label(Program.Find(name)), Hub.State("pointing at"));
    }

    /// <summary>Aims at a package and pulls the trigger as a player would try to grab it; true if it was held.</summary>
    static bool TryGrab(Package p)
    {
        Program.PointAt(p.transform.position);
        Do("wait 0.05", "click trigger", "wait 0.1");
        return Core.HandManager.Instance.MultiRightHeld.Contains(p.transform);
    }

    [Fact]
    public void J36_DOSAttack_AlertThenUnpickableRandomPackagesThenNeutralized()
    {
        LevelManager level = StartLevel(4, 3, 60);
        Do("click trigger");
        string c = WaitFor("sound: VirusAlert [");
        Assert.Equal(c, WaitFor("sound: VO_DOSDetected [", 3f));
        ConveyorParent conveyor = Object.FindObjectsOfType<ConveyorParent>().Single(x => Scenes.ColorName(x.ConveyorColor) == c);
        int before = arrived.Count;
        Do("wait 2");
        Package sent = active.Keys.First(p => p.IsDOSAttackPackage && p.transform.position.y > 1f);
        Assert.False(TryGrab(sent));
        WaitFor("sound: VO_DOSNeutralized [" + c);
        var dos = arrived.Skip(before).Where(a => a.dos).ToList();
        Assert.InRange(dos.Count, 15, 30);
        Assert.All(dos, a => Assert.DoesNotContain(Scenes.ColorName(a.colour), Scenes.Colors.Keys));
        Assert.All(dos, a => Assert.False(a.pickable));

        // Its spawner sends the requested packages again.
        int after = arrived.Count;
        Func<bool> resumed = () => arrived.Skip(after).Any(a => !a.dos && a.pickable
            && Vector3.Distance(a.at, conveyor.PackageSpawner.transform.position) < 0.5f);
        for (int i = 0; i < 40 && !resumed(); i++)
            Do("wait 0.25");
        Assert.True(resumed());

        // An attack that comes while the level-completed window is still open: its packages that fall cost nothing,
        // and the level completes once.
        level = StartLevel(4, 3, 60, 3);
        Do("click trigger");
        WaitFor("sound: LevelSuccess", 120f);
        int health = level.CurrentHealth, heardBefore = heard.Count;
        Do("wait 40");
        Assert.Contains(heard.Skip(heardBefore), e => e.Contains("VO_DOSNeutralized"));
        Assert.Equal(health, level.CurrentHealth);
        Assert.DoesNotContain(heard.Skip(heardBefore), e => e.Contains("LevelSuccess"));
    }

    [Fact]
    public void J37_Firewall_DeployedOnTheAttackedConveyorBurnsDOSPackagesWithoutHealthCost()
    {
        LevelManager level = StartLevel(4, 3, 60);
        Do("click trigger");
        int requested = level.CurrentLevelRemainingPackages.Sum();
        string c = WaitFor("sound: VirusAlert [");
        PointAt(c + " FirewallButton");
        Do("click trigger");
        Assert.Equal("shown", Hub.State(c + " conveyor Firewall"));
        Assert.Null(Hub.State(c + " conveyor FirewallPreview"));
        int before = arrived.Count, heardBefore = heard.Count;
        WaitFor("sound: Sizzle");
        Vector3 wall = Program.Find(c + " Firewall").transform.position;
        Assert.Contains(Object.FindObjectsOfType<PFXHandler>(), f => f.name.StartsWith("PFX_Burn") && Vector3.Distance(f.transform.position, wall) < 2.5f);
        WaitFor("sound: VO_DOSNeutralized [" + c);
        Do("wait 8"); // the last ones reach the firewall
        int dos = arrived.Skip(before).Count(a => a.dos);
        Assert.InRange(dos, 15, 30);
        Assert.Equal(dos, heard.Skip(heardBefore).Count(e => e.StartsWith("sound: Sizzle")));
        Assert.DoesNotContain(active.Keys, p => p.IsDOSAttackPackage);
        // Health went only for the requested packages that fell (nothing was delivered).
        Assert.Equal(requested - level.CurrentLevelRemainingPackages.Sum(), 60 - level.CurrentHealth);

        // Deployed on another conveyor, it leaves the first.
        string other = Scenes.Colors.Keys.First(k => k != c && Hub.State(k + " conveyor FirewallButton") != null);
        PointAt(other + " FirewallButton");
        Do("click trigger");
        Assert.Equal("shown", Hub.State(other + " conveyor Firewall"));
        Assert.Null(Hub.State(c + " conveyor Firewall"));
    }

    /// <summary>Waits for the pictures the conveyor's scanner shows until `done`, noting each with its time.</summary>
    static List<(float time, string picture)> Scanner(string colour, Func<bool> done, Action each = null)
    {
        var pictures = new List<(float time, string picture)>();
        for (float end = Time.time + 60f; !done() && Time.time < end; )
        {
            Do("wait 0.05");
            string picture = Hub.State(colour + " conveyor Scanner");
            if (pictures.Count == 0 || pictures[pictures.Count - 1].picture != picture)
                pictures.Add((Time.time, picture));
            each?.Invoke();
        }
        Assert.True(done());
        return pictures;
    }

    [Fact]
    public void J38_Antivirus_QuarantinesTheVirusRequestPackageByPackage()
    {
        LevelManager level = StartLevel(5, 2, 60);
        Do("click trigger");
        string c = WaitFor("sound: VO_VirusDetected [");
        Assert.Contains(heard, e => e.StartsWith("sound: VirusAlert [" + c + " "));
        PackageRequest virus = level.CurrentLevelPackageRequests.Single(r => r.IsVirus);
        Assert.False(TryGrab(active.Keys.First(p => p.IsVirus && p.transform.position.y > 1f)));
        PointAt(c + " AntivirusButton");
        Do("click trigger");
        Assert.Equal("shown", Hub.State(c + " conveyor Antivirus"));

        // Each virus leaving the scanner is quarantined: blocked effect and sound, virus picture for 0.75 s (or until
        // the next package comes in), counted as delivered; the last one brings the "quarantined" line.
        int heardBefore = heard.Count;
        bool blockedEffect = false;
        Vector3 fxPoint = Object.FindObjectsOfType<ConveyorParent>().Single(x => Scenes.ColorName(x.ConveyorColor) == c).AntivirusFXSpawnPoint.position;
        var pictures = Scanner(c, () => heard.Any(e => e.StartsWith("sound: VO_VirusQuarantined [" + c + " ")),
            () => blockedEffect |= Object.FindObjectsOfType<PFXHandler>().Any(f => f.name.StartsWith("PFX_Blocked") && f.transform.position == fxPoint));
        pictures.AddRange(Scanner(c, () => Hub.State(c + " conveyor Scanner") == "[Scanner_Idle]"));
        // (A virus that came in while another was still being scanned is not judged, and falls into the hub.)
        int blocked = heard.Skip(heardBefore).Count(e => e.StartsWith("sound: AntivirusBlock"));
        Assert.Equal(virus.RequestSize, blocked + active.Keys.Count(p => p.IsVirus && p.transform.position.y < 0f));
        Assert.InRange(blocked, virus.RequestSize - 1, virus.RequestSize);
        Assert.True(blockedEffect);
        Assert.Equal(0, level.CurrentLevelRemainingPackages[virus.RequestIndex]);
        Assert.Equal("\"0\"", Hub.State("Count_" + Scenes.ColorName(virus.PackageColor)));
        Assert.Equal(blocked, pictures.Count(p => p.picture == "[Scanner_Virus]"));
        Assert.InRange(pictures[pictures.Count - 1].time - pictures[pictures.Count - 2].time, 0.65f, 0.85f);

        // Deployed on another conveyor it leaves this one, and a clean package passing it shows the clean picture.
        string other = Object.FindObjectsOfType<ConveyorParent>().Select(x => Scenes.ColorName(x.ConveyorColor)).First(k => k != c);
        PointAt(other + " AntivirusButton");
        Do("click trigger");
        Assert.Equal("shown", Hub.State(other + " conveyor Antivirus"));
        Assert.Null(Hub.State(c + " conveyor Antivirus"));
        Scanner(other, () => Hub.State(other + " conveyor Scanner") == "[Scanner_Clean]");
    }

    [Fact]
    public void J39_ProtectionsPanel_ButtonsByDifficultyTooltipsPreviewsAndColliderOverWindows()
    {
        StartLevel(3, 1);
        Assert.Null(Hub.State("red conveyor ProtectionsPanel"));
        StartLevel(4, 1);
        Do("click trigger", "wait 1");
        Assert.Equal("shown", Hub.State("red conveyor FirewallButton"));
        Assert.Null(Hub.State("red conveyor AntivirusButton"));

        // While the level's text window is open the panel's collider is up in front of the buttons: pointing at a
        // button hits it, and the click that closes the window deploys nothing. Then it is hidden.
        StartLevel(5, 1);
        Assert.NotNull(Hub.State("Level4Text1"));
        Assert.Equal("shown", Hub.State("red conveyor ProtectionsPanel"));
        Assert.Equal("shown", Hub.State("red conveyor PanelCollider"));
        Do("point red FirewallButton");
        Assert.Equal("red conveyor PanelCollider", Hub.State("pointing at"));
        Do("click trigger", "wait 1");
        Assert.Null(Hub.State("Level4Text1"));
        Assert.Null(Hub.State("red conveyor Firewall"));
        Assert.Null(Hub.State("red conveyor PanelCollider"));

        // Hovering a button shows its tooltip and where the protection would stand; clicking deploys it.
        PointAt("red FirewallButton");
        Assert.Equal("\"Firewall: burns DOS attack packages\"", Hub.State("red conveyor FirewallTooltip"));
        Assert.Equal("shown", Hub.State("red conveyor FirewallPreview"));
        Assert.Null(Hub.State("red conveyor AntivirusTooltip"));
        Program.PointAt(new Vector3(0f, -10f, 1f));
        Do("wait 0.1");
        Assert.Null(Hub.State("red conveyor FirewallTooltip"));
        Assert.Null(Hub.State("red conveyor FirewallPreview"));
        PointAt("red AntivirusButton");
        Assert.Equal("\"Antivirus: quarantines viruses\"", Hub.State("red conveyor AntivirusTooltip"));
        Assert.Equal("shown", Hub.State("red conveyor AntivirusPreview"));
        Do("click trigger");
        Assert.Equal("shown", Hub.State("red conveyor Antivirus"));
        Assert.Null(Hub.State("red conveyor AntivirusPreview"));
        PointAt("red FirewallButton");
        Do("click trigger");
        Assert.Equal("shown", Hub.State("red conveyor Firewall"));
        Assert.Equal("shown", Hub.State("red conveyor Antivirus"));
    }
}
