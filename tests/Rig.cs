// Framework scenes for the tests: the host's Boot managers and its player rig with the hands (Scenes.Start), plus
// what a test adds to the "Game" scene; and the remote's buttons pressed a frame at a time.
using System;
using System.Collections.Generic;
using UnityEngine;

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

    /// <summary>Starts the host's Boot scene (its right remote connected and active unless told otherwise) whose
    /// ApplicationManager loads "Game": the player rig with its hands, then what game adds. Returns after both
    /// scenes have run a frame.</summary>
    public static void Load(Action game, bool remote = true)
    {
        Errors.Clear();
        Scenes.Start(remote, null, game);
        Engine.Run(2 * Engine.FrameTime);
    }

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
