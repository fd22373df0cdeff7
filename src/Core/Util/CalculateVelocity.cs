/*
 * Records how a held object moves. Between BeginRecordingVelocity and FinishRecordingVelocity each
 * frame adds a velocity and an angular velocity (radians per second) taken from the change of
 * position and rotation since the last frame. The averages cover the newest samples:
 * RPCManager.VelocityAverageFrames and AngularVelocityAverageFrames, or 5 and 11 without a manager.
 */
using System.Collections.Generic;
using UnityEngine;
using Core.RapidPrototype;

namespace Core.Util
{
    public class CalculateVelocity : MonoBehaviour
    {
        private readonly List<Vector3> velocities = new List<Vector3>();
        private readonly List<Vector3> angularVelocities = new List<Vector3>();
        private bool recording;
        private Vector3 lastPosition;
        private Quaternion lastRotation;

        private int VelocityFrames
        {
            get { return RPCManager.Instance != null ? RPCManager.Instance.VelocityAverageFrames : 5; }
        }

        private int AngularVelocityFrames
        {
            get { return RPCManager.Instance != null ? RPCManager.Instance.AngularVelocityAverageFrames : 11; }
        }

        public void BeginRecordingVelocity()
        {
            velocities.Clear();
            angularVelocities.Clear();
            lastPosition = transform.position;
            lastRotation = transform.rotation;
            recording = true;
        }

        public void FinishRecordingVelocity()
        {
            recording = false;
        }

        public Vector3 GetVelocityAverage()
        {
            return Average(velocities, VelocityFrames);
        }

        public Vector3 GetAngularVelocityAverage()
        {
            return Average(angularVelocities, AngularVelocityFrames);
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            if (!recording || dt <= 0f)
            {
                return;
            }

            velocities.Add((transform.position - lastPosition) / dt);

            // The turn since last frame, the shorter way round, as axis times angle in radians.
            Quaternion q = transform.rotation * Quaternion.Inverse(lastRotation);
            float sign = q.w < 0f ? -1f : 1f;
            Vector3 v = new Vector3(q.x, q.y, q.z) * sign;
            float sinHalf = v.magnitude;
            float angle = 2f * Mathf.Atan2(sinHalf, q.w * sign);
            angularVelocities.Add(sinHalf > 0f ? v * (angle / sinHalf / dt) : Vector3.zero);

            Trim(velocities, VelocityFrames);
            Trim(angularVelocities, AngularVelocityFrames);
            lastPosition = transform.position;
            lastRotation = transform.rotation;
        }

        private static void Trim(List<Vector3> samples, int frames)
        {
            while (samples.Count > frames)
            {
                samples.RemoveAt(0);
            }
        }

        private static Vector3 Average(List<Vector3> samples, int frames)
        {
            int count = Mathf.Min(frames, samples.Count);
            Vector3 sum = Vector3.zero;
            for (int i = samples.Count - count; i < samples.Count; i++)
            {
                sum += samples[i];
            }
            return count > 0 ? sum / count : Vector3.zero;
        }
    }
}
