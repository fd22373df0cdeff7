/*
 * Draws the teleport arc. SetArcData takes the start point and direction (scaled by arcSpeed), and
 * DrawArc follows that ballistic path, under gravity when asked, one time step per segment, casting
 * a ray along each segment until something is hit or the path reaches arcLength. The points go to
 * the LineRenderer, which Show and Hide switch on and off and SetColor tints (its material).
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
    [RequireComponent(typeof(LineRenderer))]
    public class TeleportArc : MonoBehaviour
    {
        [SerializeField] private float arcSpeed = 10f;
        [SerializeField] private float arcLength = 20f;
        [SerializeField] private float segmentTime = 0.05f;
        [SerializeField] private int maxSegments = 100;

        private LineRenderer lineRenderer;
        private Vector3 startPosition;
        private Vector3 startVelocity;
        private bool useGravity;
        private bool badAngle;
        private readonly List<Vector3> points = new List<Vector3>();

        private void Awake()
        {
            lineRenderer = GetComponent<LineRenderer>();
            lineRenderer.enabled = false;
        }

        public void Show()
        {
            lineRenderer.enabled = true;
        }

        public void Hide()
        {
            lineRenderer.enabled = false;
        }

        public void SetArcData(Vector3 position, Vector3 velocity, bool gravity, bool pointerAtBadAngle)
        {
            startPosition = position;
            startVelocity = velocity * arcSpeed;
            useGravity = gravity;
            badAngle = pointerAtBadAngle;
        }

        public void SetColor(Color color)
        {
            lineRenderer.material.color = color;
        }

        /// <summary>
        /// Returns true when a segment hits a collider (and the pointer angle is not bad); the
        /// line then ends at the hit point.
        /// </summary>
        public bool DrawArc(out RaycastHit hit)
        {
            hit = default(RaycastHit);
            bool hitSomething = false;
            Vector3 gravity = useGravity ? Physics.gravity : Vector3.zero;
            Vector3 previous = startPosition;
            float travelled = 0f;
            points.Clear();
            points.Add(startPosition);

            for (int i = 1; i <= maxSegments && travelled < arcLength; i++)
            {
                float t = i * segmentTime;
                Vector3 next = startPosition + startVelocity * t + gravity * (0.5f * t * t);
                Vector3 step = next - previous;
                if (Physics.Raycast(previous, step.normalized, out hit, step.magnitude))
                {
                    points.Add(hit.point);
                    hitSomething = true;
                    break;
                }
                points.Add(next);
                travelled += step.magnitude;
                previous = next;
            }

            lineRenderer.positionCount = points.Count;
            for (int i = 0; i < points.Count; i++)
            {
                lineRenderer.SetPosition(i, points[i]);
            }
            return hitSomething && !badAngle;
        }
    }
}
