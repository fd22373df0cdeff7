// Stand-in for the headset runtime's manager (OVRManager): the display refresh rate, the fixed
// foveated rendering level and the system quit dialog. Nothing renders here, so these only keep
// what was asked of them for the host and tests to read.
using UnityEngine;

public class OVRManager : MonoBehaviour
{
    public enum TiledMultiResLevel { Off, LMSLow, LMSMedium, LMSHigh }

    public static OVRDisplay display = new OVRDisplay();

    public static TiledMultiResLevel tiledMultiResLevel { get; set; }

    /// <summary>How many times the code asked the system to show its quit dialog.</summary>
    public static int ConfirmQuitRequests { get; set; }

    public static void PlatformUIConfirmQuit()
    {
        ConfirmQuitRequests++;
    }

    // Called by Engine.Reset.
    internal static void ResetState()
    {
        display = new OVRDisplay();
        tiledMultiResLevel = TiledMultiResLevel.Off;
        ConfirmQuitRequests = 0;
    }
}

public class OVRDisplay
{
    public float displayFrequency { get; set; } = 60f;
}
