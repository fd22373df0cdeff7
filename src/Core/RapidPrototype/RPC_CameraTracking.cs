/*
 * Keeps an object turned toward the main camera, held at a set distance and offset in front of it,
 * or both. OnEnable copies the shared settings from rpcManager unless OverrideGlobal is set,
 * registers with RPCUpdateManager, fixes the offset and the Y weight, and snaps the object to face
 * the camera; OnDisable unregisters. There is no Update method here, so the object only moves when
 * ManagedUpdate is called, and the SmoothDamp velocity fields carry state between those calls.
 */
namespace Core.RapidPrototype
{
    using UnityEngine;

    public class RPC_CameraTracking : RPC_Base
    {
        [Tooltip("Override global Camera Tracking values.")]
        [SerializeField]
        private bool OverrideGlobal;

        [Header("Face Camera")]

        [Tooltip("Set to true and this object will always face the camera.")]
        [SerializeField]
        private bool faceCamera;

        [Tooltip("Set to true for an interpolation effect on the camera follow. Set to false for 1:1 camera follow.")]
        [SerializeField]
        private bool faceCameraInterpolate;

        [Tooltip("The time it takes to interpolate to the target. Lower is faster.")]
        [SerializeField]
        private float faceCameraInterpolationTime = 0.25f;

        [Tooltip("Constrain Y axis of rotation (no up/down rotation, only side to side).")]
        [SerializeField]
        private bool constrainY;

        [Header("Stay In View")]

        [Tooltip("Set to true and this object will always stay in view of the camera.")]
        [SerializeField]
        private bool keepInView;

        [Tooltip("Set to true for an interpolation effect on keeping the object in view. Set to false for 1:1 camera tracking.")]
        [SerializeField]
        private bool inViewInterpolate = true;

        [Tooltip("The time it takes to interpolate to the target. Lower is faster.")]
        [SerializeField]
        private float inViewInterpolationTime = 0.25f;

        [Tooltip("The distance to keep the object from the camera, in meters.")]
        [SerializeField]
        private float distanceFromCamera = 1.0f;

        [Tooltip("Offset from center of the camera to apply to the object - Up/Down/Left/Right")]
        [SerializeField]
        private Vector2 offsetFromCenter = Vector2.zero;

        /// <summary>
        /// Multiplies the Y part of the facing direction: 0 removes up/down tilt, 1 keeps it; set
        /// only by SetFreezes.
        /// </summary>
        private int constrainYWeight;

        private Transform cameraTransform;

        private Vector3 faceCameraFwd = Vector3.zero;
        
        /// <summary>
        /// SmoothDamp's running velocity; it has to persist between calls for the damping to
        /// continue without jumps.
        /// </summary>
        private Vector3 faceCameraVel = Vector3.zero;

        private Vector3 inViewTargetPosition = Vector3.zero;

        private Vector3 inViewVel = Vector3.zero;

        private Vector3 adjustedOffset = Vector3.zero;

        private void OnEnable()
        {
            if (!OverrideGlobal && rpcManager != null)
            {
                faceCamera = rpcManager.FaceCamera;

                faceCameraInterpolate = rpcManager.FaceCameraInterpolate;

                faceCameraInterpolationTime = rpcManager.FaceCameraInterpolationTime;

                keepInView = rpcManager.KeepInView;

                inViewInterpolate = rpcManager.InViewInterpolate;

                inViewInterpolationTime = rpcManager.InViewInterpolationTime;

                distanceFromCamera = rpcManager.DistanceFromCamera;

                offsetFromCenter = rpcManager.OffsetFromCenter;

                constrainY = rpcManager.ConstrainY;
            }

            if (RPCUpdateManager.Instance != null)
            {
                RPCUpdateManager.Instance.AddCameraTrackingComponent(this);
            }

            // Built after the settings copy above, so it reflects the global offset when not
            // overridden; it stays fixed until the next enable.
            adjustedOffset = new Vector3(offsetFromCenter.x, offsetFromCenter.y, 0f);

            if (Camera.main != null)
            {
                cameraTransform = Camera.main.transform;
            }

            if (cameraTransform != null && faceCamera)
            {
                // Turns to the camera at once so the damped rotation in ManagedUpdate starts from
                // the right heading.
                transform.LookAt(cameraTransform, transform.up);
            }
            
            SetFreezes();
        }

        private void OnDisable()
        {
            if (RPCUpdateManager.Instance != null)
            {
                RPCUpdateManager.Instance.RemoveCameraTrackingComponent(this);
            }
        }

        private void SetFreezes()
        {
            if (faceCamera)
            {
                constrainYWeight = constrainY ? 0 : 1;
            }
        }

        public void ManagedUpdate()
        {
            // Picks up the main camera later if none existed when the component was enabled.
            if (cameraTransform == null && Camera.main != null)
            {
                cameraTransform = Camera.main.transform;
            }

            if (cameraTransform != null)
            {
                if (faceCamera)
                {
                    if (faceCameraInterpolate)
                    {
                        // The target is the direction toward the camera, so the object's +Z axis
                        // ends up facing the viewer.
                        faceCameraFwd = Vector3.SmoothDamp(transform.forward, Vector3.Normalize(cameraTransform.position - transform.position), ref faceCameraVel, faceCameraInterpolationTime);
                    }
                    else
                    {
                        faceCameraFwd = Vector3.Normalize(cameraTransform.position - transform.position);
                    }

                    // With constrainY set, a camera at (0, 2, 2) seen from an object at the origin
                    // gives (0, 0.71, 0.71), flattened to (0, 0, 0.71), so the object turns only
                    // about the vertical axis.
                    faceCameraFwd = new Vector3(faceCameraFwd.x, (constrainYWeight * faceCameraFwd.y), faceCameraFwd.z);

                    transform.forward = faceCameraFwd;
                }

                if (keepInView)
                {
                    if (inViewInterpolate)
                    {
                        // The offset is rotated into camera space: with offset (0.1, -0.2) and
                        // distance 1, the target is 1 m ahead, 0.1 m right and 0.2 m below the
                        // camera's centre.
                        inViewTargetPosition = cameraTransform.position + (cameraTransform.rotation * adjustedOffset) + (cameraTransform.forward * distanceFromCamera);
                        transform.position = Vector3.SmoothDamp(transform.position, inViewTargetPosition, ref inViewVel, inViewInterpolationTime);
                    }
                    else
                    {
                        transform.position = cameraTransform.position + (cameraTransform.rotation * adjustedOffset) + (cameraTransform.forward * distanceFromCamera);
                    }
                }
            }
        }
    }
}
