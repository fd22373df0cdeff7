/*
 * Drives camera tracking from a single Update. Components register through
 * AddCameraTrackingComponent, and this manager calls ManagedUpdate on each of them every frame, in
 * registration order, until they are removed.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Core.RapidPrototype
{
    /// <summary>
    /// RapidPrototype manager used to organize updates, in order to keep performance 
    /// good on Mobile.
    /// </summary>
    public class RPCUpdateManager : Singleton<RPCUpdateManager>
    {
        /// <summary>
        /// The list of camera tracking components in the game that need to update their information.
        /// </summary>
        private List<RPC_CameraTracking> cameraTrackingComponents = new List<RPC_CameraTracking>();

        /// <summary>
        /// Adds the passed in component to the List, or ignores it if its already there.
        /// </summary>
        /// <param name="component">Component to add.</param>
        public void AddCameraTrackingComponent(RPC_CameraTracking component)
        {
            // Contains makes repeated adds harmless, so each component is updated once per frame.
            if (!cameraTrackingComponents.Contains(component))
            {
                cameraTrackingComponents.Add(component);
            }
        }

        /// <summary>
        /// Removes the component passed in from the manager list, if it exists.
        /// </summary>
        /// <param name="component">Component to remove.</param>
        public void RemoveCameraTrackingComponent(RPC_CameraTracking component)
        {
            if (cameraTrackingComponents.Contains(component))
            {
                cameraTrackingComponents.Remove(component);
            }
        }

        /// <summary>
        /// Unity Update()
        /// </summary>
        private void Update()
        {
            // An indexed loop rather than foreach, so a list change during ManagedUpdate throws no
            // enumeration exception.
            for (int i = 0; i < cameraTrackingComponents.Count; i++)
            {
                cameraTrackingComponents[i].ManagedUpdate();
            }
        }
    }
}
