/*
 * Scans packages that pass through a trigger. Entry resets the scanner texture and plays the scan
 * animation. When the same package exits, a virus is reported to the level, unregistered and
 * removed, while a clean package passes. Either result shows its texture for 0.75 s before a
 * coroutine restores the idle one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Core;

namespace NetworkCollapse
{
    public class Antivirus : MonoBehaviour
    {
        /// <summary>
        /// Index 0 is the idle texture, 1 the clean result and 2 the virus result, so at least
        /// three entries are needed.
        /// </summary>
        [SerializeField]
        private List<Texture> scannerTextures = new List<Texture>();
        [SerializeField]
        private Transform scanner;
        [SerializeField]
        private MeshRenderer scannerMeshRenderer;
        [SerializeField]
        private Animator anim;

        private LevelManager levelManager;
        private PackageManager packageManager;

        private Package overlappingPackage;
        private Vector3 vel;

        private IEnumerator ie_scanCoroutine;
        /// <summary>
        /// Setting a new scan coroutine stops the previous one, so only the latest reset timer can
        /// fire.
        /// </summary>
        private IEnumerator IE_ScanCoroutine
        {
            get { return ie_scanCoroutine; }
            set
            {
                if (ie_scanCoroutine == null) { ie_scanCoroutine = value; }
                else
                {
                    StopCoroutine(ie_scanCoroutine);
                    ie_scanCoroutine = null;
                    ie_scanCoroutine = value;
                }
            }
        }

        private void OnEnable()
        {
            levelManager = LevelManager.Instance;
            packageManager = PackageManager.Instance;

            overlappingPackage = null;
        }

        private void OnTriggerEnter(Collider col)
        {
            // Any collider replaces the remembered package; one without a Package leaves it null,
            // so a later exit is ignored.
            overlappingPackage = col.GetComponent<Package>();
            if (overlappingPackage != null)
            {
                // Cancels a pending reset so it can't overwrite the texture during a new scan.
                StopAllCoroutines();
                scannerMeshRenderer.material.SetTexture("_MainTex", scannerTextures[0]);
                anim.Play("AntivirusScan");
            }
        }

        private void OnTriggerExit(Collider col)
        {
            // Only the package that entered last is judged on exit.
            if (overlappingPackage != null && col.GetComponent<Package>() == overlappingPackage)
            {
                if (overlappingPackage.IsVirus)
                {
                    levelManager.PackageSuccessfullyDespawned(overlappingPackage);
                    packageManager.UnregisterPackage(overlappingPackage);
                    scannerMeshRenderer.material.SetTexture("_MainTex", scannerTextures[2]);
                    IE_ScanCoroutine = ScanSequence(0.75f);
                    StartCoroutine(IE_ScanCoroutine);

                    // Wifi packages are despawned through their own method; others are destroyed
                    // and their GameObject deactivated.
                    if (overlappingPackage.IsWifiPackage)
                    {
                        overlappingPackage.DespawnWifiPackage();
                    }
                    else
                    {
                        overlappingPackage.DestroyedByProtections(false, true);
                        col.gameObject.SetActive(false);
                    }
                    
                }
                else
                {
                    scannerMeshRenderer.material.SetTexture("_MainTex", scannerTextures[1]);
                    IE_ScanCoroutine = ScanSequence(0.75f);
                    StartCoroutine(IE_ScanCoroutine);
                }
            }
        }

        private IEnumerator ScanSequence(float delay)
        {
            yield return new WaitForSeconds(delay);
            scannerMeshRenderer.material.SetTexture("_MainTex", scannerTextures[0]);
        }
    }
}
