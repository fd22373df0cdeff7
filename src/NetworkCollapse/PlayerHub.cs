/*
 * Treats any package entering this trigger as a hit on the player, unless it is the one held in
 * either hand. The package's pickup is disabled, it is recolored as inactive and the level manager
 * lowers health for it.
 */
using Core;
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
