/*
 * Tracks, every frame, what the player's gaze hits and turns it into highlight changes and
 * teleport requests. Update takes the hit from the registered player's ray, or casts its own ray
 * from the main camera when no player is registered. It then swaps the teleport hotspot highlight
 * and moves the single gazed interactable in and out of the Interactables list. The A-press
 * handler teleports to whichever hotspot the latest Update stored. Mobile controller events show
 * or hide the reticle, and hiding sets interactionsDisabled, which freezes Update until
 * EnableReticle runs.
 */
using UnityEngine;
using UnityEngine.UI;
using Core.RapidPrototype;
using System.Collections.Generic;
using Core.Input;

namespace Core
{
    /// <summary>
    /// Reticle component. This is what the player looks at to activate any 
    /// interactables.
    /// </summary>
    public class Reticle : Singleton<Reticle>
    {
        #region Serialized Fields

        /// <summary>
        /// Canvas that contains the orientation points and other GUI widgets that are drawn over the game. This is the "reticle game object". This sets the 
        /// reticle canvas to an overlay of the camera, allowing the player to look at it and have it appear in the middle of their visual 
        /// frustum.
        /// </summary>
        [SerializeField]
        public UnityEngine.Canvas ReticleCanvas;

        /// <summary>
        /// The RectTransform component on the canvas used to resize the reticle.
        /// </summary>
        [SerializeField]
        public RectTransform ReticleRectTransform;

        /// <summary>
        /// The circle image used as the orientation point in the middle of the frustum.
        /// </summary>
        [SerializeField]
        public Image ReticleImage;

        /// <summary>
        /// The distance of the reticle from the camera in meters.
        /// </summary>
        [SerializeField]
        [Tooltip("Distance from the camera in meters")]
        public float ReticleDistance = 1.5f;

        /// <summary>
        /// The size of the reticle on the screen in pixels.
        /// </summary>
        [SerializeField]
        [Tooltip("Size of the reticle in camera in pixels")]
        public float ReticleSize = 75f;

        /// <summary>
        /// The maximum distance at which the reticle responds to look-at 
        /// interactions when no player ray is available.
        /// </summary>
        [SerializeField]
        [Tooltip("The maximum distance the reticle will be activated by look-at objects.")]
        public float ActivationDistance = 20f;

        /// <summary>
        /// Debug mesh to display to show the reticle hit point in 3D space.
        /// </summary>
        [SerializeField]
        public GameObject DebugMesh;

        /// <summary>
        /// Do we show the debug mesh instance.
        /// </summary>
        [Tooltip("Show debug sphere.")]
        public bool ShowDebug = false;

        #endregion

        #region Public Properties

        /// <summary>
        /// Returns the current transform that the reticle is hitting, or null if nothing.
        /// </summary>
        public Transform ReticleHitTransform
        {
            // Set only by Update, to the hit transform each frame or null on a miss. While
            // interactions are disabled Update is skipped, so this keeps its last value.
            get;
            private set;
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Created in Start only when ShowDebug is true at that moment; otherwise it stays null.
        /// </summary>
        private Transform debugSphere;
        /// <summary>
        /// Null until RegisterPlayer runs. While null, Update casts its own ray from the main
        /// camera instead of reading the player's ray.
        /// </summary>
        private Player player;
        /// <summary>
        /// Holds the first TeleportManager passed to RegisterTeleportManager. While it is null,
        /// Update skips hotspot highlighting.
        /// </summary>
        private TeleportManager teleportManager;
        private PlatformManager platformManager;
        private InputManager inputManager;
        private Vector2 rectTransformDelta;
        /// <summary>
        /// Written by Update on each hit or miss and read by Debug to show or hide the sphere.
        /// </summary>
        private bool reticleHitSomething;

        /// <summary>
        /// The Interactables currently being selected.
        /// </summary>
        [HideInInspector]
        public List<RPC_Interactable> Interactables = new List<RPC_Interactable>();

        /// <summary>
        /// Interactions should occur when false. Interactions do not occur when true.
        /// </summary>
        private bool interactionsDisabled;

        /// <summary>
        /// The hotspot found by the latest Update, which the A-press handler uses as the teleport
        /// target. It is null when the hit collider has no TeleportHotspot on itself or any parent.
        /// </summary>
        private TeleportHotspot reticleHitTeleportHotspot;
        /// <summary>
        /// Last frame's hotspot, so HighlightSelectedHotspot acts only when the gazed hotspot
        /// changes.
        /// </summary>
        private TeleportHotspot reticleLastHitTeleportHotspot;
        /// <summary>
        /// Taken from the hit collider's own object; unlike hotspots, parents are not searched.
        /// </summary>
        private RPC_Interactable reticleHitInteractable;
        /// <summary>
        /// Copied from reticleHitInteractable at the start of each Update, so during the frame it
        /// holds the previous frame's interactable.
        /// </summary>
        private RPC_Interactable reticleLastHitInteractable;

        #endregion

        #region Unity Methods

        /// <summary>
        /// Called when the component is enabled.
        /// </summary>
        void OnEnable()
        {
            // Cached before the tethered check because deactivating the object below runs
            // OnDisable, which reads platformManager.
            platformManager = PlatformManager.Instance;
            if (platformManager.IsTethered)
            {
                // On tethered platforms the reticle switches itself off and subscribes to nothing,
                // and OnDisable's matching check then skips unsubscribing.
                gameObject.SetActive(false);
                return;
            }

            inputManager = InputManager.Instance;
            interactionsDisabled = false;

            // Registers the scene player if one exists; otherwise the reticle waits for a later
            // RegisterPlayer call.
            if (player == null && Player.Instance != null)
            {
                RegisterPlayer(Player.Instance);
            }

            if (platformManager.IsTethered == false)
            {
                // These are static events, so each subscription must be undone in OnDisable or the
                // events would keep calling a disabled reticle.
                InputManager.APress += InputManager_APress;
                InputManager.ActiveControllerChanged += GearVrActiveControllerChanged;
                InputManager.MobileControllerTrackingUpdated += GearVrControllerTrackingUpdated;

                if (inputManager != null)
                {
                    // Applies the current controller at once instead of waiting for the next
                    // change event; for example, an already active tracked right remote hides the
                    // reticle immediately.
                    GearVrActiveControllerChanged(inputManager.ActiveMobileController);
                }
            }
        }

        /// <summary>
        /// When disabled, remove event listeners.
        /// </summary>
        private void OnDisable()
        {
            if (platformManager.IsTethered == false)
            {
                InputManager.APress -= InputManager_APress;
                InputManager.ActiveControllerChanged -= GearVrActiveControllerChanged;
                InputManager.MobileControllerTrackingUpdated -= GearVrControllerTrackingUpdated;
            }
        }

        /// <summary>
        /// When Start() is called, create the debug sphere if debugging is shown.
        /// </summary>
        private void Start()
        {
            if (ShowDebug)
            {
                // Spawned as a child of the reticle at half the prefab's scale.
                debugSphere = Instantiate(DebugMesh, this.transform).transform;
                debugSphere.localScale *= 0.5f;
            }
        }

        /// <summary>
        /// Event for receiving mobile controller tracking statuses.
        /// </summary>
        /// <param name="trackedStatus">True if tracked, false if not.</param>
        private void GearVrControllerTrackingUpdated(bool trackedStatus)
        {
            // A tracked controller hides the reticle, and losing tracking shows it again.
            if (trackedStatus)
            {
                ToggleReticle(false);
            }
            else
            {
                ToggleReticle(true);
            }
        }

        /// <summary>
        /// Event for receiving mobile controller change information.
        /// </summary>
        /// <param name="newActiveController">The controller that has just been changed to.</param>
        private void GearVrActiveControllerChanged(OVRInput.Controller newActiveController)
        {
            switch (newActiveController)
            {
                // The touchpad shows the reticle only when no mobile controller is tracked.
                // Controllers not listed leave the reticle as it is.
                case OVRInput.Controller.Touchpad:
                    if (inputManager.MobileControllerIsTracking == false)
                    {
                        ToggleReticle(true);
                    }
                    break;
                case OVRInput.Controller.LTrackedRemote:
                    ToggleReticle(false);
                    break;
                case OVRInput.Controller.RTrackedRemote:
                    ToggleReticle(false);
                    break;
            }
        }

        /// <summary>
        /// Also sets interactionsDisabled through EnableReticle or DisableReticle.
        /// </summary>
        private void ToggleReticle(bool reticleState)
        {
            if (reticleState)
            {
                EnableReticle();
            }
            else
            {
                DisableReticle();
            }
        }

        /// <summary>
        /// Teleports to a hotspot.
        /// </summary>
        /// <param name="isPressed">True if pressed down in current frame, false if not.</param>
        private void InputManager_APress(bool isPressed)
        {
            // Acts on press only, not release, and ignores presses while the reticle is hidden or a
            // teleport is already running.
            if (isPressed && !interactionsDisabled && teleportManager != null && teleportManager.IsTeleporting == false && reticleHitTeleportHotspot != null)
            {
                teleportManager.ReticleHotspotTeleport(reticleHitTeleportHotspot);
            }
        }

        /// <summary>
        /// Registers a new TeleportManager with the reticle, in order to teleport to hotspots.
        /// </summary>
        /// <param name="tpmToRegister">TeleportManager acting as the teleport manager in the level.</param>
        public void RegisterTeleportManager(TeleportManager tpmToRegister)
        {
            // The first registration wins and later calls are ignored.
            if (teleportManager == null)
            {
                teleportManager = tpmToRegister;
            }
        }

        /// <summary>
        /// Assigns the reticle a player reference.
        /// </summary>
        /// <param name="plToRegister">Player reference the reticle will associate itself with.</param>
        public void RegisterPlayer(Player plToRegister)
        {
            // The first registration wins. The canvas moves into camera space on the player's
            // first child camera, ReticleDistance meters away, and is sized as a square, so a
            // ReticleSize of 75 gives a sizeDelta of 75 by 75. Turning the player ray on lets
            // Update read the player's RayHitInfo.
            if (player == null)
            {
                player = plToRegister;
                ReticleCanvas.renderMode = RenderMode.ScreenSpaceCamera;
                ReticleCanvas.worldCamera = player.GetComponentInChildren<Camera>();
                ReticleCanvas.planeDistance = ReticleDistance;

                // Sets the appropriate size of the reticle based on ReticleSize.
                rectTransformDelta.x = ReticleSize;
                rectTransformDelta.y = ReticleSize;
                ReticleRectTransform.sizeDelta = rectTransformDelta;

                player.TogglePlayerRay(true);
            }
        }

        /// <summary>
        /// Adds an interactable to the list of selected interactables, if it's not already there.
        /// </summary>
        /// <param name="interactableToAdd">RPC_Interactable to add to the list.</param>
        public void AddInteractable(RPC_Interactable interactableToAdd)
        {
            // Contains keeps each interactable in the list only once. An interactable added while
            // interactions are disabled is listed but not highlighted.
            if (!Interactables.Contains(interactableToAdd))
            {
                Interactables.Add(interactableToAdd);
                if (Interactables.Count > 0)
                {
                    if (!interactionsDisabled)
                    {
                        interactableToAdd.ShowSelfHighlight(true);
                    }
                }
            }
        }

        /// <summary>
        /// Removes an interactable from the Interactables list.
        /// </summary>
        /// <param name="interactableToRemove">RPC_Interactable to remove from the list.</param>
        public void RemoveInteractable(RPC_Interactable interactableToRemove)
        {
            // Removing an object that is not in the list, null included, does nothing.
            // HideSelfHighlight receives true only while interactions are enabled.
            if (Interactables.Contains(interactableToRemove))
            {
                Interactables.Remove(interactableToRemove);
                interactableToRemove.HideSelfHighlight(interactionsDisabled == false);
            }
        }

        /// <summary>
        /// The flag is set before the last gazed interactable is removed, so its HideSelfHighlight
        /// call receives false. The gazed interactable is then cleared, so once the reticle is
        /// shown again the next Update re-adds whatever is gazed at. The stored hotspot and
        /// ReticleHitTransform keep their last values because Update stops.
        /// </summary>
        public void DisableReticle()
        {
            interactionsDisabled = true;
            ReticleCanvas.gameObject.SetActive(false);
            if (reticleLastHitInteractable != null)
            {
                RemoveInteractable(reticleLastHitInteractable);
            }
            reticleHitInteractable = null;
        }

        /// <summary>
        /// Only clears the flag and shows the canvas, so a call while the reticle is shown, as on
        /// each tap release, changes nothing; the next Update resumes tracking.
        /// </summary>
        public void EnableReticle()
        {
            interactionsDisabled = false;
            ReticleCanvas.gameObject.SetActive(true);
        }

        /// <summary>
        /// Reticle Update method.
        /// </summary>
        private void Update()
        {
            if (!interactionsDisabled)
            {
                reticleHitTeleportHotspot = null;
                // Saves the previous frame's interactable before the new hit overwrites
                // reticleHitInteractable.
                reticleLastHitInteractable = reticleHitInteractable;

                // If player ray has already collided, use that to determine what's being hit, otherwise ray-trace from the camera.
                RaycastHit hit;
                if (player != null)
                {
                    hit = player.RayHitInfo;
                }
                else
                {
                    // On a miss Physics.Raycast leaves hit at its default, so hit.transform is
                    // null and the else branch runs.
                    Physics.Raycast(Camera.main.transform.position, Camera.main.transform.forward, out hit, ActivationDistance);
                }

                if (hit.transform != null)
                {
                    reticleHitSomething = true;
                    ReticleHitTransform = hit.transform;
                    reticleHitInteractable = hit.collider.GetComponent<RPC_Interactable>();
                    // GetComponentInParent also searches ancestors, so hitting a child collider of
                    // a hotspot still selects that hotspot.
                    reticleHitTeleportHotspot = hit.collider.GetComponentInParent<TeleportHotspot>();
                    Debug(hit);
                }
                else
                {
                    reticleHitSomething = false;
                    ReticleHitTransform = null;
                    reticleHitTeleportHotspot = null;
                    reticleHitInteractable = null;
                    Debug(hit);
                }

                if (teleportManager != null)
                {
                    // Runs before reticleLastHitTeleportHotspot is overwritten below, so it
                    // compares this frame's hotspot with last frame's.
                    HighlightSelectedHotspot(reticleHitTeleportHotspot);
                }

                if (reticleHitTeleportHotspot != null)
                {
                    reticleLastHitTeleportHotspot = reticleHitTeleportHotspot;
                }
                else
                {
                    reticleLastHitTeleportHotspot = null;
                }

                if (reticleHitInteractable != null)
                {
                    // For example, when gaze moves from A to B, B is added and highlighted and
                    // then A is removed. On the first hit the last interactable is null, and
                    // removing it does nothing.
                    if (reticleHitInteractable != reticleLastHitInteractable)
                    {
                        AddInteractable(reticleHitInteractable);
                        RemoveInteractable(reticleLastHitInteractable);
                        reticleLastHitInteractable = reticleHitInteractable;
                    }
                }
                else if (reticleLastHitInteractable != null)
                {
                    // Gaze has left every interactable, so the last one is unhighlighted.
                    RemoveInteractable(reticleLastHitInteractable);
                    reticleLastHitInteractable = null;
                }
            }
        }

        /// <summary>
        /// Triggers the Highlight() method on any TeleportHotspots being hit, and unhighlights old ones.
        /// </summary>
        /// <param name="hitTeleportHotspot">TeleportHotspot that is hit at the time this method is called.</param>
        private void HighlightSelectedHotspot(TeleportHotspot hitTeleportHotspot)
        {
            // Staying on the same hotspot does nothing; only a change unhighlights the old hotspot
            // and highlights the new one.
            if (reticleLastHitTeleportHotspot != hitTeleportHotspot)
            {
                if (reticleLastHitTeleportHotspot != null)
                {
                    reticleLastHitTeleportHotspot.Highlight(false);
                }
                if (hitTeleportHotspot != null)
                {
                    hitTeleportHotspot.Highlight(true);
                }
            }
        }

        /// <summary>
        /// Debug methods that enables/disables the debug sphere as appropriate.
        /// </summary>
        /// <param name="hit">Raycast hit info.</param>
        private void Debug(RaycastHit hit)
        {
            // Depends on ShowDebug having been true at Start, because the sphere is created there.
            if (DebugMesh != null && ShowDebug)
            {
                if (reticleHitSomething)
                {
                    debugSphere.gameObject.SetActive(true);
                    debugSphere.transform.position = hit.point;
                }
                else
                {
                    debugSphere.gameObject.SetActive(false);
                }
            }
        }

        #endregion
    }
}
