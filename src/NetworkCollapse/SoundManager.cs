/*
 * Plays the game's audio: one-shot effects through the player's SFX source, voice-over lines
 * through the player's voice source, a positioned explosion clip, random low-health lines on a
 * separate pool of sources, and fades of the background music. Every SFX and voice method reads
 * the player reference fetched in OnEnable, so they depend on that having found a live
 * Player.Instance. Voice lines play only while VoiceOverEnabled is true. Music fades run as
 * coroutines held in one slot whose setter stops the previous fade before storing the new one, so
 * a fade-in and a fade-out never run at once.
 */
using Core;
using Core.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NetworkCollapse
{
    public class SoundManager : Singleton<SoundManager>
    {
        [SerializeField] private AudioSource bgMusicAudioSource = null;
        /// <summary>
        /// Seconds a full fade takes: FadeMusic adds deltaTime divided by this each frame, so 2
        /// gives about 120 frames at 60 fps; zero makes t infinite and the fade finishes on its
        /// first frame because Lerp clamps.
        /// </summary>
        [SerializeField] private float musicFadeLength = 2f;
        /// <summary>
        /// Target of a fade-in and fixed start of a fade-out, so a fade-out that interrupts a
        /// half-done fade-in first jumps up to this level.
        /// </summary>
        [SerializeField] private float musicVolume = 0.3f;

        [Header("Sound Effects")]
        [Tooltip("Sound Effect to play when closing Text Windows.")]
        [SerializeField] public AudioClip TextWindowClickSFX = null;
        [Tooltip("Sounds to randomly play when the gun sucks up a package.")]
        [SerializeField] public List<AudioClip> GunSuckSFX = new List<AudioClip>();
        [Tooltip("Sounds to randomly play when the gun blows out a package")]
        [SerializeField] public List<AudioClip> GunBlowSFX = new List<AudioClip>();
        [Tooltip("Sound Effect to play when highlighting a UI element.")]
        [SerializeField] public AudioClip UIHighlightSFX = null;
        [Tooltip("Sound to play when completing a level successfully.")]
        [SerializeField] public AudioClip LevelSuccessSFX = null;
        [Tooltip("Sound to play when a level is failed.")]
        [SerializeField] public AudioClip LevelFailedSFX = null;
        [Tooltip("Sound to play for 'Incorrect' actions.")]
        [SerializeField] public AudioClip IncorrectSFX = null;
        [Tooltip("Sound to play when a package is dropped/player loses health.")]
        [SerializeField] public AudioClip PackageDroppedSFX = null;
        [Tooltip("Sound to play when opening a text window.")]
        [SerializeField] public AudioClip WindowOpenSFX = null;
        [Tooltip("Sound to play when a closing a text window.")]
        [SerializeField] public AudioClip WindowCloseSFX = null;
        [Tooltip("Sounds to play when a package is incinerated by the firewall or antivirus.")]
        [SerializeField] public List<AudioClip> PackageSizzleSFX = new List<AudioClip>();
        [Tooltip("Sound to play when a WiFi package explodes.")]
        [SerializeField] public AudioClip WiFiExplodeSFX = null;
        [Tooltip("Sound to play when a package is blocked by antivirus.")]
        [SerializeField] public AudioClip AntivirusBlockSFX = null;
        [Tooltip("Sound to play when a virus enters the game.")]
        [SerializeField] public AudioClip VirusAlertSFX = null;
        [Tooltip("VO played when a virus enters the game.")]
        [SerializeField] public AudioClip VirusDetecedVO = null;
        [Tooltip("VO played when a virus is quarantined.")]
        [SerializeField] public AudioClip VirusQuarantinedVO = null;
        [Tooltip("VO played when a DoS attack starts.")]
        [SerializeField] public AudioClip DOSDetecedVO = null;
        [Tooltip("VO played when a DoS attack is neutralized.")]
        [SerializeField] public AudioClip DOSNeutralizedVO = null;

        [Header("Voice Overs")]

        [SerializeField] private float introVOVolume = 1f;
        [Tooltip("Intro Voice Overs")]
        [SerializeField] public AudioClip[] IntroVO = new AudioClip[4];

        [SerializeField] private float level01VOVolume = 1f;
        [Tooltip("Level 1 Voice Overs")]
        [SerializeField] public AudioClip[] Level01VO = new AudioClip[2];

        [SerializeField] private float level02VOVolume = 1f;
        [Tooltip("Level 2 Voice Overs")]
        [SerializeField] public AudioClip[] Level02VO = new AudioClip[1];

        [SerializeField] private float level03VOVolume = 1f;
        [Tooltip("Level 3 Voice Overs")]
        [SerializeField] public AudioClip[] Level03VO = new AudioClip[2];

        [SerializeField] private float level04VOVolume = 1f;
        [Tooltip("Level 4 Voice Overs")]
        [SerializeField] public AudioClip[] Level04VO = new AudioClip[1];
        
        [SerializeField] public AudioClip[] LowHealthVO = new AudioClip[7];
        [Header("Low Health Audio Sources")]
        [SerializeField] private AudioSource[] lowHealthAudioSources = new AudioSource[6];

        /// <summary>
        /// Defaults to false, so no voice line plays until ToggleVoiceOverOption(true) is called.
        /// </summary>
        public bool VoiceOverEnabled { get; private set; }

        Player player = null;

        private IEnumerator ie_musicCoroutine = null;
        /// <summary>
        /// Holds the running fade; callers assign the new enumerator before StartCoroutine so the
        /// old fade is stopped first, as FadeInLevelMusic and FadeOutLevelMusic do.
        /// </summary>
        private IEnumerator IE_MusicCoroutine
        {
            get { return ie_musicCoroutine; }
            set
            {
                if (ie_musicCoroutine == null)
                    ie_musicCoroutine = value;
                else
                {
                    StopCoroutine(ie_musicCoroutine);
                    ie_musicCoroutine = null;
                    ie_musicCoroutine = value;
                }
            }
        }

        private void OnEnable()
        {
            player = Player.Instance;
        }

        /// <summary>
        /// PlayOneShot layers clips on the shared SFX source instead of replacing each other, and
        /// volume scales the source's own volume; the other PlayXSFX methods work the same way.
        /// </summary>
        public void PlayIncorrectSFX(float volume)
        {
            player.SFXAudioSource.PlayOneShot(IncorrectSFX, volume);
        }

        public void PlayTextWindowClickSFX(float volume)
        {
            player.SFXAudioSource.PlayOneShot(TextWindowClickSFX, volume);
        }

        public void PlayLevelSuccessSFX(float volume)
        {
            player.SFXAudioSource.PlayOneShot(LevelSuccessSFX, volume);
        }

        public void PlayLevelFailedSFX(float volume)
        {
            player.SFXAudioSource.PlayOneShot(LevelFailedSFX, volume);
        }

        public void PlayWindowOpenSFX(float volume)
        {
            player.SFXAudioSource.PlayOneShot(WindowOpenSFX, volume);
        }

        public void PlayWindowCloseSFX(float volume)
        {
            player.SFXAudioSource.PlayOneShot(WindowCloseSFX, volume);
        }

        public void PlayPackageDroppedSFX(float volume)
        {
            player.SFXAudioSource.PlayOneShot(PackageDroppedSFX, volume);
        }

        public void FadeInLevelMusic()
        {
            IE_MusicCoroutine = FadeMusic(true);
            StartCoroutine(IE_MusicCoroutine);
        }

        public void FadeOutLevelMusic()
        {
            IE_MusicCoroutine = FadeMusic(false);
            StartCoroutine(IE_MusicCoroutine);
        }

        /// <summary>
        /// PlayClipAtPoint plays through a temporary source placed at position, so this effect is
        /// heard in 3D space rather than from the player's source.
        /// </summary>
        public void PlayWiFiExplodeSFX(float volume, Vector3 position)
        {
            AudioSource.PlayClipAtPoint(WiFiExplodeSFX, position, volume);
        }

        /// <summary>
        /// Turning voice-over off also cuts a line already playing; turning it on does not replay
        /// anything.
        /// </summary>
        public void ToggleVoiceOverOption(bool enabled)
        {
            VoiceOverEnabled = enabled;
            if (!VoiceOverEnabled)
            {
                StopVO();
            }
        }

        public void StopVO()
        {
            // Stop halts every clip on the voice source, including those started with PlayOneShot.
            player.VoiceAudioSource.Stop();
        }

        /// <summary>
        /// Unlike the level 2 and 4 methods, no bounds check is made here, so index must be a valid
        /// position in IntroVO.
        /// </summary>
        public void PlayIntroVO(int index)
        {
            if (VoiceOverEnabled)
            {
                player.VoiceAudioSource.PlayOneShot(IntroVO[index], introVOVolume);
            }
        }

        public void PlayLevel01VO(int index)
        {
            if (VoiceOverEnabled)
            {
                player.VoiceAudioSource.PlayOneShot(Level01VO[index], level01VOVolume);
            }
        }

        public void PlayLevel02VO(int index)
        {
            // The check covers only the upper end, so index must still be zero or more.
            if (VoiceOverEnabled && index < Level02VO.Length)
            {
                player.VoiceAudioSource.PlayOneShot(Level02VO[index], level02VOVolume);
            }
        }

        public void PlayLevel03VO(int index)
        {
            if (VoiceOverEnabled)
            {
                player.VoiceAudioSource.PlayOneShot(Level03VO[index], level03VOVolume);
            }
        }

        public void PlayLevel04VO(int index)
        {
            if (VoiceOverEnabled && index < Level04VO.Length)
            {
                player.VoiceAudioSource.PlayOneShot(Level04VO[index], level04VOVolume);
            }
        }

        public void PlayLowHealthAudio()
        {
            // The integer Random.Range excludes its maximum, so with 6 sources it returns 0 to 5;
            // both arrays must be non-empty for the lookups to succeed.
            AudioSource source = lowHealthAudioSources[UnityEngine.Random.Range(0, lowHealthAudioSources.Length)];
            AudioClip clip = LowHealthVO[UnityEngine.Random.Range(0, LowHealthVO.Length)];
            // Setting clip and calling Play restarts the chosen source, cutting off any line it
            // was already playing.
            source.clip = clip;
            source.Play();
        }

        /// <summary>
        /// Fade-in starts playback at volume 0 and ramps to musicVolume; fade-out ramps from
        /// musicVolume to 0 and then stops playback.
        /// </summary>
        IEnumerator FadeMusic(bool fadeIn)
        {
            float t = 0;

            float targetVolume = fadeIn ? musicVolume : 0;
            float origVolume = fadeIn ? 0f : musicVolume;

            if (fadeIn)
            {
                // Zeroing before Play keeps the first audible frame from using whatever volume the
                // source last had.
                bgMusicAudioSource.volume = 0f;
                bgMusicAudioSource.Play();
            }

            while (t < 1f)
            {
                t += Time.deltaTime / musicFadeLength;
                // The last step may push t past 1; Lerp clamps it, so the volume lands exactly on
                // the target.
                bgMusicAudioSource.volume = Mathf.Lerp(origVolume, targetVolume, t);
                yield return null;
            }

            if (!fadeIn)
            {
                // Stopping happens only when a fade-out completes; a fade-out cut short by a new
                // fade leaves the source playing.
                bgMusicAudioSource.Stop();
            }
        }
    }
}
