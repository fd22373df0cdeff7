/*
 * Plays one-shot interaction sounds through the player's shared SFX audio source, picking a clip
 * and volume for each interaction type. On enable it takes that source from Player.Instance and,
 * unless OverrideGlobal is set, copies every sound setting from rpcManager over the inspector
 * values. The playback buffer comes from rpcManager whenever one exists. PlaySFX gates sounds with
 * canPlay: Select, Unselect and Unhighlight clear it and start CountdownToPlayable, which sets it
 * again after playbackBuffer seconds.
 */
using System.Collections;
using UnityEngine;

namespace Core.RapidPrototype
{
    public class RPC_SFX : RPC_Base
    {
        [Tooltip("Override global values set by RPCManager.")]
        [SerializeField]
        private bool OverrideGlobal;

        [Tooltip("If set to true, interactions on the attached object will not fire any SFX on this component.")]
        [SerializeField]
        private bool ignoreInteractions;

        [Tooltip("Play SFX on Interactable Selection/Grab")]
        [SerializeField]
        private bool PlaySelectSFX;
        [Tooltip("Volume")]
        [SerializeField]
        private float SelectVolume = 1f;
        [Tooltip("SFX to play")]
        [SerializeField]
        private AudioClip SelectSFX;

        [Tooltip("Play SFX on Interactable Unselection/Release")]
        [SerializeField]
        private bool PlayUnSelectSFX;
        [Tooltip("Volume")]
        [SerializeField]
        private float UnSelectVolume = 1f;
        [Tooltip("SFX to play")]
        [SerializeField]
        private AudioClip UnSelectSFX;

        [Tooltip("Play SFX on Interactable highlight")]
        [SerializeField]
        private bool PlayHighlightSFX = true;
        [Tooltip("Volume")]
        [SerializeField]
        private float HighlightVolume = 1f;
        [Tooltip("SFX to play")]
        [SerializeField]
        private AudioClip HighlightSFX;

        [Tooltip("Play SFX on Interactable Unhighlight")]
        [SerializeField]
        private bool PlayUnHighlightSFX = true;
        [Tooltip("Volume")]
        [SerializeField]
        private float UnHighlightVolume = 1f;
        [Tooltip("SFX to play")]
        [SerializeField]
        private AudioClip UnHighlightSFX;

        private Player player;
        private AudioSource audioSource;

        /// <summary>
        /// Default used only when rpcManager is null; otherwise OnEnable replaces it with the
        /// manager's PlaybackBuffer.
        /// </summary>
        private float playbackBuffer = 0.25f; //Used to prevent continuous looping of SFX on constant hover.
        private float t;
        /// <summary>
        /// Shared by all interaction types, so one sound mutes the others too until the countdown
        /// ends.
        /// </summary>
        private bool canPlay = true;

        //Coroutine
        private IEnumerator ie_timerCoroutine;

        //Properties
        private IEnumerator IE_TimerCoroutine
        {
            get { return ie_timerCoroutine; }
            set
            {
                // Assigning a new countdown stops the previous one, so each new sound restarts the
                // full buffer instead of letting an older timer set canPlay early.
                if (ie_timerCoroutine == null)
                    ie_timerCoroutine = value;
                else
                {
                    StopCoroutine(ie_timerCoroutine);
                    ie_timerCoroutine = null;
                    ie_timerCoroutine = value;
                }
            }
        }

        private void OnEnable()
        {
            // Looked up again on every enable, so the source follows whatever Player instance
            // exists at that moment.
            player = Player.Instance;
            if(player != null)
                audioSource = player.SFXAudioSource;

            // With no manager, the inspector values stay even when OverrideGlobal is false.
            if(!OverrideGlobal && rpcManager != null)
            {
                ignoreInteractions = rpcManager.IgnoreInteractions;

                PlaySelectSFX = rpcManager.PlaySelectSFX;
                SelectVolume = rpcManager.SelectVolume;
                SelectSFX = rpcManager.SelectSFX;

                PlayUnSelectSFX = rpcManager.PlayUnSelectSFX;
                UnSelectVolume = rpcManager.UnSelectVolume;
                UnSelectSFX = rpcManager.UnSelectSFX;

                PlayHighlightSFX = rpcManager.PlayHighlightSFX;
                HighlightVolume = rpcManager.HighlightVolume;
                HighlightSFX = rpcManager.HighlightSFX;

                PlayUnHighlightSFX = rpcManager.PlayUnHighlightSFX;
                UnHighlightVolume = rpcManager.UnHighlightVolume;
                UnHighlightSFX = rpcManager.UnHighlightSFX;
            }

            // Taken from the manager even when OverrideGlobal is set, so the override covers
            // clips, volumes and flags but not the buffer.
            if (rpcManager != null)
                playbackBuffer = rpcManager.PlaybackBuffer;

            // Reset on enable so a countdown cut short, for example by deactivating the
            // GameObject, cannot leave this component muted.
            canPlay = true;
        }

        public void PlaySFX(SFXInteractionType interactionType)
        {
            // This flag may itself come from rpcManager when the global values are not overridden.
            if (!ignoreInteractions)
            {
                switch (interactionType)
                {
                    case SFXInteractionType.Select:
                        if (PlaySelectSFX && canPlay)
                        {
                            canPlay = false;
                            audioSource.PlayOneShot(SelectSFX, SelectVolume);
                            IE_TimerCoroutine = CountdownToPlayable();
                            StartCoroutine(IE_TimerCoroutine);

                        }
                        break;
                    case SFXInteractionType.Unselect:
                        if (PlayUnSelectSFX && canPlay)
                        {
                            canPlay = false;
                            audioSource.PlayOneShot(UnSelectSFX, UnSelectVolume);
                            IE_TimerCoroutine = CountdownToPlayable();
                            StartCoroutine(IE_TimerCoroutine);
                        }
                        break;
                    case SFXInteractionType.Highlight:
                        // Highlight checks canPlay but never clears it or starts a timer, so it
                        // only stays silent inside another sound's buffer. With a 0.25 s buffer,
                        // an Unhighlight at 0 s mutes a Highlight at 0.1 s, but one at 0.3 s
                        // plays.
                        if (PlayHighlightSFX && canPlay)
                        {
                            audioSource.PlayOneShot(HighlightSFX, HighlightVolume);
                        }
                        break;
                    case SFXInteractionType.Unhighlight:
                        if (PlayUnHighlightSFX && canPlay)
                        {
                            canPlay = false;
                            audioSource.PlayOneShot(UnHighlightSFX, UnHighlightVolume);
                            IE_TimerCoroutine = CountdownToPlayable();
                            StartCoroutine(IE_TimerCoroutine);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Skips ignoreInteractions, the per-type flags and canPlay, and does not start a
        /// countdown; it plays only if an audio source was found on enable.
        /// </summary>
        public void ManualPlaySFX(AudioClip soundToPlay, float volume)
        {
            if (audioSource != null)
            {
                audioSource.PlayOneShot(soundToPlay, volume);
            }
        }

        private IEnumerator CountdownToPlayable()
        {
            yield return new WaitForSeconds(playbackBuffer);
            canPlay = true;

            StopCoroutine(IE_TimerCoroutine);
        }
    }
}
