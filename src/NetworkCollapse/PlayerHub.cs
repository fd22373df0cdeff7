using Core;
using Core.RapidPrototype;
using UnityEngine;

namespace NetworkCollapse
{
    public class PlayerHub : MonoBehaviour
    {
        #region Variables
        private LevelManager levelManager;
        private HandManager handManager;
        #endregion

        #region Functions
        private void OnEnable()
        {
            levelManager = LevelManager.Instance;
            handManager = HandManager.Instance;
        }

        private void OnTriggerEnter(Collider col)
        {
            Package pack = col.GetComponent<Package>();

            if (pack)
            {
                RPC_Pickup rpc_pickup = pack.GetComponent<RPC_Pickup>();

                if (pack.transform != handManager.LeftHeld && pack.transform != handManager.RightHeld)
                {
                    pack.TogglePackagePickup(false);
                    pack.SetInactiveColor();
                    levelManager.LowerHealth(pack);
                }
            }
        }
        #endregion
    }
}
