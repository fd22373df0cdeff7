/*
 * Base for teleport areas. Enabling an area registers it with the scene's TeleportManager,
 * destroying it unregisters it, and subclasses supply Highlight, SetAlpha and ShouldActivate.
 * OnEnable also caches the PlatformManager for subclasses and turns a non-mesh collider into a
 * trigger. The three flag properties return true unless a subclass overrides them.
 */
using UnityEngine;

namespace Core
{
    /// <summary>
    /// Base class used to define a Teleportation Area.
    /// </summary>
    public abstract class TeleportAreaBase : MonoBehaviour
    {
        #region MonoBehavior Functions

        /// <summary>
        /// When enabled, add self to the teleport manager.
        /// </summary>
        public virtual void OnEnable()
        {
            // TeleportManager.Instance finds the first TeleportManager in the scene.
            // The result is cached, so later enables skip the search.
            if (teleportManager == null)
            {
                teleportManager = TeleportManager.Instance;
            }

            // Runs on every enable, while removal happens only in OnDestroy, so an area that is
            // disabled and re-enabled is passed to AddTeleportArea again.
            if (teleportManager != null)
            {
                teleportManager.AddTeleportArea(this);
            }

            if (platformManager == null)
            {
                platformManager = PlatformManager.Instance;
            }

            // Only the first Collider on the object is changed. Any MeshCollider on the object
            // skips the whole step, even if another collider type is also present.
            if (GetComponent<Collider>() != null)
            {
                // Added this to make collisions easier.
                if (GetComponent<MeshCollider>() == false)
                {
                    GetComponent<Collider>().isTrigger = true;
                }
            }
        }

        /// <summary>
        /// When destroyed, remove self from the active list of teleport areas.
        /// </summary>
        public virtual void OnDestroy()
        {
            // If no manager was found at enable time, there is nothing to unregister.
            if (teleportManager != null)
            {
                teleportManager.RemoveTeleportArea(this);
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Forces us to ensure the highlight function is run when deriving from this class.
        /// </summary>
        /// <param name="highlight">True for highlight, false for un-highlight.</param>
        public abstract void Highlight(bool highlight);

        /// <summary>
        /// Forces us to set the alpha in the child classes.
        /// </summary>
        /// <param name="tintAlpha">Alpha amount of the hotspot.</param>
        public abstract void SetAlpha(float tintAlpha);
        #endregion

        #region Public Properties/Variables

        /// <summary>
        /// Returns true when it is appropriate to draw the marker (basically if we're highlighting the hotspot).
        /// </summary>
        public virtual bool ShowMarkerOnHighlight
        {
            get
            {
                // Default for areas that don't override it; the two properties below follow the
                // same pattern.
                return true;
            }
        }

        /// <summary>
        /// Returns true when it is appropriate to hide the marker and ignore this 
        /// hotspot for interactions when on the GearVR.
        /// </summary>
        public virtual bool ShouldHideForMobile
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns true when it is appropriate to ignore transparency, and always be 
        /// totally visible.
        /// </summary>
        public virtual bool ShouldAlwaysBeVisible
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Is this teleport zone or hotspot enabled and an option for navigation?
        /// </summary>
        [Tooltip("Is this teleport zone or hotspot enabled and an option for navigation?")]
        [SerializeField]
        public bool Enabled = true;

        /// <summary>
        /// The TeleportAreaType of this area.
        /// </summary>
        [HideInInspector]
        public TeleportAreaType teleportAreaType = TeleportAreaType.None;
        #endregion

        #region Protected Fields

        /// <summary>
        /// TeleportManager component referenced by the script.
        /// </summary>
        protected TeleportManager teleportManager;
        /// <summary>
        /// Filled in OnEnable for use by subclasses; this class itself never reads it.
        /// </summary>
        protected PlatformManager platformManager;
        #endregion

        #region Activation
        /// <summary>
        /// Determines if the teleport area should activate given the parameters below.
        /// </summary>
        /// <param name="playerPosition">Position of the camera/player.</param>
        /// <returns>True if should activate, false if not. This will cause the system to ignore the area
        /// when doing stuff like tinting, teleporting, etc.</returns>
        public abstract bool ShouldActivate(Vector3 playerPosition);
        #endregion

    }
}
