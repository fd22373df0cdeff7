// Stand-in for the tethered headset runtime's API (Valve.VR / OpenVR): no such headset or
// controller is attached here, so every device index reports no property and no role.
using System.Text;

namespace Valve.VR
{
    public enum ETrackedPropertyError { TrackedProp_Success, TrackedProp_InvalidDevice }

    public enum ETrackedDeviceProperty { Prop_RenderModelName_String }

    public enum ETrackedControllerRole { Invalid, LeftHand, RightHand }

    public enum EVRButtonId { k_EButton_SteamVR_Touchpad }

    public static class OpenVR
    {
        public static readonly CVRSystem System = new CVRSystem();
    }

    public class CVRSystem
    {
        public uint GetStringTrackedDeviceProperty(uint unDeviceIndex, ETrackedDeviceProperty prop, StringBuilder pchValue, uint unBufferSize, ref ETrackedPropertyError pError)
        {
            pError = ETrackedPropertyError.TrackedProp_InvalidDevice;
            return 0;
        }

        public ETrackedControllerRole GetControllerRoleForTrackedDeviceIndex(uint unDeviceIndex)
        {
            return ETrackedControllerRole.Invalid;
        }
    }
}
