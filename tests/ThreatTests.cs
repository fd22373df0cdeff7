// J36-J39: the threats of the higher levels (DOS attacks and the firewall, viruses and the antivirus, the conveyors'
// protections panel), played through the host's scenes with typed commands from a level at a set difficulty.
using System;
using System.Collections.Generic;
using System.Linq;
using NetworkCollapse;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using Object = UnityEngine.Object;

public class ThreatTests
{
    readonly ITestOutputHelper output;
    public ThreatTests(ITestOutputHelper output) { this.output = output; }

    /// <summary>Starts the program with the Game scene's LevelManager set to the difficulty (its inspector value) and
    /// the intro skipped, then presses Play; returns once the level's text window is open.</summary>
    static void StartLevel(int difficulty, int seed)
    {
        Scenes.Start();
        UnityEngine.Random.InitState(seed);
        Engine.AddScene("Game", () =>
        {
            Scenes.BuildGame();
            Scenes.Set(Object.FindObjectOfType<LevelManager>(), "baseDifficultyLevel", difficulty);
            Scenes.Set(Object.FindObjectOfType<IntroManager>(), "skipIntro", true);
        });
        Do("wait 3", "point Play", "click trigger", "wait 3");
    }

    static void Do(params string[] commands)
    {
        foreach (string c in commands)
            Assert.Null(Program.Run(c.Split(' ')));
    }

    [Fact]
    public void Explore()
    {
        for (int seed = 1; seed <= 2; seed++)
        {
            StartLevel(4, seed);
            if (seed == 2) foreach (var kv in Program.State()) output.WriteLine(kv.Key + ": " + kv.Value);
            if (seed == 2) foreach (var kv in Program.TakeEvents()) output.WriteLine(kv);
            Do("click trigger");
            Program.TakeEvents();
            string log = "";
            var dos = new HashSet<Package>();
            int dosTotal = 0, sizzles = 0;
            for (int i = 0; i < 160; i++)
            {
                Do("wait 0.5");
                foreach (Package p in Object.FindObjectsOfType<Package>())
                    if (p.IsDOSAttackPackage && dos.Add(p)) dosTotal++;
                dos.RemoveWhere(p => !p.gameObject.activeInHierarchy);
                foreach (string e in Program.TakeEvents())
                {
                    if (e.StartsWith("sound: Sizzle")) sizzles++;
                    if (e.Contains("VirusAlert") || e.Contains("VO_DOS") || e.Contains("LevelFailed"))
                    {
                        log += $" t={Time.time:0.0} {e} hp={LevelManager.Instance.CurrentHealth} dos={dosTotal}";
                        if (e.Contains("VirusAlert"))
                        {
                            string c = e.Substring(e.IndexOf('[') + 1).Split(' ')[0];
                            Do("point " + c + " FirewallButton", "click trigger");
                        }
                    }
                }
                if (log.Contains("LevelFailed") || log.Contains("Neutralized")) break;
            }
            output.WriteLine($"seed {seed}: {log} sizzles={sizzles}");
        }
    }
}
