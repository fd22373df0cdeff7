// Stand-in for the engine's audio (UnityEngine): clips with a length, sources that "play" on the game clock, and a
// public log of everything played (AudioSource.Played) for the host and tests. No sound is made.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        private AudioClip() { }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    // One entry of the play log: what clip, from which source (null for PlayClipAtPoint), when it starts, how loud.
    public class AudioPlay
    {
        public AudioClip Clip;
        public AudioSource Source;
        public float Time;
        public float Volume;
        public override string ToString() { return Clip.name + " @" + Time.ToString("0.00"); }
    }

    public class AudioSource : Behaviour
    {
        public static readonly List<AudioPlay> Played = new List<AudioPlay>();

        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public float spatialBlend;

        private bool playing;
        private float startTime, oneShotEnd = float.MinValue;

        // True from Play (or a scheduled start) until the clip's length has elapsed since its start, or Stop.
        public bool isPlaying
        {
            get
            {
                float now = UnityEngine.Time.time;
                bool main = playing && clip != null && (loop || now < startTime + clip.length);
                return main || now < oneShotEnd;
            }
        }

        public void Play() { PlayDelayed(0f); }

        public void PlayDelayed(float delay)
        {
            playing = true;
            startTime = UnityEngine.Time.time + Mathf.Max(0f, delay);
            Log(clip, this, startTime, volume);
        }

        // A time already past on the DSP clock starts now.
        public void PlayScheduled(double time)
        {
            PlayDelayed((float)(time - AudioSettings.dspTime));
        }

        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip != null)
                oneShotEnd = Mathf.Max(oneShotEnd, UnityEngine.Time.time + clip.length);
            Log(clip, this, UnityEngine.Time.time, volume * volumeScale);
        }

        public void Stop()
        {
            playing = false;
            oneShotEnd = float.MinValue;
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { PlayClipAtPoint(clip, position, 1f); }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            Log(clip, null, UnityEngine.Time.time, volume);
        }

        internal static void ResetState() { Played.Clear(); }

        private static void Log(AudioClip clip, AudioSource source, float time, float volume)
        {
            if (clip != null)
                Played.Add(new AudioPlay { Clip = clip, Source = source, Time = time, Volume = volume });
        }
    }

    // The DSP clock that PlayScheduled takes: the unscaled clock here.
    public static class AudioSettings
    {
        public static double dspTime { get { return Time.unscaledTime; } }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;

        internal static void ResetState() { volume = 1f; }
    }
}
