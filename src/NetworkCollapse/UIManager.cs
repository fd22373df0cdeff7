/*
 * Drives the in-level request board and the modal text-window sequences shown between levels.
 * SetupRequestUI totals each requested colour into five slots from LevelManager's current
 * requests, and UpdateRequests counts one slot down for each delivered package. The Show methods
 * run WindowSequence as the single tracked coroutine. It opens each window through the UIScaler on
 * textWindow, waits for a player input caught by the InputManager handler, then closes the window.
 * UISequenceFinished marks whether such a sequence is running and raises UIWindowActive on every
 * change, so other code can wait for the text windows to close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Core;

namespace NetworkCollapse {
    public class UIManager : Singleton<UIManager> {
        [Header("Request Board UI")]
        [SerializeField] private TextMesh levelText;
        [SerializeField] private GameObject uiBoard;
        /// <summary>
        /// Slot i of requestPixels, requestTexts and remainingPackagesByColor stands for one
        /// colour: 0 and 1 are the two small request colours, 2 and 3 the two medium ones, and 4
        /// the first large one.
        /// </summary>
        [SerializeField] private GameObject[] requestPixels = new GameObject[5];
        [SerializeField] private TextMesh[] requestTexts = new TextMesh[5];
        [SerializeField] private GameObject textWindow;

        /// <summary>
        /// UIAnimSpeed is the open or close time in seconds: UIScaler divides frame time by it, and
        /// WindowSequence waits for it plus a margin.
        /// </summary>
        [Header("Level UI")]
        [SerializeField] public float UIAnimSpeed = 0.35f;
        /// <summary>
        /// Each list is one sequence, and its windows are shown one at a time, in list order, with
        /// one player input each.
        /// </summary>
        [SerializeField] private List<GameObject> levelCompleteText = new List<GameObject>();
        [SerializeField] private List<GameObject> levelFailText = new List<GameObject>();
        [SerializeField] private List<GameObject> Level01Text = new List<GameObject>();
        [SerializeField] private List<GameObject> Level02Text = new List<GameObject>();
        [SerializeField] private List<GameObject> Level03Text = new List<GameObject>();
        [SerializeField] private List<GameObject> Level04Text = new List<GameObject>();
        [SerializeField] private List<GameObject> Level05Text = new List<GameObject>();

        private bool uiSequenceFinished; // True if no uiCoroutine currently running
        /// <summary>
        /// Every assignment raises UIWindowActive with the new value, even when the value is
        /// unchanged.
        /// </summary>
        public bool UISequenceFinished { get { return uiSequenceFinished; } set { uiSequenceFinished = value; UIWindowActive(uiSequenceFinished); } }

        private UIScaler uiScaler;

        /// <summary>
        /// listenForInput opens the window for input; inputMade latches the first input while it is
        /// open and is the flag WindowSequence waits on.
        /// </summary>
        private bool listenForInput;
        private bool inputMade;

        /// <summary>
        /// Joined with the level number, so 3 gives "Level 3".
        /// </summary>
        private string levelString = "Level ";
        private List<PackageRequest> currentLevelPackageRequests = new List<PackageRequest>();
        private List<int> currentLevelRemainingPackages = new List<int>();
        private int[] remainingPackagesByColor = new int[5];

        /// <summary>
        /// Each intro sequence is shown at most once per enable, because OnEnable resets these
        /// flags.
        /// </summary>
        private bool level01TextShown = false;
        private bool level02TextShown = false;
        private bool level03TextShown = false;
        private bool level04TextShown = false;
        private bool level05TextShown = false;

        private LevelManager levelManager;
        private SoundManager soundManager;

        private IEnumerator ie_uiCoroutine;
        /// <summary>
        /// Assigning stops any sequence still being tracked before storing the new one, so a new
        /// Show call cuts off the old sequence.
        /// </summary>
        private IEnumerator IE_UICoroutine { get { return ie_uiCoroutine; } set { if (ie_uiCoroutine == null) { ie_uiCoroutine = value; } else { StopCoroutine(ie_uiCoroutine); ie_uiCoroutine = null; ie_uiCoroutine = value; } } }
        
        /// <summary>
        /// The event starts with an empty handler, so raising it never needs a null check.
        /// </summary>
        public delegate void UIEvent(bool sequenceFinished);
        /// <summary>
        /// Invoked when UI sequence has started (false) or ended (true)
        /// </summary>
        public static event UIEvent UIWindowActive = delegate (bool b) { };

        private void OnEnable() {
            levelManager = LevelManager.Instance;
            soundManager = SoundManager.Instance;

            uiScaler = textWindow.GetComponent<UIScaler>();

            ToggleAllLevelUI(false);

            inputMade = false;
            listenForInput = false;

            level01TextShown = false;
            level02TextShown = false;
            level03TextShown = false;
            level04TextShown = false;
            level05TextShown = false;

            // Raises UIWindowActive(true) at once, telling listeners that no sequence is running.
            UISequenceFinished = true;

            // Unsubscribed in OnDisable, so a disabled manager stops receiving input.
            Core.Input.InputManager.AnyInputMade += InputManager_AnyInputMade;

            // Every window starts hidden, and WindowSequence activates them one at a time.
            foreach (GameObject go in levelCompleteText) {
                go.SetActive(false);
            }

            foreach (GameObject go in levelFailText) {
                go.SetActive(false);
            }

            foreach (GameObject go in Level01Text) {
                go.SetActive(false);
            }

            foreach (GameObject go in Level02Text) {
                go.SetActive(false);
            }

            foreach (GameObject go in Level03Text) {
                go.SetActive(false);
            }

            foreach (GameObject go in Level04Text) {
                go.SetActive(false);
            }

            foreach (GameObject go in Level05Text) {
                go.SetActive(false);
            }
        }

        private void OnDisable() {
            Core.Input.InputManager.AnyInputMade -= InputManager_AnyInputMade;
        }

        /// <summary>
        /// Only the first input for each open window counts and plays the click; input during the
        /// opening animation or after the latch is ignored.
        /// </summary>
        private void InputManager_AnyInputMade() {
            if(listenForInput) {
                if(!inputMade) {
                    inputMade = true;
                    soundManager.PlayTextWindowClickSFX(0.2f);
                }
            }
        }

        /// <summary>
        /// Rebuilds the board for a level: it clears and hides all five slots, then adds each
        /// request's size to the slot its colour matches. For example, two requests of the first
        /// small colour with sizes 3 and 2 show 5 in slot 0. Slots that no request matches stay
        /// hidden.
        /// </summary>
        public void SetupRequestUI(int newLevel) {
            levelText.text = levelString + newLevel;

            for (int i = 0; i < remainingPackagesByColor.Length; i++) {
                remainingPackagesByColor[i] = 0;
                requestPixels[i].SetActive(false);
            }

            currentLevelPackageRequests = levelManager.CurrentLevelPackageRequests;
            foreach (PackageRequest request in currentLevelPackageRequests) {
                // These are separate checks, not else-if, so a colour listed in more than one
                // colour array counts in each matching slot.
                if (request.PackageColor == levelManager.SmallRequestColors[0]) {
                    requestPixels[0].SetActive(true);
                    remainingPackagesByColor[0] += request.RequestSize;
                    requestTexts[0].text = remainingPackagesByColor[0].ToString();
                }

                if (request.PackageColor == levelManager.SmallRequestColors[1]) {
                    requestPixels[1].SetActive(true);
                    remainingPackagesByColor[1] += request.RequestSize;
                    requestTexts[1].text = remainingPackagesByColor[1].ToString();
                }

                if (request.PackageColor == levelManager.MediumRequestColors[0]) {
                    requestPixels[2].SetActive(true);
                    remainingPackagesByColor[2] += request.RequestSize;
                    requestTexts[2].text = remainingPackagesByColor[2].ToString();
                }

                if (request.PackageColor == levelManager.MediumRequestColors[1]) {
                    requestPixels[3].SetActive(true);
                    remainingPackagesByColor[3] += request.RequestSize;
                    requestTexts[3].text = remainingPackagesByColor[3].ToString();
                }

                if (request.PackageColor == levelManager.LargeRequestColors[0]) {
                    requestPixels[4].SetActive(true);
                    remainingPackagesByColor[4] += request.RequestSize;
                    requestTexts[4].text = remainingPackagesByColor[4].ToString();
                }
            }
        }

        /// <summary>
        /// Counts one delivered package off its colour's slot, for example from 5 to 4, using the
        /// same colour-to-slot mapping as SetupRequestUI. A colour that matches no slot changes
        /// nothing.
        /// </summary>
        public void UpdateRequests(Package package) {
            if (package.PackageColor == levelManager.SmallRequestColors[0]) {
                remainingPackagesByColor[0]--;
                requestTexts[0].text = remainingPackagesByColor[0].ToString();
            }
            if (package.PackageColor == levelManager.SmallRequestColors[1]) {
                remainingPackagesByColor[1]--;
                requestTexts[1].text = remainingPackagesByColor[1].ToString();
            }
            if (package.PackageColor == levelManager.MediumRequestColors[0]) {
                remainingPackagesByColor[2]--;
                requestTexts[2].text = remainingPackagesByColor[2].ToString();
            }
            if (package.PackageColor == levelManager.MediumRequestColors[1]) {
                remainingPackagesByColor[3]--;
                requestTexts[3].text = remainingPackagesByColor[3].ToString();
            }
            if (package.PackageColor == levelManager.LargeRequestColors[0]) {
                remainingPackagesByColor[4]--;
                requestTexts[4].text = remainingPackagesByColor[4].ToString();
            }
        }

        /// <summary>
        /// Enables or disables all in-level UI
        /// </summary>
        public void ToggleAllLevelUI(bool enabled) {
            uiBoard.SetActive(enabled);
        }

        /// <summary>
        /// Flags the sequence as running before starting it, so UIWindowActive(false) fires first,
        /// and WindowSequence sets the flag back to true at the end. The LevelFailed voice-over
        /// plays nothing.
        /// </summary>
        public void ShowLevelFailUI() {
            UISequenceFinished = false;
            IE_UICoroutine = WindowSequence(levelFailText, UIVoiceOvers.LevelFailed);
            StartCoroutine(IE_UICoroutine);
            soundManager.PlayLevelFailedSFX(0.5f);
        }

        public void ShowLevelCompletedUI() {
            UISequenceFinished = false;
            IE_UICoroutine = WindowSequence(levelCompleteText, UIVoiceOvers.LevelCompleted);
            StartCoroutine(IE_UICoroutine);
            soundManager.PlayLevelSuccessSFX(0.5f);
        }

        /// <summary>
        /// Picks one intro sequence by difficulty, testing in order 1, 2, the wifi difficulty, the
        /// DOS or virus difficulty, then the extra-packages difficulty; the first match wins. When
        /// nothing matches, or that intro was already shown, UISequenceFinished goes straight back
        /// to true, so listeners get false and then true in one call.
        /// </summary>
        public void ShowNewLevelUI(int currDifficulty) {
            UISequenceFinished = false;

            if (currDifficulty == 1) {
                if(!level01TextShown) {
                    soundManager.PlayWindowOpenSFX(0.4f);
                    level01TextShown = true;
                    IE_UICoroutine = WindowSequence(Level01Text, UIVoiceOvers.Level01);
                    StartCoroutine(IE_UICoroutine);
                } else {
                    UISequenceFinished = true;
                }
            } else if (currDifficulty == 2) {
                if (!level02TextShown) {
                    soundManager.PlayWindowOpenSFX(0.4f);
                    level02TextShown = true;
                    IE_UICoroutine = WindowSequence(Level02Text, UIVoiceOvers.Level02);
                    StartCoroutine(IE_UICoroutine);
                } else {
                    UISequenceFinished = true;
                }
            } else if (currDifficulty == levelManager.DifficultyToAddWifi) {
                if (!level03TextShown) {
                    soundManager.PlayWindowOpenSFX(0.4f);
                    level03TextShown = true;
                    IE_UICoroutine = WindowSequence(Level03Text, UIVoiceOvers.Level03);
                    StartCoroutine(IE_UICoroutine);
                } else {
                    UISequenceFinished = true;
                }
            } else if (currDifficulty == levelManager.DifficultyToAddDOS || currDifficulty == levelManager.DifficultyToAddViruses) {
                if (!level04TextShown) {
                    soundManager.PlayWindowOpenSFX(0.4f);
                    level04TextShown = true;
                    IE_UICoroutine = WindowSequence(Level04Text, UIVoiceOvers.Level04);
                    StartCoroutine(IE_UICoroutine);
                } else {
                    UISequenceFinished = true;
                }
            } else if (currDifficulty == levelManager.DifficultyToCreateAdditionalPackages) {
                if (!level05TextShown) {
                    soundManager.PlayWindowOpenSFX(0.4f);
                    level05TextShown = true;
                    IE_UICoroutine = WindowSequence(Level05Text, UIVoiceOvers.None);
                    StartCoroutine(IE_UICoroutine);
                } else {
                    UISequenceFinished = true;
                }
            } else {
                UISequenceFinished = true;
            }
        }

        /// <summary>
        /// Runs one window per list entry: open it, wait for one input, close it. An empty list
        /// skips the loop and just marks the sequence finished.
        /// </summary>
        private IEnumerator WindowSequence(List<GameObject> windowsToUse, UIVoiceOvers voToPlay) {
            int currWindow = 0;
            while (currWindow < windowsToUse.Count) {
                windowsToUse[currWindow].SetActive(true);
                // textWindow must be reactivated for every window because UIScaler's close
                // animation deactivates it, and its coroutines only run while it is active.
                textWindow.SetActive(true);
                uiScaler.ScaleUIUp();

                // Waits out the scale-up plus a margin, which is 0.45 s at the default speed of
                // 0.35, before accepting input.
                yield return new WaitForSeconds(UIAnimSpeed + 0.1f);

                listenForInput = true;
                inputMade = false;

                // The window's index selects which voice line plays.
                PlayCorrectVO(currWindow, voToPlay);

                yield return new WaitUntil(() => inputMade);

                listenForInput = false;
                inputMade = false;

                uiScaler.ScaleUIDown();
                soundManager.StopVO();

                // The close sound plays only once, after the last window.
                if(currWindow == windowsToUse.Count - 1) {
                    soundManager.PlayWindowCloseSFX(0.4f);
                }

                // Waits for the close animation, 0.6 s at the default speed, before hiding this
                // window's content.
                yield return new WaitForSeconds(UIAnimSpeed + 0.25f);

                windowsToUse[currWindow].SetActive(false);
                currWindow++;
            }

            UISequenceFinished = true;
        }

        /// <summary>
        /// Maps the sequence type to a SoundManager voice call, where the index is the window
        /// number, so window n plays line n. Completed, failed and None sequences are silent.
        /// </summary>
        private void PlayCorrectVO(int index, UIVoiceOvers voToPlay) {
            switch(voToPlay) {
                case UIVoiceOvers.LevelFailed:
                    break;
                case UIVoiceOvers.LevelCompleted:
                    break;
                case UIVoiceOvers.Level01:
                    soundManager.PlayLevel01VO(index);
                    break;
                case UIVoiceOvers.Level02:
                    soundManager.PlayLevel02VO(index);
                    break;
                case UIVoiceOvers.Level03:
                    soundManager.PlayLevel03VO(index);
                    break;
                case UIVoiceOvers.Level04:
                    soundManager.PlayLevel04VO(index);
                    break;
                case UIVoiceOvers.None:
                    break;
            }
        }
    }
}
