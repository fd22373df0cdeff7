/*
 * Holds player-wide references, namely the fade image and the SFX and voice audio sources. It also
 * offers helpers for camera and player positions flattened onto the ground plane. While
 * TogglePlayerRay has turned it on, each frame it casts a ray forward from the main camera and
 * exposes the hit through RayHitInfo. On enable, in non-tethered mode, it registers itself with
 * the Reticle.
 */
using UnityEngine.UI;
using UnityEngine;


namespace Core
{
    public class Player : Singleton<Player>
    {
        [SerializeField]
        public Image FadeImage;

        [SerializeField]
        public AudioSource SFXAudioSource;

        [SerializeField]
        public AudioSource VoiceAudioSource;

        [Tooltip("Maximum distance to cast a ray from the camera. Distance directly affects performance.")]
        [SerializeField]
        private float RayCastDistance = 20f;

        /// <summary>
        /// Taken from PlatformManager.Instance in OnEnable, so that singleton must already exist by
        /// then.
        /// </summary>
        private PlatformManager platformManager;

        //Values
        private bool RaycastOn;
        /// <summary>
        /// Updated only while raycasting is on, so after the ray is turned off it keeps the last
        /// result.
        /// </summary>
        private RaycastHit hit;
        public RaycastHit RayHitInfo
        {
            get { return hit; }
        }

        //Special Vectors
        private Vector3 yZero = new Vector3(1, 0, 1);

        /// <summary>
        /// Gives the camera's horizontal position at the player's own height, which is useful for
        /// placing things at the user's feet.
        /// </summary>
        public Vector3 CameraFeet
        {
            get
            {
                return new Vector3(CameraTransform.position.x, this.transform.position.y, CameraTransform.position.z);
            }
        }

        public Vector3 CameraZero
        {
            get
            {
                return Vector3.Scale(Camera.main.transform.position, yZero);
            }
        }

        public Vector3 PlayerZero
        {
            get
            {
                return Vector3.Scale(this.transform.position, yZero);
            }
        }

        //Special Transforms
        public Transform CameraTransform
        {
            // Camera.main is looked up on every access, and every camera helper here depends on
            // it.
            get
            {
                return Camera.main.transform;
            }
        }

        private void OnEnable()
        {
            platformManager = PlatformManager.Instance;
            if (!platformManager.IsTethered)
            {
                if (Reticle.Instance != null)
                {
                    Reticle.Instance.RegisterPlayer(this);
                }
            }
        }


        //Added Public Code
        public void TogglePlayerRay(bool RayOn)
        {
            if (RayOn)
            {
                RaycastOn = true;
            }
            else
            {
                RaycastOn = false;
            }
        }

        private void Update()
        {
            if (RaycastOn)
            {
                //Ray From Player Camera
                Physics.Raycast(CameraTransform.position, CameraTransform.forward, out hit, RayCastDistance);
            }
        }
    }
}
