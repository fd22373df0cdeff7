// Stand-in for the tethered runtime's controller access (SteamVR_Controller): no such controller
// is attached here, so a haptic pulse goes nowhere.
using Valve.VR;

public class SteamVR_Controller
{
    public class Device
    {
        public void TriggerHapticPulse(ushort durationMicroSec, EVRButtonId buttonId)
        {
        }
    }

    public static Device Input(int deviceIndex)
    {
        return new Device();
    }
}
