/*
 * Drives the in-game menu board, a singleton that shows one of its menu objects at a time. Index 0
 * is the main menu, and 1 to 4 are controls, stats, options and credits. Clicks arrive as
 * MenuOption values and either switch menus, start level 0, restart the demo or toggle audio. It
 * also keeps running play statistics on text meshes. Two audio flags together select one of four
 * option-menu textures, and releasing the B button navigates back toward the main menu or opens
 * the pause menu.
 */
using Core;
using Core.Input;
using UnityEngine;

namespace NetworkCollapse
{
    public class GameMenu : Singleton<GameMenu>
    {
        [SerializeField] private GameObject gameBoard;
        [SerializeField] private PauseMenu pauseMenu;
        [SerializeField] private Animator anim;
        [SerializeField] private Material mainMenuMaterial;
        [SerializeField] private Material optionMenuMaterial;
        [SerializeField] private Material controlsMaterial;
        [SerializeField] private TextMesh[] statTexts = new TextMesh[4];
        [SerializeField] private GameObject[] menus = new GameObject[5];
        [SerializeField] private Texture[] mainMenuTextures = new Texture[3];
        [SerializeField] private Texture[] optionMenuTextures = new Texture[4];
        [SerializeField] private Texture[] controlsTextures = new Texture[2];
        private bool sfxEnabled = true;
        private bool voiceEnabled = true;
        private LevelManager levelManager;
        private SoundManager soundManager;
        private bool levelCompleted;
        private bool levelFailed;
        private bool menuInitialized;
        private int currActiveMenuIndex;
        private int totalPackages;
        private int packagesDropped;
        private int levelsCompleted;
        private int levelsFailed;
        private string statString01 = "Total Packages: ";
        private string statString02 = "Packages Dropped: ";
        private string statString03 = "Levels Completed: ";
        private string statString04 = "Levels Failed: ";
        
        private void Awake()
        {
            // Starts with the board and every menu hidden.
            ToggleGameMenu(false, 0, false, false);
            levelCompleted = false;
            levelFailed = false;
            
            totalPackages = 0;
            packagesDropped = 0;
            levelsCompleted = 0;
            levelsFailed = 0;
            
            // ResetOptions reads SoundManager.Instance directly because the soundManager field is
            // only filled in Start.
            ResetOptions();
            
            if (PlatformManager.Instance.IsOculusGo)
            {
                // On this platform the controls page shows the second texture; otherwise the
                // material keeps the texture it already has.
                controlsMaterial.SetTexture("_MainTex", controlsTextures[1]);
            }
        }

        private void OnEnable()
        {
            menuInitialized = false;
            InputManager.BPress += BackPressed;
        }
        
        private void OnDisable()
        {
            InputManager.BPress -= BackPressed;
        }

        private void Start()
        {
            levelManager = LevelManager.Instance;
            soundManager = SoundManager.Instance;
        }

        /// <summary>
        /// Called when the intro finishes or is skipped. It sets the main menu to its default
        /// texture, which ToggleGameMenu only swaps out on level completion or failure.
        /// </summary>
        public void InitializeMenu()
        {
            ToggleGameMenu(true, 0, false, false);
            anim.Play("ShowGameMenu");
            mainMenuMaterial.SetTexture("_MainTex", mainMenuTextures[0]);
            menuInitialized = true;
        }
        
        /// <summary>
        /// Acts on release and ignores the press event. From controls, stats or options (1 to 3) it
        /// returns to the main menu, and from credits (4) it returns to options (3). On the main
        /// menu, or when the board is hidden, it opens the pause menu.
        /// </summary>
        private void BackPressed(bool IsPressed)
        {
            if (IsPressed)
            {
                return;
            }
            
            if (gameBoard.activeSelf)
            {
                if (currActiveMenuIndex != 0)
                {
                    ToggleGameMenu(true, currActiveMenuIndex < 4 ? 0 : 3, false, false);
                    return;
                }

                pauseMenu.OpenPauseMenu();
                return;
            }

            pauseMenu.OpenPauseMenu();
        }

        /// <summary>
        /// Turns visibility of game menu on/off and sets which menu to show
        /// </summary>
        public void ToggleGameMenu(bool enabled, int indexToShow, bool levelComp, bool levelFail)
        {
            // Every call overwrites both result flags. If both are true, the failed texture wins
            // because it is set last; a call passing false for both leaves the current main
            // texture in place.
            levelCompleted = levelComp;
            levelFailed = levelFail;
            
            gameBoard.SetActive(enabled);
            currActiveMenuIndex = indexToShow;
            
            // Every menu is hidden first, so at most one is active afterwards. indexToShow must be
            // within menus when enabled is true, and it is recorded even when enabled is false.
            foreach (GameObject menu in menus)
            {
                menu.SetActive(false);
            }

            if (enabled)
            {
                menus[indexToShow].SetActive(true);
            }

            if (levelCompleted)
            {
                mainMenuMaterial.SetTexture("_MainTex", mainMenuTextures[1]);
            }
            
            if (levelFailed)
            {
                mainMenuMaterial.SetTexture("_MainTex", mainMenuTextures[2]);
            }
        }
        
        public void MenuOptionClickedOn(MenuOption optionClickedOn)
        {
            switch (optionClickedOn)
            {
                case MenuOption.Play:
                    levelManager.BeginLevel(0);
                    break;
                case MenuOption.Controls:
                    ToggleGameMenu(true, 1, false, false);
                    break;
                case MenuOption.Stats:
                    ToggleGameMenu(true, 2, false, false);
                    break;
                case MenuOption.Options:
                    ToggleGameMenu(true, 3, false, false);
                    break;
                case MenuOption.Credits:
                    ToggleGameMenu(true, 4, false, false);
                    break;
                case MenuOption.Restart:
                    RestartDemo.Instance.ManualRestart();
                    break;
                case MenuOption.Back:
                    ToggleGameMenu(true, 0, false, false);
                    break;
                case MenuOption.SFXToggle:
                    HandleSFXToggle();
                    break;
                case MenuOption.VoiceToggle:
                    HandleVoiceToggle();
                    break;
            }
        }
        
        /// <summary>
        /// Updates stats for total packages per level
        /// </summary>
        public void UpdateStatTotalPackages(int totalLevelPackages)
        {
            // Totals accumulate from Awake onward and are not reset here; adding 5 to a running 10
            // shows "Total Packages: 15".
            totalPackages += totalLevelPackages;
            statTexts[0].text = statString01 + totalPackages;
        }
        
        /// <summary>
        /// Updates stat for package dropped / fallen
        /// </summary>
        public void UpdateStatPackageDropped()
        {
            packagesDropped++;
            statTexts[1].text = statString02 + packagesDropped;
        }
        
        /// <summary>
        /// Updates stat for levels completed
        /// </summary>
        public void UpdateStatLevelsCompleted()
        {

            levelsCompleted++;
            statTexts[2].text = statString03 + levelsCompleted;
        }
        
        /// <summary>
        /// Updates stat for levels failed
        /// </summary>
        public void UpdateStatLevelsFailed()
        {
            levelsFailed++;
            statTexts[3].text = statString04 + levelsFailed;
        }

        /// <summary>
        /// The option textures encode both flags: 0 is both on, 1 is effects off and voice on, 2 is
        /// both off, and 3 is effects on and voice off. Effects are muted through
        /// AudioListener.volume, which is the global listener volume and scales every audio source.
        /// </summary>
        private void HandleSFXToggle()
        {
            if (soundManager == null)
            {
                soundManager = SoundManager.Instance;
            }

            if (sfxEnabled)
            {
                sfxEnabled = false;
                AudioListener.volume = 0;
                
                if (voiceEnabled)
                {
                    optionMenuMaterial.SetTexture("_MainTex", optionMenuTextures[1]);
                }
                else
                {
                    optionMenuMaterial.SetTexture("_MainTex", optionMenuTextures[2]);
                }
            }
            else
            {
                sfxEnabled = true;
                AudioListener.volume = 1f;
                
                if (voiceEnabled)
                {
                    optionMenuMaterial.SetTexture("_MainTex", optionMenuTextures[0]);
                }
                else
                {
                    optionMenuMaterial.SetTexture("_MainTex", optionMenuTextures[3]);
                }
            }
        }

        /// <summary>
        /// Voice is switched through SoundManager while the listener volume is left alone. The
        /// texture follows the same four-way mapping as HandleSFXToggle.
        /// </summary>
        private void HandleVoiceToggle()
        {
            if (soundManager == null)
            {
                soundManager = SoundManager.Instance;
            }
            
            if (voiceEnabled)
            {
                voiceEnabled = false;
                soundManager.ToggleVoiceOverOption(voiceEnabled);
                
                if (sfxEnabled)
                {
                    optionMenuMaterial.SetTexture("_MainTex", optionMenuTextures[3]);
                }
                else
                {
                    optionMenuMaterial.SetTexture("_MainTex", optionMenuTextures[2]);
                }
            }
            else
            {
                voiceEnabled = true;
                soundManager.ToggleVoiceOverOption(voiceEnabled);
                
                if (sfxEnabled)
                {
                    optionMenuMaterial.SetTexture("_MainTex", optionMenuTextures[0]);
                }
                else
                {
                    optionMenuMaterial.SetTexture("_MainTex", optionMenuTextures[1]);
                }
            }
        }

        /// <summary>
        /// Turns both options on and the listener to full volume, which matches texture 0.
        /// </summary>
        private void ResetOptions()
        {
            sfxEnabled = true;
            voiceEnabled = true;
            AudioListener.volume = 1f;
            SoundManager.Instance.ToggleVoiceOverOption(voiceEnabled);
            optionMenuMaterial.SetTexture("_MainTex", optionMenuTextures[0]);
        }
    }
}
