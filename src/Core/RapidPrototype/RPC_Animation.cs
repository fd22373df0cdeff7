/*
 * Moves an object when an interaction asks it to, either by playing a named state on an Animator
 * or by sliding the object along one of its local axes with a coroutine. PlayInteractionAnimation
 * picks the path. The linear path runs PlayBeginAnim and, in toggle mode, PlayReverseAnim; the two
 * share the progress value t and the start and end points that the forward run records. Start
 * fixes the axis and the sign of the distance once, and OnEnable resets the toggle so the next
 * interaction plays forward.
 */
namespace Core.RapidPrototype
{
    using UnityEngine;
    using System.Collections;

    public class RPC_Animation : RPC_Base
    {
        [Tooltip("If set to true, interactions on the attached object will not fire any animation on this component.")]
        public bool IgnoreInteractions;

        [Tooltip("Flip the axis direction - positive/negative.")]
        public bool FlipDirection;

        [Header("Animator Animation")]

        [Tooltip("Use an animator with pre-made animations.")]
        public bool UseAnimator;

        [Tooltip("Animator to use to play animation.")]
        public Animator Animator;

        [Tooltip("Name of 'begin playing' animation.")]
        public string AnimName;

        [Header("Linear Animation")]

        [Tooltip("Axis to animate along.")]
        public Axes AnimAxis = Axes.Z;

        [Tooltip("If set to true, on first interaction the animation will play forwards, and on the next interaction it will play backwards, returning to the original position. This is useful for things with linear movement, like windows and drawers.")]
        public bool BackAndForthToggle = true;

        [Tooltip("How long in seconds the animation should take.")]
        public float AnimDuration = 0.25f;

        [Tooltip("How far in Units (m) the object should move.")]
        public float AnimDistance = 0.5f;

        [Tooltip("Allow movement to be controlled by an animation curve. Animation curve only controls TIMING. The Anim Duration still controls how quickly the animation happens.")]
        public bool UseAnimCurve = true;

        [Tooltip("Set the animation curve to use or create your own. Keep all values between 0 - 1. Animator does not use the Anim Curve.")]
        public AnimationCurve AnimCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        private IEnumerator ie_animateCoroutine;

        Vector3 forwardStartPosition;

        Vector3 targetEndPosition;

        /// <summary>
        /// Shared progress from 0 to 1 along the start-to-end line; the reverse run carries on from
        /// whatever value the forward run left, so reversing mid-move heads back from the current
        /// point.
        /// </summary>
        float t;

        Vector3 targetDirection;

        bool hasPlayedForward = false;

        /// <summary>
        /// Assigning a new value stops any coroutine still stored, so a forward run and a reverse
        /// run never both drive the position; the caller still has to start the new value.
        /// </summary>
        IEnumerator IE_AnimateCoroutine
        {
            get { return ie_animateCoroutine; }
            set
            {
                if (ie_animateCoroutine == null)
                {
                    ie_animateCoroutine = value;
                }
                else
                {
                    this.StopCoroutine(ie_animateCoroutine);
                    ie_animateCoroutine = null;
                    ie_animateCoroutine = value;
                }
            }
        }

        private void Start()
        {
            // The direction is read once from the current orientation, so rotating the object
            // later does not change the slide axis.
            switch (AnimAxis)
            {
                case Axes.X:
                    targetDirection = transform.right;
                    break;
                case Axes.Y:
                    targetDirection = transform.up;
                    break;
                case Axes.Z:
                    targetDirection = transform.forward;
                    break;
            }

            // Negates the stored distance in place; a distance of 0.5 with FlipDirection becomes
            // -0.5 for the rest of the component's life.
            AnimDistance = FlipDirection ? -AnimDistance : AnimDistance;
        }

        private void OnEnable()
        {
            // Re-enabling forgets the toggle state but not the position, so the next interaction
            // plays forward from wherever the object now sits.
            t = 0f;
            hasPlayedForward = false;
        }

        public void PlayInteractionAnimation()
        {
            if (IgnoreInteractions == false)
            {
                if (UseAnimator == true)
                {
                    if (Animator != null)
                    {
                        Animator.Play(AnimName);
                    }
                    else
                    {
                        Debug.LogError("Missing supplied Animator component.");
                    }
                }
                else
                {
                    if (BackAndForthToggle == true)
                    {
                        if (!hasPlayedForward)
                        {
                            hasPlayedForward = true;
                            IE_AnimateCoroutine = PlayBeginAnim();
                            StartCoroutine(IE_AnimateCoroutine);
                        }
                        else
                        {
                            hasPlayedForward = false;
                            IE_AnimateCoroutine = PlayReverseAnim();
                            StartCoroutine(IE_AnimateCoroutine);
                        }
                    }
                    else
                    {
                        // Without the toggle, each call records a new start at the current
                        // position, so repeated interactions keep pushing the object another
                        // AnimDistance along the axis.
                        IE_AnimateCoroutine = PlayBeginAnim();
                        StartCoroutine(IE_AnimateCoroutine);
                    }
                }
            }
        }

        IEnumerator PlayBeginAnim()
        {
            t = 0f;
            // Start and end are recorded here for the reverse run to reuse; with AnimDuration 0.25
            // and a frame time of about 0.0167 s, t rises about 0.067 per frame and the move takes
            // about 15 frames.
            forwardStartPosition = this.transform.position;
            targetEndPosition = forwardStartPosition + (targetDirection * AnimDistance);

            while (t < 1f)
            {
                t += Time.deltaTime / AnimDuration;
                t = Mathf.Clamp01(t);
                // The curve only remaps time; Vector3.Lerp clamps its factor to 0–1, so curve
                // values outside that range pin the object at an end point instead of
                // overshooting.
                this.transform.position = Vector3.Lerp(forwardStartPosition, targetEndPosition, UseAnimCurve ? AnimCurve.Evaluate(t) : t);
                yield return null;
            }

            t = 1f;
        }

        IEnumerator PlayReverseAnim()
        {
            // Lowers t at the same rate between the same two recorded points, so the object
            // returns to where the forward run began.
            while (t > 0f)
            {
                t -= Time.deltaTime / AnimDuration;
                t = Mathf.Clamp01(t);
                this.transform.position = Vector3.Lerp(forwardStartPosition, targetEndPosition, UseAnimCurve ? AnimCurve.Evaluate(t) : t);
                yield return null;
            }

            t = 0f;
        }

        /// <summary>
        /// Plays the Animator state directly, regardless of IgnoreInteractions or UseAnimator.
        /// </summary>
        public void ManualPlayAnimation()
        {
            if (Animator != null)
            {
                Animator.Play(AnimName);
            }
            else
            {
                Debug.LogError("Missing Animator component on " + this.transform.name);
            }
        }
    }
}
