/*
 * Removes denial-of-service packages that touch this trigger. Such a package is unregistered from
 * PackageManager and told it was destroyed by protections. A wifi package is then despawned
 * through its own method, and any other package has its GameObject deactivated.
 */
using UnityEngine;

namespace NetworkCollapse
{
    public class Firewall : MonoBehaviour
    {
        private LevelManager levelManager;
        private PackageManager packageManager;
        
        private void OnEnable()
        {
            levelManager = LevelManager.Instance;
            packageManager = PackageManager.Instance;
        }

        private void OnTriggerEnter(Collider col)
        {
            Package tempPackage = col.GetComponent<Package>();
            
            // Colliders without a Package, and packages not marked IsDOSAttackPackage, pass
            // through untouched.
            if (tempPackage != null)
            {
                if (tempPackage.IsDOSAttackPackage)
                {
                    packageManager.UnregisterPackage(tempPackage);
                    
                    if (tempPackage.IsWifiPackage)
                    {
                        tempPackage.DestroyedByProtections(true, false);
                        tempPackage.DespawnWifiPackage();
                    }
                    else
                    {
                        tempPackage.DestroyedByProtections(true, false);
                        col.gameObject.SetActive(false);
                    }
                }
            }
        }
    }
}
