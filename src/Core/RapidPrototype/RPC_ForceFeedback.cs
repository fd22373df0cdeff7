/*
 * Plays hand haptics for four interaction moments: grab, release, highlight and un-highlight. Each
 * moment has an on/off flag, a force and a duration, and OnEnable replaces all of them with
 * rpcManager's values unless OverrideGlobal is set. Each public Play method checks its flag and
 * that handHaptics exists, then passes the given hand with that moment's force and duration to
 * PlayHaptic.
 */
namespace Core.RapidPrototype
{
    using UnityEngine;

    public class RPC_ForceFeedback : RPC_Base
    {
        [Tooltip("Override global force feedback values.")]
        [SerializeField]
        private bool OverrideGlobal;

        [Tooltip("Play Force Feedback on interaction/grabbing of object")]
        [SerializeField]
        private bool onGrab = true;

        [Tooltip("Feedback duration. Leave at 0 for quick pulse")]
        [SerializeField]
        private float grabDuration;

        /// <summary>
        /// Range limits only the inspector slider; values copied from rpcManager in OnEnable are
        /// not clamped here.
        /// </summary>
        [Tooltip("Feedback force amount")]
        [Range(1, 100)]
        [SerializeField]
        private int grabForce = 75;
        
        [Tooltip("Play Force Feedback on end interaction/release of object")]
        [SerializeField]
        private bool onRelease = true;

        [Tooltip("Feedback duration. Leave at 0 for quick pulse")]
        [SerializeField]
        private float releaseDuration;

        [Tooltip("Feedback force amount")]
        [Range(1, 100)]
        [SerializeField]
        private int releaseForce = 50;

        [Tooltip("Play Force Feedback on Highlight of interactable object")]
        [SerializeField]
        private bool onHighlight = true;

        [Tooltip("Feedback duration. Leave at 0 for quick pulse")]
        [SerializeField]
        private float highlightDuration;

        [Tooltip("Feedback force amount")]
        [Range(1, 100)]
        [SerializeField]
        private int highlightForce = 75;

        [Tooltip("Play Force Feedback on Un-Highlight of interactable object")]
        [SerializeField]
        private bool onUnHighlight = true;

        [Tooltip("Feedback duration. Leave at 0 for quick pulse")]
        [SerializeField]
        private float unHighlightDuration;

        [Tooltip("Feedback force amount")]
        [Range(1, 100)]
        [SerializeField]
        private int unHighlightForce = 50;

        private void OnEnable()
        {
            // Runs on every enable, so inspector edits are overwritten while OverrideGlobal is
            // false and a manager exists; with no manager the local values stay.
            if (!OverrideGlobal && rpcManager != null)
            {
                onGrab = rpcManager.OnGrab;

                grabForce = rpcManager.GrabForce;

                grabDuration = rpcManager.GrabDuration;

                onRelease = rpcManager.OnRelease;

                releaseForce = rpcManager.ReleaseForce;

                releaseDuration = rpcManager.ReleaseDuration;

                onHighlight = rpcManager.OnHighlight;

                highlightForce = rpcManager.HighlightForce;

                highlightDuration = rpcManager.HighlightDuration;

                onUnHighlight = rpcManager.OnUnHighlight;

                unHighlightForce = rpcManager.UnHighlightForce;

                unHighlightDuration = rpcManager.UnHighlightDuration;
            }
        }

        public void PlayGrabFeedback(Handedness hand)
        {
            // Does nothing when haptics are missing or grab feedback is off; the other three
            // methods follow the same pattern.
            if (handHaptics != null && onGrab)
            {
                handHaptics.PlayHaptic(hand, grabForce, grabDuration);
            }
        }

        public void PlayReleaseFeedback(Handedness hand)
        {
            if (handHaptics != null && onRelease)
            {
                handHaptics.PlayHaptic(hand, releaseForce, releaseDuration);
            }
        }

        public void PlayHighlightFeedback(Handedness hand)
        {
            if (handHaptics != null && onHighlight)
            {
                handHaptics.PlayHaptic(hand, highlightForce, highlightDuration);
            }
        }

        public void PlayUnHighlightFeedback(Handedness hand)
        {
            if (handHaptics != null && onUnHighlight)
            {
                handHaptics.PlayHaptic(hand, unHighlightForce, unHighlightDuration);
            }
        }
    }
}
