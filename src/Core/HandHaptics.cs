/*
 * Sends vibration requests for the left, right or both hands to Oculus haptic channels, with a
 * second path for Vive controllers through SteamVR. A zero duration plays one ten-sample clip that
 * preempts whatever that hand's channel was playing. A nonzero duration starts a coroutine that
 * preempts the clip again every frame until the elapsed time exceeds the duration. Each hand has
 * one coroutine slot whose setter stops the previous coroutine, so a new timed request replaces
 * the old one instead of stacking. Vive haptics need device indices, which a scan of tracked
 * devices fills in and repeats on a timer until both hands are found.
 */
using Core.Util;
using System.Collections;
using UnityEngine;
using System.Text;
using Valve.VR;

namespace Core
{
    public class HandHaptics : Singleton<HandHaptics>
    {
        /// <summary>
        /// Per-hand clips built by the SetOculusHaptics methods and preempted onto the matching
        /// channel; the timed coroutines read these fields on every frame, so rebuilding a clip
        /// changes the force of a pulse that is already running.
        /// </summary>
        private OVRHapticsClip ovrHapticsClip_Left;
        private OVRHapticsClip ovrHapticsClip_Right;

        private IEnumerator ie_RightHapticCoroutine;
        /// <summary>
        /// Slot for the right hand's running coroutine; assigning any value, null included, first
        /// stops the coroutine already held, which lets one right-hand pulse at a time run.
        /// </summary>
        private IEnumerator IE_RightHapticCoroutine
        {
            get { return ie_RightHapticCoroutine; }
            set
            {
                if (ie_RightHapticCoroutine == null)
                {
                    ie_RightHapticCoroutine = value;
                }
                else
                {
                    StopCoroutine(ie_RightHapticCoroutine);
                    ie_RightHapticCoroutine = null;
                    ie_RightHapticCoroutine = value;
                }
            }
        }

        private IEnumerator ie_LeftHapticCoroutine;
        /// <summary>
        /// Slot for the left hand's running coroutine; like the right-hand slot, assigning stops
        /// the previous coroutine, so assigning null both stops and clears it.
        /// </summary>
        private IEnumerator IE_LeftHapticCoroutine
        {
            get { return ie_LeftHapticCoroutine; }
            set
            {
                if (ie_LeftHapticCoroutine == null)
                {
                    ie_LeftHapticCoroutine = value;
                }
                else
                {
                    StopCoroutine(ie_LeftHapticCoroutine);
                    ie_LeftHapticCoroutine = null;
                    ie_LeftHapticCoroutine = value;
                }
            }
        }

        /// <summary>
        /// Tracked-device indices of the Vive controllers; -1 means not yet found, and every Vive
        /// call checks for it before pulsing.
        /// </summary>
        private int viveLeft = -1;
        private int viveRight = -1;

        private OVRHaptics.OVRHapticsChannel channel_L = OVRHaptics.LeftChannel;
        private OVRHaptics.OVRHapticsChannel channel_R = OVRHaptics.RightChannel;

        private string controllerStringToCheck = "controller";
        /// <summary>
        /// Method name passed to Invoke for rescans, so renaming SetViveDeviceIDs without changing
        /// this string stops the retries.
        /// </summary>
        private string viveDeviceIdMethodString = "SetViveDeviceIDs";
        /// <summary>
        /// With retries every 0.5 seconds, up to 61 scans run, about 30 seconds in all.
        /// </summary>
        private int maxViveCheckCount = 60;
        private int currViveCheckCount;
        [Tooltip("How long in seconds to check for vive controllers to establish device IDs.")]
        [SerializeField]
        public int TimeToCheckForViveControllers = 30;

        /// <summary>
        /// Builds both clips at force 100, then disables the component so the empty Update is not
        /// called; the public methods still start coroutines on it.
        /// </summary>
        private void OnEnable()
        {
            InitializeOculusHaptics();
            enabled = false;
        }

        /// <summary>
        /// Scans tracked device indices 0 to 15, reading each render model name into a 64-character
        /// buffer, and records any device whose name contains the controller string under the role
        /// OpenVR reports for it.
        /// </summary>
        private void SetViveDeviceIDs()
        {
            currViveCheckCount++;
            // Dynamically assign Vive controller ids.
            ETrackedPropertyError error = 0;

            // A later scan overwrites an index found earlier if another device now reports that
            // role.
            for (uint i = 0; i < 16u; ++i)
            {
                StringBuilder sb = new StringBuilder(64);
                Valve.VR.OpenVR.System.GetStringTrackedDeviceProperty(i, Valve.VR.ETrackedDeviceProperty.Prop_RenderModelName_String, sb, 64u, ref error);

                if (sb.ToString().Contains(controllerStringToCheck))
                {
                    int deviceIndex = (int)i;

                    if (Valve.VR.OpenVR.System.GetControllerRoleForTrackedDeviceIndex(i) == ETrackedControllerRole.LeftHand)
                    {
                        viveLeft = deviceIndex;
                    }
                    else if (Valve.VR.OpenVR.System.GetControllerRoleForTrackedDeviceIndex(i) == ETrackedControllerRole.RightHand)
                    {
                        viveRight = deviceIndex;
                    }
                }
            }

            // Reschedules itself in 0.5 seconds while at least one hand is unresolved and the
            // count is still within the limit; for example, once the count exceeds 60, it stops
            // even if a hand is still -1.
            if (currViveCheckCount <= maxViveCheckCount)
            {
                if (viveLeft == -1 || viveRight == -1)
                {
                    Invoke(viveDeviceIdMethodString, 0.5f);
                    return;
                }
            }

            // Cancels every pending Invoke on this component, not only the rescan.
            CancelInvoke();
        }

        private void InitializeOculusHaptics()
        {
            ovrHapticsClip_Left = new OVRHapticsClip(10);
            ovrHapticsClip_Right = new OVRHapticsClip(10);
            SetOculusHapticsLeft(100);
            SetOculusHapticsRight(100);
        }

        /// <summary>
        /// Fills the ten samples as 0, f, 0, f and so on, where f is the force remapped from 1..100
        /// onto 1..255, so odd indices carry the vibration and even indices are silent.
        /// </summary>
        private void SetOculusHapticsLeft(int force)
        {
            force = GARTEZA_Util.RemapRangeClamped(force, 1, 100, 1, 255);
            var numSamples = 10;
            for (var i = 0; i < numSamples; i++)
                ovrHapticsClip_Left.Samples[i] = (i % 2 == 0) ? (byte)0 : (byte)(force);

            // Rebuilds the clip from its own sample array and length.
            ovrHapticsClip_Left = new OVRHapticsClip(ovrHapticsClip_Left.Samples, ovrHapticsClip_Left.Samples.Length);
        }

        private void SetOculusHapticsRight(int force)
        {
            force = GARTEZA_Util.RemapRangeClamped(force, 1, 100, 1, 255);
            var numSamples = 10;
            for (var i = 0; i < numSamples; i++)
                ovrHapticsClip_Right.Samples[i] = (i % 2 == 0) ? (byte)0 : (byte)(force);

            ovrHapticsClip_Right = new OVRHapticsClip(ovrHapticsClip_Right.Samples, ovrHapticsClip_Right.Samples.Length);
        }

        private void Update()
        {
        }

        /// <summary>
        /// Public entry point; requests go to the Oculus path.
        /// </summary>
        public void PlayHaptic(Handedness hand, int force, float time)
        {
            PlayOculusHaptic(hand, force, time);
        }

        /// <summary>
        /// Stops every coroutine on this component, not only haptic ones, then clears both slots.
        /// </summary>
        public void StopAllHaptics()
        {
            StopAllCoroutines();
            IE_LeftHapticCoroutine = null;
            IE_RightHapticCoroutine = null;
        }

        public void StopAllLeftHaptics()
        {
            if(IE_LeftHapticCoroutine != null)
            {
                StopCoroutine(IE_LeftHapticCoroutine);
                IE_LeftHapticCoroutine = null;
            }
        }

        public void StopAllRightHaptics()
        {
            if (IE_RightHapticCoroutine != null)
            {
                StopCoroutine(IE_RightHapticCoroutine);
                IE_RightHapticCoroutine = null;
            }
        }

        /// <summary>
        /// Remaps force from 1..100 onto 1..3999 before it is cast to ushort as the pulse strength.
        /// A zero duration sends one pulse after stopping that hand's timed pulse; any other
        /// duration starts a per-frame pulse coroutine in that hand's slot.
        /// </summary>
        private void PlayViveHaptic(Handedness hand, int force, float time)
        {
            force = GARTEZA_Util.RemapRangeClamped(force, 1, 100, 1, 3999);

            if (time == 0)
            {
                switch (hand)
                {
                    case Handedness.Left:
                        StopAllLeftHaptics();
                        if (viveLeft != -1)
                        {
                            SteamVR_Controller.Input(viveLeft).TriggerHapticPulse((ushort)force, EVRButtonId.k_EButton_SteamVR_Touchpad);
                        }
                        break;
                    case Handedness.Right:
                        StopAllRightHaptics();
                        if (viveRight != -1)
                        {
                            SteamVR_Controller.Input(viveRight).TriggerHapticPulse((ushort)force, EVRButtonId.k_EButton_SteamVR_Touchpad);
                        }
                        break;
                    case Handedness.Both:
                        StopAllLeftHaptics();
                        if (viveLeft != -1)
                        {
                            SteamVR_Controller.Input(viveLeft).TriggerHapticPulse((ushort)force, EVRButtonId.k_EButton_SteamVR_Touchpad);
                        }
                        StopAllRightHaptics();
                        if (viveRight != -1)
                        {
                            SteamVR_Controller.Input(viveRight).TriggerHapticPulse((ushort)force, EVRButtonId.k_EButton_SteamVR_Touchpad);
                        }
                        break;
                }
            }
            else
            {
                switch (hand)
                {
                    case Handedness.Left:
                        IE_LeftHapticCoroutine = PlayViveLeftHaptic_Long(force, time);
                        StartCoroutine(IE_LeftHapticCoroutine);
                        break;
                    case Handedness.Right:
                        IE_RightHapticCoroutine = PlayViveRightHaptic_Long(force, time);
                        StartCoroutine(IE_RightHapticCoroutine);
                        break;
                    case Handedness.Both:
                        IE_LeftHapticCoroutine = PlayViveLeftHaptic_Long(force, time);
                        StartCoroutine(IE_LeftHapticCoroutine);
                        IE_RightHapticCoroutine = PlayViveRightHaptic_Long(force, time);
                        StartCoroutine(IE_RightHapticCoroutine);
                        break;
                }
            }
        }

        /// <summary>
        /// Adds the frame's delta before pulsing, so at 60 frames per second a time of 0.5 gives
        /// about 30 pulses; a negative time ends before any pulse. The index is checked on each
        /// frame, so a controller found mid-pulse starts vibrating.
        /// </summary>
        private IEnumerator PlayViveLeftHaptic_Long(int force, float time)
        {
            float t = 0;
            while (t <= time)
            {
                t += Time.deltaTime;
                if (viveLeft != -1)
                {
                    SteamVR_Controller.Input(viveLeft).TriggerHapticPulse((ushort)force, EVRButtonId.k_EButton_SteamVR_Touchpad);
                }
                yield return null;
            }
        }

        private IEnumerator PlayViveRightHaptic_Long(int force, float time)
        {
            float t = 0;
            while (t <= time)
            {
                t += Time.deltaTime;
                if (viveRight != -1)
                {
                    SteamVR_Controller.Input(viveRight).TriggerHapticPulse((ushort)force, EVRButtonId.k_EButton_SteamVR_Touchpad);
                }
                yield return null;
            }
        }

        /// <summary>
        /// The exact float test means only a duration of exactly 0 takes the single-clip branch. In
        /// that branch the hand's timed coroutine is stopped first so it cannot preempt the new
        /// clip on the next frame.
        /// </summary>
        private void PlayOculusHaptic(Handedness hand, int force, float time)
        {
            if (time == 0)
            {
                switch (hand)
                {
                    case Handedness.Left:
                        StopAllLeftHaptics();
                        SetOculusHapticsLeft(force);
                        channel_L.Preempt(ovrHapticsClip_Left);
                        break;
                    case Handedness.Right:
                        StopAllRightHaptics();
                        SetOculusHapticsRight(force);
                        channel_R.Preempt(ovrHapticsClip_Right);
                        break;
                    case Handedness.Both:
                        StopAllLeftHaptics();
                        SetOculusHapticsLeft(force);
                        channel_L.Preempt(ovrHapticsClip_Left);
                        StopAllRightHaptics();
                        SetOculusHapticsRight(force);
                        channel_R.Preempt(ovrHapticsClip_Right);
                        break;
                }
            }
            else
            {
                switch (hand)
                {
                    case Handedness.Left:
                        // The clip is rebuilt before the slot assignment stops any earlier
                        // coroutine; the new coroutine picks up the new clip from the field.
                        SetOculusHapticsLeft(force);
                        IE_LeftHapticCoroutine = PlayOculusLeftHaptic_Long(time);
                        StartCoroutine(IE_LeftHapticCoroutine);
                        break;
                    case Handedness.Right:
                        SetOculusHapticsRight(force);
                        IE_RightHapticCoroutine = PlayOculusRightHaptic_Long(time);
                        StartCoroutine(IE_RightHapticCoroutine);
                        break;
                    case Handedness.Both:
                        SetOculusHapticsLeft(force);
                        IE_LeftHapticCoroutine = PlayOculusLeftHaptic_Long(time);
                        StartCoroutine(IE_LeftHapticCoroutine);
                        SetOculusHapticsRight(force);
                        IE_RightHapticCoroutine = PlayOculusRightHaptic_Long(time);
                        StartCoroutine(IE_RightHapticCoroutine);
                        break;
                }
            }
        }

        /// <summary>
        /// Preempts the left clip once per frame while the elapsed time is at most the duration, so
        /// each frame restarts the clip; a negative duration returns without playing.
        /// </summary>
        private IEnumerator PlayOculusLeftHaptic_Long(float time)
        {
            float t = 0;
            while(t <= time)
            {
                t += Time.deltaTime;
                channel_L.Preempt(ovrHapticsClip_Left);
                yield return null;
            }
        }

        /// <summary>
        /// Mirror of the left-hand loop for the right channel and clip.
        /// </summary>
        private IEnumerator PlayOculusRightHaptic_Long(float time)
        {
            float t = 0;
            while (t <= time)
            {
                t += Time.deltaTime;
                channel_R.Preempt(ovrHapticsClip_Right);
                yield return null;
            }
        }
    }
}
