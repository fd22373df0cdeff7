/*
 * Deactivates any package entering this trigger and removes it from PackageManager's list; all
 * packages except attack packages are first reported to LevelManager as successfully despawned.
 */
using Core;
using UnityEngine;

namespace NetworkCollapse
{
    public class PackageDespawner : MonoBehaviour
    {
        LevelManager levelManager;
        PackageManager packageManager;

        private void OnEnable()
        {
            levelManager = LevelManager.Instance;
            packageManager = PackageManager.Instance;
        }

        private void OnTriggerEnter(Collider col)
        {
            var package = col.GetComponent<Package>();
            if (package != null)
            {
                if (!package.IsDOSAttackPackage)
                {
                    levelManager.PackageSuccessfullyDespawned(package);
                }
                packageManager.UnregisterPackage(package);
                col.gameObject.SetActive(false);
            }
        }
    }
}
