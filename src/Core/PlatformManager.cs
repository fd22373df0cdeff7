/*
 * Records platform facts: whether the app is tethered, whether the headset is an Oculus Go, and
 * whether the eye nodes are tracked. When the play scene loads, it makes that scene active and
 * sets up the camera rig. In that setup a non-tethered build gets a fixed height offset with
 * positional tracking turned off, plus Go refresh-rate and foveation settings, and either platform
 * can get a post-process profile. Scene and tracking callbacks are subscribed in OnEnable and
 * removed in OnDisable.
 */
using UnityEngine.PostProcessing;
using UnityEngine;
using Core.Input;
using UnityEngine.SceneManagement;
using UnityEngine.XR;


namespace Core
{
	public class PlatformManager : Singleton<PlatformManager>
	{
		[SerializeField]
		public ApplicationManager ApplicationManager;

		public bool IsTethered { get; private set; }
		public bool IsTracking { get; private set; }
		public bool IsOculusGo { get; private set; }

		private bool controllersUseFixedUpdate;

		public bool ControllersUseFixedUpdate
		{
			get { return controllersUseFixedUpdate; }
		}

		[Tooltip("Should the PlatformManager handle the camera offset for mobile/tethered.")]
		[SerializeField]
		private bool shouldManageOffset = true;

		[Header("Oculus Go Settings")]

		[Tooltip("Set refresh rate on Oculus Go to 72hz. If there is performance available, 72hz delivers higher quality and increased brightness.")]
		[SerializeField]
		private bool setRefreshTo72hz;

		[Tooltip("Set the level of Fixed Foveated Rendering when playing on Oculus Go.")]
		[SerializeField]
		private OVRManager.TiledMultiResLevel oculusGoFFRLevel;


		public bool SimulateMobile { get; private set; }

		[SerializeField]
		[Tooltip("Camera height offset for Mobile in meters."), Range(0f, 2.5f)]
		public float MobileOffset = 1.6f;
		private Vector3 cameraOffset = Vector3.zero;

		[Header("Post Process Settings")]
		[Tooltip("Set to true to use Unity's Post Process Stack on the Player camera. Set to false to disable.")]
		[SerializeField]
		private bool UsePostProcessStack;

		[Tooltip("Post Process profile to use for tethered platform.")]
		[SerializeField]
		private PostProcessingProfile tetheredPostProcessProfile;
		[Tooltip("Post Process profile to use for mobile platform.")]
		[SerializeField]
		private PostProcessingProfile mobilePostProcessProfile;

		private Transform cameraParent;
		private PostProcessingBehaviour cameraPPBehavior;

		private string oculusGoString = "Oculus Go";
		private HandManager handManager;


		#region Subs / Unsubs
		private void OnEnable()
		{
			SimulateMobile = false;
			IsTethered = false;
			// An exact, case-sensitive comparison with the product name reported by OVRPlugin.
			IsOculusGo = OVRPlugin.productName == oculusGoString;

			SceneManager.sceneLoaded += CheckInitialSceneWasLoaded;

			InputTracking.trackingAcquired += InputTracking_trackingAcquired;
			InputTracking.trackingLost += InputTracking_trackingLost;
		}

		private void OnDisable()
		{
			SceneManager.sceneLoaded -= CheckInitialSceneWasLoaded;

			InputTracking.trackingAcquired -= InputTracking_trackingAcquired;
			InputTracking.trackingLost -= InputTracking_trackingLost;
		}
		#endregion

		/// <summary>
		/// Called on every scene load, but acts only when the scene name equals
		/// ApplicationManager.SceneToLoadOnPlay, so it also re-runs after each reload done by
		/// RestartDemo.
		/// </summary>
		void CheckInitialSceneWasLoaded(Scene scene, LoadSceneMode loadMode)
		{
			if (scene.name == ApplicationManager.SceneToLoadOnPlay)
			{
				SceneManager.SetActiveScene(scene);

				// Needs a camera tagged MainCamera, and it is that camera's parent transform that
				// gets moved.
				cameraParent = Camera.main.transform.parent;
				handManager = HandManager.Instance;

				if (shouldManageOffset)
				{
					if (cameraParent != null)
					{
						if (IsTethered)
						{
							cameraParent.localPosition = Vector3.zero;
						}
						else
						{
							InputTracking.disablePositionalTracking = true;
							// With MobileOffset 1.6 the rig parent and the hand manager both move
							// to (0, 1.6, 0), which keeps the hands level with the raised camera.
							cameraOffset = new Vector3(0, MobileOffset, 0f);
							cameraParent.localPosition = cameraOffset;
							handManager.transform.localPosition = cameraOffset;

							if (IsOculusGo)
							{
								if (setRefreshTo72hz)
								{
									OVRManager.display.displayFrequency = 72.0f;
								}

								OVRManager.tiledMultiResLevel = oculusGoFFRLevel;
							}
						}
					}
					else if (!IsTethered)
					{
						InputTracking.disablePositionalTracking = true;
					}
				}


				// Post-processing is set up only when a camera parent exists, and the behaviour is
				// looked up among that parent's children.
				if (UsePostProcessStack && cameraParent != null)
				{
					cameraPPBehavior = cameraParent.GetComponentInChildren<PostProcessingBehaviour>();

					cameraPPBehavior.enabled = true;

					if (IsTethered)
					{
						cameraPPBehavior.profile = tetheredPostProcessProfile;
					}
					else
					{
						cameraPPBehavior.profile = mobilePostProcessProfile;
					}
				}

			}
		}

		/// <summary>
		/// Only left-eye or right-eye nodes affect IsTracking, and every other XR node is ignored.
		/// </summary>
		private void InputTracking_trackingLost(XRNodeState obj)
		{
			if (obj.nodeType == XRNode.LeftEye || obj.nodeType == XRNode.RightEye)
			{
				IsTracking = false;
			}

		}

		private void InputTracking_trackingAcquired(XRNodeState obj)
		{
			if (obj.nodeType == XRNode.LeftEye || obj.nodeType == XRNode.RightEye)
			{
				IsTracking = true;
			}

		}
	}
}
