/*
 * Grabbable object that turns the press and release events routed through its base class into grab
 * and release interactions. While enabled it registers with the hand manager and tracks which
 * controller meshes overlap its trigger collider. On a press it picks a test: overlap, distance or
 * pointed-at when tethered or when a mobile controller is tracking, and the reticle hit otherwise.
 * A successful grab runs BeginInteraction, which fires bridge events, haptics, outline and
 * highlight changes, animation, sound and voice over. A release runs EndInteraction, which
 * restores highlight state for the releasing hand and plays the unselect sound.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core.RapidPrototype
{
    public class RPC_Interactable : RPC_Base_Interactable
    {
        #region Interaction Components

        /// <summary>
        /// All of the hands that are overlapping with this interactable.
        /// </summary>
        private List<VRController> overlappingHands = new List<VRController>();

        /// <summary>
        /// Used in overlap. Very temporary variables used in trigger enter and exit.
        /// </summary>
        private VRController overlapBeginHand, overlapEndHand, tempHandOverlap;

        #endregion

        #region Component Components

        private MeshFilter meshFilter;
        private MeshFilter childMeshFilter;
        private MeshRenderer childMeshRenderer;
        private GameObject child;
        /// <summary>
        /// Distance in world units from this object to the grabbing hand, recomputed on each
        /// distance grab.
        /// </summary>
        private float grabDistance;
        #endregion

        #region OnEnable & OnDisable

        /// <summary>
        /// OnEnable subscribes the component's events to the manager that executes them.
        /// </summary>
        protected override void OnEnable()
        {
            // The base call copies the global settings and subscribes the grab-button handlers
            // before this object registers with the hand manager.
            base.OnEnable();

            // Subscribe the component's events to the manager that executes them
            if (this.handManager != null)
            {
                handManager.AddInteractable(this);
            }

            // Self Highlight Initialization
            if (this.SelfHighlight && this.InteractableOutline != null)
            {
                // The outline starts hidden, and ShowSelfHighlight turns it on.
                this.InteractableOutline.enabled = false;
            }
        } // end void

        /// <summary>
        /// Un-subscribes the component's events to the manager.
        /// </summary>
        protected override void OnDisable()
        {
            // Input handlers are unsubscribed first, and then the object leaves the hand manager's
            // list.
            base.OnDisable();

            // Un-subscribe the component's events to the manager
            if (this.handManager != null)
            {
                handManager.RemoveInteractable(this);
            }
        } // end void

        #endregion

        #region Self Highlight Methods 

        /// <summary>
        /// Highlights self
        /// </summary>
        public virtual void ShowSelfHighlight(bool playSFX)
        {
            // The bridge highlight event fires whether or not SelfHighlight is set; only the
            // outline toggle depends on that setting.
            BeginHighlightBridgeEvent();

            if (this.SelfHighlight)
            {
                // With SelfHighlight on, InteractableOutline must be assigned, because it is used
                // here without a null check.
                this.InteractableOutline.enabled = true;
            }

            if (playSFX)
            {
                this.PlaySFX(SFXInteractionType.Highlight);
            }
  
        } // end void

        /// <summary>
        /// Removers highlights from self
        /// </summary>
        public virtual void HideSelfHighlight(bool playSFX)
        {
            // Fires the end-highlight bridge event in every case, mirroring ShowSelfHighlight.
            EndHighlightBridgeEvent();

            if (this.SelfHighlight)
            {
                this.InteractableOutline.enabled = false;
            }

            if (playSFX)
            {
                this.PlaySFX(SFXInteractionType.Unhighlight);
            }
           
        } // end void

        #endregion

        #region Triggers

        /// <summary>
        /// Runs only in Overlap mode. A collider counts as a hand only when it is the
        /// ControllerMeshTransform of the VRController above it, so other colliders on the
        /// controller are ignored.
        /// </summary>
        private void OnTriggerEnter(Collider col)
        {
            if (GrabType == GrabType.Overlap)
            {
                overlapBeginHand = null;
                tempHandOverlap = col.GetComponentInParent<VRController>();

                if (tempHandOverlap != null)
                {
                    if (tempHandOverlap.ControllerMeshTransform == col.transform)
                    {
                        overlapBeginHand = col.GetComponentInParent<VRController>();
                    }
                }

                // The Contains check keeps each hand in the list once, even when several trigger
                // enters arrive.
                if (overlapBeginHand != null && !overlappingHands.Contains(overlapBeginHand))
                {
                    overlappingHands.Add(overlapBeginHand);

                    if (this.ShouldHighlight)
                    {
                        // When ShouldHighlight is off, the hand is not told about this overlap,
                        // although the overlap is still tracked here for grabbing.
                        overlapBeginHand.AddInteractable(this);
                    }
                }
            }
        } // end void

        private void OnTriggerExit(Collider col)
        {
            if (GrabType == GrabType.Overlap) {
                overlapEndHand = null;
                overlapEndHand = col.GetComponentInParent<VRController>();

                // Removal needs the same mesh-transform match as entry and a hand that is already
                // in the list. Exits from other colliders leave the list unchanged.
                if (overlapEndHand != null && overlapEndHand.ControllerMeshTransform == col.transform && overlappingHands.Contains(overlapEndHand))
                {
                    overlappingHands.Remove(overlapEndHand);

                    if (this.ShouldHighlight)
                    {
                        overlapEndHand.RemoveInteractable(this);
                    }
                }
            }
        }

        #endregion

        #region Grab/Release

        protected override void BeginGrab()
        {
            // Tethered or mobile-tracking mode uses the configured GrabType. With neither, the
            // grab is decided by the reticle alone.
            if (IsTethered || (inputManager.MobileControllerIsTracking == true))
            {
                switch(this.GrabType)
                {
                    case GrabType.Distance:
                        this.BeginDistanceGrab();
                        break;

                    case GrabType.Overlap:
                        this.BeginOverlapGrab();
                        break;

                    case GrabType.PointAt:
                        this.BeginPointAtGrab();
                        break;
                } // end switch
            }
            else
            {
                // Mobile Mode
                this.BeginMobileGrab();
            }   
        
        } // end void

        protected override void EndGrab()
        {
            // EndInteraction runs for every release event this object receives. The base class
            // skips this call when DontRelease is set.
            this.EndInteraction();
        }

        private void BeginOverlapGrab()
        {
            // The pressing hand must be overlapping. If this object is not that hand's
            // FirstGrabbable, it removes itself from the hand and from overlappingHands instead of
            // grabbing, and it stays out until the hand enters the trigger again.
            if(overlappingHands.Count != 0 && overlappingHands.Contains(GrabbingHand))
            {
                if (this.GrabbingHand.FirstGrabbable == this)
                {
                    this.BeginInteraction();
                }
                else
                {
                    this.GrabbingHand.RemoveInteractable(this);
                    this.overlappingHands.Remove(this.GrabbingHand);
                } // end if/else
            } // end if
        } // end void

        private void BeginDistanceGrab()
        {
            // For example, with the object at (0,0,0) and the hand at (0.2,0,0), the distance is
            // 0.2, which is within the default threshold of 0.3, so the grab proceeds; at 0.4,
            // nothing happens.
            grabDistance = Vector3.Distance(transform.position, GrabbingHand.Position);

            if (grabDistance <= DistanceThreshold)
            {
                if (this.GrabbingHand.FirstGrabbable == this)
                {
                    this.BeginInteraction();
                }
                else
                {
                    // The object drops out of the hand's grabbable list; there is no overlap list
                    // to update in distance mode.
                    this.GrabbingHand.RemoveInteractable(this);
                }
            }
        } // end void

        private void BeginPointAtGrab()
        {
            // The check compares against the transform that the hand manager reports as pointed at
            // by that same hand. No FirstGrabbable check is made in this mode.
            switch (this.GrabbingHand.CoreHand)
            {
                case Handedness.Left:

                    if (handManager.LeftPointedAtTransform == this.transform)
                    {
                        this.BeginInteraction();
                    }

                    break;

                case Handedness.Right:

                    if (handManager.RightPointedAtTransform == this.transform)
                    {
                        this.BeginInteraction();
                    }

                    break;
            }
        } // end 

        private void BeginMobileGrab()
        {
            // The reticle must hit this exact transform; a hit on a child's collider transform
            // does not count.
            if (this.reticle.ReticleHitTransform == this.transform)
            {
                this.BeginInteraction();
            }

        } // end void

        /// <summary>
        /// Tethered and mobile-tracking modes run the same steps: grab haptics on the grabbing
        /// hand, the hand's outline hidden, and the self highlight hidden unless the other hand
        /// still lists this object as grabbable. In reticle mode the self highlight is always
        /// hidden. The highlight calls pass false, so no highlight sound plays here.
        /// </summary>
        protected virtual void BeginInteraction()
        {
            BeginInteractionBridgeEvent();

            if (this.IsTethered)
            {
                GrabAndReleaseFeedback(this.GrabbingHand.CoreHand, false);
                this.GrabbingHand.HideOutline();

                if (this.NonGrabbingHand.GrabbableInteractables.Contains(this) == false)
                {
                    this.HideSelfHighlight(false);
                }

            }
            else if (inputManager.MobileControllerIsTracking) {
                GrabAndReleaseFeedback(this.GrabbingHand.CoreHand, false);
                this.GrabbingHand.HideOutline();

                if (this.NonGrabbingHand.GrabbableInteractables.Contains(this) == false)
                {
                    this.HideSelfHighlight(false);
                }
            }
            else {
                HideSelfHighlight(false);
            }

            // These run in every mode, after the mode-specific feedback.
            PlayAnimation();
            PlaySFX(SFXInteractionType.Select);
            PlayVoiceOver();
        }

        /// <summary>
        /// Lets other components end the interaction without a release event. The tethered and
        /// tracking branches then use ReleasingHand, which is set only by a release event.
        /// </summary>
        public void PublicEndInteraction()
        {
            this.EndInteraction();
        }

        /// <summary>
        /// Mirrors BeginInteraction. The highlight and outline come back only if the releasing hand
        /// still lists this object as grabbable, or, in reticle mode, if the reticle still holds
        /// it.
        /// </summary>
        protected virtual void EndInteraction()
        {
            EndInteractionBridgeEvent();

            if (IsTethered)
            {
                GrabAndReleaseFeedback(this.ReleasingHand.CoreHand, true);

                if (this.ReleasingHand.GrabbableInteractables.Contains(this))
                {
                    this.ShowSelfHighlight(false);
                    this.ReleasingHand.ShowOutline();
                }

            }
            else if (inputManager.MobileControllerIsTracking) {
                GrabAndReleaseFeedback(this.ReleasingHand.CoreHand, true);

                if (this.ReleasingHand.GrabbableInteractables.Contains(this))
                {
                    this.ShowSelfHighlight(false);
                    this.ReleasingHand.ShowOutline();
                }
            }
            else {
                if (this.reticle.Interactables.Contains(this))
                {
                    this.ShowSelfHighlight(false);
                }
            }

      
            // Unselect plays on every release, whether or not the grab test passed on the matching
            // press.
            PlaySFX(SFXInteractionType.Unselect);
        }

        #endregion

        #region Interaction Bridge
        /// <summary>
        /// Both bridge components may be present. The begin event of each one fires, the basic one
        /// first.
        /// </summary>
        void BeginInteractionBridgeEvent() {
            
            if(InteractionBridgeComponent != null) {
                InteractionBridgeComponent.BeginInteractionEvent.Invoke();
            }

            if(InteractionBridgeAdvancedComponent != null) {
                InteractionBridgeAdvancedComponent.BeginInteractionEvent.Invoke();
            }
        }

        void EndInteractionBridgeEvent() {

            if (InteractionBridgeComponent != null) {
                InteractionBridgeComponent.EndInteractionEvent.Invoke();
            }

            if (InteractionBridgeAdvancedComponent != null) {
                InteractionBridgeAdvancedComponent.EndInteractionEvent.Invoke();
            }
        }

        void BeginHighlightBridgeEvent()
        {
            // Only the advanced bridge has highlight events, so the basic bridge gets no highlight
            // notifications.
            if (InteractionBridgeAdvancedComponent != null) {
                InteractionBridgeAdvancedComponent.BeginHighlightEvent.Invoke();
            }
        }

        void EndHighlightBridgeEvent()
        {
            if (InteractionBridgeAdvancedComponent != null) {
                InteractionBridgeAdvancedComponent.EndHighlightEvent.Invoke();
            }
        }
        #endregion

        #region Kits

        /// <summary>
        /// Like the other kit helpers, this uses the component cached in the base OnEnable. A
        /// component added later is seen only after the object is disabled and re-enabled.
        /// </summary>
        private void GrabAndReleaseFeedback(Handedness hand, bool isReleasing)
        {
            if(this.ForceFeedbackComponent != null)
            {  
                if(isReleasing)
                {
                    this.ForceFeedbackComponent.PlayReleaseFeedback(hand);
                }
                else
                {
                    this.ForceFeedbackComponent.PlayGrabFeedback(hand);
                }
                
            } // end if
        } // end void

        /// <summary>
        /// Plays the Unity Animation Trigger Connected to the Interactable Component. 
        /// </summary>
        private void PlayAnimation()
        {
            if(this.AnimationComponent != null)
            {
                this.AnimationComponent.PlayInteractionAnimation();
            } // end if
        } // end void

        /// <summary>
        /// Plays the SFX associated with the SFX Action type passed to the active SFX Component. 
        /// </summary>
        /// <param name="sfxInteractionType">Accepts SFXInteractionType.Highlight, SFXInteractionType.Unhighlight, SFXInteractionType.Select, SFXInteractionType.Unselect</param>
        private void PlaySFX(SFXInteractionType sfxInteractionType)
        {
            // Highlight sounds play only when a caller passes playSFX true. Select and Unselect
            // play on every grab and release that reaches the interaction methods.
            if(this.SfxComponent != null)
            {
                this.SfxComponent.PlaySFX(sfxInteractionType);
            } // end if
        } // end void

        /// <summary>
        /// Plays the voice over connected to the Interactable Component.
        /// </summary>
        private void PlayVoiceOver()
        {
            if(this.VoiceOverComponent != null)
            {
                VoiceOverComponent.PlayVoiceOver();
            } // end if
        } // end void

        #endregion

    } // end class
}
