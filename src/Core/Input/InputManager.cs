/*
 * Polls Oculus OVRInput and Unity's named input axes and buttons once per frame, and turns press
 * and release edges into static events that carry a pressed flag. It also caches analog trigger,
 * grip and touchpad values in properties for other scripts to read. Each Update first pumps
 * OVRInput, then checks whether the active controller changed, then whether a tracked remote
 * connected or dropped, then refreshes the axes, and last raises the button events. Because the
 * events are static, listeners subscribe with += and -= without holding an instance. Inspector
 * settings such as the interaction button, hand, layer mask and ray distance are exposed through
 * read-only properties.
 */
using UnityEngine;

namespace Core.Input
{
	/// <summary>
	/// A singleton comprising of all the input events for Tethered devices (currently)
	/// </summary>
	public class InputManager : Singleton<InputManager>
	{
		#region Delegates
		/// <summary>
		/// Listeners receive true on the frame a button goes down and false on the frame it comes
		/// back up.
		/// </summary>
		public delegate void PressEvent(bool IsPressed);
		public delegate void TouchEvent(bool IsTouched);
		public delegate void ControllerEvent(OVRInput.Controller NewActiveController);
		public delegate void InputEvent();
		public delegate void TrackingEvent(bool TrackedStatus);
		#endregion


		#region Events
		/// <summary>
		/// Every event starts with an empty delegate, so it can be raised with no subscribers and
		/// no null check.
		/// </summary>
		public static event PressEvent TriggerRPress = delegate { };
		public static event PressEvent TriggerLPress = delegate { };
		public static event PressEvent MenuRPress = delegate { };
		public static event PressEvent MenuLPress = delegate { };
		public static event PressEvent GripRPress = delegate { };
		public static event PressEvent GripLPress = delegate { };
		public static event PressEvent JoystickRPress = delegate { };
		public static event PressEvent JoystickLPress = delegate { };
		public static event PressEvent APress = delegate { };
		public static event PressEvent BPress = delegate { };
		public static event PressEvent XPress = delegate { };
		public static event PressEvent YPress = delegate { };
		public static event TouchEvent JoystickRTouch = delegate { };
		public static event TouchEvent JoystickLTouch = delegate { };
		/// <summary>
		/// Raised together with the down edge of some buttons, but never on a release.
		/// </summary>
		public static event InputEvent AnyInputMade = delegate { };
		/// <summary>
		/// Raised with false from Start, then only when the tracking flag actually flips.
		/// </summary>
		public static event TrackingEvent MobileControllerTrackingUpdated = delegate { };
		public static event ControllerEvent ActiveControllerChanged = delegate { };
		#endregion

		#region Members
		//controller inputs - Rift
		private bool triggerRPressed;
		private bool triggerLPressed;
		private bool gripRPressed;
		private bool gripLPressed;
		private bool touchpadRTouched;
		private bool touchpadLTouched;
		#endregion


		/// <summary>
		/// Overwritten every Update, so a read gives the value from the most recent frame.
		/// </summary>
		public float TriggerRAxis { get; private set; }
		public float TriggerLAxis { get; private set; }
		public float GripRAxis { get; private set; }
		public float GripLAxis { get; private set; }
		/// <summary>
		/// Filled from the PrimaryTouchpad axis of the right tracked remote, despite the joystick
		/// name.
		/// </summary>
		private Vector2 joystickRAxis = Vector2.zero;

		public Vector2 JoystickRAxis
		{
			get { return joystickRAxis; }
		}

		private Vector2 joystickLAxis = Vector2.zero;

		public Vector2 JoystickLAxis
		{
			get { return joystickLAxis; }
		}

		[Tooltip("The default button to press for Interacting with Objects")]
		[SerializeField]
		private Buttons defaultInteractionButton;

		public Buttons DefaultGrabButton
		{
			get { return defaultInteractionButton; }
		}

		[Tooltip("The hand(s) used for Interacting with Objects")]
		[SerializeField]
		private Handedness defaultInteractionHand;

		public Handedness DefaultGrabHand
		{
			get { return defaultInteractionHand; }
		}

		[Tooltip("Unselected layers will be ignored by controller point-at, selected layers will react to controller point-at.")]
		[SerializeField]
		public LayerMask InteractionLayerMask;


		[Tooltip("Ray Distance for controller pointers. Objects beyond this distance will not register a hit when pointed at.")]
		[SerializeField]
		private float controllerRayDistance = 20.0f;

		public float ControllerRayDistance
		{
			get { return controllerRayDistance; }
		}

		public OVRInput.Controller ActiveMobileController { get; private set; }
		/// <summary>
		/// Holds last frame's active controller so that a change can be detected.
		/// </summary>
		private OVRInput.Controller previousActiveMobileController;

		public bool MobileControllerIsTracking { get; private set; }

		/// <summary>
		/// Set to whichever remote started tracking first, and not cleared when tracking is lost.
		/// </summary>
		public OVRInput.Controller ConnectedGearVRController { get; private set; }



		/// <summary>
		/// Listeners get a starting state of false here, even when no remote is ever connected.
		/// </summary>
		private void Start()
		{
			//initializing this late due to OVRManager being iffy at the beginning with detecting tracked controllers
			MobileControllerIsTracking = false;
			MobileControllerTrackingUpdated(MobileControllerIsTracking);
		}

		void Update()
		{
			// Runs before any GetDown or GetUp query so that this frame's edge states are current.
			OVRInput.Update();

			//----- START of MOBILE/Tethered Controller Type Checker -----//

			previousActiveMobileController = ActiveMobileController;
			ActiveMobileController = OVRInput.GetActiveController();

			// ActiveControllerChanged fires only on a real change, not every frame.
			if (ActiveMobileController != previousActiveMobileController)
			{
				ActiveControllerChanged(ActiveMobileController);
			}

			// The right remote is checked first, so with both connected the right one wins. A
			// switch from one remote to the other while already tracking changes nothing and
			// raises nothing.
			if (OVRInput.IsControllerConnected(OVRInput.Controller.RTrackedRemote))
			{
				if (!MobileControllerIsTracking)
				{
					MobileControllerIsTracking = true;
					ConnectedGearVRController = OVRInput.Controller.RTrackedRemote;
					// Recentering when a remote first connects makes its orientation start from
					// the user's current facing.
					OVRInput.RecenterController(OVRInput.Controller.Active);
					MobileControllerTrackingUpdated(MobileControllerIsTracking);
				}
			}
			else if (OVRInput.IsControllerConnected(OVRInput.Controller.LTrackedRemote))
			{
				if (!MobileControllerIsTracking)
				{
					MobileControllerIsTracking = true;
					ConnectedGearVRController = OVRInput.Controller.LTrackedRemote;
					OVRInput.RecenterController(OVRInput.Controller.Active);
					MobileControllerTrackingUpdated(MobileControllerIsTracking);
				}
			}
			else if (MobileControllerIsTracking)
			{
				MobileControllerIsTracking = false;
				MobileControllerTrackingUpdated(MobileControllerIsTracking);
			}
			//----- END of MOBILE/Tethered Controller Type Checker -----//


			//----- START Axis Buttons Checker -----//

			//Check R and L Controller Axis
			joystickRAxis = OVRInput.Get(OVRInput.Axis2D.PrimaryTouchpad, OVRInput.Controller.RTrackedRemote);
			joystickLAxis = OVRInput.Get(OVRInput.Axis2D.PrimaryTouchpad, OVRInput.Controller.LTrackedRemote);

			//Check Trigger Axis
			TriggerRAxis = UnityEngine.Input.GetAxis("Trigger_Right");
			TriggerLAxis = UnityEngine.Input.GetAxis("Trigger_Left");

			//Check Grip Axis
			GripRAxis = UnityEngine.Input.GetAxis("Grip_Right");
			GripLAxis = UnityEngine.Input.GetAxis("Grip_Left");

			//----- START of Tethered Keyboard Buttons Checker -----//
			if (!MobileControllerIsTracking)
			{
				if (UnityEngine.Input.GetButtonDown("A_Button"))
				{
					APress(true);
					AnyInputMade();
				}

				if (UnityEngine.Input.GetButtonUp("A_Button"))
				{
					APress(false);
				}
			}
			//----- END of Tethered Keyboard Buttons Checker -----//

			//----- START of Touchpad A/B Checker -----//
			if (OVRInput.GetDown(OVRInput.Button.Two, OVRInput.Controller.Touchpad))
			{
				BPress(true);
				AnyInputMade();
			}

			if (OVRInput.GetUp(OVRInput.Button.Two, OVRInput.Controller.Touchpad))
			{
				BPress(false);
			}
			//----- END of Touchpad A/B Checker -----//



			//Joystick R Buttons
			//Any Joystick R Press
			if (OVRInput.GetDown(OVRInput.Button.PrimaryTouchpad, OVRInput.Controller.RTrackedRemote))
			{
				JoystickRPress(true);
				AnyInputMade();
			}
			if (OVRInput.GetUp(OVRInput.Button.PrimaryTouchpad, OVRInput.Controller.RTrackedRemote))
			{
				JoystickRPress(false);
			}

			if (OVRInput.GetDown(OVRInput.Button.Back, OVRInput.Controller.RTrackedRemote))
			{
				BPress(true);
			}

			if (OVRInput.GetUp(OVRInput.Button.Back, OVRInput.Controller.RTrackedRemote))
			{
				BPress(false);
			}

			//Trigger on R remote
			if (OVRInput.GetDown(OVRInput.Button.PrimaryIndexTrigger, OVRInput.Controller.RTrackedRemote))
			{
				TriggerRPress(true);
				AnyInputMade();
			}

			if (OVRInput.GetUp(OVRInput.Button.PrimaryIndexTrigger, OVRInput.Controller.RTrackedRemote))
			{
				TriggerRPress(false);
			}


			//Joystick L Buttons
			//Any Joystick L Press
			if (OVRInput.GetDown(OVRInput.Button.PrimaryTouchpad, OVRInput.Controller.LTrackedRemote))
			{
				JoystickLPress(true);
				AnyInputMade();
			}
			if (OVRInput.GetUp(OVRInput.Button.PrimaryTouchpad, OVRInput.Controller.LTrackedRemote))
			{
				JoystickLPress(false);
			}

			if (OVRInput.GetDown(OVRInput.Button.Back, OVRInput.Controller.LTrackedRemote))
			{
				BPress(true);
			}

			if (OVRInput.GetUp(OVRInput.Button.Back, OVRInput.Controller.LTrackedRemote))
			{
				BPress(false);
			}

			//Trigger on L remote
			if (OVRInput.GetDown(OVRInput.Button.PrimaryIndexTrigger, OVRInput.Controller.LTrackedRemote))
			{
				TriggerRPress(true);
				AnyInputMade();
			}

			if (OVRInput.GetUp(OVRInput.Button.PrimaryIndexTrigger, OVRInput.Controller.LTrackedRemote))
			{
				TriggerRPress(false);
			}
		}

		/// <summary>
		/// Keeps OVRInput's physics-rate state in step with the fixed timestep.
		/// </summary>
		private void FixedUpdate()
		{
			OVRInput.FixedUpdate();
		}



	}
}
