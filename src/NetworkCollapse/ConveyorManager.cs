/*
 * Keeps a duplicate-free list of the conveyor belts that register themselves, and can hide them
 * all at once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NetworkCollapse
{
    public class ConveyorManager : Core.Singleton<ConveyorManager>
    {
        [SerializeField]
        private LevelManager levelManager;

        List<ConveyorBelt> conveyorBelts = new List<ConveyorBelt>();

        public void ClearAllConveyorBelts()
        {
            foreach (var conveyor in conveyorBelts)
            {
                // Deactivates each belt's whole root hierarchy, not only the belt object, before
                // the list is emptied.
                conveyor.transform.root.gameObject.SetActive(false);
            }
            conveyorBelts.Clear();
        }

        public void RegisterConveyorBelt(ConveyorBelt conveyorToRegister)
        {
            // Skipping existing entries keeps a belt that is re-enabled from appearing twice.
            if (!conveyorBelts.Contains(conveyorToRegister))
            {
                conveyorBelts.Add(conveyorToRegister);
            }
        }

        public void UnregisterConveyorBelt(ConveyorBelt conveyorToUnregister)
        {
            if (conveyorBelts.Contains(conveyorToUnregister))
            {
                conveyorBelts.Remove(conveyorToUnregister);
            }
        }
    }
}
