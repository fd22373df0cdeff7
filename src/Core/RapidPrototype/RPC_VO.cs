using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Core.RapidPrototype
{
    public class RPC_VO : RPC_Base
    {
        [Tooltip("Voice over audio files to play.")]
        [SerializeField]
        public List<AudioClip> VoiceOverToPlay = new List<AudioClip>();

        [Tooltip("Volume of the audio source added at runtime.")]
        [SerializeField]
        public float Volume = 1.0f;

        [Tooltip("If set to true, the queued VO will play all the way through, one time.")]
        [SerializeField]
        public bool PlayOnce;

        [Tooltip("If set to true, interactions on the attached object will not trigger VO to play.")]
        [SerializeField]
        public bool IgnoreInteractions;

        [Tooltip("Delay in seconds between individual clips. Useful for more natural timing.")]
        [SerializeField]
        public float DelayBetweenClips = 1.0f;

        [Tooltip("Initial delay in seconds before first audio file plays.")]
        [SerializeField]
        public float InitialDelay = 0.0f;

        private AudioSource audioSource;
        private bool hasPlayed;
        private int clipCounter;

        //Coroutine
        private IEnumerator ie_audioCoroutine;

        //Properties
        private IEnumerator IE_AudioCoroutine
        {
            get { return ie_audioCoroutine; }
            set
            {
                if (ie_audioCoroutine == null)
                    ie_audioCoroutine = value;
                else
                {
                    StopCoroutine(ie_audioCoroutine);
                    ie_audioCoroutine = null;
                    ie_audioCoroutine = value;
                }
            }
        }

        private void OnEnable()
        {
            hasPlayed = false;
            clipCounter = 0;

            if (audioSource == null)
            {
                audioSource = gameObject.AddComponent<AudioSource>();
                audioSource.playOnAwake = false;
                audioSource.volume = Volume;
                audioSource.spatialBlend = 1.0f;
            }
        }

        /// <summary>
        /// This function allows to play the queued VO audio files in order
        /// </summary>
        public void PlayVoiceOver()
        {
            //If ignoring interactions, return
            if (IgnoreInteractions)
                return;

            //Check if we've already played and if we're set to play once, return
            if (hasPlayed)
                return;

            hasPlayed = PlayOnce;

            IE_AudioCoroutine = ProcessAudio();
            StartCoroutine(IE_AudioCoroutine);
        }

        /// <summary>
        /// This function allows to manually play the queued VO audio files in order
        /// </summary>
        public void ManualPlayVoiceOver()
        {
            //Check if we've already played and if we're set to play once, return
            if (hasPlayed)
                return;

            hasPlayed = PlayOnce;

            IE_AudioCoroutine = ProcessAudio();
            StartCoroutine(IE_AudioCoroutine);
        }

        private IEnumerator ProcessAudio()
        {
            //Reset clip counter
            clipCounter = 0;

            while (clipCounter < VoiceOverToPlay.Count)
            {
                //Initial dleay
                if (clipCounter == 0)
                    yield return new WaitForSeconds(InitialDelay);

                //Set audio clip
                audioSource.clip = VoiceOverToPlay[clipCounter];

                audioSource.Play();
                yield return new WaitForSeconds(audioSource.clip.length + DelayBetweenClips);

                //Iterate clip count
                clipCounter++;

                yield return null;
            }
        }
    }
}
