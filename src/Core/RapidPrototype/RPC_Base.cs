/*
 * Base behaviour for the prototype components. On Awake it caches references to the singleton
 * managers and records the object's starting world and local position and rotation, local scale
 * and parent, which subclasses can read later. The tethered flag is copied from the platform
 * manager when one exists and otherwise stays false. TrySetupAgain fills in only the references
 * that are still null, so a subclass can call it after a manager's Instance was unavailable during
 * Awake.
 */
using UnityEngine;
using Core.Input;

namespace Core.RapidPrototype
{
    public class RPC_Base : MonoBehaviour
    {
        #region Protected Variables

        /// <summary>
        /// Copied from the platform manager in Awake and TrySetupAgain; it stays false when no
        /// platform manager exists.
        /// </summary>
        protected bool IsTethered;

        protected Vector3 originalScale;
        protected Vector3 originalPosition;
        protected Quaternion originalRotation;
        protected Vector3 originalLocalPosition;
        protected Quaternion originalLocalRotation;
        protected Transform originalParent;

        #endregion

        #region Getters

        public Vector3 Position { get { return transform.position; } }
        public Quaternion Rotation { get { return transform.rotation; } }
        public Vector3 Scale { get { return transform.localScale; } }

        #endregion

        #region Core Manager References

        protected PlatformManager platformManager;
        protected ApplicationManager applicationManager;
        protected InputManager inputManager;
        protected HandManager handManager;
        protected TeleportManager teleportManager;
        protected HandHaptics handHaptics;
        protected RPCManager rpcManager;
        protected Reticle reticle;

        #endregion

        #region Awake

        /// <summary>
        /// Subclasses that override this should call base.Awake, or the manager references and
        /// original transform values stay at their defaults.
        /// </summary>
        public virtual void Awake()
        {
            // Setup Core References
            this.applicationManager = ApplicationManager.Instance;
            this.platformManager = PlatformManager.Instance;
            this.inputManager = InputManager.Instance;
            this.handManager = HandManager.Instance;
            this.teleportManager = TeleportManager.Instance;
            this.handHaptics = HandHaptics.Instance;
            this.rpcManager = RPCManager.Instance;
            this.reticle = Reticle.Instance;

            // A missing platform manager is tolerated here, but the other references are stored as
            // they are, possibly null.
            if (this.platformManager != null)
            {
                this.IsTethered = platformManager.IsTethered;
            } // end if

            // Setup Original Internal Variables
            this.originalPosition = this.transform.position;
            this.originalLocalPosition = this.transform.localPosition;
            this.originalRotation = this.transform.rotation;
            this.originalLocalRotation = this.transform.localRotation;
            this.originalScale = this.transform.localScale;
            // A null parent means the object started at the scene root.
            this.originalParent = this.transform.parent;

        } // end void

        /// <summary>
        /// Re-reads Instance only for references that are still null, so references already found
        /// are kept. IsTethered is refreshed on each call when a platform manager is present.
        /// </summary>
        protected virtual void TrySetupAgain()
        {
            // Core References
            if (this.applicationManager == null) { this.applicationManager = ApplicationManager.Instance; }
            if (this.platformManager == null) { this.platformManager = PlatformManager.Instance; }
            if (this.inputManager == null) { this.inputManager = InputManager.Instance; }
            if (this.handManager == null) { this.handManager = HandManager.Instance; }
            if (this.teleportManager == null) { this.teleportManager = TeleportManager.Instance; }
            if (this.handHaptics == null) { this.handHaptics = HandHaptics.Instance; }
            if (this.rpcManager == null) { this.rpcManager = RPCManager.Instance; }
            if (this.reticle == null) { this.reticle = Reticle.Instance; }

            if (this.platformManager != null)
            {
                this.IsTethered = platformManager.IsTethered;
            } // end if

        } // end void

        #endregion

    } // end class RPC_Base
} // end namespace
