// Stand-in for the headset runtime's controller vibration (OVRHaptics, OVRHapticsClip): no motor
// here, so each channel keeps the clips it was sent, in order, for the host and tests to read.
using System;
using System.Collections.Generic;

public static class OVRHaptics
{
    public static readonly OVRHapticsChannel LeftChannel = new OVRHapticsChannel();
    public static readonly OVRHapticsChannel RightChannel = new OVRHapticsChannel();

    // Called by Engine.Reset.
    internal static void ResetState()
    {
        LeftChannel.Sent.Clear();
        RightChannel.Sent.Clear();
    }

    public class OVRHapticsChannel
    {
        /// <summary>Every clip sent to this controller, oldest first.</summary>
        public readonly List<OVRHapticsClip> Sent = new List<OVRHapticsClip>();

        /// <summary>Drops whatever was still to play and plays the clip now.</summary>
        public void Preempt(OVRHapticsClip clip)
        {
            Sent.Add(clip);
        }
    }
}

public class OVRHapticsClip
{
    public byte[] Samples { get; private set; }

    public OVRHapticsClip(int capacity)
    {
        Samples = new byte[capacity];
    }

    /// <summary>Copies the first samplesCount samples.</summary>
    public OVRHapticsClip(byte[] samples, int samplesCount)
    {
        Samples = new byte[samplesCount];
        Array.Copy(samples, Samples, samplesCount);
    }
}
