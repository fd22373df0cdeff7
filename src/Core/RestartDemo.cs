/*
 * Lets a user restart the play scene at runtime by holding input. On tethered input the user holds
 * a joystick press and a trigger together, and on mobile the user holds A. Either path starts a
 * countdown coroutine that shows restartParent, waits, fills a bar by scaling restartScaler's x
 * from 0 to 1 over restartTime seconds, and then reloads ApplicationManager.SceneToLoadOnPlay.
 * Releasing early stops the coroutine and hides the bar. Input arrives through InputManager's
 * static events subscribed in OnEnable, and isRestarting keeps a second countdown from starting
 * while one is running.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Core.Input;
using System.Collections;

namespace Core
{
	/// <summary>
	/// This Module is intended for when you want to make your Unity application Restart-able during runtime so that multiple users can experience the application without relying on Unity editor.
	/// </summary>
	public class RestartDemo : Singleton<RestartDemo>
	{
		[SerializeField]
		private GameObject restartParent;
		[SerializeField]
		private Transform restartScaler;

		[Tooltip("How long the restart buttons must be held down to force a restart.")]
		[SerializeField]
		private float restartTime = 2f;


		public bool SkipIntros { get; private set; }

		[Tooltip("If an experience has an introduction script or some kind of intro sequence, you can use this to skip intros for quick re-plays.")]
		[SerializeField]
		public bool SkipIntrosOnHardRestart;

		[Tooltip("Since mobile headsets may not have the combination of buttons needed for a restart, this number is how long the player must press and hold on the touchpad/button before the countdown begins.")]
		[SerializeField]
		private float mobileRestartDelay = 2f;


		private PlatformManager platformManager;
		private Reticle reticle;
		private InputManager inputManager;

		#region GEAR_VR_TRIGGERS
		private bool joystickDown;
		private bool triggerDown;

		private bool isRestarting;
		private float t;

		private IEnumerator ie_countdownCoroutine;

		/// <summary>
		/// Assigning here first stops any countdown already stored, so the field refers only to the
		/// latest coroutine.
		/// </summary>
		private IEnumerator IE_CountdownCoroutine
		{
			get
			{
				return ie_countdownCoroutine;
			}
			set
			{
				if (ie_countdownCoroutine == null)
				{
					ie_countdownCoroutine = value;
				}
				else
				{
					StopCoroutine(ie_countdownCoroutine);
					ie_countdownCoroutine = null;
					ie_countdownCoroutine = value;
				}
			}
		}


		/// <summary>
		/// Its x component is the restart progress from 0 to 1.
		/// </summary>
		private Vector3 restartBarNewScale = new Vector3(0f, 1f, 1f);

		private void OnEnable()
		{
			platformManager = PlatformManager.Instance;
			reticle = Reticle.Instance;
			inputManager = InputManager.Instance;


			InputManager.JoystickRPress += JoystickPressed;
			InputManager.JoystickLPress += JoystickPressed;
			InputManager.TriggerRPress += TriggerPressed;
			InputManager.TriggerLPress += TriggerPressed;

			InputManager.APress += APressed;


			joystickDown = false;
			triggerDown = false;

			isRestarting = false;

			t = 0;
			// The bar is hidden at enable and appears only once a countdown starts.
			restartParent.SetActive(false);
			restartBarNewScale = new Vector3(0f, 1f, 1f);

		}


		private void OnDisable()
		{
			InputManager.JoystickRPress -= JoystickPressed;
			InputManager.JoystickLPress -= JoystickPressed;
			InputManager.TriggerRPress -= TriggerPressed;
			InputManager.TriggerLPress -= TriggerPressed;

			InputManager.APress -= APressed;
		}
		#endregion

		#region MOBILE_APRESS

		private void APressed(bool IsPressed)
		{
			if (IsPressed)
			{
				if (!isRestarting)
				{
					isRestarting = true;
					// The countdown is stored through the property before being started, so that a
					// later release can stop this exact coroutine.
					IE_CountdownCoroutine = MobileRestartCountdown();
					StartCoroutine(IE_CountdownCoroutine);
				}
			}
			else
			{
				if (isRestarting)
				{
					isRestarting = false;
					if (IE_CountdownCoroutine != null)
					{
						// The reticle is re-enabled even if the release came during the initial
						// delay, before the countdown had disabled it.
						reticle.EnableReticle();
						restartParent.SetActive(false);
						StopCoroutine(IE_CountdownCoroutine);
					}
				}
			}
		}

		#endregion


		#region TETHERED_TRIGGERS
		private void JoystickPressed(bool isPressed)
		{
			joystickDown = isPressed;
			// With both buttons down, a countdown starts and teleport is disabled. With both up,
			// teleport is enabled again. With exactly one down, a running countdown is cancelled.
			// For example, trigger down does nothing, then joystick down starts the countdown,
			// joystick up cancels it, and trigger up re-enables teleport.
			if (joystickDown && triggerDown)
			{
				if (!isRestarting)
				{
					if (TeleportManager.Instance != null)
					{
						TeleportManager.Instance.DisableTeleport();
					}
					isRestarting = true;
					IE_CountdownCoroutine = RestartCountdown();
					StartCoroutine(IE_CountdownCoroutine);
				}
			}
			else if (!joystickDown && !triggerDown)
			{
				if (TeleportManager.Instance != null)
				{
					TeleportManager.Instance.EnableTeleport();
				}
			}
			else
			{
				if (isRestarting)
				{
					isRestarting = false;
					if (IE_CountdownCoroutine != null)
					{
						restartParent.SetActive(false);
						StopCoroutine(IE_CountdownCoroutine);
					}
				}
			}
		}

		private void TriggerPressed(bool isPressed)
		{
			// Mirrors JoystickPressed with the roles swapped, and both handlers share the same two
			// flags.
			triggerDown = isPressed;
			if (joystickDown && triggerDown)
			{
				if (!isRestarting)
				{
					if (TeleportManager.Instance != null)
					{
						TeleportManager.Instance.DisableTeleport();
					}
					isRestarting = true;
					IE_CountdownCoroutine = RestartCountdown();
					StartCoroutine(IE_CountdownCoroutine);
				}
			}
			else if (!joystickDown && !triggerDown)
			{
				if (TeleportManager.Instance != null)
				{
					TeleportManager.Instance.EnableTeleport();
				}
			}
			else
			{
				if (isRestarting)
				{
					isRestarting = false;
					if (IE_CountdownCoroutine != null)
					{
						restartParent.SetActive(false);
						StopCoroutine(IE_CountdownCoroutine);
					}
				}
			}
		}
		#endregion



		
		/// <summary>
		/// Perform a restart of the "Scene To Load On Play" scene defined in the Singleton ApplicationManager.
		/// </summary>
		public void ManualRestart()
		{
			// A manual restart may skip intros, while a held-button restart clears SkipIntros
			// before reloading.
			SkipIntros = SkipIntrosOnHardRestart;
			SceneManager.LoadScene(ApplicationManager.Instance.SceneToLoadOnPlay);
		}

		IEnumerator RestartCountdown()
		{
			t = 0;
			restartScaler.localScale = new Vector3(0f, 1f, 1f);
			restartParent.SetActive(true);

			// Adds a half-second pause before the bar starts filling.
			yield return new WaitForSeconds(0.5f);
			while (t < 1)
			{
				// t grows by a fraction of restartTime each frame. With restartTime 2 at 60 fps
				// each frame adds about 0.0083, so the fill takes about 120 frames, or about 2.5 s
				// of holding including the pause. A restartTime of 0 makes t infinite and ends the
				// loop after one frame.
				t += Time.deltaTime / restartTime;
				restartBarNewScale = new Vector3(t, 1f, 1f);
				restartScaler.localScale = restartBarNewScale;
				yield return null;
			}
			// Input flags, progress and the bar are reset before the load, so the next press
			// starts from a clean state.
			SkipIntros = false;
			joystickDown = false;
			triggerDown = false;
			isRestarting = false;

			t = 0;
			restartParent.SetActive(false);
			restartBarNewScale = new Vector3(0f, 1f, 1f);

			SceneManager.LoadScene(ApplicationManager.Instance.SceneToLoadOnPlay);
		}


		IEnumerator MobileRestartCountdown()
		{
			// On mobile the full hold is mobileRestartDelay plus 0.5 s plus restartTime, which is
			// 2 + 0.5 + 2 = 4.5 s with the default values.
			yield return new WaitForSeconds(mobileRestartDelay);

			reticle.DisableReticle();

			t = 0;
			restartScaler.localScale = new Vector3(0f, 1f, 1f);
			restartParent.SetActive(true);

			yield return new WaitForSeconds(0.5f);
			while (t < 1)
			{
				t += Time.deltaTime / restartTime;
				restartBarNewScale = new Vector3(t, 1f, 1f);
				restartScaler.localScale = restartBarNewScale;
				yield return null;
			}
			SkipIntros = false;
			joystickDown = false;
			triggerDown = false;
			isRestarting = false;

			t = 0;
			restartParent.SetActive(false);
			restartBarNewScale = new Vector3(0f, 1f, 1f);

			reticle.EnableReticle();

			SceneManager.LoadScene(ApplicationManager.Instance.SceneToLoadOnPlay);
		}
	}
}
