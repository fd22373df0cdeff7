/*
 * Runs one conveyor's presentation. It hides its decorative meshes, starts a looping conveyor
 * sound at a random offset, picks the slide-arrow texture for the colour given to
 * SetConveyorColor, and plays attack alert audio. Each alert method plays at most once per enable,
 * guarded by its flag. Each hands an AlertAudioSequence coroutine to IE_SFXCoroutine, which stops
 * any sequence still running before the new one starts. The virus-ended alert also fires from the
 * static LevelManager.LastVirusDestroyed event, which is subscribed in OnEnable and removed in
 * OnDisable.
 */
using System.Collections;
using UnityEngine;

namespace NetworkCollapse
{
    public class ConveyorParent : MonoBehaviour
    {
        public Color ConveyorColor { get; set; }
        public ConveyorBelt InConveyorBelt;
        public ConveyorBelt OutConveyorBelt;
        public PackageSpawner PackageSpawner;
        public PackageDespawner PackageDespawner;
        public Transform AntivirusFXSpawnPoint;
        public AudioSource ConveyorAudioSource;
        public AudioSource ConveyorLoopAudioSource;
        
        [SerializeField] private MeshRenderer slideArrowMeshRenderer;
        [SerializeField] private System.Collections.Generic.List<MeshRenderer> visualMeshRenderers = new System.Collections.Generic.List<MeshRenderer>();
        [SerializeField] private System.Collections.Generic.List<Texture> arrowTextures = new System.Collections.Generic.List<Texture>();
        private LevelManager levelManager;
        private SoundManager soundManager;
        private IEnumerator ie_sfxCoroutine;
        /// <summary>
        /// Holds the alert sequence that is currently running. Assigning a new one stops the
        /// previous coroutine first, so two alert sequences never run together on
        /// ConveyorAudioSource.
        /// </summary>
        private IEnumerator IE_SFXCoroutine
        {
            get { return ie_sfxCoroutine; }
            set
            {
                if (ie_sfxCoroutine == null)
                {
                    ie_sfxCoroutine = value;
                }
                else
                {
                    StopCoroutine(ie_sfxCoroutine);
                    ie_sfxCoroutine = null;
                    ie_sfxCoroutine = value;
                }
            }
        }
        public bool VirusAlertHasPlayedThisLevel { get; private set; }
        public bool VirusAlertEndedHasPlayedThisLevel { get; private set; }
        public bool DOSAlertHasPlayedThisLevel { get; private set; }
        public bool DOSAlertEndedHasPlayedThisLevel { get; private set; }

        private void OnEnable()
        {
            // The flags are cleared on every enable, so re-enabling the conveyor lets each alert
            // play once again.
            VirusAlertHasPlayedThisLevel = false;
            VirusAlertEndedHasPlayedThisLevel = false;
            DOSAlertHasPlayedThisLevel = false;
            DOSAlertEndedHasPlayedThisLevel = false;

            if (soundManager == null)
            {
                soundManager = SoundManager.Instance;
            }

            if (levelManager == null)
            {
                levelManager = LevelManager.Instance;
            }
            
            foreach (MeshRenderer renderer in visualMeshRenderers)
            {
                renderer.enabled = false;
            }
            
            // Schedules the loop on the audio DSP clock between 0 and 2 seconds ahead, so
            // conveyors enabled together start their loops at different moments.
            ConveyorLoopAudioSource.PlayScheduled(AudioSettings.dspTime + Random.Range(0f, 2f));
            // Paired with the unsubscribe in OnDisable, so a disabled conveyor stops receiving the
            // static event.
            LevelManager.LastVirusDestroyed += PlayVirusEndedAlert;
        }
        
        private void OnDisable()
        {
            // Stops a running alert sequence. Clips already handed to PlayDelayed are scheduled on
            // the AudioSource itself and do not depend on the coroutine.
            StopAllCoroutines();
            LevelManager.LastVirusDestroyed -= PlayVirusEndedAlert;
        }
        
        /// <summary>
        /// Reads levelManager, so it needs OnEnable to have run first. Colours are tested in the
        /// order small 0, small 1, medium 0, medium 1, large 0, which map to arrowTextures 0 to 4.
        /// The first match wins, and a colour matching none leaves the arrow texture unchanged. The
        /// spawner receives the colour whether or not a texture matches.
        /// </summary>
        public void SetConveyorColor(Color newCol)
        {
            ConveyorColor = newCol;
            PackageSpawner.ThisPackageSpawnerColor = ConveyorColor;
            
            if (ConveyorColor == levelManager.SmallRequestColors[0])
            {
                // Reading .material gives this renderer its own material instance, so the texture
                // change affects only this conveyor's arrow.
                slideArrowMeshRenderer.material.SetTexture("_MainTex", arrowTextures[0]);
                return;
            }
            
            if (ConveyorColor == levelManager.SmallRequestColors[1])
            {
                slideArrowMeshRenderer.material.SetTexture("_MainTex", arrowTextures[1]);
                return;
            }

            if (ConveyorColor == levelManager.MediumRequestColors[0])
            {
                slideArrowMeshRenderer.material.SetTexture("_MainTex", arrowTextures[2]);
                return;
            }

            if (ConveyorColor == levelManager.MediumRequestColors[1])
            {
                slideArrowMeshRenderer.material.SetTexture("_MainTex", arrowTextures[3]);
                return;
            }

            if (ConveyorColor == levelManager.LargeRequestColors[0])
            {
                slideArrowMeshRenderer.material.SetTexture("_MainTex", arrowTextures[4]);
                return;
            }
        }

        public void PlayVirusAlert()
        {
            if (!VirusAlertHasPlayedThisLevel)
            {
                VirusAlertHasPlayedThisLevel = true;
                
                IE_SFXCoroutine = AlertAudioSequence(AttackAlerts.VirusStarted);
                StartCoroutine(IE_SFXCoroutine);
            }
        }

        /// <summary>
        /// Plays only once per enable, and only after the virus-started alert has played. It is
        /// also invoked through LastVirusDestroyed.
        /// </summary>
        public void PlayVirusEndedAlert()
        {
            if (VirusAlertHasPlayedThisLevel && !VirusAlertEndedHasPlayedThisLevel)
            {
                VirusAlertEndedHasPlayedThisLevel = true;
                
                IE_SFXCoroutine = AlertAudioSequence(AttackAlerts.VirusQuarantined);
                StartCoroutine(IE_SFXCoroutine);
            }
        }

        public void PlayDOSAlert()
        {
            if (!DOSAlertHasPlayedThisLevel)
            {
                DOSAlertHasPlayedThisLevel = true;
                
                IE_SFXCoroutine = AlertAudioSequence(AttackAlerts.DOSStarted);
                StartCoroutine(IE_SFXCoroutine);
            }
        }
        
        /// <summary>
        /// Unlike the virus-ended alert, this one does not require the DOS-started alert to have
        /// played first.
        /// </summary>
        public void PlayDOSEndedAlert()
        {
            if (!DOSAlertEndedHasPlayedThisLevel)
            {
                DOSAlertEndedHasPlayedThisLevel = true;
                
                IE_SFXCoroutine = AlertAudioSequence(AttackAlerts.DOSNeutralized);
                StartCoroutine(IE_SFXCoroutine);
            }
        }

        /// <summary>
        /// Start alerts first play the VirusAlertSFX siren at volume 0.75 and wait for it to
        /// finish. The matching voice line is then set and started at volume 0.5 after a 0.25
        /// second delay, or 5.05 seconds for DOSNeutralized. The coroutine ends as soon as
        /// PlayDelayed is called, and the voice line then plays on the AudioSource on its own.
        /// </summary>
        private IEnumerator AlertAudioSequence(AttackAlerts alertType)
        {
            if (alertType == AttackAlerts.DOSStarted || alertType == AttackAlerts.VirusStarted)
            {
                ConveyorAudioSource.volume = 0.75f;
                ConveyorAudioSource.clip = soundManager.VirusAlertSFX;
                ConveyorAudioSource.Play();
                
                // Polls each frame. The voice clip is only assigned after the siren ends because
                // both play through the same ConveyorAudioSource.
                yield return new WaitUntil(() => ConveyorAudioSource.isPlaying == false);
            }
            
            float playDelay = 0.25f;
            
            switch (alertType)
            {
                case AttackAlerts.VirusStarted:
                    ConveyorAudioSource.clip = soundManager.VirusDetecedVO;
                    break;
                case AttackAlerts.VirusQuarantined:
                    ConveyorAudioSource.clip = soundManager.VirusQuarantinedVO;
                    break;
                case AttackAlerts.DOSStarted:
                    ConveyorAudioSource.clip = soundManager.DOSDetecedVO;
                    break;
                case AttackAlerts.DOSNeutralized:
                    ConveyorAudioSource.clip = soundManager.DOSNeutralizedVO;
                    playDelay = 5.05f;
                    break;
            }

            ConveyorAudioSource.volume = 0.5f;
            ConveyorAudioSource.PlayDelayed(playDelay);
        }
    }
}
