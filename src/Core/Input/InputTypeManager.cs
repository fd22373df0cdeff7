/*
 * Turns D-pad edges on the currently active Oculus controller into SwipeAction events. Each frame
 * it pumps OVRInput, checks the four D-pad directions for a down edge, and raises one event per
 * direction pressed, always tagged Controller.Mobile.
 */
using UnityEngine;

namespace Core.Input
{
	public class InputTypeManager : Singleton<InputTypeManager>
	{
		/// <summary>
		/// Listeners receive the direction and the controller kind. The event starts empty so it
		/// can be invoked with no subscribers.
		/// </summary>
		public delegate void SwipeEvent(Direction swipeDir, Controller controller);
		public static event SwipeEvent SwipeAction = delegate { };

		[SerializeField] private InputManager inputManagerRef;

		[Tooltip("Maximum duration a swipe can happen in to register as a swipe.")]
		public float SwipeDuration = 0.35f;

		[Tooltip("Swipes must be at least this long to register as a swipe.")]
		public float SwipeLength = 0.5f;

		private float tR;
		private float tL;

		private bool isSwipingR;
		private bool swipeEndingR;
		private bool isSwipingL;
		private bool swipeEndingL;

		private Vector2 swipeStartPosR;
		private Vector2 swipeEndPosR;
		private Vector2 swipeStartPosL;
		private Vector2 swipeEndPosL;
		

		void Update()
		{
			#region OCULUS_GO
			OVRInput.Update();
			// OVRInput.Controller.Active targets whichever controller OVRInput reports as in use.
			// A single press fires once, on its down frame.
			if (OVRInput.GetDown(OVRInput.Button.DpadRight, OVRInput.Controller.Active))
			{
				SwipeAction.Invoke(Direction.Right, Controller.Mobile);

			}
			if (OVRInput.GetDown(OVRInput.Button.DpadLeft, OVRInput.Controller.Active))
			{
				SwipeAction.Invoke(Direction.Left, Controller.Mobile);

			}
			if (OVRInput.GetDown(OVRInput.Button.DpadUp, OVRInput.Controller.Active))
			{
				SwipeAction.Invoke(Direction.Up, Controller.Mobile);
			}
			if (OVRInput.GetDown(OVRInput.Button.DpadDown, OVRInput.Controller.Active))
			{
				SwipeAction.Invoke(Direction.Down, Controller.Mobile);
			}
			#endregion
		}

		private void FixedUpdate()
		{
			OVRInput.FixedUpdate();
		}
	}
}
