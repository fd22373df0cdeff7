// J1 and J20: the start (Boot loads the scene data.json names) and the intro, through the host's scenes and commands.
using System;
using System.Collections.Generic;
using System.IO;
using Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.XR;
using Xunit;

/// <summary>
/// Each test starts the host's scenes afresh (through Hub or Scenes), advances the engine by frames
/// or seconds, and then checks the active scene, the rig's poses, the logs or the states and sounds
/// the Hub reports.
/// </summary>
public class StartTests
{
    [Fact]
    public void J1_Start_LoadsTheSceneDataJsonNames_AtMobileHeight_With72HzAndFoveation()
    {
        Hub.Start();
        // Boot is still the active scene right after the start, and one frame later Game is, so
        // Boot's manager must load Game during that first frame.
        Assert.Equal("Boot", SceneManager.GetActiveScene().name);
        Engine.Frame();
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        // The camera's parent and the hands both sit 1.6 m up, with positional tracking turned
        // off.
        Assert.Equal(new Vector3(0f, 1.6f, 0f), Camera.main.transform.parent.localPosition);
        Assert.Equal(new Vector3(0f, 1.6f, 0f), HandManager.Instance.transform.localPosition);
        Assert.True(InputTracking.disablePositionalTracking);
        Assert.Equal(72f, OVRManager.display.displayFrequency);
        Assert.Equal(OVRManager.TiledMultiResLevel.LMSHigh, OVRManager.tiledMultiResLevel);
    }

    [Fact]
    public void Start_WithoutDataJson_TriesDefault_OverrideLoadsItsScene_SavedDataLoadsNextStart()
    {
        // A fresh temporary folder holds StreamingAssets but no data.json, so each start below
        // reads only what this test writes.
        string dir = Path.Combine(Path.GetTempPath(), "hubstart" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "StreamingAssets"));
        var logs = new List<string>();
        // The log type is kept as a prefix so the assertions can tell errors ("Error: ...") apart
        // from other messages.
        Application.LogCallback log = (text, stack, type) => logs.Add(type + ": " + text);
        Application.logMessageReceived += log;
        try
        {
            Scenes.Start(setBoot: boot => Application.dataPath = dir);
            Engine.Run(0.1f);
            Assert.Equal("Error: No Save Data Exists.", logs[0]);
            Assert.Contains("Error: Scene 'Default' couldn't be loaded", logs[1]);
            Assert.Equal("Boot", SceneManager.GetActiveScene().name);

            logs.Clear();
            // The second start sets the two override fields on Boot's ApplicationManager, which
            // loads Game without logging anything, even though there is still no saved data.
            Scenes.Start(setBoot: boot =>
            {
                Application.dataPath = dir;
                Scenes.Set(boot.GetComponent<ApplicationManager>(), "OverrideDefaultScene", true);
                Scenes.Set(boot.GetComponent<ApplicationManager>(), "DefaultSceneOverride", "Game");
            });
            Engine.Run(0.1f);
            Assert.Empty(logs);
            Assert.Equal("Game", SceneManager.GetActiveScene().name);

            // SaveGameData writes the scene name to data.json, and the third start, which has no
            // override, reads it back and loads Game.
            GameDataManager.SaveGameData("Game");
            Assert.Equal("{\"SceneToLoadOnPlay\":\"Game\"}", File.ReadAllText(Path.Combine(dir, "StreamingAssets", "data.json")));
            Scenes.Start(setBoot: boot => Application.dataPath = dir);
            Engine.Run(0.1f);
            Assert.Empty(logs);
            Assert.Equal("Game", SceneManager.GetActiveScene().name);
        }
        finally
        {
            // The handler is removed and the folder deleted even when an assertion fails, so later
            // tests don't collect this test's logs.
            Application.logMessageReceived -= log;
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void J20_Intro_LogoThenWindowsOneByOne_EachClosesOnInput_ThenTheMenuShows()
    {
        Hub.Start();
        Hub.Do("wait 2");
        Assert.Equal("white", Hub.State("Logos")); // faded in
        Hub.Do("wait 2.5");
        Assert.Equal("invisible", Hub.State("Logos")); // and out
        // For i = 1 the expected sounds are IntroSting, WindowOpen and VO_Intro1, and for i = 3
        // only VO_Intro3. Only the fourth click also closes the window.
        for (int i = 1; i <= 4; i++)
        {
            Assert.NotNull(Hub.State("Intro" + i));
            Assert.Null(Hub.State("Intro" + (i + 1)));
            Assert.Null(Hub.State("MainMenu"));
            Hub.Do("wait 2");
            Assert.NotNull(Hub.State("Intro" + i)); // waits for input
            Assert.Equal(i == 1 ? new[] { "IntroSting", "WindowOpen", "VO_Intro1" } : new[] { "VO_Intro" + i }, Hub.Sounds());
            Hub.Do("click trigger");
            Assert.Equal(i < 4 ? new[] { "WindowClick" } : new[] { "WindowClick", "WindowClose" }, Hub.Sounds());
            Hub.Do("wait 0.7");
            Assert.Null(Hub.State("Intro" + i));
        }
        // Music starts within 0.5 s of the last window closing, and the menu is up 1 s after that.
        Hub.Do("wait 0.5");
        Assert.Equal(new[] { "Music" }, Hub.Sounds());
        Hub.Do("wait 1");
        Assert.Equal("[MainMenu]", Hub.State("MainMenu"));
        Assert.Equal("ShowGameMenu", Hub.State("animation of GameBoard"));
        Assert.Equal("on", Hub.State("pointer"));
        Assert.Null(NetworkCollapse.IntroManager.Instance); // the intro turns itself off
        // skipIntro (Hub.ToMenu) and a restart with SkipIntros (J19) go straight to the menu.
    }
}
