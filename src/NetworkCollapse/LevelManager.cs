using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Core;

namespace NetworkCollapse {
    public class LevelManager : Singleton<LevelManager>
    {
        #region Level Events
        //The level manager will invoke events whenever there is a change in the level state. Each will invoke when the player has either completed the level or lost the level, plus the additional events listed below.

        //This will invoke whenever the player's health is updated, which occurs whenever a package is dropped (a package reaches the end of the it's movement path without successfully filling the requested quantity).
        public delegate void HealthEvent(int health);
        public static event HealthEvent HealthUpdated = delegate { };

        //This will invoke whenever the player loses a level or successfully completes that level.
        public delegate void LevelEvent();
        public static event LevelEvent LevelCompletedOrFailed = delegate { };

        //This will invoke whenever the player enters the hub area.
        public static event LevelEvent PlayerEnteringHub = delegate { };

        //This will invoke whenever the player leaves the hub area.
        public static event LevelEvent PlayerLeavingHub = delegate { };

        //This will invoke whenever the player only has one request left in the level.
        public static event LevelEvent OnlyOneRequestRemaining = delegate { };

        //This will invoke whenever the player destroys a virus and there are no other viruses left in the level.
        public static event LevelEvent LastVirusDestroyed = delegate { };
        #endregion

        #region Inspector Variables
        //To be filled in through the editor.
        [SerializeField] private SpawnManager spawnManager;
        [SerializeField] private ConveyorManager conveyorManager;
        [SerializeField] private PackageManager packageManager;
        [SerializeField] public SoundManager SoundManager;
        [SerializeField] private GameMenu gameMenu;

        [Tooltip("Amount of time in seconds for level fades.")]
        [SerializeField] private float fadeTime = 0.5f;
        [Tooltip("Starting player health.")]
        [SerializeField] private int startingHealth = 20;

        [Tooltip("The difficulty will increase every 'x' levels, where 'x' is this value.")]
        [SerializeField] private int increaseDifficultySpread = 2;

        [Tooltip("Base difficulty level the game starts at.")]
        [SerializeField] private int baseDifficultyLevel = 1;
        [Tooltip("This increment is added to the difficulty multiplier. The difficulty multiplier affects many attributes of many systems. A Higher increment value makes steps between difficulties more significant.")]
        [SerializeField] private float difficultyIncrement = 0.1f;
        [Tooltip("The difficulty level where WiFi packages will be introduced.")]
        [SerializeField] public int DifficultyToAddWifi = 3;
        [Tooltip("The chance a package request has to be a WiFi package request.")]
        [Range(0.0f, 100.0f)]
        [SerializeField] public int ChanceToBeWifiPackage = 75;
        [Tooltip("The difficulty level where Denial of Service (DOS) attacks will be introduced.")]
        [SerializeField] public int DifficultyToAddDOS = 4;
        [Tooltip("The range in size that a DOS attack can be.")]
        [SerializeField] public Vector2 DOSAttackSize = new Vector2(15, 30);
        [Tooltip("The range of delay in seconds after a spawner begins spawning that a DOS can occur.")]
        [SerializeField] public Vector2 DOSAttackDelay = new Vector2(8, 20);
        [Tooltip("The difficulty level where viruses are introduced.")]
        [SerializeField] public int DifficultyToAddViruses = 5;
        [Tooltip("At this level of difficulty, additional package requests will be randomly generated")]
        [SerializeField] public int DifficultyToCreateAdditionalPackages = 8;
        [Tooltip("The range in request sizes (number of packages) for small requests.")]
        [SerializeField] private Vector2 smallRequestSizeRange = new Vector2(10, 20);
        [Tooltip("The range in request sizes (number of packages) for medium requests.")]
        [SerializeField] private Vector2 mediumRequestSizeRange = new Vector2(20, 35);
        [Tooltip("The range in request sizes (number of packages) for large requests.")]
        [SerializeField] private Vector2 largeRequestSizeRange = new Vector2(40, 80);
        #endregion

        #region Private Attributes
        private int totalLevelPackages;
        private UIManager uiManager;
        private HandManager handManager;
        private bool levelIsInProgress;
        private bool packageRequestsPrepared;
        private bool failSequenceInProgress;
        private bool completeSequenceInProgress;
        #endregion

        #region Public Attributes
        public int CurrentLevel { get; private set; }
        public int CurrentHealth { get; private set; }
        public int CurrentDifficultyLevel { get; private set; }
        public float CurrentDifficultyMultiplier { get; private set; }
        public List<PackageRequest> CurrentLevelPackageRequests { get; private set; }
        public List<int> CurrentLevelRemainingPackages { get; private set; }
        public List<Color> AvailablePackageColors { get; private set; }
        public bool PlayerIsInHub { get; private set; }
        #endregion
        //Helper properties

        #region CoroutineProperties
        IEnumerator ie_fadeCoroutine; //The coroutine used for fade
        private IEnumerator IE_FadeCoroutine
        {
            get
            {
                return ie_fadeCoroutine;
            }
            set
            {
                // nothing is set yet -> set value
                if (ie_fadeCoroutine == null)
                {
                    ie_fadeCoroutine = value;
                }
                // a coroutine is already in progress
                // kill the coroutine
                // set to null
                // set to new value
                else
                {
                    StopCoroutine(ie_fadeCoroutine);
                    ie_fadeCoroutine = null;

                    ie_fadeCoroutine = value;
                }
            }
        }

        IEnumerator ie_levelCoroutine; //The coroutine used for game logic / timing
        private IEnumerator IE_LevelCoroutine
        {
            get
            {
                return ie_levelCoroutine;
            }
            set
            {
                // nothing is set yet -> set value
                if (ie_levelCoroutine == null)
                {
                    ie_levelCoroutine = value;
                }
                // a coroutine is already in progress
                // kill the coroutine
                // set to null
                // set to new value
                else
                {
                    StopCoroutine(ie_levelCoroutine);
                    ie_levelCoroutine = null;

                    ie_levelCoroutine = value;
                }
            }
        }
        #endregion

        //Lists that contain the possible colors to use in each tier of difficulty
        public List<Color> SmallRequestColors = new List<Color>();
        public List<Color> MediumRequestColors = new List<Color>();
        public List<Color> LargeRequestColors = new List<Color>();

        #region UnityEvents
        void OnEnable()
        {
            //Find UIManager here rather than through the editor because this script and UIManager may be initialized in a different order.
            uiManager = UIManager.Instance;

            CurrentLevel = 1;
            totalLevelPackages = 0;
            levelIsInProgress = false;
            failSequenceInProgress = false;
            completeSequenceInProgress = false;
            CurrentDifficultyLevel = baseDifficultyLevel;
            CurrentDifficultyMultiplier = 1 + ((CurrentDifficultyLevel - 1) * difficultyIncrement);
            CurrentLevelPackageRequests = new List<PackageRequest>();
            AvailablePackageColors = new List<Color>();
            CurrentLevelRemainingPackages = new List<int>();

            PlayerEnteringHub?.Invoke();
            PlayerIsInHub = true;

            if (gameMenu == null) {
                gameMenu = GameMenu.Instance;
            }

            if (handManager == null) {
                handManager = HandManager.Instance;
            }
        }
        #endregion

        #region Public Methods

        //Called by UI button clicks. Begins level logic.
        public void BeginLevel(float delay)
        {
            if (!levelIsInProgress) {
                levelIsInProgress = true;
                IE_LevelCoroutine = BeginLevelSequence(delay);
                StartCoroutine(IE_LevelCoroutine);
            }
        }

        //Called whenever the player successfully completes a level.
        public void LevelComplete()
        {
            completeSequenceInProgress = true;
            IE_LevelCoroutine = LevelCompletedSequence();
            StartCoroutine(IE_LevelCoroutine);
        }

        //Called whenever the player loses a level (runs out of health).
        public void LevelFailed()
        {
            if (!failSequenceInProgress) {
                failSequenceInProgress = true;
                IE_LevelCoroutine = LevelFailedSequence();
                StartCoroutine(IE_LevelCoroutine);
            }
        }

        //Called whenever the player decided to quit the current level early.
        public void LevelQuitEarly()
        {
            IE_LevelCoroutine = LevelQuitSequence();
            StartCoroutine(IE_LevelCoroutine);
        }

        //Lowers the player's health by 1. Called only by packages getting dropped - a package reaches the end of its movement path and is destroyed. If health falls to 0, LevelFailed will be called. Packages that drop once the level is completed cost nothing.
        public void LowerHealth(Package package)
        {
            if (completeSequenceInProgress) {
                return;
            }

            if (CurrentHealth <= 0) {
                LevelFailed();
            }
            else { 
                CurrentHealth--;
                gameMenu.UpdateStatPackageDropped();
                if (!package.IsDOSAttackPackage) {
                    CurrentLevelRemainingPackages[package.PackageIndex]--;
                    totalLevelPackages--;
                    uiManager.UpdateRequests(package);
                }

                //Invoke the event for the UI to update
                UpdateHealthUI();

                if (CurrentHealth <= 0) {
                    LevelFailed();
                }
                else {
                    //Play audio depending on the current label status
                    SoundManager.PlayPackageDroppedSFX(0.3f);

                    if ( CurrentHealth == 7)
                    {
                        SoundManager.PlayLowHealthAudio();
                    }

                    if (CurrentHealth == 3)
                    {
                        SoundManager.PlayLowHealthAudio();
                    }

                    CheckIfLevelIsComplete();

                    CheckIfLastVirusHasBeenDestroyed(package);
                }
            }
        }

        //Called whenever the player fulfills a package request with a package that has moved successfully fallen though a package spawner.
        public void PackageSuccessfullyDespawned(Package package)
        {
            CurrentLevelRemainingPackages[package.PackageIndex]--;
            totalLevelPackages--;
            CheckIfLevelIsComplete();

            uiManager.UpdateRequests(package);

            CheckIfLastVirusHasBeenDestroyed(package);
        }

        private void CheckIfLevelIsComplete() {
            if (totalLevelPackages == 0 && CurrentHealth > 0) {
                LevelComplete();
            }
            else {
                int unfinishedRequestCount = 0;
                foreach (int remainingCount in CurrentLevelRemainingPackages) {
                    if (remainingCount != 0) {
                        unfinishedRequestCount++;
                    }
                }
                if (unfinishedRequestCount == 1) {
                    OnlyOneRequestRemaining?.Invoke();
                }
            }
        }

        private void CheckIfLastVirusHasBeenDestroyed(Package virusPackage) {
            if (virusPackage.IsVirus && CurrentLevelRemainingPackages[virusPackage.PackageIndex] == 0)
            {
                LastVirusDestroyed?.Invoke();
            }
        }

        //Called when the level begins, this will set the player back to max health.
        public void ResetHealth()
        {
            CurrentHealth = startingHealth;
            UpdateHealthUI();
        }

        //This will invoke the health updated event and tell the UI to update the health
        public void UpdateHealthUI() {
            HealthUpdated?.Invoke(CurrentHealth);
        }

        public void IncrementLevel()
        {
            CurrentLevel++;
        }

        //This is called at the end of each level to update certain difficulty variables, like the difficutly multiplier.
        public void UpdateDifficultyVariables()
        {
            CurrentDifficultyLevel++;
            CurrentDifficultyMultiplier = 1 + ((CurrentDifficultyLevel - 1) * difficultyIncrement);

            packageManager.UpdatePackageAttributes();
        }

        //This is called at the beginning of each level, it will set up the request that the player must fulfill.
        public void PreparePackageRequests()
        {
            //This list contains PackageRequest objects, which contains three attributes: RequestSize, PackageColor, and IsVirus.

            spawnManager.ClearAllSpawnerRequests();
            CurrentLevelPackageRequests.Clear();
            if (CurrentDifficultyLevel == 1)
            {
                CurrentLevelPackageRequests.Add(new PackageRequest(SmallRequestColors[0], (int)UnityEngine.Random.Range(smallRequestSizeRange.x, smallRequestSizeRange.y), 0, false, false));
                CurrentLevelPackageRequests.Add(new PackageRequest(SmallRequestColors[1], (int)UnityEngine.Random.Range(smallRequestSizeRange.x, smallRequestSizeRange.y), 1, false, false));
                AvailablePackageColors.Clear();
                AvailablePackageColors.Add(SmallRequestColors[0]);
                AvailablePackageColors.Add(SmallRequestColors[1]);
            }
            else if (CurrentDifficultyLevel >= 2 && CurrentDifficultyLevel < 4)
            {
                CurrentLevelPackageRequests.Add(new PackageRequest(SmallRequestColors[0], (int)UnityEngine.Random.Range(smallRequestSizeRange.x, smallRequestSizeRange.y), 0, false, false));
                CurrentLevelPackageRequests.Add(new PackageRequest(SmallRequestColors[1], (int)UnityEngine.Random.Range(smallRequestSizeRange.x, smallRequestSizeRange.y), 1, false, false));
                CurrentLevelPackageRequests.Add(new PackageRequest(MediumRequestColors[0], (int)UnityEngine.Random.Range(mediumRequestSizeRange.x, mediumRequestSizeRange.y), 2, false, false));
                AvailablePackageColors.Clear();
                AvailablePackageColors.Add(SmallRequestColors[0]);
                AvailablePackageColors.Add(SmallRequestColors[1]);
                AvailablePackageColors.Add(MediumRequestColors[0]);
            }
            else if (CurrentDifficultyLevel >= 4 && CurrentDifficultyLevel < 7)
            {
                CurrentLevelPackageRequests.Add(new PackageRequest(SmallRequestColors[0], (int)UnityEngine.Random.Range(smallRequestSizeRange.x, smallRequestSizeRange.y), 0, false, false));
                CurrentLevelPackageRequests.Add(new PackageRequest(SmallRequestColors[1], (int)UnityEngine.Random.Range(smallRequestSizeRange.x, smallRequestSizeRange.y), 1, false, false));
                CurrentLevelPackageRequests.Add(new PackageRequest(MediumRequestColors[0], (int)UnityEngine.Random.Range(mediumRequestSizeRange.x, mediumRequestSizeRange.y), 2, false, false));
                CurrentLevelPackageRequests.Add(new PackageRequest(MediumRequestColors[1], (int)UnityEngine.Random.Range(mediumRequestSizeRange.x, mediumRequestSizeRange.y), 3, false, false));
                AvailablePackageColors.Clear();
                AvailablePackageColors.Add(SmallRequestColors[0]);
                AvailablePackageColors.Add(SmallRequestColors[1]);
                AvailablePackageColors.Add(MediumRequestColors[0]);
                AvailablePackageColors.Add(MediumRequestColors[1]);
            }
            else if (CurrentDifficultyLevel >= 7)
            {
                CurrentLevelPackageRequests.Add(new PackageRequest(SmallRequestColors[0], (int)UnityEngine.Random.Range(smallRequestSizeRange.x, smallRequestSizeRange.y), 0, false, false));
                CurrentLevelPackageRequests.Add(new PackageRequest(SmallRequestColors[1], (int)UnityEngine.Random.Range(smallRequestSizeRange.x, smallRequestSizeRange.y), 1, false, false));
                CurrentLevelPackageRequests.Add(new PackageRequest(MediumRequestColors[0], (int)UnityEngine.Random.Range(mediumRequestSizeRange.x, mediumRequestSizeRange.y), 2, false, false));
                CurrentLevelPackageRequests.Add(new PackageRequest(MediumRequestColors[1], (int)UnityEngine.Random.Range(mediumRequestSizeRange.x, mediumRequestSizeRange.y), 3, false, false));
                CurrentLevelPackageRequests.Add(new PackageRequest(LargeRequestColors[0], (int)UnityEngine.Random.Range(largeRequestSizeRange.x, largeRequestSizeRange.y), 4, false, false));
                AvailablePackageColors.Clear();
                AvailablePackageColors.Add(SmallRequestColors[0]);
                AvailablePackageColors.Add(SmallRequestColors[1]);
                AvailablePackageColors.Add(MediumRequestColors[0]);
                AvailablePackageColors.Add(MediumRequestColors[1]);
                AvailablePackageColors.Add(LargeRequestColors[0]);
            }

            //After the starter requests are established, this function randomly adds additional requests.
            CreateAdditionalPackageRequests();
        }

        //Randomly creates an additional number of package requests as determined through functions below.
        private void CreateAdditionalPackageRequests(){
            if (CurrentDifficultyLevel >= DifficultyToCreateAdditionalPackages) {
                float additionalRequestAmount = UnityEngine.Random.Range(1f, Mathf.Floor(CurrentDifficultyLevel * 0.5f) - 1f);
                if (additionalRequestAmount != 0) {
                    for (int i = 0; i < additionalRequestAmount; i++) {
                        int randomColorIndex = 0;
                        int randomChanceForWifi = 0;
                        bool isWifiRequest = false;

                        //At this level, packages can be wifi packages (box is filled without reaching destination by package)
                        if (CurrentDifficultyLevel >= DifficultyToAddWifi) {
                            randomChanceForWifi = UnityEngine.Random.Range(0, 100);
                            if (randomChanceForWifi <= ChanceToBeWifiPackage) {
                                isWifiRequest = true;
                            } 
                        }
                        //0-1 would be requests of SmallRequestColors[0] and SmallRequestColors[1] AT LEAST.
                        //2-3 would be requests of MediumRequestColors[0] and MediumRequestColors[1] AT LEAST.
                        //Add more else if-blocks to extend if more color schemes are added.
                        randomColorIndex = UnityEngine.Random.Range(0, 4);
                        if (randomColorIndex < 2) {
                            CurrentLevelPackageRequests.Add(new PackageRequest(SmallRequestColors[randomColorIndex], (int)UnityEngine.Random.Range(smallRequestSizeRange.x, smallRequestSizeRange.y), CurrentLevelPackageRequests.Count, isWifiRequest, false));
                        }else if (randomColorIndex >= 2 && randomColorIndex < 4) {
                            CurrentLevelPackageRequests.Add(new PackageRequest(MediumRequestColors[randomColorIndex - 2], (int)UnityEngine.Random.Range(mediumRequestSizeRange.x, mediumRequestSizeRange.y), CurrentLevelPackageRequests.Count, isWifiRequest, false));
                        }
                    }
                }
            }
            //All types of request are added, virus packages can now be created.
            VirusifyPackages();
        }

        //Randomly determines if there should be a request that is a virus package request
        private void VirusifyPackages() {
            if (CurrentDifficultyLevel >= DifficultyToAddViruses) {
                int randomRequestIndex = UnityEngine.Random.Range(0, CurrentLevelPackageRequests.Count);
                PackageRequest tempRequestContainer = CurrentLevelPackageRequests[randomRequestIndex];
                //If a request is planned to become a virus, it should not be a wifi request.
                if (tempRequestContainer.IsWifiRequest)
                {
                    tempRequestContainer.IsWifiRequest = false;
                }
                tempRequestContainer.IsVirus = true;
                CurrentLevelPackageRequests[randomRequestIndex] = tempRequestContainer;
            }
            //Viruses and other types of requests are all determined.
            //Now attempt to generate wifi requests.
            MakePackagesWiFi();
        }

        //Makes packages WIFI, package request is the package that should be wifi.
        private void MakePackagesWiFi() {
            if (CurrentDifficultyLevel >= DifficultyToAddWifi)
            {
                int amountOfWifiRequests = 1;
                if (CurrentDifficultyLevel >= (DifficultyToAddWifi + 2)) {
                    amountOfWifiRequests = 2;
                }

                for (int i = 0; i < amountOfWifiRequests; i++) {
                    int randomRequestIndex = UnityEngine.Random.Range(0, CurrentLevelPackageRequests.Count);
                    PackageRequest tempRequestContainer = CurrentLevelPackageRequests[randomRequestIndex];
                    //If a request is planned to become a virus, it should not be a wifi request.
                    if (!tempRequestContainer.IsVirus)
                    {
                        tempRequestContainer.IsWifiRequest = true;
                    }
                    CurrentLevelPackageRequests[randomRequestIndex] = tempRequestContainer;
                }
            }
            WrapUpPackageRequests();
        }


        //This is called by PreparePackageRequests after it has created all the package requests. This fills in necessary information into the respective lists.
        private void WrapUpPackageRequests()
        {
            CurrentLevelRemainingPackages.Clear();
            totalLevelPackages = 0;
            foreach (PackageRequest req in CurrentLevelPackageRequests)
            {
                CurrentLevelRemainingPackages.Add(req.RequestSize);
                totalLevelPackages += req.RequestSize;
            }
            gameMenu.UpdateStatTotalPackages(totalLevelPackages);
            packageRequestsPrepared = true;
        }

        //Used whenever the scene fades in or out. This will call the DoFade coroutine which simply performs a lerp between two colors.
        public void FadeIn()
        {
            IE_FadeCoroutine = DoFade(Color.black, Color.clear);
            StartCoroutine(IE_FadeCoroutine);
        }
        public void FadeOut()
        {
            IE_FadeCoroutine = DoFade(Color.clear, Color.black);
            StartCoroutine(IE_FadeCoroutine);
        }
        IEnumerator DoFade(Color startColor, Color targetColor)
        {
            float t = 0;

            Player.Instance.FadeImage.color = Color.clear;

            while (t <= 1)
            {
                t += Time.deltaTime / fadeTime;

                Player.Instance.FadeImage.color = Color.Lerp(startColor, targetColor, t);

                yield return null;
            }
        }
        #endregion

        #region LevelSequences
        //Coroutine to run the sequence of events to begin a level.
        IEnumerator BeginLevelSequence(float initialDelay)
        {
            yield return new WaitForSeconds(initialDelay);

            packageRequestsPrepared = false;
            FadeOut();
            yield return new WaitForSeconds(fadeTime);

            gameMenu.ToggleGameMenu(false, 0, false, false);

            ResetHealth();

            //Invoke event to turn off hub
            PlayerLeavingHub?.Invoke();
            PlayerIsInHub = false;

            PreparePackageRequests();

            yield return new WaitUntil(() => packageRequestsPrepared == true);

            packageRequestsPrepared = false;

            uiManager.ToggleAllLevelUI(true);
            uiManager.SetupRequestUI(CurrentLevel);

            spawnManager.SpawnConveyorBelts();

            yield return new WaitForSeconds(0.25f);
            FadeIn();
            yield return new WaitForSeconds(fadeTime * 2);

            uiManager.ShowNewLevelUI(CurrentDifficultyLevel);

            yield return new WaitUntil(() => uiManager.UISequenceFinished == true);

            spawnManager.SetupPackageSpawners();

        }

        //Coroutine to run the sequence of events when a player succesfully completes a level
        IEnumerator LevelCompletedSequence()
        {
            yield return new WaitForSeconds(0.1f);
            uiManager.ShowLevelCompletedUI();

            LevelCompletedOrFailed?.Invoke();

            yield return new WaitUntil(() => uiManager.UISequenceFinished == true);
            FadeOut();
            yield return new WaitForSeconds(fadeTime);

            uiManager.ToggleAllLevelUI(false);

            handManager.ClearAllHands();

            yield return new WaitForSeconds(0.25f);

            spawnManager.ClearAllSpawnerRequests();
            conveyorManager.ClearAllConveyorBelts();
            packageManager.ClearAllPackages();
            uiManager.ToggleAllLevelUI(false);

            PlayerEnteringHub?.Invoke();
            PlayerIsInHub = true;

            gameMenu.ToggleGameMenu(true, 0, true, false);
            gameMenu.UpdateStatLevelsCompleted();

            yield return new WaitForSeconds(0.5f);

            FadeIn();
            yield return new WaitForSeconds(fadeTime);
            IncrementLevel();
            UpdateDifficultyVariables();

            levelIsInProgress = false;
            completeSequenceInProgress = false;
        }

        //Called when a player is unsuccesful and runs out of health
        IEnumerator LevelFailedSequence()
        {
            spawnManager.StopSpawningPackages();
            packageManager.StopAllPackages();

            yield return new WaitForSeconds(0.1f);
            uiManager.ShowLevelFailUI();

            LevelCompletedOrFailed?.Invoke();
            yield return new WaitUntil(() => uiManager.UISequenceFinished == true);

            FadeOut();
            yield return new WaitForSeconds(fadeTime);

            uiManager.ToggleAllLevelUI(false);

            PlayerEnteringHub?.Invoke();
            PlayerIsInHub = true;

            handManager.ClearAllHands();

            yield return new WaitForSeconds(0.25f);

            spawnManager.ClearAllSpawnerRequests();
            conveyorManager.ClearAllConveyorBelts();
            packageManager.ClearAllPackages();

            uiManager.ToggleAllLevelUI(false);

            gameMenu.ToggleGameMenu(true, 0, false, true);
            gameMenu.UpdateStatLevelsFailed();

            yield return new WaitForSeconds(0.5f);
            FadeIn();

            yield return new WaitForSeconds(fadeTime);

            levelIsInProgress = false;
            failSequenceInProgress = false;
        }

        //Called when a user quits the game early
        IEnumerator LevelQuitSequence()
        {
            yield return new WaitForSeconds(0.1f);

            LevelCompletedOrFailed?.Invoke();

            FadeOut();
            yield return new WaitForSeconds(fadeTime);

            uiManager.ToggleAllLevelUI(false);

            handManager.ClearAllHands();

            yield return new WaitForSeconds(0.25f);

            spawnManager.ClearAllSpawnerRequests();
            conveyorManager.ClearAllConveyorBelts();
            packageManager.ClearAllPackages();
            uiManager.ToggleAllLevelUI(false);

            PlayerEnteringHub?.Invoke();
            PlayerIsInHub = true;

            gameMenu.ToggleGameMenu(true, 0, false, true);

            yield return new WaitForSeconds(0.5f);
            FadeIn();

            yield return new WaitForSeconds(fadeTime);

            levelIsInProgress = false;
            failSequenceInProgress = false;
            completeSequenceInProgress = false;
        }
        #endregion
    }

    //Struct that contains info about a request, including the size of the request, the color of the requested package, and if it is a virus package.
    public struct PackageRequest
    {
        public Color PackageColor;
        public int RequestSize;
        public int RequestIndex;
        public bool IsWifiRequest;
        public bool IsVirus;
        public PackageRequest(Color col, int size, int index, bool isWifi, bool isVirus)
        {
            PackageColor = col;
            RequestSize = size;
            RequestIndex = index;
            IsWifiRequest = isWifi;
            IsVirus = isVirus;
        }
    }
}
