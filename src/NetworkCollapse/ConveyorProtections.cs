using Core;
using UnityEngine;

namespace NetworkCollapse
{
    public class ConveyorProtections : MonoBehaviour
    {
        [SerializeField] private GameObject buttonPanel;
        [SerializeField] private GameObject firewallButton;
        [SerializeField] private GameObject antivirusButton;
        [SerializeField] private GameObject firewallTooltip;
        [SerializeField] private GameObject antivirusTooltip;
        // Protections
        [SerializeField] private GameObject firewall;
        [SerializeField] private GameObject firewallPreview;
        [SerializeField] private GameObject antivirus;
        [SerializeField] private GameObject antivirusPreview;
        [SerializeField] private GameObject panelCollider;

        // Singletons
        private LevelManager levelManager;
        private ProtectionsManager protectionsManager;
        
        private bool firewallActive;
        private bool antivirusActive;

        private void OnEnable()
        {
            if (levelManager == null)
                levelManager = LevelManager.Instance;
            if (protectionsManager == null)
                protectionsManager = ProtectionsManager.Instance;

            // reset values
            firewallActive = false;
            antivirusActive = false;
            ToggleAllTooltips(false);
            ToggleAllProtections(false);
            ToggleFirewallPreview(false);
            ToggleAntivirusPreview(false);
            
            // see if the panel should be enabled and buttons enabled
            if (levelManager.CurrentDifficultyLevel >= levelManager.DifficultyToAddDOS ||
                levelManager.CurrentDifficultyLevel >= levelManager.DifficultyToAddViruses)
            {
                ToggleButtonPanel(true);
                ToggleFirewallButton(levelManager.CurrentDifficultyLevel >= levelManager.DifficultyToAddDOS);
                ToggleAntivirusButton(levelManager.CurrentDifficultyLevel >= levelManager.DifficultyToAddViruses);
            }
            else
                ToggleButtonPanel(false);

            // subscribe to the protections manager events
            ProtectionsManager.FirewallDeployed += ProtectionsManager_FirewallDeployed;
            ProtectionsManager.AntivirusDeployed += ProtectionsManager_AntivirusDeployed;

            //Puts the panel collider up while a UI window is open, so the buttons behind it get no input
            UIManager.UIWindowActive += UIManager_UIWindowActive;
        }

        private void OnDisable()
        {
            ToggleAllTooltips(false);
            // unsubscribe from the protections manager events
            ProtectionsManager.FirewallDeployed -= ProtectionsManager_FirewallDeployed;
            ProtectionsManager.AntivirusDeployed -= ProtectionsManager_AntivirusDeployed;

            // unsubscribe from the UI window event
            UIManager.UIWindowActive -= UIManager_UIWindowActive;
        }

        #region Event Functions
        private void ProtectionsManager_AntivirusDeployed(ConveyorProtections cp)
        {
            // only turn off my protections if the event is not from me
            if (cp != this)
                ToggleAntivirus(false);
        }

        private void ProtectionsManager_FirewallDeployed(ConveyorProtections cp)
        {
            // only turn off my protections if the event is not from me
            if (cp != this)
                ToggleFirewall(false);
        }

        private void UIManager_UIWindowActive(bool sequenceFinished)
        {
            if (panelCollider)
                panelCollider.SetActive(!sequenceFinished);
        }
        #endregion

        #region UI Control Functions
        /// <summary>
        /// Toggles the entire panel of buttons
        /// </summary>
        /// <param name="enabled"></param>
        public void ToggleButtonPanel(bool enabled)
        {
            buttonPanel.SetActive(enabled);
        }
        /// <summary>
        /// Toggles all buttons on the conveyor on or off
        /// </summary>
        /// <param name="enabled"></param>
        public void ToggleAllButtons(bool enabled)
        {
            firewallButton.SetActive(enabled);
            antivirusButton.SetActive(enabled);
        }

        /// <summary>
        /// Toggles the firewall button on this conveyor on or off
        /// </summary>
        /// <param name="enabled"></param>
        public void ToggleFirewallButton(bool enabled)
        {
            firewallButton.SetActive(enabled);
        }

        /// <summary>
        /// Toggles the antivirus button on this conveyor on or off
        /// </summary>
        /// <param name="enabled"></param>
        public void ToggleAntivirusButton(bool enabled)
        {
            antivirusButton.SetActive(enabled);
        }
        #endregion

        #region Protection Handling
        /// <summary>
        /// Toggles firewall on this conveyor protections, should only be accessed by manager events
        /// </summary>
        /// <param name="enabled"></param>
        public void ToggleFirewall(bool enabled)
        {
            if (enabled)
            {
                if (!firewallActive)
                {
                    firewallActive = true;
                    firewall.SetActive(enabled);
                    protectionsManager.NewFirewallDeployed(this);
                }
                else
                {
                    firewall.SetActive(false);
                    firewallActive = false;
                }
            }
            else
            {
                firewallActive = false;
                firewall.SetActive(enabled);
            }
        }

        /// <summary>
        /// Toggles antivirus on this conveyor protections, only accessible from manager events
        /// </summary>
        /// <param name="enabled"></param>
        public void ToggleAntivirus(bool enabled)
        {
            if (enabled)
            {
                if (!antivirusActive)
                {
                    antivirusActive = true;
                    antivirus.SetActive(enabled);
                    protectionsManager.NewAntivirusDeployed(this);
                }
                else
                {
                    antivirus.SetActive(false);
                    antivirusActive = false;
                }

            }
            else
            {
                antivirusActive = false;
                antivirus.SetActive(enabled);
            }
        }

        /// <summary>
        /// Toggles all protections on or off
        /// </summary>
        /// <param name="enabled"></param>
        public void ToggleAllProtections(bool enabled)
        {
            ToggleFirewall(enabled);
            ToggleAntivirus(enabled);
        }

        /// <summary>
        /// Toggles the firewall preview
        /// </summary>
        /// <param name="enabled"></param>
        public void ToggleFirewallPreview(bool enabled)
        {
            if (!firewallActive)
                firewallPreview.SetActive(enabled);
        }

        /// <summary>
        /// Toggles the antivirus preview
        /// </summary>
        /// <param name="enabled"></param>
        public void ToggleAntivirusPreview(bool enabled)
        {
            if (!antivirusActive)
                antivirusPreview.SetActive(enabled);
        }
        #endregion

        #region Tooltip Control
        /// <summary>
        /// Toggles all tooltips on the conveyor
        /// </summary>
        /// <param name="enabled"></param>
        public void ToggleAllTooltips(bool enabled)
        {
            firewallTooltip.SetActive(enabled);
            antivirusTooltip.SetActive(enabled);
        }

        /// <summary>
        /// Toggle the tooltip for the given protection type
        /// </summary>
        /// <param name="type"></param>
        /// <param name="enabled"></param>
        public void ToggleTooltip(ProtectionType type, bool enabled)
        {
            switch (type)
            {
                case ProtectionType.Firewall:
                    firewallTooltip.SetActive(enabled);
                    break;
                case ProtectionType.Antivirus:
                    antivirusTooltip.SetActive(enabled);
                    break;
            }
        }
        #endregion

        public void ToggleProtectionPreview(ProtectionType type, bool enabled)
        {
            switch (type)
            {
                case ProtectionType.Firewall:
                    ToggleFirewallPreview(enabled);
                    break;
                case ProtectionType.Antivirus:
                    ToggleAntivirusPreview(enabled);
                    break;
            }
        }
        

        #region Protection Button Functions
        /// <summary>
        /// Handles interactivity with protections and UI buttons on the conveyor
        /// </summary>
        /// <param name="protectionType"></param>
        public void ProtectionButtonClickedOn(ProtectionType protectionType)
        {
            switch (protectionType)
            {
                case ProtectionType.Firewall:
                    ToggleFirewallPreview(false);
                    ToggleFirewall(true);
                    break;
                case ProtectionType.Antivirus:
                    ToggleAntivirusPreview(false);
                    ToggleAntivirus(true);
                    break;
            }
        }

        /// <summary>
        /// Handle preview/tooltip interactivity with protection UI buttons on the conveyor
        /// </summary>
        /// <param name="protectionType"></param>
        /// <param name="hovered"></param>
        public void ProtectionButtonHovered(ProtectionType protectionType, bool hovered)
        {
            ToggleTooltip(protectionType, hovered);
            ToggleProtectionPreview(protectionType, hovered);
        }
        #endregion
    }
}
