/*
 * Runs the whole aim-and-move cycle. A press on the configured hand turns on the arc and shows the
 * registered teleport areas, and each frame the arc is cast from that hand and the area it hits is
 * highlighted. Release fades the screen through black while the player rig moves to the chosen
 * point. Areas register through AddTeleportArea and are faded, highlighted, shown or hidden
 * through their TeleportAreaBase overrides. Tethered and mobile platforms differ in materials, in
 * which areas hide, and in whether the fade-in runs. The input handlers, Update and the coroutine
 * share teleportActive, lastHitTeleportArea and IsTeleporting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Core.Input;
using Core.Util;

namespace Core
{
    public class TeleportManager : Singleton<TeleportManager>
    {
        [SerializeField] private TeleportArc teleportArc;
        [SerializeField] private Handedness TeleportHandedness;
        [SerializeField] private Buttons ViveTeleportButton;
        [SerializeField] private Buttons OculusTeleportButton;
        [SerializeField] private Buttons MobileTeleportButton;

        public VRController LeftHand { get; set; }
        public VRController RightHand { get; set; }
        
        public delegate void TeleportEvent(bool isActive);
        /// <summary>
        /// Starts with an empty handler so it can be raised before anyone subscribes; it is raised
        /// with true when aiming starts and with false on release.
        /// </summary>
        public static event TeleportEvent TeleportVisualActive = delegate { };

        public Color ArcValidColor;
        public Color ArcInvalidColor;
        public Material ZoneVisibleMaterial;
        public Material ZoneMobileVisibleMaterial;
        public Material ZoneHighlightedMaterial;
        public Material ZoneMobileHighlightedMaterial;

        public Material HotspotVisibleMaterial;
        public Material HotspotMobileVisibleMaterial;
        public Material HotspotHighlightedMaterial;
        public Material HotspotMobileHighlightedMaterial;

        public Material HotspotInvalidMaterial;
        public Material HotspotMobileInvalidMaterial;

        /// <summary>
        /// Both fades advance by deltaTime divided by these values, so 0.1 brings the screen to
        /// black in about 0.1 s and 0.2 brings areas to full tint in about 0.2 s.
        /// </summary>
        public float TeleportFadeTime = 0.1f;
        public float MeshFadeTime = 0.2f;

        public Transform DestinationMarker;
        public Transform InvalidMarker;

        [Tooltip("The invalid teleport marker will orient itself to the normal of the object it's hitting.")]
        public bool OrientToFace = true;

        [Tooltip("The invalid teleport marker will get larger as it's further from the player.")]
        public bool DynamicScaling = true;

        private Buttons teleportButtonToUse;
        private TeleportAreaBase hitTeleportArea;
        /// <summary>
        /// Holds the area hit on the most recent Update; release reads it to choose the
        /// destination, and HighlightSelectedArea compares against it to detect a change of target.
        /// </summary>
        private TeleportAreaBase lastHitTeleportArea;
        private Vector3 pointedAtPosition;
        private Vector3 positionToTeleportTo;
        /// <summary>
        /// Captured at the start of each teleport as player.PlayerZero minus player.CameraZero,
        /// then added to the target position.
        /// </summary>
        private Vector3 cameraOffset;
        private Player player;
        private PlatformManager platformManager;
        private InputManager inputManager;
        private Reticle reticle;

        /// <summary>
        /// Every registered area; fades, shows and hides act on this list, and the loops skip null
        /// entries.
        /// </summary>
        private List<TeleportAreaBase> teleportAreas = new List<TeleportAreaBase>();

        //
        // Invalid Marker scaling
        //
        private float invalidMarkerMinScale = 0.35f;
        /// <summary>
        /// The invalid marker's size is remapped from its distance to the camera. At 5.2 m the
        /// scale is 0.35 + (5.2 - 0.4) x 0.4 / 9.6 = 0.55; nearer than 0.4 m it stays 0.35, and
        /// beyond 10 m it stays 0.75.
        /// </summary>
        private float invalidMarkerMaxScale = 0.75f;
        private float invalidMarkerMinScaleDistance = 0.4f;
        private float invalidMarkerMaxScaleDistance = 10f;
        private float invalidMarkerDistFromPlayer;
        private float invalidMarkerCurrentScale = 0.5f;
        private Vector3 invalidMarkerScale = Vector3.one;
        private Quaternion invalidMarkerTargetRotation = Quaternion.identity;

        // Alpha transition management
        private float meshFadeAmount;
        /// <summary>
        /// Set only when the tethered show path starts a fade; Update then calls
        /// UpdateTeleportColors until meshFadeAmount reaches 1.
        /// </summary>
        private bool meshFading;

        private bool teleportActive = false;
        public bool TeleportActive { get { return teleportActive; } }

        private bool teleportingDisabled;
        public bool IsTeleporting { get; private set; }

        /// <summary>
        /// Kept so BeginTeleportCoroutine can stop a running teleport before starting another.
        /// </summary>
        private IEnumerator teleportCoroutine;

        /// <summary>
        /// Records which hand started the current aim; only that hand's release ends it.
        /// </summary>
        private Controller ActiveTeleportHand;
        private VRController ActiveHand;

        /// <summary>
        /// Caches the singletons and picks marker materials for tethered or mobile, registering
        /// with the reticle on mobile. It then subscribes the per-hand handlers to the press events
        /// of the chosen button.
        /// </summary>
        private void OnEnable()
        {
            player = Player.Instance;
            inputManager = InputManager.Instance;
            platformManager = PlatformManager.Instance;
            reticle = Reticle.Instance;

            teleportingDisabled = false;

            if (platformManager != null)
            {
                if (platformManager.IsTethered)
                {
                    DestinationMarker.GetComponent<MeshRenderer>().material = HotspotHighlightedMaterial;
                    InvalidMarker.GetComponent<MeshRenderer>().material = HotspotInvalidMaterial;
                }
                else
                {
                    DestinationMarker.GetComponent<MeshRenderer>().material = HotspotMobileHighlightedMaterial;
                    InvalidMarker.GetComponent<MeshRenderer>().material = HotspotMobileInvalidMaterial;
                    reticle.RegisterTeleportManager(this);
                }
            }

            // The Vive and Oculus button fields are not read; the mobile button decides the events
            // on every platform.
            teleportButtonToUse = MobileTeleportButton; // only valid platform is Mobile for now

            switch (teleportButtonToUse)
            {
                case Buttons.Trigger:
                    InputManager.TriggerRPress += ListenForInput_R;
                    InputManager.TriggerLPress += ListenForInput_L;
                    break;
                case Buttons.Grip:
                    InputManager.GripRPress += ListenForInput_R;
                    InputManager.GripLPress += ListenForInput_L;
                    break;
                case Buttons.Touchpad:
                    InputManager.JoystickRPress += ListenForInput_R;
                    InputManager.JoystickLPress += ListenForInput_L;
                    break;
                case Buttons.Joystick:
                    InputManager.JoystickRPress += ListenForInput_R;
                    InputManager.JoystickLPress += ListenForInput_L;
                    break;
                case Buttons.Menu:
                    InputManager.MenuRPress += ListenForInput_R;
                    InputManager.MenuLPress += ListenForInput_L;
                    break;
                // Face buttons exist on one hand only, so A and B feed the right-hand handler and
                // X and Y the left.
                case Buttons.A:
                    InputManager.APress += ListenForInput_R;
                    break;
                case Buttons.B:
                    InputManager.BPress += ListenForInput_R;
                    break;
                case Buttons.X:
                    InputManager.XPress += ListenForInput_L;
                    break;
                case Buttons.Y:
                    InputManager.YPress += ListenForInput_L;
                    break;
            }
        }

        /// <summary>
        /// Must unsubscribe exactly what OnEnable subscribed; teleportButtonToUse still holds the
        /// value OnEnable chose, so the same switch removes the same handlers.
        /// </summary>
        private void OnDisable()
        {
            switch (teleportButtonToUse)
            {
                case Buttons.Trigger:
                    InputManager.TriggerRPress -= ListenForInput_R;
                    InputManager.TriggerLPress -= ListenForInput_L;
                    break;
                case Buttons.Grip:
                    InputManager.GripRPress -= ListenForInput_R;
                    InputManager.GripLPress -= ListenForInput_L;
                    break;
                case Buttons.Touchpad:
                    InputManager.JoystickRPress -= ListenForInput_R;
                    InputManager.JoystickLPress -= ListenForInput_L;
                    break;
                case Buttons.Joystick:
                    InputManager.JoystickRPress -= ListenForInput_R;
                    InputManager.JoystickLPress -= ListenForInput_L;
                    break;
                case Buttons.Menu:
                    InputManager.MenuRPress -= ListenForInput_R;
                    InputManager.MenuLPress -= ListenForInput_L;
                    break;
                case Buttons.A:
                    InputManager.APress -= ListenForInput_R;
                    break;
                case Buttons.B:
                    InputManager.BPress -= ListenForInput_R;
                    break;
                case Buttons.X:
                    InputManager.XPress -= ListenForInput_L;
                    break;
                case Buttons.Y:
                    InputManager.YPress -= ListenForInput_L;
                    break;
            }
        }

        private void Start()
        {
            // Hides the areas that registered before this Start, so aim-only areas begin invisible
            // until a press shows them.
            HideTeleportAreas();

            // Seeds the current scale from the marker's x scale.
            invalidMarkerCurrentScale = InvalidMarker.localScale.x;
        }

        public void AddTeleportArea(TeleportAreaBase teleportAreaToAdd)
        {
            // Duplicates are ignored, so an area receives one SetAlpha per fade step.
            if (!teleportAreas.Contains(teleportAreaToAdd))
            {
                teleportAreas.Add(teleportAreaToAdd);
            }
        }

        public void RemoveTeleportArea(TeleportAreaBase teleportAreaToRemove)
        {
            if (teleportAreas.Contains(teleportAreaToRemove))
            {
                teleportAreas.Remove(teleportAreaToRemove);
            }
        }

        public void ClearTeleportAreas()
        {
            teleportAreas.Clear();
        }

        /// <summary>
        /// Turns off aiming and every visual at once. A teleport coroutine already running is not
        /// stopped, and EnableTeleport only clears the flag.
        /// </summary>
        public void DisableTeleport()
        {
            teleportingDisabled = true;
            teleportActive = false;
            teleportArc.Hide();
            HideTeleportAreas();
            DestinationMarker.gameObject.SetActive(false);
            InvalidMarker.gameObject.SetActive(false);
        }

        public void EnableTeleport()
        {
            teleportingDisabled = false;
        }

        /// <summary>
        /// A press starts an aim only when none is active, so pressing the other hand mid-aim is
        /// ignored, and a release counts only from the hand recorded in ActiveTeleportHand.
        /// Example: right pressed, left pressed, left released; the left release is dropped and the
        /// right release still ends the aim.
        /// </summary>
        private void ListenForInput_R(bool IsPressed)
        {
            if (teleportingDisabled == false)
            {
                if (TeleportHandedness == Handedness.Right || TeleportHandedness == Handedness.Both)
                {
                    if (IsPressed)
                    {
                        if (teleportActive == false)
                        {
                            ActiveTeleportHand = Controller.Right;
                            ActiveHand = RightHand;
                            TeleportInput(IsPressed);
                        }
                    }
                    else
                    {
                        if (ActiveTeleportHand == Controller.Right)
                        {
                            TeleportInput(IsPressed);
                        }
                    }
                }
            }
        }

        private void ListenForInput_L(bool IsPressed)
        {
            if (teleportingDisabled == false)
            {
                if (TeleportHandedness == Handedness.Left || TeleportHandedness == Handedness.Both)
                {
                    if (IsPressed)
                    {
                        if (teleportActive == false)
                        {
                            ActiveTeleportHand = Controller.Left;
                            ActiveHand = LeftHand;
                            TeleportInput(IsPressed);
                        }
                    }
                    else
                    {
                        if (ActiveTeleportHand == Controller.Left)
                        {
                            TeleportInput(IsPressed);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A press starts aiming unless a teleport fade is running. Release hides everything and
        /// takes the destination from lastHitTeleportArea as the last Update left it: a hotspot
        /// sends the player to its transform, a zone to the exact hit point, and a None area or no
        /// hit ends without moving.
        /// </summary>
        private void TeleportInput(bool IsPressed)
        {
            if (IsPressed)
            {
                if (teleportActive == false && IsTeleporting == false)
                {
                    teleportActive = true;
                    TeleportVisualActive(true);
                    ShowAllTeleportAreas();
                    teleportArc.Show();
                }
            }
            else
            {
                if (teleportActive == true)
                {
                    teleportActive = false;
                    TeleportVisualActive(false);
                    meshFading = false;
                    teleportArc.Hide();
                    HideTeleportAreas();
                    DestinationMarker.gameObject.SetActive(false);
                    InvalidMarker.gameObject.SetActive(false);

                    if (lastHitTeleportArea != null)
                    {
                        switch (lastHitTeleportArea.teleportAreaType)
                        {
                            case TeleportAreaType.Hotspot:
                                positionToTeleportTo = lastHitTeleportArea.transform.position;
                                break;
                            case TeleportAreaType.Zone:
                                positionToTeleportTo = pointedAtPosition;
                                break;
                            case TeleportAreaType.None:
                                return;
                        }

                        BeginTeleportCoroutine();
                    }
                }
            }
        }

        /// <summary>
        /// Skips the arc, the teleportingDisabled flag and the area checks; the transform's
        /// position is read once, at the call.
        /// </summary>
        public void ManualTeleport(Transform targetPosition)
        {
            positionToTeleportTo = targetPosition.position;

            BeginTeleportCoroutine();
        }

        /// <summary>
        /// Stops a running teleport first so two fades never write FadeImage at the same time; the
        /// new run starts again from a clear screen.
        /// </summary>
        private void BeginTeleportCoroutine()
        {
            if (teleportCoroutine != null)
            {
                StopCoroutine(teleportCoroutine);
                teleportCoroutine = null;
                teleportCoroutine = InitializeTeleport();
                StartCoroutine(teleportCoroutine);
            }
            else
            {
                teleportCoroutine = InitializeTeleport();
                StartCoroutine(teleportCoroutine);
            }
        }

        private void Update()
        {
            if (teleportActive)
            {
                // The arc follows the active hand's position and forward direction each frame.
                teleportArc.SetArcData(ActiveHand.transform.position, ActiveHand.transform.forward, true, false);
                teleportArc.SetColor(ArcValidColor);

                if (meshFading)
                {
                    UpdateTeleportColors();
                }

                // Cleared every frame so that a miss leaves null and the invalid branch runs.
                hitTeleportArea = null;

                if (teleportArc.DrawArc(out RaycastHit hitInfo))
                {
                    hitTeleportArea = hitInfo.collider.GetComponentInParent<TeleportAreaBase>();
                    pointedAtPosition = hitInfo.point;
                }

                // Must run before lastHitTeleportArea is updated below, because it compares the
                // new hit against last frame's.
                HighlightSelectedArea(hitTeleportArea);

                if (hitTeleportArea != null)
                {
                    teleportArc.SetColor(ArcValidColor);
                    DestinationMarker.gameObject.SetActive(hitTeleportArea.ShowMarkerOnHighlight);
                    InvalidMarker.gameObject.SetActive(false);
                    lastHitTeleportArea = hitTeleportArea;
                }
                else
                {
                    lastHitTeleportArea = null;
                    teleportArc.SetColor(ArcInvalidColor);
                    DestinationMarker.gameObject.SetActive(false);
                    InvalidMarker.gameObject.SetActive(true);

                    if (OrientToFace)
                    {
                        // Surfaces within 15 degrees of up count as flat, so a 10 degree slope
                        // gives an upright marker while a 90 degree wall turns it to face out of
                        // the wall. The Slerp covers a quarter of the remaining turn each frame,
                        // so the marker eases round instead of snapping.
                        Vector3 targetDirection = hitInfo.normal;
                        float surfaceAngle = Vector3.Angle(hitInfo.normal, Vector3.up);
                        if (surfaceAngle < 15)
                        {
                            targetDirection = Vector3.up;
                        }
                        invalidMarkerTargetRotation = Quaternion.FromToRotation(Vector3.up, targetDirection);
                        InvalidMarker.rotation = Quaternion.Slerp(InvalidMarker.rotation, invalidMarkerTargetRotation, 0.25f);
                    }

                    if (DynamicScaling)
                    {
                        invalidMarkerDistFromPlayer = Vector3.Distance(pointedAtPosition, player.CameraTransform.position);
                        invalidMarkerCurrentScale = GARTEZA_Util.RemapRangeClamped(invalidMarkerDistFromPlayer, invalidMarkerMinScaleDistance, invalidMarkerMaxScaleDistance, invalidMarkerMinScale, invalidMarkerMaxScale);
                        invalidMarkerScale.x = invalidMarkerCurrentScale;
                        invalidMarkerScale.y = invalidMarkerCurrentScale;
                        invalidMarkerScale.z = invalidMarkerCurrentScale;
                        InvalidMarker.localScale = invalidMarkerScale;
                    }
                }

                // pointedAtPosition keeps the last hit point when the arc hits nothing, so the
                // markers stay where they last were.
                DestinationMarker.position = pointedAtPosition;
                InvalidMarker.position = pointedAtPosition;
            }
        }

        /// <summary>
        /// Acts only when the target changes, so materials are not reassigned every frame while the
        /// arc rests on one area.
        /// </summary>
        private void HighlightSelectedArea(TeleportAreaBase hitTeleportArea)
        {
            if (lastHitTeleportArea != hitTeleportArea)
            {
                if (lastHitTeleportArea != null)
                {
                    lastHitTeleportArea.Highlight(false);
                }
                if (hitTeleportArea != null)
                {
                    hitTeleportArea.Highlight(true);
                }
            }
        }

        /// <summary>
        /// Follows the same hotspot rule as a release: the destination is the area's transform
        /// position.
        /// </summary>
        public void ReticleHotspotTeleport(TeleportAreaBase LookedAtTeleportArea)
        {
            positionToTeleportTo = LookedAtTeleportArea.transform.position;

            BeginTeleportCoroutine();
        }

        /// <summary>
        /// Fades to black, moves the rig, clears state, waits 0.2 s, then fades back. Color.Lerp
        /// clamps t, so the final step past 1 is still pure black or pure clear. IsTeleporting
        /// drops before the fade back, so a new press can start aiming while the screen is
        /// clearing.
        /// </summary>
        private IEnumerator InitializeTeleport()
        {
            IsTeleporting = true;

            float t = 0f;

            player.FadeImage.color = Color.clear;

            // Taken before the fade, so the offset reflects where the player stood when the
            // teleport began.
            cameraOffset = player.PlayerZero - player.CameraZero;

            while (t <= 1f)
            {
                t += Time.deltaTime / TeleportFadeTime;
                player.FadeImage.color = Color.Lerp(Color.clear, Color.black, t);
                yield return null;
            }

            player.transform.position = positionToTeleportTo + cameraOffset;

            // Cleared so the next highlight comparison and release start without the old target.
            lastHitTeleportArea = null;

            IsTeleporting = false;

            // On mobile, always-visible areas are checked again against the new feet position.
            if (!platformManager.IsTethered)
            { ShowOnlyHotspots(); }

            yield return new WaitForSeconds(0.2f);

            t = 0f;
            while (t <= 1f)
            {
                t += Time.deltaTime / TeleportFadeTime;
                player.FadeImage.color = Color.Lerp(Color.black, Color.clear, t);
                yield return null;
            }
        }

        /// <summary>
        /// meshFadeAmount climbs by deltaTime / MeshFadeTime each frame; with MeshFadeTime 0.2 at
        /// 60 fps each step adds about 0.083 and reaches 1 after about 12 frames. A last value just
        /// over 1 still lands on the default alpha because SetAlpha's remap is clamped.
        /// </summary>
        private void UpdateTeleportColors()
        {
            if (meshFadeAmount < 1)
            {
                meshFadeAmount += Time.deltaTime / MeshFadeTime;
                Mathf.Clamp01(meshFadeAmount);
                foreach (TeleportAreaBase teleportArea in teleportAreas)
                {
                    if (teleportArea != null)
                    {
                        teleportArea.SetAlpha(meshFadeAmount);
                    }
                }
            }
            else
            {
                meshFading = false;
            }
        }

        /// <summary>
        /// Tethered hides every enabled area, and mobile hides only those whose ShouldHideForMobile
        /// is true. Alpha goes to zero before deactivation, so a later show starts transparent.
        /// </summary>
        private void HideTeleportAreas()
        {
            foreach (TeleportAreaBase teleportArea in teleportAreas)
            {
                if (teleportArea != null)
                {
                    if (teleportArea.Enabled)
                    {
                        if (!platformManager.IsTethered)
                        {
                            if (teleportArea.ShouldHideForMobile)
                            {
                                teleportArea.SetAlpha(0);
                                teleportArea.gameObject.SetActive(false);
                            }
                        }
                        else
                        {
                            teleportArea.SetAlpha(0);
                            teleportArea.gameObject.SetActive(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Touches only areas marked ShouldAlwaysBeVisible; each is activated or deactivated by
        /// ShouldActivate against the camera feet, then unhighlighted.
        /// </summary>
        private void ShowOnlyHotspots()
        {
            foreach (TeleportAreaBase teleportArea in teleportAreas)
            {
                if (teleportArea != null)
                {
                    if (teleportArea.Enabled)
                    {
                        if (teleportArea.ShouldAlwaysBeVisible)
                        {
                            teleportArea.gameObject.SetActive(teleportArea.ShouldActivate(player.CameraFeet));
                            teleportArea.Highlight(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tethered starts the fade from zero and shows every enabled area that passes
        /// ShouldActivate. Mobile runs only while the controller is tracked and shows the areas
        /// that are not always visible; meshFading is not set there, so UpdateTeleportColors does
        /// not run.
        /// </summary>
        private void ShowAllTeleportAreas()
        {

            if (platformManager.IsTethered)
            {
                meshFadeAmount = 0f;
                meshFading = true;
                foreach (TeleportAreaBase teleportArea in teleportAreas)
                {
                    if (teleportArea != null)
                    {
                        if (teleportArea.Enabled)
                        {
                            if (teleportArea.ShouldActivate(player.CameraFeet))
                            {
                                teleportArea.gameObject.SetActive(true);
                                // Highlight(false) comes before SetAlpha(0) because SetAlpha does
                                // nothing to an area still flagged highlighted.
                                teleportArea.Highlight(false);
                                teleportArea.SetAlpha(0);
                            }
                        }
                    }
                }
            }
            else
            {
                if (inputManager.MobileControllerIsTracking)
                {
                    foreach (TeleportAreaBase teleportArea in teleportAreas)
                    {
                        if (teleportArea != null)
                        {
                            if (teleportArea.Enabled)
                            {
                                if (teleportArea.ShouldAlwaysBeVisible == false)
                                {
                                    teleportArea.gameObject.SetActive(true);
                                    teleportArea.Highlight(false);
                                    teleportArea.SetAlpha(0);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
