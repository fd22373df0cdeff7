// Stand-in for the engine's XR tracking (UnityEngine.XR): the host raises tracking acquired/lost for a node.
using System;

namespace UnityEngine.XR
{
    public enum XRNode { LeftEye, RightEye, CenterEye, Head, LeftHand, RightHand, GameController, TrackingReference, HardwareTracker }

    public struct XRNodeState
    {
        public XRNode nodeType { get; set; }
        public bool tracked { get; set; }
    }

    public static class InputTracking
    {
        public static event Action<XRNodeState> trackingAcquired;
        public static event Action<XRNodeState> trackingLost;
        public static bool disablePositionalTracking;

        internal static void ResetState() { disablePositionalTracking = false; }

        // Host-facing: the headset runtime reports that a node gained or lost tracking.
        public static void SetTracked(XRNode node, bool tracked)
        {
            XRNodeState state = new XRNodeState { nodeType = node, tracked = tracked };
            (tracked ? trackingAcquired : trackingLost)?.Invoke(state);
        }
    }
}
