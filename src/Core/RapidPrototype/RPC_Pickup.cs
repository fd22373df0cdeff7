using Core.Util;
using System.Collections;
using UnityEngine;

namespace Core.RapidPrototype
{
    public class RPC_Pickup : RPC_Interactable
    {
        //Private members
        private VRController parentHand;
        private VRController origGrabbingHand;
        private NetworkCollapse.Package parentPackage;
        private float interpTime;
        private IEnumerator ie_interpolateCoroutine;

        //Properties
        public bool IsInterpolating { get; private set; }
        private IEnumerator IE_InterpolateCoroutine
        {
            get { return ie_interpolateCoroutine; }
            set
            {
                if (ie_interpolateCoroutine == null)
                    ie_interpolateCoroutine = value;
                else
                {
                    StopCoroutine(ie_interpolateCoroutine);
                    ie_interpolateCoroutine = null;
                    ie_interpolateCoroutine = value;
                }
            }
        }

        /// <summary>
        /// Overriden from MonoBehaviour.
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            parentPackage = GetComponent<NetworkCollapse.Package>();
        }

        /// <summary>
        /// Overriden from RPC_Interactable.
        /// </summary>
        protected override void BeginInteraction()
        {
            switch (GrabbingHand.CoreHand)
            {
                case Handedness.Left:

                    if (handManager.LeftIsHolding)
                    {
                        if (parentPackage.IsWifiPackage != handManager.LeftIsHoldingWifiPackages)
                        {
                            NetworkCollapse.SoundManager.Instance.PlayIncorrectSFX(2f);
                            parentPackage.TogglePackageUI(false, true, false);
                            return;
                        }

                        if (handManager.MultiLeftHeld.Count >= handManager.MaxHeldPackagesAtOnce)
                        {
                            NetworkCollapse.SoundManager.Instance.PlayIncorrectSFX(2f);
                            parentPackage.TogglePackageUI(true, false, false);
                            return;
                        }
                    }
                    break;

                case Handedness.Right:

                    if (handManager.RightIsHolding)
                    {
                        if (parentPackage.IsWifiPackage != handManager.RightIsHoldingWifiPackages)
                        {
                            NetworkCollapse.SoundManager.Instance.PlayIncorrectSFX(2f);
                            parentPackage.TogglePackageUI(false, true, false);
                            return;
                        }

                        if (handManager.MultiRightHeld.Count >= handManager.MaxHeldPackagesAtOnce)
                        {
                            NetworkCollapse.SoundManager.Instance.PlayIncorrectSFX(2f);
                            parentPackage.TogglePackageUI(true, false, false);
                            return;
                        }
                    }
                    break;
            }

            base.BeginInteraction();

            if (!IsTethered && !inputManager.MobileControllerIsTracking)
                return;

            switch (GrabMotion) //Based on GrabType determine movement
            {
                case GrabMotion.Instant:

                    StopAllCoroutines(); //Stop any currently running coroutines on this GameObject

                    IsInterpolating = false;

                    switch (GrabAttachment)
                    {
                        case GrabAttachment.AttachToHand:
                            transform.position = GrabbingHand.Position;
                            break;
                        case GrabAttachment.KeepOffset: //Don't alter transform just yet...discovered this was messing up position previously
                            break;
                    }

                    transform.parent = GrabbingHand.transform;
                    parentHand = GrabbingHand; //Set parent

                    SetHandManagerVariables(true); //Set HandManager variables

                    break;
                case GrabMotion.Interpolate:
                    RunPhysics(true);
                    IE_InterpolateCoroutine = ToHandInterpolation();
                    StartCoroutine(IE_InterpolateCoroutine);
                    break;
            }
        }

        /// <summary>
        /// Ends the interaction for the vacuum gun without updating the HandManager hold state.
        /// </summary>
        public void ForceEndInteractionForVacuumGun()
        {
            base.EndInteraction();

            if (!IsTethered && !inputManager.MobileControllerIsTracking)
                return;

            if (IsInterpolating) //If true, we're in the "ToOriginalInterpolation" state of things, and setting parentHand back to null would cause this to jump instead to our parentHand, which is not always correct
            {
                if (ReleasingHand.HeldObject == transform) //Make sure other hand isn't releasing too
                {
                    if (ReParentOnRelease)
                        transform.parent = originalParent; //Reset parent, if we are supposed to
                    else
                        transform.parent = null;

                    parentHand = null;

                    if (ShouldDoPhysicsOnRelease())
                    {
                        StopCoroutine(ie_interpolateCoroutine);
                        ie_interpolateCoroutine = null;

                        IsInterpolating = false;

                        RunPhysics(false);
                    }
                    else
                    {
                        IE_InterpolateCoroutine = ToOriginalInterpolation(); //Set back to original position
                        StartCoroutine(IE_InterpolateCoroutine);
                    }
                }
            }
            else if (ReleasingHand == parentHand) //Make sure other hand isn't releasing too
            {
                if (ReParentOnRelease)
                    transform.parent = originalParent; //Reset parent, if we are supposed to
                else
                    transform.parent = null;

                parentHand = null;

                switch (ReleaseType)
                {
                    case ReleaseType.StayPut:
                        if (ShouldDoPhysicsOnRelease())
                            RunPhysics(false);
                        break;
                    case ReleaseType.SnapBack:
                        if (ShouldDoPhysicsOnRelease())
                            RunPhysics(false);
                        else
                        {
                            IE_InterpolateCoroutine = ToOriginalInterpolation(); //Set back to original position
                            StartCoroutine(IE_InterpolateCoroutine);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Overriden from RPC_Interactable.
        /// </summary>
        protected override void EndInteraction()
        {
            base.EndInteraction();

            if (!IsTethered && !inputManager.MobileControllerIsTracking)
                return;

            if (IsInterpolating) //If true, we're in the "ToOriginalInterpolation" state of things, and setting parentHand back to null would cause this to jump instead to our parentHand, which is not always correct
            {
                if (ReleasingHand.HeldObject == transform) //Make sure other hand isn't releasing too
                {
                    if (ReParentOnRelease)
                        transform.parent = originalParent; //Reset parent, if we are supposed to
                    else
                        transform.parent = null;

                    parentHand = null;

                    SetHandManagerVariables(false); //Releasing/Dropping, so remove status

                    if (ShouldDoPhysicsOnRelease())
                    {
                        StopCoroutine(ie_interpolateCoroutine);
                        ie_interpolateCoroutine = null;

                        IsInterpolating = false;

                        RunPhysics(false);
                    }
                    else
                    {
                        IE_InterpolateCoroutine = ToOriginalInterpolation(); //Set back to original position
                        StartCoroutine(IE_InterpolateCoroutine);
                    }
                }
            }
            else if (ReleasingHand == parentHand) //Make sure other hand isn't releasing too
            {
                if (ReParentOnRelease)
                    transform.parent = originalParent; //Reset parent, if we are supposed to
                else
                    transform.parent = null;

                parentHand = null;

                SetHandManagerVariables(false); //Releasing/Dropping, so remove status

                switch (ReleaseType)
                {
                    case ReleaseType.StayPut:
                        if (ShouldDoPhysicsOnRelease())
                            RunPhysics(false);
                        break;
                    case ReleaseType.SnapBack:
                        if (ShouldDoPhysicsOnRelease())
                            RunPhysics(false);
                        else
                        {
                            IE_InterpolateCoroutine = ToOriginalInterpolation(); //Set back to original position
                            StartCoroutine(IE_InterpolateCoroutine);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// This function handles setting variables within the HandManager component correctly to reflect state changes to the hands in terms of holding and releasing
        /// </summary>
        /// <param name="isHeldByHand"></param>
        private void SetHandManagerVariables(bool isHeldByHand)
        {
            if (isHeldByHand)
            {
                switch (GrabbingHand.CoreHand)
                {
                    case Handedness.Left:

                        if (transform == handManager.RightHeld) //Switching hands in regards to teh HandManager
                        {
                            handManager.UpdateRightHandHoldInfo(null, false);
                            handManager.UpdateRightMultiHold(transform, true);

                            //Remove from other hand if no longer holding
                            if (GrabType == GrabType.None)
                                handManager.RightHand.RemoveInteractable(this);

                            if (handManager.RightHand.GrabbableInteractables.Contains(this)) //Switching hands, so we need to make sure our outline gets properly displayed on our other hand
                            {
                                ShowSelfHighlight(false); //Remove highlight from this object
                                handManager.RightHand.ShowOutline(); //Show outline on our holding hand
                            }

                            if (handManager.AtLeastOnePointAtInteractable)
                                handManager.SetRightPointer(true);
                        }

                        handManager.UpdateLeftHandHoldInfo(transform, isHeldByHand); //This sets what the current object is being held
                        handManager.UpdateLeftMultiHold(transform);
                        RunPhysics(true);
                        break;
                    case Handedness.Right:
                        if (transform == handManager.LeftHeld) //Switching hands in regards to teh HandManager
                        {
                            handManager.UpdateLeftHandHoldInfo(null, false);
                            handManager.UpdateLeftMultiHold(transform, true);

                            //Remove from other hand if no longer holding
                            if (GrabType == GrabType.None)
                                handManager.LeftHand.RemoveInteractable(this);

                            if (handManager.LeftHand.GrabbableInteractables.Contains(this)) //Switching hands, so we need to make sure our outline gets properly displayed on our other hand
                            {
                                ShowSelfHighlight(false); //Remove highlight from this object
                                handManager.LeftHand.ShowOutline(); //Show outline on our holding hand
                            }

                            if (handManager.AtLeastOnePointAtInteractable)
                                handManager.SetLeftPointer(true);
                        }

                        handManager.UpdateRightHandHoldInfo(transform, isHeldByHand); //This sets what the current object is being held
                        handManager.UpdateRightMultiHold(transform);
                        RunPhysics(true);
                        break;
                }
            }
            else //Releasing/Dropping
            {
                switch (ReleasingHand.CoreHand)
                {
                    case Handedness.Left:
                        handManager.UpdateLeftHandHoldInfo(null, isHeldByHand);
                        handManager.UpdateLeftMultiHold(transform, true);

                        if (handManager.LeftHand.GrabbableInteractables.Contains(this)) //Highlight this interactable and not others on our holding hand
                        {
                            ShowSelfHighlight(false); //Remove highlight from this object
                            ReleasingHand.ShowOutline(); //Show outline on our holding hand
                        }

                        if (handManager.AtLeastOnePointAtInteractable)
                            handManager.SetLeftPointer(!isHeldByHand);
                        break;
                    case Handedness.Right:
                        handManager.UpdateRightHandHoldInfo(null, isHeldByHand);
                        handManager.UpdateRightMultiHold(transform, true);

                        if (handManager.RightHand.GrabbableInteractables.Contains(this)) //Highlight this interactable and not others on our holding hand
                        {
                            ShowSelfHighlight(false); //Remove highlight from this object
                            ReleasingHand.ShowOutline(); //Show outline on our holding hand
                        }

                        if (handManager.AtLeastOnePointAtInteractable)
                            handManager.SetRightPointer(!isHeldByHand);
                        break;
                }
            }
        }

        /// <summary>
        /// This function sets the HandManager variables for the hand an object is being interpolated to.
        /// </summary>
        /// <param name="origHand"></param>
        private void SetInterpHandVariables(VRController origHand)
        {
            switch (origHand.CoreHand)
            {
                case Handedness.Left:

                    if (transform == handManager.RightHeld) //Switching hands in regards to teh HandManager
                    {
                        handManager.UpdateRightHandHoldInfo(null, false);
                        handManager.UpdateRightMultiHold(transform, true);

                        //Remove from other hand if no longer holding
                        if (GrabType == GrabType.None)
                            handManager.RightHand.RemoveInteractable(this);

                        if (handManager.RightHand.GrabbableInteractables.Contains(this)) //Switching hands, so we need to make sure our outline gets properly displayed on our other hand
                        {
                            ShowSelfHighlight(false); //Remove highlight from this object
                            handManager.RightHand.ShowOutline(); //Show outline on our holding hand
                        }

                        if (handManager.AtLeastOnePointAtInteractable)
                            handManager.SetRightPointer(true);
                    }

                    handManager.UpdateLeftHandHoldInfo(transform, true); //This sets what the current object is being held
                    handManager.UpdateLeftMultiHold(transform);
                    RunPhysics(true);
                    break;
                case Handedness.Right:

                    if (transform == handManager.LeftHeld) //Switching hands in regards to teh HandManager
                    {
                        handManager.UpdateLeftHandHoldInfo(null, false);
                        handManager.UpdateLeftMultiHold(transform, true);

                        //Remove from other hand if no longer holding
                        if (GrabType == GrabType.None)
                            handManager.LeftHand.RemoveInteractable(this);

                        if (handManager.LeftHand.GrabbableInteractables.Contains(this)) //Switching hands, so we need to make sure our outline gets properly displayed on our other hand
                        {
                            ShowSelfHighlight(false); //Remove highlight from this object
                            handManager.LeftHand.ShowOutline(); //Show outline on our holding hand
                        }

                        if (handManager.AtLeastOnePointAtInteractable)
                            handManager.SetLeftPointer(true);
                    }

                    handManager.UpdateRightHandHoldInfo(transform, true); //This sets what the current object is being held
                    handManager.UpdateRightMultiHold(transform);
                    RunPhysics(true);
                    break;
            }
        }

        /// <summary>
        /// This coroutine interpolates between the current object's Transform and our custom attachPoint
        /// </summary>
        private IEnumerator ToHandInterpolation()
        {
            origGrabbingHand = GrabbingHand;

            IsInterpolating = true;
            interpTime = 0.0f;

            SetInterpHandVariables(origGrabbingHand); //Set HandManager variables

            while (!GARTEZA_Util.NearlyEqual(transform.position, origGrabbingHand.Position, 0.05f))
            {
                interpTime += Time.deltaTime / SnapSpeed;

                Mathf.Clamp01(interpTime);

                transform.position = Vector3.Lerp(transform.position, origGrabbingHand.Position, interpTime);

                yield return null;
            }

            IsInterpolating = false;

            //Sanity check to make sure we're at the origGrabbingHand position, set to origGrabbingHand position
            transform.position = origGrabbingHand.Position;

            transform.parent = origGrabbingHand.transform; //Set parent
            parentHand = origGrabbingHand;
        }

        /// <summary>
        /// This coroutine interpolates between the current object's transform and it's original transform
        /// </summary>
        private IEnumerator ToOriginalInterpolation()
        {
            IsInterpolating = true;
            interpTime = 0.0f;

            if (IsInterpolating) //Make sure we didn't grab object with other hand
            {
                while (!GARTEZA_Util.NearlyEqual(transform.position, originalPosition, 0.01f))
                {
                    interpTime += Time.deltaTime / SnapSpeed;

                    Mathf.Clamp01(interpTime);

                    if (ReParentOnRelease) //Reparented objects need to be interpolated locally
                    {
                        transform.localPosition = Vector3.Lerp(transform.localPosition, originalLocalPosition, interpTime);
                        transform.localRotation = Quaternion.Lerp(transform.localRotation, originalLocalRotation, interpTime);
                        transform.localScale = Vector3.Lerp(transform.localScale, originalScale, interpTime);
                    }
                    else //Otherwise we interpolate based on world space
                    {
                        transform.position = Vector3.Lerp(transform.position, originalPosition, interpTime);
                        transform.rotation = Quaternion.Lerp(transform.rotation, originalRotation, interpTime);
                        transform.localScale = Vector3.Lerp(transform.localScale, originalScale, interpTime);
                    }

                    yield return null;
                }

                IsInterpolating = false;

                //Sanity check
                if (ReParentOnRelease)
                {
                    transform.localPosition = originalLocalPosition;
                    transform.localRotation = originalLocalRotation;
                    transform.localScale = originalScale;
                }
                else
                {
                    transform.position = originalPosition;
                    transform.rotation = originalRotation;
                    transform.localScale = originalScale;
                }
            }
        }

        /// <summary>
        /// This internal function handles the necessary calls to the PickupPhysics component (if attached)
        /// </summary>
        /// <param name="IsGrabbed">Tells the physics implementation if the object is being currently grabbed or not</param>
        private void RunPhysics(bool IsGrabbed)
        {
            if (PhysicsComponent != null)
            {
                if (IsGrabbed)
                    PhysicsComponent.ObjectGrabbed();
                else
                    PhysicsComponent.ObjectReleased();
            }
        }

        /// <summary>
        /// This internal function simply determines with the PickupPhysics component (if attached) whether we should simulate physics on release or not.
        /// </summary>
        private bool ShouldDoPhysicsOnRelease()
        {
            if (PhysicsComponent != null)
                return PhysicsComponent.SimulateOnRelease;

            return false;
        }

        /// <summary>
        /// This function allows us to trigger visual/particles prior to an object being consumed by PhysicsConsumer
        /// </summary>
        public void TogglePhysics(bool enabled, RigidbodyInterpolation interpolation)
        {
            if (PhysicsComponent != null)
                PhysicsComponent.QuickTogglePhysics(enabled, interpolation);
        }
    }
}
