/*
 * Plays the opening sequence before the game menu appears. It shows the logo and starts the intro
 * audio, then presents each intro text in turn inside a scaling window with its voice line,
 * advancing only when the player gives any input. When skipIntro is set or RestartDemo asks to
 * skip intros, it hides the logo, opens the menu and starts the music at once. Either path ends by
 * deactivating its own GameObject, which runs OnDisable and removes the input subscription.
 */
using System.Collections;
using System.Collections.Generic;
using Core.Input;
using UnityEngine;

namespace NetworkCollapse
{
    public class IntroManager : Core.Singleton<IntroManager>
    {
        [SerializeField] private bool skipIntro;
        [SerializeField] private LogoControl logo;
        [SerializeField] private GameObject textWindow;
        [SerializeField] private List<GameObject> introTexts = new List<GameObject>();
        [SerializeField] private AudioSource introAudioSource;
        private float uiAnimSpeed = 0.35f;
        private UIManager uiManager;
        private SoundManager soundManager;
        private UIScaler uiScaler;
        private IEnumerator ie_introCoroutine;
        /// <summary>
        /// Assigning a new intro enumerator stops the one already stored.
        /// </summary>
        private IEnumerator IE_IntroCoroutine
        {
            get { return ie_introCoroutine; }
            set
            {
                if (ie_introCoroutine == null)
                {
                    ie_introCoroutine = value;
                }
                else
                {
                    StopCoroutine(ie_introCoroutine);
                    ie_introCoroutine = null;
                    ie_introCoroutine = value;
                }
            }
        }
        private bool inputMade, listenForInput;

        private void OnEnable()
        {
            uiScaler = textWindow.GetComponent<UIScaler>();
            soundManager = SoundManager.Instance;
            uiManager = UIManager.Instance;

            textWindow.SetActive(false);
            foreach (GameObject text in introTexts)
            {
                text.SetActive(false);
            }

            inputMade = false;
            listenForInput = false;
            
            // Subscribed before the skip checks, so the deactivation in either skip branch is
            // still balanced by the unsubscribe in OnDisable.
            InputManager.AnyInputMade += InputManager_AnyInputMade;

            if (!skipIntro)
            {
                if (Core.RestartDemo.Instance.SkipIntros)
                {
                    logo.HideLogo();
                    GameMenu.Instance.InitializeMenu();
                    soundManager.FadeInLevelMusic();
                    gameObject.SetActive(false);
                    return;
                }

                IE_IntroCoroutine = Intro();
                StartCoroutine(IE_IntroCoroutine);
                return;
            }

            logo.HideLogo();
            GameMenu.Instance.InitializeMenu();
            soundManager.FadeInLevelMusic();
            gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            InputManager.AnyInputMade -= InputManager_AnyInputMade;
        }
        
        private void InputManager_AnyInputMade()
        {
            // Input outside the waiting window, such as during the scale animations, is ignored.
            // Only the first input for each text counts and plays the click sound.
            if (listenForInput && !inputMade)
            {
                inputMade = true;
                soundManager.PlayTextWindowClickSFX(0.2f);
            }
        }
        
        private IEnumerator Intro()
        {
            introAudioSource.PlayDelayed(0.35f);
            logo.ShowLogo();
            // The logo gets 3.5 seconds on its own before the first window opens.
            yield return new WaitForSeconds(3.5f);
            
            if (uiManager == null)
            {
                uiManager = UIManager.Instance;
            }
            // The 0.35 default is replaced here with UIManager's speed. With 0.35, the waits below
            // are 0.45 seconds after scaling up and 0.6 seconds after scaling down.
            uiAnimSpeed = uiManager.UIAnimSpeed;
            
            soundManager.PlayWindowOpenSFX(0.4f);

            int currText = 0;

            while (currText < introTexts.Count)
            {
                introTexts[currText].SetActive(true);
                textWindow.SetActive(true);
                uiScaler.ScaleUIUp();
                
                yield return new WaitForSeconds(uiAnimSpeed + 0.1f);

                // Input is accepted only once the window has finished scaling up. inputMade is
                // cleared so an earlier click cannot skip this text.
                listenForInput = true;
                inputMade = false;

                soundManager.PlayIntroVO(currText);

                // Input advances at once, and StopVO runs next, so a voice line can be cut short.
                yield return new WaitUntil(() => inputMade);

                listenForInput = false;
                inputMade = false;
                
                uiScaler.ScaleUIDown();
                soundManager.StopVO();
                
                // Only the last text plays the close sound, since the window is not reopened after
                // it.
                if (currText == introTexts.Count - 1)
                {
                    soundManager.PlayWindowCloseSFX(0.4f);
                }
                
                yield return new WaitForSeconds(uiAnimSpeed + 0.25f);

                introTexts[currText].SetActive(false);

                currText += 1;
            }

            soundManager.FadeInLevelMusic();
            
            yield return new WaitForSeconds(0.25f);
            
            GameMenu.Instance.InitializeMenu();
            
            yield return new WaitForSeconds(0.5f);
            
            // Disabling runs OnDisable, which unsubscribes from AnyInputMade.
            gameObject.SetActive(false);
        }
    }
}
