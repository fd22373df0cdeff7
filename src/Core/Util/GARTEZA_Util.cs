/*
 * Small static helpers: tolerance comparisons, linear remapping between ranges with optional
 * clamping, averaging points into a centroid, and an in-place shuffle for any list. The teleport
 * code uses the clamped float remap to turn fade progress into tint alpha and distance into marker
 * scale.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Core;
using Core.Input;

namespace Core.Util
{
    public static class GARTEZA_Util
    {
        //
        // Float comparison tolerance: |a - b| <= tolerance (as opposed to Mathf.Approximately, which self-tunes)
        //
        public static bool NearlyEqual(float a, float b, float tolerance)
        {
            float distance = Mathf.Abs(a - b);
            return distance <= tolerance;
        }

        public static bool NearlyEqual(Vector3 a, Vector3 b, float tolerance)
        {
            float distance = Vector3.Magnitude(a - b);
            return distance <= tolerance;
        }

        /// <summary>
        /// A linear map: RemapRange(5, 0, 10, 0, 2) gives 0 + 5 x 2 / 10 = 1. If low1 equals high1,
        /// the division is by zero.
        /// </summary>
        public static float RemapRange(float num, float low1, float high1, float low2, float high2)
        {
            return low2 + (num - low1) * (high2 - low2) / (high1 - low1);
        }

        public static float RemapRangeClamped(float num, float low1, float high1, float low2, float high2)
        {
            // Clamping between the min and max of the output range means a reversed range, such as
            // 1 down to 0, is clamped too.
            return Mathf.Clamp(RemapRange(num, low1, high1, low2, high2), Mathf.Min(low2, high2), Mathf.Max(low2, high2));
        }

        //
        // Overloads for Int
        //
        public static int RemapRange(int num, int low1, int high1, int low2, int high2)
        {
            // Integer division truncates, so RemapRange(5, 0, 10, 0, 3) gives 15 / 10 = 1; if low1
            // equals high1, it throws DivideByZeroException.
            return low2 + (num - low1) * (high2 - low2) / (high1 - low1);
        }

        public static int RemapRangeClamped(int num, int low1, int high1, int low2, int high2)
        {
            return Mathf.Clamp(RemapRange(num, low1, high1, low2, high2), Mathf.Min(low2, high2), Mathf.Max(low2, high2));
        }

        //
        // Centroids
        //
        public static Vector3 Centroid(Vector3 vector1, Vector3 vector2)
        {
            return (vector1 + vector2) * 0.5f;
        }

        public static Vector3 Centroid(List<Vector3> vectorsList)
        {
            Vector3 vectorsSum = Vector3.zero;

            for (int i = 0; i < vectorsList.Count; i++)
            {
                vectorsSum += vectorsList[i];
            }

            // An empty list divides zero by zero and gives NaN components; the array and Transform
            // overloads behave the same way.
            return vectorsSum / vectorsList.Count;
        }

        public static Vector3 Centroid(Vector3[] vectorsArray)
        {
            Vector3 vectorsSum = Vector3.zero;

            for (int i = 0; i < vectorsArray.Length; i++)
            {
                vectorsSum += vectorsArray[i];
            }

            return vectorsSum / vectorsArray.Length;
        }

        public static Vector3 Centroid(List<Transform> transformsList)
        {
            Vector3 transformsSum = Vector3.zero;

            for (int i = 0; i < transformsList.Count; i++)
            {
                transformsSum += transformsList[i].position;
            }

            return transformsSum / transformsList.Count;
        }

        public static Vector3 Centroid(Transform[] transformsArray)
        {
            Vector3 transformsSum = Vector3.zero;

            for (int i = 0; i < transformsArray.Length; i++)
            {
                transformsSum += transformsArray[i].position;
            }

            return transformsSum / transformsArray.Length;
        }

        //
        // Generic shuffle from: http://stackoverflow.com/questions/273313/randomize-a-listt
        //
        public static void Shuffle<T>(this IList<T> list)
        {
            // Swaps each position i with a random one from i to the end. Random.Range with int
            // bounds excludes n, so every index stays in range and an element may stay where it
            // is.
            int n = list.Count;
            for (int i = 0; i < n - 1; i++)
            {
                int r = UnityEngine.Random.Range(i, n);
                T t = list[i];
                list[i] = list[r];
                list[r] = t;
            }
        }
    }
}
