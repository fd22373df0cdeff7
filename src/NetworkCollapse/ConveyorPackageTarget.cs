/*
 * Drives one conveyor's placement target in the VR grab flow. Grab and release events from
 * HandManager switch its collider and visual on and off, and wifi targets only respond to wifi
 * packages. Pointing at the target tints it with the conveyor colour. A click raises
 * TargetClickedOn with the first held package of that colour, or else shows an incorrect icon for
 * one second. Handlers are subscribed in OnEnable and removed in OnDisable, and a level ending
 * hides the target.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Core;

namespace NetworkCollapse
{
    public class ConveyorPackageTarget : MonoBehaviour
    {
        /// <summary>
        /// Receives this target's transform and the held package chosen to go to it.
        /// </summary>
        public delegate void TargetClickedEvent(Transform target, Transform firstPackageResult);
        /// <summary>
        /// Starting from an empty delegate lets the event be raised with no subscribers and no null
        /// check.
        /// </summary>
        public static event TargetClickedEvent TargetClickedOn = delegate { };

        [SerializeField]
        private Color unselectedColor = new Color(0.855f, 0.855f, 0.855f, 0.91f);

        [SerializeField]
        ConveyorParent conveyorParent;

        [SerializeField]
        List<Renderer> renderers = new List<Renderer>();

        /// <summary>
        /// Order matters: SetSymbol maps entries 0–1 to small, 2–3 to medium and 4 to large request
        /// colours, so all five must be set.
        /// </summary>
        [SerializeField]
        GameObject[] symbols = new GameObject[5];

        [SerializeField]
        GameObject targetVisual, incorrectIcon;

        [SerializeField]
        Collider targetCollider;

        /// <summary>
        /// When true, the target only wakes for a hand holding wifi packages; when false, only for
        /// a hand holding other packages.
        /// </summary>
        [SerializeField]
        bool isWifiPlacement;

        /// <summary>
        /// Copied from conveyorParent on enable; without a parent it is never set.
        /// </summary>
        Color conveyorColor;

        HandManager handManager;
        HandHaptics handHaptics;
        SoundManager soundManager;
        LevelManager levelManager;

        private IEnumerator ie_iconCoroutine;
        /// <summary>
        /// Assigning a new timer stops the running one, so repeated wrong clicks restart the full
        /// one-second display and an older timer can't hide the icon early.
        /// </summary>
        private IEnumerator IE_IconCoroutine
        {
            get { return ie_iconCoroutine; }
            set
            {
                if (ie_iconCoroutine == null) { ie_iconCoroutine = value; }
                else
                {
                    StopCoroutine(ie_iconCoroutine);
                    ie_iconCoroutine = null;
                    ie_iconCoroutine = value;
                }
            }
        }

        private void OnEnable()
        {
            // Singletons are looked up only on the first enable and reused afterwards.
            if (handManager == null) { handManager = HandManager.Instance; }
            if (handHaptics == null) { handHaptics = HandHaptics.Instance; }
            if (soundManager == null) { soundManager = SoundManager.Instance; }
            if (levelManager == null) { levelManager = LevelManager.Instance; }

            ToggleVisual(false);
            ToggleUnselectedVisual();
            ToggleIncorrectIcon(false);
            ToggleTargetCollider(false);
            if (conveyorParent != null)
            {
                conveyorColor = conveyorParent.ConveyorColor;
                // Runs after levelManager and conveyorColor are set, since it compares against
                // both.
                SetSymbol(false);
            }

            // These are static events, so the matching removals in OnDisable stop a disabled
            // target from reacting.
            HandManager.ObjectMultiGrabbed += HandManager_ObjectMultiGrabbed;
            HandManager.ObjectMultiReleased += HandManager_ObjectMultiReleased;

            LevelManager.LevelCompletedOrFailed += ClearTargets;
        }

        private void OnDisable()
        {
            HandManager.ObjectMultiGrabbed -= HandManager_ObjectMultiGrabbed;
            HandManager.ObjectMultiReleased -= HandManager_ObjectMultiReleased;

            LevelManager.LevelCompletedOrFailed -= ClearTargets;
        }

        private void HandManager_ObjectMultiGrabbed(Handedness hand, Transform objectTransform)
        {
            // Only the grabbing hand's package kind is checked: if the right hand picks up wifi
            // packages, wifi targets activate and normal ones keep their current state.
            if (handManager.LeftIsHolding || handManager.RightIsHolding)
            {
                switch (hand)
                {
                    case Handedness.Left:
                        //enable wifi placement
                        if (handManager.LeftIsHoldingWifiPackages)
                        {
                            if (isWifiPlacement)
                            {
                                ToggleTargetCollider(true);
                                ToggleVisual(true);
                                ToggleUnselectedVisual();
                            }
                        }
                        //enable normal placement
                        else
                        {
                            if (!isWifiPlacement)
                            {
                                ToggleTargetCollider(true);
                                ToggleVisual(true);
                                ToggleUnselectedVisual();
                            }
                        }
                        break;
                    case Handedness.Right:
                        //enable wifi placement
                        if (handManager.RightIsHoldingWifiPackages)
                        {
                            if (isWifiPlacement)
                            {
                                ToggleTargetCollider(true);
                                ToggleVisual(true);
                                ToggleUnselectedVisual();
                            }
                        }
                        //enable normal placement
                        else
                        {
                            if (!isWifiPlacement)
                            {
                                ToggleTargetCollider(true);
                                ToggleVisual(true);
                                ToggleUnselectedVisual();
                            }
                        }
                        break;
                }
            }
        }

        private void HandManager_ObjectMultiReleased(Handedness hand, Transform objectTransform)
        {
            // Targets stay active while either hand still holds something; they close only once
            // both hands are empty.
            if (!handManager.LeftIsHolding && !handManager.RightIsHolding)
            {
                ToggleTargetCollider(false);
                ToggleVisual(false);
            }
        }

        /// <summary>
        /// Also runs on LevelCompletedOrFailed; it hides the target but leaves its colour and icon
        /// alone.
        /// </summary>
        public void ClearTargets()
        {
            ToggleTargetCollider(false);
            ToggleVisual(false);
        }

        public void TargetPointedAt()
        {
            // The left hand is checked first; a hand counts only when it points at this transform
            // and holds at least one package, and then that hand gets a haptic pulse.
            if (handManager.LeftPointedAtTransform == transform && handManager.MultiLeftHeld.Count > 0)
            {
                handHaptics.PlayHaptic(Handedness.Left, 50, 0f);
                ToggleSelectedVisual();
            }
            else if (handManager.RightPointedAtTransform == transform && handManager.MultiRightHeld.Count > 0)
            {
                handHaptics.PlayHaptic(Handedness.Right, 50, 0f);
                ToggleSelectedVisual();
            }
        }

        public void TargetPointedAwayFrom()
        {
            // With both hands empty the colour is left unchanged.
            if (handManager.MultiLeftHeld.Count > 0 || handManager.MultiRightHeld.Count > 0)
            {
                ToggleUnselectedVisual();
            }
        }

        public void TargetClicked()
        {
            // Right-hand packages are searched before left-hand ones, and the first whose colour
            // equals the conveyor's wins, so one click sends one package; every held item needs a
            // Package component.
            foreach (var item in handManager.MultiRightHeld)
            {
                if (item.GetComponent<Package>().PackageColor == conveyorColor)
                {
                    TargetClickedOn(transform, item);
                    return;
                }
            }

            foreach (var item in handManager.MultiLeftHeld)
            {
                if (item.GetComponent<Package>().PackageColor == conveyorColor)
                {
                    TargetClickedOn(transform, item);
                    return;
                }
            }

            // Reached when no held package matches, including when both hands are empty.
            soundManager.PlayIncorrectSFX(2f);
            ToggleIncorrectIcon(true);
        }

        void ToggleIncorrectIcon(bool enabled)
        {
            if (enabled)
            {
                // Enabling restarts the one-second hide timer through IE_IconCoroutine; disabling
                // only hides the icon.
                incorrectIcon.SetActive(true);
                IE_IconCoroutine = displayIncorrectIcon();
                StartCoroutine(IE_IconCoroutine);
            }
            else
            {
                incorrectIcon.SetActive(false);
            }
        }

        void ToggleVisual(bool enabled)
        {
            targetVisual.SetActive(enabled);
        }

        void ToggleUnselectedVisual()
        {
            foreach (var rend in renderers)
            {
                // Renderer.material gives each renderer its own material instance, so tinting one
                // target leaves others that share the material untouched.
                rend.material.color = unselectedColor;
            }
        }

        void ToggleSelectedVisual()
        {
            foreach (var rend in renderers)
            {
                rend.material.color = conveyorColor;
            }
        }

        void ToggleTargetCollider(bool enabled)
        {
            targetCollider.enabled = enabled;
        }

        void SetSymbol(bool clearOnly)
        {
            // All symbols are hidden first, so at most one shows; the first matching colour in the
            // order below wins, and a colour matching none leaves all hidden.
            foreach (var symbol in symbols)
            {
                symbol.SetActive(false);
            }
            if (clearOnly)
                return;
            if (conveyorColor == levelManager.SmallRequestColors[0])
            {
                symbols[0].SetActive(true);
            }
            else if (conveyorColor == levelManager.SmallRequestColors[1])
            {
                symbols[1].SetActive(true);
            }
            else if (conveyorColor == levelManager.MediumRequestColors[0])
            {
                symbols[2].SetActive(true);
            }
            else if (conveyorColor == levelManager.MediumRequestColors[1])
            {
                symbols[3].SetActive(true);
            }
            else if (conveyorColor == levelManager.LargeRequestColors[0])
            {
                symbols[4].SetActive(true);
            }
        }

        IEnumerator displayIncorrectIcon()
        {
            // Ends the icon display after one second; a newer wrong click replaces this coroutine
            // before it fires.
            yield return new WaitForSeconds(1f);
            ToggleIncorrectIcon(false);
        }
    }
}
