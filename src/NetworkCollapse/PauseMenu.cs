/*
 * Pauses and resumes the game and places a short-lived "pause disabled" icon in front of the
 * player. Showing the menu sets the time scale, fixed step and gravity to zero; hiding it sets the
 * time scale to 1 and restores the fixed step and gravity recorded in Awake. Start hides the menu
 * and looks up the camera, which OrientMenu needs. Menu buttons report back through
 * PauseButtonClickedOn.
 */
using Core;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NetworkCollapse
{
    public class PauseMenu : Core.Singleton<PauseMenu>
    {
        #region Variables
        [SerializeField] private GameObject menuParent;
        [SerializeField] private float distFromCamera = 2f;
        [SerializeField] private GameObject pauseDisabledIcon;

        private Transform playerCamera;
        private LevelManager levelManager;

        /// <summary>
        /// Captured in Awake so that closing the menu can restore these physics settings after they
        /// were zeroed.
        /// </summary>
        private float originalFixedDeltaTime;
        private Vector3 originalGravityValue;

        private IEnumerator ie_iconCoroutine;
        private IEnumerator IE_IconCoroutine
        {
            get
            {
                return ie_iconCoroutine;
            }
            set
            {
                if (ie_iconCoroutine == null)
                    ie_iconCoroutine = value;
                else
                {
                    StopCoroutine(ie_iconCoroutine);
                    ie_iconCoroutine = null;
                    ie_iconCoroutine = value;
                }
            }
        }

        public bool PauseMenuActive { get; private set; }

        public delegate void PauseEvent(bool active);
        /// <summary>
        /// Starts with an empty handler, so it can be raised with no subscribers.
        /// </summary>
        public static event PauseEvent PauseMenuStateUpdated = delegate { };
        #endregion

        #region Functions
        private void Awake()
        {
            originalFixedDeltaTime = Time.fixedDeltaTime;
            originalGravityValue = Physics.gravity;
        }

        private void Start()
        {
            ClosePauseMenu();
            TogglePauseDisabledIcon(false);

            playerCamera = Player.Instance.CameraTransform;
            levelManager = LevelManager.Instance;
        }

        public void OpenPauseMenu()
        {
            // Calls OVRManager's platform quit-confirmation UI rather than activating menuParent.
            OVRManager.PlatformUIConfirmQuit();
        }

        public void ClosePauseMenu()
        {
            TogglePauseMenu(false);
        }

        public void TogglePauseDisabledIcon(bool enabled)
        {
            if (enabled)
            {
                OrientMenu();
                pauseDisabledIcon.SetActive(true);

                // Assigning through the property stops any pending hide, so a repeat request
                // restarts the 1.5-second timer.
                IE_IconCoroutine = DelayIconTurnOff();
                StartCoroutine(IE_IconCoroutine);
            }
            else
                pauseDisabledIcon.SetActive(false);
        }

        void TogglePauseMenu(bool enabled)
        {
            menuParent.SetActive(enabled);
            PauseMenuActive = enabled;
            PauseMenuStateUpdated(enabled);

            // Every value set here is reversed when enabled is false, with the time scale going
            // back to 1.
            Time.timeScale = enabled ? 0 : 1;
            Time.fixedDeltaTime = enabled ? 0 : originalFixedDeltaTime;
            Physics.gravity = enabled ? Vector3.zero : originalGravityValue;
        }

        void OrientMenu()
        {
            // Scaling by (1, 0, 1) keeps the offset level. For example, a camera forward of (0,
            // 0.6, 0.8) with distance 2 puts the icon 1.6 units ahead at camera height, because
            // the flattened vector is not renormalized.
            this.transform.position = playerCamera.position + Vector3.Scale(playerCamera.forward * distFromCamera, new Vector3(1, 0, 1));
            // The flattened reverse of the camera's forward points the object's forward axis back
            // toward the player.
            this.transform.forward = Vector3.Scale(playerCamera.forward * -1, new Vector3(1, 0, 1));
        }

        public void PauseButtonClickedOn(PauseButtons button)
        {
            switch (button)
            {
                case PauseButtons.QuitLevel:
                    // Closing first means the time scale and physics are already restored when
                    // LevelQuitEarly runs.
                    ClosePauseMenu();
                    if (levelManager)
                        levelManager.LevelQuitEarly();
                    break;
                case PauseButtons.QuitGame:
                    Application.Quit();
                    break;
                case PauseButtons.Return:
                    ClosePauseMenu();
                    break;
            }
        }
        #endregion

        #region Coroutines
        IEnumerator DelayIconTurnOff()
        {
            yield return new WaitForSeconds(1.5f);
            TogglePauseDisabledIcon(false);
        }
        #endregion
    }
}
