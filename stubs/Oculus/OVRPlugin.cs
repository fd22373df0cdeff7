// Stand-in for the headset runtime's native plugin (OVRPlugin): the name of the headset, which the
// host sets (e.g. "Oculus Go").
public static class OVRPlugin
{
    public static string productName { get; set; } = "";

    // Called by Engine.Reset.
    internal static void ResetState()
    {
        productName = "";
    }
}
