/*
 * Registers this belt with the conveyor manager singleton every time it is enabled, when that
 * singleton exists; the manager ignores duplicate registrations.
 */
using UnityEngine;
using Core;

namespace NetworkCollapse
{
    public class ConveyorBelt : MonoBehaviour
    {
        public Transform StartPoint;
        public Transform EndPoint;

        public bool ReverseDirection = false;

        private ConveyorManager conveyorManager;

        private void OnEnable()
        {
            conveyorManager = ConveyorManager.Instance;
            if (conveyorManager)
            {
                conveyorManager.RegisterConveyorBelt(this);
            }
        }
    }
}
