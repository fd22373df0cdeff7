/*
 * A trigger volume that hides its own mesh. When a package that neither hand holds enters it, the
 * target despawns the package as a wireless package and has LevelManager lower health for it.
 */
using UnityEngine;
using Core;

namespace NetworkCollapse {
    public class WIFITarget : Singleton<WIFITarget> {

        [SerializeField] private MeshRenderer targetMesh;

        private HandManager handManager;

        private LevelManager levelManager;

        private void OnEnable() {
            targetMesh.enabled = false;
            handManager = HandManager.Instance;
            levelManager = LevelManager.Instance;
        }

        private void OnTriggerEnter(Collider col) {
            Package package = col.GetComponent<Package>();

            if (package) {
                // Held packages pass through, so carrying a package through the target costs
                // nothing.
                if (package.transform != handManager.LeftHeld && package.transform != handManager.RightHeld) {
                    package.DespawnWifiPackage();
                    levelManager.LowerHealth(package);
                }
            }
        }
    }
}
