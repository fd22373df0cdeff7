using UnityEngine;
using Core.Input;

namespace Core.RapidPrototype
{
    public class RPC_Base_Interactable : RPC_Base
    {
        #region Protected Variables

        protected VRController GrabbingHand;
        protected VRController NonGrabbingHand;
        protected VRController ReleasingHand;

        #endregion

        #region Public Parameters

        [Tooltip("This object should highlight the controllers, indicating it can be grabbed, when the grab condition is met.")]
        [SerializeField]
        public bool ShouldHighlight = true;

        /// <summary>
        /// The method to activate interactions on this object.
        /// </summary>
        [Tooltip("Method to use to pickup this object. In order of fastest to slowest performance: Overlap, PointAt, Distance.")]
        [SerializeField]
        public GrabType GrabType = GrabType.Overlap;

        /// <summary>
        /// The max distance to pickup this object.
        /// </summary>
        [Tooltip("When GrabType is set to 'Overlap', this defines the maximum distance that distance-activated interaction/grab will work.")]
        [SerializeField]
        public float DistanceThreshold = 0.3f;

        /// <summary>
        /// Should the object reset to it's original position when released. Otherwise, drop it and leave it where it is.
        /// </summary>
        [Tooltip("When released, should the object stay where it is, or snap back to it's original position.")]
        [SerializeField]
        public ReleaseType ReleaseType = ReleaseType.SnapBack;

        /// <summary>
        /// Do you want the the object to sweep towards the zone, or pop into the zone?
        /// </summary>
        [Tooltip("When picked up, should the object attach to the hand instantly, or smoothly snap to the hand via interpolation.")]
        [SerializeField]
        public GrabMotion GrabMotion = GrabMotion.Instant;

        /// <summary>
        /// How quickly should any interpolating/snapping happen.
        /// </summary>
        [Tooltip("How quickly should any interpolating/snapping happen (in seconds).")]
        [SerializeField]
        public float SnapSpeed = 0.75f;

        /// <summary>
        /// When the object is grabbed, should the object keep it's offset from the hand, or snap into place at the hand's center
        /// </summary>
        [Tooltip("When picked up, should the object keep it's offset from the hand, or take the position of the hand. When the Grab Motion is set to Interpolate, this setting is ignored.")]
        [SerializeField]
        public GrabAttachment GrabAttachment = GrabAttachment.KeepOffset;

        /// <summary>
        /// Sets whether the object should reset it's local or world origins when it's returned via interpolation/snapping.
        /// </summary>
        [Tooltip("When we release an object, does it reparent under it's original parent, or get parented under the world (no parent).")]
        [SerializeField]
        public bool ReParentOnRelease = false;

        /// <summary>
        /// Get a reference to the force feedback component, if it exists.
        /// </summary>
        public RPC_ForceFeedback ForceFeedbackComponent { get; private set; }

        /// <summary>
        /// Get a reference to the physics component, if it exists.
        /// </summary>
        public RPC_Physics PhysicsComponent { get; private set; }

        /// <summary>
        /// Get a reference to the animation component, if it exists.
        /// </summary>
        public RPC_Animation AnimationComponent { get; private set; }

        /// <summary>
        /// Get a reference to the sfx component, if it exists.
        /// </summary>
        public RPC_SFX SfxComponent { get; private set; }

        /// <summary>
        /// Get a reference to the interaction bridge component, if it exists.
        /// </summary>
        public RPC_InteractionBridge InteractionBridgeComponent { get; private set; }

        /// <summary>
        /// Get a reference to the interaction bridge advanced component, if it exists.
        /// </summary>
        public RPC_InteractionBridgeAdvanced InteractionBridgeAdvancedComponent { get; private set; }

        /// <summary>
        /// Get a reference to the voice over component, if it exists.
        /// </summary>
        public RPC_VO VoiceOverComponent { get; private set; }

        /// <summary>
        /// When the controller is highlighted, should the object itself highlight.
        /// </summary>
        [Tooltip("When the controller is highlighted, this object should highlight self as well.")]
        [SerializeField]
        public bool SelfHighlight = false;

        /// <summary>
        /// The highlight material for self highlighting
        /// </summary>
        [Tooltip("Material to use when self-highlighting.")]
        [SerializeField]
        public Material SelfHighlightMaterial;

        /// <summary>
        /// The highlight outline for self highlighting
        /// </summary>
        [SerializeField]
        public Outline InteractableOutline;

        /// <summary>
        /// Used for global interactable settings to allow for case-by-case items to be different than global settings.
        /// </summary>
        [Tooltip("If set to true, this component will override the default global variables for pickup components on the InputManager in ApplicationManager.")]
        [SerializeField]
        public bool OverrideGlobal = false;

        /// <summary>
        /// Should the object be released when the grab button is released.
        /// </summary>
        [Tooltip("If set to true, the grabbed object will not release from the hand when the interaction button is released. It will stay locked to the hand.")]
        [SerializeField]
        public bool DontRelease = false;

        #endregion

        #region Public Getters

        public VRController PublicReleasingHand { get { return ReleasingHand; } }

        public VRController PublicGrabbingHand { get { return GrabbingHand;  } }

        #endregion

        #region OnEnable & OnDisable

        /// <summary>
        /// OnEnable subscribes the component's events to the manager that executes them.
        /// </summary>
        protected virtual void OnEnable()
        {
            if(!this.OverrideGlobal && rpcManager != null) {
                this.ReParentOnRelease = rpcManager.ReParentOnRelease;
                this.ShouldHighlight = rpcManager.ShouldHighlight;
                this.SelfHighlight = rpcManager.SelfHighlight;
                this.GrabType = rpcManager.GrabType;
                this.GrabMotion = rpcManager.GrabMotion;
                this.DistanceThreshold = rpcManager.DistanceThreshold;
                this.ReleaseType = rpcManager.ReleaseType;
                this.SnapSpeed = rpcManager.SnapSpeed;
                this.GrabAttachment = rpcManager.GrabAttachment;
                this.SelfHighlightMaterial = rpcManager.SelfHighlightMaterial;
            }

            // Add Any Necessary Components
            this.ForceFeedbackComponent = GetComponent<RPC_ForceFeedback>();
            this.PhysicsComponent = GetComponent<RPC_Physics>();
            this.AnimationComponent = GetComponent<RPC_Animation>();
            this.SfxComponent = GetComponent<RPC_SFX>();
            this.InteractionBridgeComponent = GetComponent<RPC_InteractionBridge>();
            this.InteractionBridgeAdvancedComponent = GetComponent<RPC_InteractionBridgeAdvanced>();
            this.VoiceOverComponent = GetComponent<RPC_VO>();


            // Events 
            if (!IsTethered)
            {
                InputManager.APress += InputManager_APress;
            }

            switch (inputManager.DefaultGrabButton)
            {
                case Buttons.A:
                    if (IsTethered)
                        InputManager.APress += InputManager_APress;
                    break;

                case Buttons.B:
                    InputManager.BPress += InputManager_BPress;
                    break;

                case Buttons.X:
                    InputManager.XPress += InputManager_XPress;
                    break;

                case Buttons.Y:
                    InputManager.YPress += InputManager_YPress;
                    break;

                case Buttons.Grip:

                    switch (inputManager.DefaultGrabHand)
                    {
                        case Handedness.Both:

                            InputManager.GripLPress += InputManager_GripLPress;
                            InputManager.GripRPress += InputManager_GripRPress;

                            break;

                        case Handedness.Right:

                            InputManager.GripRPress += InputManager_GripRPress;
                            break;

                        case Handedness.Left:

                            InputManager.GripLPress += InputManager_GripLPress;
                            break;
                    }

                    break;

                case Buttons.Joystick:

                    switch (inputManager.DefaultGrabHand)
                    {
                        case Handedness.Both:

                            InputManager.JoystickLPress += InputManager_JoystickLPress;
                            InputManager.JoystickRPress += InputManager_JoystickRPress;

                            break;

                        case Handedness.Right:

                            InputManager.JoystickRPress += InputManager_JoystickRPress;
                            break;

                        case Handedness.Left:

                            InputManager.JoystickLPress += InputManager_JoystickLPress;
                            break;
                    }

                    break;

                case Buttons.Touchpad:

                    switch (inputManager.DefaultGrabHand)
                    {
                        case Handedness.Both:

                            InputManager.JoystickLPress += InputManager_JoystickLPress;
                            InputManager.JoystickRPress += InputManager_JoystickRPress;

                            break;

                        case Handedness.Right:

                            InputManager.JoystickRPress += InputManager_JoystickRPress;
                            break;

                        case Handedness.Left:

                            InputManager.JoystickLPress += InputManager_JoystickLPress;
                            break;
                    }

                    break;

                case Buttons.Trigger:

                    switch (inputManager.DefaultGrabHand)
                    {
                        case Handedness.Both:

                            InputManager.TriggerLPress += InputManager_TriggerLPress;
                            InputManager.TriggerRPress += InputManager_TriggerRPress;

                            break;

                        case Handedness.Right:

                            InputManager.TriggerRPress += InputManager_TriggerRPress;
                            break;

                        case Handedness.Left:

                            InputManager.TriggerLPress += InputManager_TriggerLPress;
                            break;
                    }

                    break;
            }

        } // end void

        /// <summary>
        /// Un-subscribes the component's events to the manager.
        /// </summary>
        protected virtual void OnDisable()
        {

            //Events
            if (!IsTethered)
            {
                InputManager.APress -= InputManager_APress;
            }

            switch (inputManager.DefaultGrabButton)
            {
                case Buttons.A:
                    InputManager.APress -= InputManager_APress;
                    break;

                case Buttons.B:
                    InputManager.BPress -= InputManager_BPress;
                    break;

                case Buttons.X:
                    InputManager.XPress -= InputManager_XPress;
                    break;

                case Buttons.Y:
                    InputManager.YPress -= InputManager_YPress;
                    break;

                case Buttons.Grip:

                    switch (inputManager.DefaultGrabHand)
                    {
                        case Handedness.Both:

                            InputManager.GripLPress -= InputManager_GripLPress;
                            InputManager.GripRPress -= InputManager_GripRPress;

                            break;

                        case Handedness.Right:

                            InputManager.GripRPress -= InputManager_GripRPress;
                            break;

                        case Handedness.Left:

                            InputManager.GripLPress -= InputManager_GripLPress;
                            break;
                    }
                    break;

                case Buttons.Joystick:

                    switch (inputManager.DefaultGrabHand)
                    {
                        case Handedness.Both:

                            InputManager.JoystickLPress -= InputManager_JoystickLPress;
                            InputManager.JoystickRPress -= InputManager_JoystickRPress;

                            break;

                        case Handedness.Right:

                            InputManager.JoystickRPress -= InputManager_JoystickRPress;
                            break;

                        case Handedness.Left:

                            InputManager.JoystickLPress -= InputManager_JoystickLPress;
                            break;
                    }
                    break;

                case Buttons.Touchpad:

                    switch (inputManager.DefaultGrabHand)
                    {
                        case Handedness.Both:

                            InputManager.JoystickLPress -= InputManager_JoystickLPress;
                            InputManager.JoystickRPress -= InputManager_JoystickRPress;

                            break;

                        case Handedness.Right:

                            InputManager.JoystickRPress -= InputManager_JoystickRPress;
                            break;

                        case Handedness.Left:

                            InputManager.JoystickLPress -= InputManager_JoystickLPress;
                            break;
                    }
                    break;
         
                case Buttons.Trigger:

                    switch (inputManager.DefaultGrabHand)
                    {
                        case Handedness.Both:

                            InputManager.TriggerLPress -= InputManager_TriggerLPress;
                            InputManager.TriggerRPress -= InputManager_TriggerRPress;

                            break;

                        case Handedness.Right:

                            InputManager.TriggerRPress -= InputManager_TriggerRPress;
                            break;

                        case Handedness.Left:

                            InputManager.TriggerLPress -= InputManager_TriggerLPress;
                            break;
                    }
                    break;
            }
            
        } // end void

        #endregion

        #region Input Manager Events

        private void InputManager_YPress(bool isPressed)
        {
            this.GrabAction(isPressed, Handedness.Left);
        } // end void

        private void InputManager_XPress(bool isPressed)
        {
            this.GrabAction(isPressed, Handedness.Left);
        } // end void

        private void InputManager_TriggerRPress(bool isPressed)
        {
            this.GrabAction(isPressed, Handedness.Right);
        } // end void

        private void InputManager_TriggerLPress(bool isPressed)
        {
            this.GrabAction(isPressed, Handedness.Left);
        } // end void

        private void InputManager_JoystickRPress(bool isPressed)
        {
            this.GrabAction(isPressed, Handedness.Right);
        } // end void

        private void InputManager_JoystickLPress(bool isPressed)
        {
            this.GrabAction(isPressed, Handedness.Left);
        } // end void

        private void InputManager_GripRPress(bool isPressed)
        {
            this.GrabAction(isPressed, Handedness.Right);
        } // end void

        private void InputManager_GripLPress(bool isPressed)
        {
            this.GrabAction(isPressed, Handedness.Left);
        } // end void

        private void InputManager_BPress(bool isPressed)
        {
            this.GrabAction(isPressed, Handedness.Right);
        } // end void

        private void InputManager_APress(bool isPressed)
        {
            this.GrabAction(isPressed, Handedness.Right);
        } // end void

        #endregion

        #region Interaction

        private void GrabAction(bool isPressed, Handedness hand)
        {
            if (teleportManager != null)
            {
                if (teleportManager.TeleportActive)
                {
                    return;
                }
            }

            if (handManager != null)
            {
                // Deal with the new grab actions a bit more thoroughly. 

                if (isPressed == true)
                {
                    switch (hand)
                    {
                        case Handedness.Right:

                            this.GrabbingHand = handManager.RightHand;
                            this.NonGrabbingHand = handManager.LeftHand;

                            break;

                        case Handedness.Left:

                            this.GrabbingHand = handManager.LeftHand;
                            this.NonGrabbingHand = handManager.RightHand;

                            break;
                    } // end switch

                    this.BeginGrab();
                }
                else
                {
                    switch (hand)
                    {
                        case Handedness.Right:

                            this.ReleasingHand = handManager.RightHand;

                            break;

                        case Handedness.Left:

                            this.ReleasingHand = handManager.LeftHand;

                            break;

                    } // end switch

                    if (this.DontRelease == false)
                    {
                        this.EndGrab();
                    }

                } // end if/else
            } // end if 
        }

        /// <summary>
        /// Actions to be performed when beginning the interaction/grab action.
        /// </summary>
        protected virtual void BeginGrab() { }

        /// <summary>
        /// Actions to be performed when ending the interaction/grab action.
        /// </summary>
        protected virtual void EndGrab() { }

        #endregion

    }
}
