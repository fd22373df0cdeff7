/*
 * Tracks one hand controller and the grabbable objects it is touching. On enable it looks up the
 * singleton managers, registers itself with the teleport manager and finds the opposite hand
 * through the hand manager. It also swaps in the controller mesh and materials for the detected
 * device. AddInteractable and RemoveInteractable keep a duplicate-free list that drives object
 * highlights, the controller outline and haptic feedback, and DisableInteractions and
 * EnableInteractions switch that feedback off and on. Each frame Update publishes the first list
 * entry and, unless controllers are driven in FixedUpdate, polls OVRInput and copies the
 * controller's local pose onto this transform.
 */
using System.Collections.Generic;
using Core.RapidPrototype;
using UnityEngine;
using UnityEngine.XR;

namespace Core
{
    //
    // A simple class representing the Vector Representation
    // of a single VR Controller (Touch, Wand, Hand, etc)
    public class VRController : MonoBehaviour
    {
        #region Private Variables

        private TeleportManager teleportManager;
        private ApplicationManager applicationManager;
        private HandManager handManager;

        #endregion // Private Variables

        #region Inspector

        [SerializeField]
        private XRNode hand;
        [SerializeField]
        public Transform ControllerMeshTransform;
        [SerializeField]
        public Transform WifiPackageShootLocation;
        [SerializeField]
        public bool UseCustomPointerPos;
        [SerializeField]
        public Transform CustomPointerPosition;
        [SerializeField]
        public NetworkCollapse.VacuumGun VacuumGunRef;

        #endregion // Inspector

        #region Public Variables

        /// <summary>
        /// OVRInput device whose local rotation and position Update copies onto this transform.
        /// </summary>
        public OVRInput.Controller MobileController { get; set; }
        /// <summary>
        /// Compared by the opposite hand's RemoveInteractable against an interactable's transform
        /// to decide whether to drop its highlight.
        /// </summary>
        public Transform HeldObject { get; set; }

        public XRNode Hand { get { return hand;} }
        public Handedness CoreHand { get; private set; }
        public Vector3 Velocity { get; private set; }
        public float VelocityMag { get; private set; }
        public Vector3 Position { get { return transform.position; } }
        public Quaternion Rotation { get { return transform.rotation; } }
        public Vector3 Scale { get { return transform.localScale; } }
        public Vector3 Forward { get { return transform.forward; } }
        public VRControllerHighlight ControllerHighlight { get; private set; }

        #endregion // Public Variables

        #region Private Variables

        private Vector3 lastPos = Vector3.zero;
        private MeshFilter controllerMeshFilter;
        private Vector3 diff;
        private Vector3 rawVel;
        private bool interactionsDisabled = false;
        /// <summary>
        /// Assigned in OnEnable from the hand manager, and dereferenced by RemoveInteractable
        /// whenever interactions are enabled.
        /// </summary>
        private VRController otherHand;

        #endregion // Private Variables

        [HideInInspector]
        public List<RPC_Interactable> GrabbableInteractables = new List<RPC_Interactable>();
        [HideInInspector]
        public RPC_Interactable FirstGrabbable;

        private Outline controllerOutline;

        /// <summary>
        /// The null checks resolve each singleton once, so later re-enables keep the first
        /// references. ControllerMeshTransform must carry a MeshFilter and MeshRenderer, and an
        /// Outline must exist among the children.
        /// </summary>
        void OnEnable()
        {
            if (applicationManager == null)
            {
                applicationManager = ApplicationManager.Instance;
            }

            if (teleportManager == null)
            {
                teleportManager = TeleportManager.Instance;
                if (teleportManager != null)
                {
                    // Registration only runs the first time the teleport manager is found, because
                    // on later enables the field is already set.
                    UpdateTeleportHands();
                }
            }

            if (handManager == null)
            {
                handManager = HandManager.Instance;
            }

            controllerOutline = GetComponentInChildren<Outline>();

            // Starts hidden so the outline only appears once an interactable is added.
            HideOutline();

            controllerMeshFilter = ControllerMeshTransform.GetComponent<MeshFilter>();

            // For any node other than LeftHand or RightHand, CoreHand keeps its default and
            // otherHand stays null.
            if (hand == XRNode.LeftHand)
            {
                CoreHand = Handedness.Left;
                otherHand = handManager.RightHand;
            }
            else if (hand == XRNode.RightHand)
            {
                CoreHand = Handedness.Right;
                otherHand = handManager.LeftHand;
            }

            // Enabling always starts with interactions allowed, even if the controller was
            // disabled while interactions were off.
            interactionsDisabled = false;

            // Selects the Go mesh and materials on that device and the Gear VR set otherwise,
            // copying the material list into the array the renderer takes.
            if (applicationManager.PlatformManager.IsOculusGo)
            {
                controllerMeshFilter.mesh = handManager.OculusGoControllerMesh;
                ControllerMeshTransform.GetComponent<MeshRenderer>().materials = handManager.OculusGoControllerMaterials.ToArray();
            }
            else
            {
                controllerMeshFilter.mesh = handManager.GearVRControllerMesh;
                ControllerMeshTransform.GetComponent<MeshRenderer>().materials = handManager.GearVRControllerMaterials.ToArray();
            }
        }

        /// <summary>
        /// Duplicates are ignored, so highlight and haptics fire only on first entry. The Count
        /// check always passes after an Add, so only the disabled flag matters. Items added while
        /// disabled stay listed unlit until EnableInteractions lights them.
        /// </summary>
        public void AddInteractable(RPC_Interactable interactableToAdd)
        {
            if (!GrabbableInteractables.Contains(interactableToAdd))
            {
                GrabbableInteractables.Add(interactableToAdd);

                if (GrabbableInteractables.Count > 0 && !interactionsDisabled)
                {
                    interactableToAdd.ShowSelfHighlight(true);
                    ShowOutline();

                    if (interactableToAdd.ForceFeedbackComponent != null)
                    {
                        interactableToAdd.ForceFeedbackComponent.PlayHighlightFeedback(CoreHand);
                    }
                }
            }
        }

        /// <summary>
        /// Unknown items are ignored. Whether the object's highlight goes depends on the opposite
        /// hand. Example: both hands touch a cube and the left one leaves. If the right hand holds
        /// it or no longer lists it, the highlight is hidden; otherwise it stays lit for the right
        /// hand.
        /// </summary>
        public void RemoveInteractable(RPC_Interactable interactableToRemove)
        {
            if (GrabbableInteractables.Contains(interactableToRemove))
            {
                GrabbableInteractables.Remove(interactableToRemove);
                if (interactionsDisabled)
                {
                    interactableToRemove.HideSelfHighlight(false);
                }
                else
                {
                    if (otherHand.HeldObject == interactableToRemove.transform)
                    {
                        interactableToRemove.HideSelfHighlight(true);
                    }

                    if (!otherHand.GrabbableInteractables.Contains(interactableToRemove))
                    {
                        interactableToRemove.HideSelfHighlight(true);
                    }
                }

                // The outline and unhighlight haptic only play when the last item leaves, using
                // the feedback component of the item that left.
                if (GrabbableInteractables.Count <= 0 && !interactionsDisabled)
                {
                    HideOutline();
                    if (interactableToRemove.ForceFeedbackComponent != null)
                    {
                        interactableToRemove.ForceFeedbackComponent.PlayUnHighlightFeedback(CoreHand);
                    }
                }
            }
        }

        public void ShowOutline()
        {
            controllerOutline.enabled = true;
        }

        public void HideOutline()
        {
            controllerOutline.enabled = false;
        }

        /// <summary>
        /// Clears the list, so EnableInteractions re-lights nothing unless objects are added again.
        /// The opposite hand's list is not consulted when hiding highlights.
        /// </summary>
        public void DisableInteractions()
        {
            interactionsDisabled = true;
            HideOutline();

            if (GrabbableInteractables.Count > 0)
            {
                foreach (var interactable in GrabbableInteractables)
                {
                    interactable.HideSelfHighlight(false);
                }
            }

            GrabbableInteractables.Clear();
        }

        /// <summary>
        /// Restores the outline, highlights and highlight haptics for every item added while
        /// interactions were disabled.
        /// </summary>
        public void EnableInteractions()
        {
            interactionsDisabled = false;

            if (GrabbableInteractables.Count > 0)
            {
                ShowOutline();

                foreach (var interactable in GrabbableInteractables)
                {
                    interactable.ShowSelfHighlight(false);

                    if (interactable.ForceFeedbackComponent != null)
                    {
                        interactable.ForceFeedbackComponent.PlayHighlightFeedback(CoreHand);
                    }
                }
            }
        }

        /// <summary>
        /// Any node other than the two hands leaves the teleport manager unchanged.
        /// </summary>
        void UpdateTeleportHands()
        {
            if (teleportManager != null)
            {
                switch (hand)
                {
                    case XRNode.LeftHand:
                        teleportManager.LeftHand = this;
                        break;
                    case XRNode.RightHand:
                        teleportManager.RightHand = this;
                        break;
                }
            }
        }

        void Update()
        {
            // Refreshed every frame; null when nothing is touched.
            FirstGrabbable = GrabbableInteractables.Count == 0 ? null : GrabbableInteractables[0];

            // When the platform flags controllers as using FixedUpdate, this method neither polls
            // input nor moves the transform.
            if (!applicationManager.PlatformManager.ControllersUseFixedUpdate)
            {
                // Refreshes OVRInput state before reading the pose, so the pose belongs to the
                // current frame.
                OVRInput.Update();
                transform.localRotation = OVRInput.GetLocalControllerRotation(MobileController);
                transform.localPosition = OVRInput.GetLocalControllerPosition(MobileController);
            }
        }
    }
}
