/*
 * Tracks the two VR controllers: whether each pointer beam is shown, what each hand's ray is aimed
 * at, which distance-grab objects are in reach, and what each hand holds, including several
 * objects at once. OnEnable subscribes to teleport, pause-menu and mobile-tracking events and sets
 * pointer widths, materials and allowed hands per platform. Interactables register through
 * AddInteractable and RemoveInteractable, which keep the flags that switch pointers on and off.
 * Each frame, Update raycasts from each lit pointer and checks distances, passing targets to the
 * matching VRController. The multi-hold methods keep per-hand lists and raise the static grab and
 * release events.
 */
using System.Collections.Generic;
using Core.Input;
using NetworkCollapse;
using UnityEngine;
using Core.RapidPrototype;

namespace Core
{
	public class HandManager : Singleton<HandManager>
	{
		/// <summary>
		/// Signature shared by the multi-hold events: the hand involved and the transform that was
		/// grabbed or released.
		/// </summary>
		public delegate void HandEvent(Handedness hand, Transform objectTransform);
        
		/// <summary>
		/// Both events start with an empty delegate, so the multi-hold methods can raise them
		/// without a null check even when nothing has subscribed.
		/// </summary>
		public static event HandEvent ObjectMultiGrabbed = delegate {};
		public static event HandEvent ObjectMultiReleased = delegate {};

        /// <summary>
        /// When true, UpdateLeftHandVisual and UpdateRightHandVisual hide a hand's controller mesh
        /// while that hand's held transform is set, and show it again when it is null.
        /// </summary>
        [SerializeField] public bool HideHandsOnHold;

		[SerializeField] public VRController LeftHand;
		[SerializeField] public VRController RightHand;

		[SerializeField] public Mesh ViveControllerMesh;
		[SerializeField] public Mesh LeftOculusTouchControllerMesh;
		[SerializeField] public Mesh RightOculusTouchControllerMesh;
		[SerializeField] public Mesh GearVRControllerMesh;
		[SerializeField] public Mesh OculusGoControllerMesh;

		[SerializeField] public List<Material> ViveControllerMaterials = new List<Material>();
		[SerializeField] public List<Material> LeftOculusTouchMaterials = new List<Material>();
		[SerializeField] public List<Material> RightOculusTouchMaterials = new List<Material>();
		[SerializeField] public List<Material> GearVRControllerMaterials = new List<Material>();
		[SerializeField] public List<Material> OculusGoControllerMaterials = new List<Material>();

		[Header("Pointer Visual Settings")]
		[Tooltip("Length of the pointer when idle (not pointing at something).")]
		[SerializeField] public float IdlePointerLength = 0.200f;
		[Tooltip("Width of the pointer on tethered platforms.")]
		[SerializeField] public float TetheredPointerWidth = 0.025f;
		[Tooltip("Width of the pointer on mobile platforms.")]
		[SerializeField] public float MobilePointerWidth = 0.015f;
		[Tooltip("Material for pointer on tethered.")]
		[SerializeField] public Material TetheredPointerMaterial;
		[Tooltip("Material for pointer on mobile.")]
		[SerializeField] public Material MobilePointerMaterial;

		[Header("Network Collapse Settings")]
		[SerializeField] public int MaxHeldPackagesAtOnce = 5;

		public Transform LeftHeld { get; set; }
		public Transform RightHeld { get; set; }
		/// <summary>
		/// Both lists are created in OnEnable, so they are null until the component first enables,
		/// and anything tracked before a disable is dropped on the next enable.
		/// </summary>
		public List<Transform> MultiLeftHeld { get; private set; }
		public List<Transform> MultiRightHeld { get; private set; }
		/// <summary>
		/// The multi-hold methods set these to "hand's multi list is not empty"; the public setters
		/// let other code override that, and the teleport handler and distance checks read them.
		/// </summary>
		public bool LeftIsHolding { get; set; }
		public bool RightIsHolding { get; set; }
		/// <summary>
		/// Gate SetLeftPointer, SetRightPointer and the teleport restore; set per platform in
		/// OnEnable and by the mobile tracking handler.
		/// </summary>
		public bool LeftHandIsAllowed { get; private set; }
		public bool RightHandIsAllowed { get; private set; }
		/// <summary>
		/// Decided by the first object grabbed into an empty hand and cleared only when that hand's
		/// multi list empties again.
		/// </summary>
		public bool LeftIsHoldingWifiPackages { get; private set; }
		public bool RightIsHoldingWifiPackages { get; private set; }
		public Transform LeftPointedAtTransform { get; private set; }
		public Transform RightPointedAtTransform { get; private set; }
		public bool HandsDisabled { get; private set; }
		public bool AtLeastOnePointAtInteractable { get { return atleastOnePointAtInteractable; } }

		/// <summary>
		/// Raycast mask swapped in while the pause menu is open, so pointers only hit that layer.
		/// </summary>
		[SerializeField] public LayerMask PauseMenuLayerMask;
		/// <summary>
		/// Found in OnEnable among each hand's children; each hand must have one or OnEnable fails
		/// on the next line that uses it.
		/// </summary>
		private LineRenderer LeftHandPointer;
		private LineRenderer RightHandPointer;
		
		private InputManager inputManager;
		private ApplicationManager applicationManager;

		/// <summary>
		/// Every registered interactable; the second list keeps just the Distance ones so Update
		/// can check their range without filtering each frame.
		/// </summary>
		private List<RPC_Interactable> interactableObjects = new List<RPC_Interactable>();
		private List<RPC_Interactable> distanceInteractables = new List<RPC_Interactable>();

		/// <summary>
		/// Update raycasts from a hand only while its flag is true; every setter here also changes
		/// the matching LineRenderer.enabled so beam and raycast stay in step.
		/// </summary>
		private bool leftPointerOn;
		private bool rightPointerOn;

		private Transform leftHandRayStartTransform;
		private Transform rightHandRayStartTransform;
		private float rayDistance;
		private LayerMask raycastLayerMask;
		private Vector3 leftPointerFwd;
		private Vector3 rightPointerFwd;

		/// <summary>
		/// Current and last-frame targets per hand; comparing them is how Update spots a change of
		/// aimed-at object and tells the hand once, not every frame.
		/// </summary>
		private RPC_Interactable leftInteractTarget;
		private RPC_Interactable rightInteractTarget;
		private RPC_Interactable previousLeftInteractTarget;
		private RPC_Interactable previousRightInteractTarget;
		/// <summary>
		/// Recomputed by a full scan in RemoveInteractable; AddInteractable only ever sets them
		/// true.
		/// </summary>
		private bool atleastOnePointAtInteractable;
		private bool atLeastOneDistanceInteractable;

		/// <summary>
		/// 1000 marks a hand that is not configured for grabbing, so any DistanceThreshold below
		/// 1000 is never reached for that hand.
		/// </summary>
		private float leftHandInteractDistance = 1000.0f;
		private float rightHandInteractDistance = 1000.0f;
		
        void OnEnable()
        {
	        MultiLeftHeld = new List<Transform>();
	        MultiRightHeld = new List<Transform>();
	        LeftHeld = null;
	        RightHeld = null;
	        HandsDisabled = false;

	        // ApplicationManager.Instance is used without a null check, so it must exist before
	        // this component enables.
	        applicationManager = ApplicationManager.Instance;

	        inputManager = applicationManager.InputManager;

	        if (TeleportManager.Instance != null)
	        {
		        TeleportManager.TeleportVisualActive += TogglePointersForTeleport;
	        }

	        PauseMenu.PauseMenuStateUpdated += PauseMenu_PauseMenuStateUpdated;

			// The left hand starts inactive and not allowed; on tethered platforms the
			// DefaultGrabHand switch below may allow it again, but this method does not reactivate
			// its GameObject.
			LeftHand.gameObject.SetActive(false);
	        LeftHandIsAllowed = false;
	        leftPointerOn = false;

	        // Subscribe first, then call the handler once with the current state, so a controller
	        // already tracking at enable time is picked up and not only later changes.
	        InputManager.MobileControllerTrackingUpdated += MobileControllerTrackingUpdated;

            if (inputManager != null)
            {
	            MobileControllerTrackingUpdated(inputManager.MobileControllerIsTracking);
            }

			LeftHandPointer = LeftHand.GetComponentInChildren<LineRenderer>();
			RightHandPointer = RightHand.GetComponentInChildren<LineRenderer>();

	        // Beams start hidden; TogglePointers turns them on once a PointAt interactable
	        // registers.
	        LeftHandPointer.enabled = false;
	        RightHandPointer.enabled = false;

	        // Tethered: wider beam, and the allowed hands follow DefaultGrabHand (Left allows only
	        // the left hand, for example). Mobile: only width and material are set, and the right
	        // hand is allowed later by the tracking handler.
	        if (applicationManager.PlatformManager.IsTethered)
            {
                LeftHandPointer.startWidth = TetheredPointerWidth;
                LeftHandPointer.endWidth = TetheredPointerWidth;
                LeftHandPointer.material = TetheredPointerMaterial;

                RightHandPointer.startWidth = TetheredPointerWidth;
                RightHandPointer.endWidth = TetheredPointerWidth;
                RightHandPointer.material = TetheredPointerMaterial;

	            switch (inputManager.DefaultGrabHand)
	            {
		            case Handedness.Both:
		            {
			            LeftHandIsAllowed = true;
			            RightHandIsAllowed = true;

			            break;
		            }
		            case Handedness.Left:
		            {
			            LeftHandIsAllowed = true;
			            RightHandIsAllowed = false;

			            break;
		            }
		            case Handedness.Right:
		            {
			            RightHandIsAllowed = true;
			            LeftHandIsAllowed = false;

			            break;
		            }
		            default: break;
	            }
            }
            else
            {
                LeftHandPointer.startWidth = MobilePointerWidth;
                LeftHandPointer.endWidth = MobilePointerWidth;
                LeftHandPointer.material = MobilePointerMaterial;

                RightHandPointer.startWidth = MobilePointerWidth;
                RightHandPointer.endWidth = MobilePointerWidth;
                RightHandPointer.material = MobilePointerMaterial;
            }

            // Ray length and mask are read once here; the pause-menu handler swaps the mask
            // afterwards.
            if (inputManager != null)
            {
	            rayDistance = inputManager.ControllerRayDistance;
	            raycastLayerMask = inputManager.InteractionLayerMask;
            }
        }

        /// <summary>
        /// Removes the same handlers OnEnable added, so a disabled component gets no callbacks.
        /// </summary>
        void OnDisable()
        {
	        if (TeleportManager.Instance != null)
	        {
		        TeleportManager.TeleportVisualActive -= TogglePointersForTeleport;
	        }

	        PauseMenu.PauseMenuStateUpdated -= PauseMenu_PauseMenuStateUpdated;

	        InputManager.MobileControllerTrackingUpdated -= MobileControllerTrackingUpdated;
        }

        private void PauseMenu_PauseMenuStateUpdated(bool active)
        {
	        // Closing the menu reads the input manager's mask again rather than restoring a saved
	        // copy.
	        raycastLayerMask = active ? PauseMenuLayerMask : inputManager.InteractionLayerMask;
        }

		/// <summary>
		/// Whichever Gear VR remote is tracked, left or right, it is driven through the RightHand
		/// object; a false status changes nothing here.
		/// </summary>
		private void MobileControllerTrackingUpdated(bool trackedStatus)
		{
			if (trackedStatus)
			{
				switch (applicationManager.InputManager.ConnectedGearVRController)
				{
					case OVRInput.Controller.LTrackedRemote:
						RightHand.gameObject.SetActive(true);
						RightHandIsAllowed = true;
						RightHand.MobileController = OVRInput.Controller.LTrackedRemote;
						break;

					case OVRInput.Controller.RTrackedRemote:
						RightHand.gameObject.SetActive(true);
						RightHandIsAllowed = true;
						RightHand.MobileController = OVRInput.Controller.RTrackedRemote;
						break;
				}
			}
		}

		/// <summary>
		/// Duplicates are ignored. The first PointAt interactable turns the pointers on; Distance
		/// ones also join distanceInteractables for Update's range checks.
		/// </summary>
		public void AddInteractable(RPC_Interactable interactObjectToAdd)
		{
			if (!interactableObjects.Contains(interactObjectToAdd))
			{
				interactableObjects.Add(interactObjectToAdd);

				if (interactObjectToAdd.GrabType == GrabType.PointAt)
				{
					if (!atleastOnePointAtInteractable)
					{
						atleastOnePointAtInteractable = true;
						TogglePointers(true);
					}
				}
				else if (interactObjectToAdd.GrabType == GrabType.Distance)
				{
					if (!distanceInteractables.Contains(interactObjectToAdd))
					{
						distanceInteractables.Add(interactObjectToAdd);
					}

					if (!atLeastOneDistanceInteractable)
					{
						atLeastOneDistanceInteractable = true;
					}
				}
			}
		}

		/// <summary>
		/// After removal both flags are rebuilt by scanning what remains. Example: removing the
		/// last PointAt while a Distance one remains gives distance true and point-at false, so the
		/// pointers go off.
		/// </summary>
		public void RemoveInteractable(RPC_Interactable interactObjectToRemove)
		{
			if (interactableObjects.Contains(interactObjectToRemove))
			{
				interactableObjects.Remove(interactObjectToRemove);

				if (distanceInteractables.Contains(interactObjectToRemove))
				{
					distanceInteractables.Remove(interactObjectToRemove);
				}

				atLeastOneDistanceInteractable = false;
				atleastOnePointAtInteractable = false;

				if (interactableObjects.Count > 0)
				{
					foreach (var interactObj in interactableObjects)
					{
						if (interactObj.GrabType == GrabType.Distance)
						{
							atLeastOneDistanceInteractable = true;
						}

						if (interactObj.GrabType == GrabType.PointAt)
						{
							atleastOnePointAtInteractable = true;
						}
					}
				}

				if (!atleastOnePointAtInteractable)
				{
					TogglePointers(false);
				}
			}
		}

		/// <summary>
		/// Sends the state to the pointer setters that match DefaultGrabHand; with no input manager
		/// or any other value, nothing changes.
		/// </summary>
		public void TogglePointers(bool state)
		{
			if (inputManager != null)
			{
				switch (inputManager.DefaultGrabHand)
				{
					case Handedness.Both:
					{
						SetLeftPointer(state);
						SetRightPointer(state);
						break;
					}
					case Handedness.Left:
					{
						SetLeftPointer(state);
						break;
					}
					case Handedness.Right:
					{
						SetRightPointer(state);
						break;
					}
				}
			}
		}

		/// <summary>
		/// The call is ignored unless the hand is allowed and DefaultGrabHand covers it, so a
		/// forbidden hand's beam keeps its current state.
		/// </summary>
		public void SetLeftPointer(bool state)
		{
			if (LeftHandIsAllowed)
			{
				if (inputManager.DefaultGrabHand == Handedness.Both || inputManager.DefaultGrabHand == Handedness.Left)
				{
					leftPointerOn = state;
					LeftHandPointer.enabled = state;
				}
			}
		}

		public void SetRightPointer(bool state)
		{
			if (RightHandIsAllowed)
			{
				if (inputManager.DefaultGrabHand == Handedness.Both || inputManager.DefaultGrabHand == Handedness.Right)
				{
					rightPointerOn = state;
					RightHandPointer.enabled = state;
				}
			}
		}

		/// <summary>
		/// While the teleport visual is active both beams are hidden with no checks. When it ends,
		/// a beam returns only if a PointAt interactable exists, the hand is allowed and
		/// configured, and it is not holding anything.
		/// </summary>
		public void TogglePointersForTeleport(bool isActive)
		{
			if (isActive)
			{
				leftPointerOn = false;
				LeftHandPointer.enabled = false;

				rightPointerOn = false;
				RightHandPointer.enabled = false;
			}
			else
			{
				if (atleastOnePointAtInteractable)
				{
					if (LeftHandIsAllowed)
					{
						if (inputManager.DefaultGrabHand == Handedness.Both || inputManager.DefaultGrabHand == Handedness.Left)
						{
							if (!LeftIsHolding)
							{
								leftPointerOn = true;
								LeftHandPointer.enabled = true;
							}
						}
					}

					if (RightHandIsAllowed)
					{
						if (inputManager.DefaultGrabHand == Handedness.Both || inputManager.DefaultGrabHand == Handedness.Right)
						{
							if (!RightIsHolding)
							{
								rightPointerOn = true;
								RightHandPointer.enabled = true;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// For each active hand, clears target bookkeeping so no stale target survives, then stops
		/// its interactions. Update does nothing while HandsDisabled is true.
		/// </summary>
		public void DisableHands()
		{
			HandsDisabled = true;

			if (LeftHand.gameObject.activeSelf)
			{
				leftInteractTarget = null;
				previousLeftInteractTarget = null;

				LeftPointedAtTransform = null;

				LeftHand.DisableInteractions();
			}

			if (RightHand.gameObject.activeSelf)
			{
				rightInteractTarget = null;
				previousRightInteractTarget = null;

				RightPointedAtTransform = null;

				RightHand.DisableInteractions();
			}

			if (atleastOnePointAtInteractable)
			{
				TogglePointers(false);
			}
		}

		/// <summary>
		/// Targets were cleared in DisableHands, so the next Update starts each hand with no
		/// current or previous target; pointers return only if a PointAt interactable is
		/// registered.
		/// </summary>
		public void EnableHands()
		{
			HandsDisabled = false;

			if (LeftHand.gameObject.activeSelf)
			{
				LeftHand.EnableInteractions();
			}

			if (RightHand.gameObject.activeSelf)
			{
				RightHand.EnableInteractions();
			}

			if (atleastOnePointAtInteractable)
			{
				TogglePointers(true);
			}
		}

        private void Update()
        {
	        if (!HandsDisabled)
	        {
		        if (leftPointerOn)
		        {
			        // The ray starts from the controller's custom pointer transform when set,
			        // otherwise from the controller itself.
			        leftHandRayStartTransform = LeftHand.UseCustomPointerPos ? LeftHand.CustomPointerPosition : LeftHand.transform;

			        // By default the beam is drawn IdlePointerLength along forward (0.2 from the
			        // origin with the defaults); it is stretched to the hit point only when a
			        // PointAt target is hit.
			        LeftHandPointer.SetPosition(0, leftHandRayStartTransform.position);
			        leftPointerFwd = leftHandRayStartTransform.forward * IdlePointerLength;
			        LeftHandPointer.SetPosition(1, leftHandRayStartTransform.position + leftPointerFwd);

			        // Last frame's target is saved before the raycast so it can be compared with
			        // this frame's.
			        previousLeftInteractTarget = leftInteractTarget;

			        RaycastHit leftHit;

			        // The bool result is not used; on a miss leftHit.collider is null, which the
			        // next line handles.
			        Physics.Raycast(leftHandRayStartTransform.position, leftHandRayStartTransform.forward, out leftHit, rayDistance,
				        raycastLayerMask);

			        LeftPointedAtTransform = leftHit.collider == null ? null : leftHit.collider.transform;

			        if (LeftPointedAtTransform != null)
			        {
				        // Only the hit collider's own transform is searched, so an interactable on
				        // a parent object is not found.
				        leftInteractTarget = LeftPointedAtTransform.GetComponent<RPC_Interactable>();
				        

				        if (leftInteractTarget != null && leftInteractTarget.enabled)
				        {
					        if (leftInteractTarget.GrabType == GrabType.PointAt)
					        {
						        LeftHandPointer.SetPosition(1, leftHit.point);

						        // On a new PointAt target the hand registers the new one, then
						        // drops the old one, which may be null when nothing was targeted
						        // before.
						        if (leftInteractTarget != previousLeftInteractTarget)
						        {
							        LeftHand.AddInteractable(leftInteractTarget);
							        LeftHand.RemoveInteractable(previousLeftInteractTarget);
							        previousLeftInteractTarget = leftInteractTarget;
						        }
					        }
					        else if (previousLeftInteractTarget != null && previousLeftInteractTarget.GrabType == GrabType.PointAt)
					        {
						        // Hit an enabled interactable that is not PointAt: only a previous
						        // PointAt target is dropped, so a previous Distance target is left
						        // with the hand.
						        LeftHand.RemoveInteractable(previousLeftInteractTarget);
						        previousLeftInteractTarget = null;
					        }
				        }
				        else if (previousLeftInteractTarget != null)
				        {
					        // Hit something with no enabled interactable: the previous target is
					        // dropped whatever its type.
					        LeftHand.RemoveInteractable(previousLeftInteractTarget);
					        previousLeftInteractTarget = null;
				        }
			        }
			        else
			        {
						// Nothing hit: the current target is dropped and cleared, so the next
						// frame starts with no previous target.
						if (leftInteractTarget != null)
						{
							LeftHand.RemoveInteractable(leftInteractTarget);
							leftInteractTarget = null;
						}
			        }
		        }

		        // Same steps as the left hand, using the right controller, beam and target fields.
		        if (rightPointerOn)
		        {
			        rightHandRayStartTransform = RightHand.UseCustomPointerPos ? RightHand.CustomPointerPosition : RightHand.transform;

			        RightHandPointer.SetPosition(0, rightHandRayStartTransform.position);
			        rightPointerFwd = rightHandRayStartTransform.forward * IdlePointerLength;
			        RightHandPointer.SetPosition(1, rightHandRayStartTransform.position + rightPointerFwd);

			        previousRightInteractTarget = rightInteractTarget;

			        RaycastHit rightHit;

			        Physics.Raycast(rightHandRayStartTransform.position, rightHandRayStartTransform.forward, out rightHit, rayDistance,
				        raycastLayerMask);

			        RightPointedAtTransform = rightHit.collider == null ? null : rightHit.collider.transform;

			        if (RightPointedAtTransform != null)
			        {
				        rightInteractTarget = RightPointedAtTransform.GetComponent<RPC_Interactable>();

				        if (rightInteractTarget != null && rightInteractTarget.enabled)
				        {
					        if (rightInteractTarget.GrabType == GrabType.PointAt)
					        {
						        RightHandPointer.SetPosition(1, rightHit.point);

						        if (rightInteractTarget != previousRightInteractTarget)
						        {
							        RightHand.AddInteractable(rightInteractTarget);
							        RightHand.RemoveInteractable(previousRightInteractTarget);

							        previousRightInteractTarget = rightInteractTarget;
						        }
					        }
					        else if (previousRightInteractTarget != null && previousRightInteractTarget.GrabType == GrabType.PointAt)
					        {
						        RightHand.RemoveInteractable(previousRightInteractTarget);
						        previousRightInteractTarget = null;
					        }
				        }
				        else if (previousRightInteractTarget != null)
				        {
					        RightHand.RemoveInteractable(previousRightInteractTarget);
					        previousRightInteractTarget = null;

				        }
			        }
			        else
			        {
						if (rightInteractTarget != null)
						{
							RightHand.RemoveInteractable(rightInteractTarget);
							rightInteractTarget = null;
						}
			        }
		        }

		        // Each frame every Distance interactable is measured against the configured hands,
		        // regardless of the pointers.
		        if (atLeastOneDistanceInteractable)
		        {
			        foreach (var interactObj in distanceInteractables)
			        {
				        switch (inputManager.DefaultGrabHand)
				        {
					        case Handedness.Both:
					        {
						        leftHandInteractDistance = Vector3.Distance(LeftHand.Position, interactObj.Position);
						        rightHandInteractDistance = Vector3.Distance(RightHand.Position, interactObj.Position);
						        break;
					        }
					        case Handedness.Left:
					        {
						        leftHandInteractDistance = Vector3.Distance(LeftHand.Position, interactObj.Position);
						        rightHandInteractDistance = 1000.0f;
						        break;
					        }
					        case Handedness.Right:
					        {
						        leftHandInteractDistance = 1000.0f;
						        rightHandInteractDistance = Vector3.Distance(RightHand.Position, interactObj.Position);
						        break;
					        }
				        }

				        // Example: with a threshold of 0.5, a distance of 0.3 adds the object to a
				        // hand that is not holding; at 0.6 it is removed. Removal happens even
				        // while the hand is holding.
				        if (leftHandInteractDistance <= interactObj.DistanceThreshold)
				        {
					        if (!LeftIsHolding && !LeftHand.GrabbableInteractables.Contains(interactObj))
					        {
						        LeftHand.AddInteractable(interactObj);
					        }
				        }
				        else
				        {
					        if (LeftHand.GrabbableInteractables.Contains(interactObj))
					        {
						        LeftHand.RemoveInteractable(interactObj);
					        }
				        }

				        if (rightHandInteractDistance <= interactObj.DistanceThreshold)
				        {
					        if (!RightIsHolding && !RightHand.GrabbableInteractables.Contains(interactObj))
					        {
						        RightHand.AddInteractable(interactObj);
					        }
				        }
				        else
				        {
					        if (RightHand.GrabbableInteractables.Contains(interactObj))
					        {
						        RightHand.RemoveInteractable(interactObj);
					        }
				        }
			        }
		        }
	        }
        }

		/// <summary>
		/// Stores the held transform, passes it to the controller, then refreshes the mesh
		/// visibility; the two-argument overloads do the same.
		/// </summary>
		public void UpdateLeftHandHoldInfo(Transform leftHeld)
        {
			LeftHeld = leftHeld;
	        LeftHand.HeldObject = LeftHeld;

	        UpdateLeftHandVisual();
		}

		public void UpdateRightHandHoldInfo(Transform rightHeld)
        {
			RightHeld = rightHeld;
	        RightHand.HeldObject = RightHeld;

	        UpdateRightHandVisual();
        }

		public void UpdateLeftHandHoldInfo(Transform leftHeld, bool leftIsHolding)
		{
			LeftHeld = leftHeld;
	        LeftHand.HeldObject = LeftHeld;

	        UpdateLeftHandVisual();
		}

		public void UpdateRightHandHoldInfo(Transform rightHeld, bool rightIsHolding)
		{
			RightHeld = rightHeld;
	        RightHand.HeldObject = RightHeld;

	        UpdateRightHandVisual();
        }

		/// <summary>
		/// Only refreshes the mesh visibility from the hand's current held transform.
		/// </summary>
		public void UpdateLeftHandHoldInfo(bool leftIsHolding)
		{
			UpdateLeftHandVisual();
		}

		public void UpdateRightHandHoldInfo(bool rightIsHolding)
		{
			UpdateRightHandVisual();
		}

		/// <summary>
		/// Adds the transform when it is absent and not being released, and removes it when present
		/// and being released; any other combination changes nothing and raises no event. Example:
		/// grabbing a Wi-Fi package and then a plain one leaves LeftIsHoldingWifiPackages true.
		/// </summary>
		public void UpdateLeftMultiHold(Transform leftTransform, bool isReleasing = false)
		{
			if (MultiLeftHeld.Contains(leftTransform))
			{
				if (isReleasing)
				{
					MultiLeftHeld.Remove(leftTransform);
					LeftIsHolding = MultiLeftHeld.Count > 0;

					if (!LeftIsHolding)
					{
						LeftIsHoldingWifiPackages = false;
					}

					ObjectMultiReleased(Handedness.Left, leftTransform);
				}
			}
			else
			{
				if (!isReleasing)
				{
					MultiLeftHeld.Add(leftTransform);

					if (!LeftIsHolding)
					{
						LeftIsHoldingWifiPackages = leftTransform.GetComponent<Package>() != null && leftTransform.GetComponent<Package>().IsWifiPackage;
					}

					LeftIsHolding = MultiLeftHeld.Count > 0;

					ObjectMultiGrabbed(Handedness.Left, leftTransform);
				}
			}
		}

		/// <summary>
		/// Same logic as UpdateLeftMultiHold, for the right hand's list, flags and events.
		/// </summary>
		public void UpdateRightMultiHold(Transform rightTransform, bool isReleasing = false)
		{
			if (MultiRightHeld.Contains(rightTransform))
			{
				if (isReleasing)
				{
					MultiRightHeld.Remove(rightTransform);
					RightIsHolding = MultiRightHeld.Count > 0;

					if (!RightIsHolding)
					{
						RightIsHoldingWifiPackages = false;
					}

					ObjectMultiReleased(Handedness.Right, rightTransform);
				}
			}
			else
			{
				if (!isReleasing)
				{
					MultiRightHeld.Add(rightTransform);

					if (!RightIsHolding)
					{
						RightIsHoldingWifiPackages = rightTransform.GetComponent<Package>() != null && rightTransform.GetComponent<Package>().IsWifiPackage;
					}

					RightIsHolding = MultiRightHeld.Count > 0;

					ObjectMultiGrabbed(Handedness.Right, rightTransform);
				}
			}
		}

		/// <summary>
		/// Every transform in both lists must carry an RPC_Pickup, which is forced to end its
		/// interaction before the lists are cleared; both single held transforms are then nulled
		/// and passed to their controllers.
		/// </summary>
		public void ClearAllHands()
		{
			for (int i = 0; i < MultiRightHeld.Count; i++)
			{
				MultiRightHeld[i].GetComponent<RPC_Pickup>().ForceEndInteractionForVacuumGun();
			}
			
			MultiRightHeld.Clear();
			RightIsHolding = false;
			RightIsHoldingWifiPackages = false;

			LeftHeld = null;
	        LeftHand.HeldObject = LeftHeld;
	        
	        for (int i = 0; i < MultiLeftHeld.Count; i++)
			{
				MultiLeftHeld[i].GetComponent<RPC_Pickup>().ForceEndInteractionForVacuumGun();
			}
	        
	        MultiLeftHeld.Clear();
			LeftIsHolding = false;
			LeftIsHoldingWifiPackages = false;

			RightHeld = null;
	        RightHand.HeldObject = RightHeld;
		}

		/// <summary>
		/// Does nothing when HideHandsOnHold is false, so the mesh keeps whatever visibility it
		/// had.
		/// </summary>
		private void UpdateLeftHandVisual()
		{
			if (HideHandsOnHold)
			{
				if (LeftHeld != null)
				{
					LeftHand.ControllerMeshTransform.gameObject.SetActive(false);
				}
				else
				{
					LeftHand.ControllerMeshTransform.gameObject.SetActive(true);
				}
			}
		}

		private void UpdateRightHandVisual()
		{
			if (HideHandsOnHold)
			{
				if (RightHeld != null)
				{
					RightHand.ControllerMeshTransform.gameObject.SetActive(false);
				}
				else
				{
					RightHand.ControllerMeshTransform.gameObject.SetActive(true);
				}
			}
		}
	}
}
