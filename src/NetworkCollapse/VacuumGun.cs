/*
 * Keeps the handheld gun's displays in step with its contents and the player's state: a health
 * readout, a wired or wireless symbol, and a five-slot bar of preview packages. PackageAdded takes
 * a pooled preview, places it at the chamber entry, starts it with ShootPackage and records it in
 * the lowest free slot, painting that slot by colour. PackageRemoved releases a matching preview
 * and blanks its slot. LevelManager events update the health text, and while the player is in the
 * hub they hide it and clear the gun.
 */
using Core.Input;
using UnityEngine;
using Core;

namespace NetworkCollapse {
    public class VacuumGun : MonoBehaviour {

        [SerializeField] public Transform ChamberEntry;
        
        [SerializeField] public AudioSource audioSource;

        [SerializeField] private GameObject ethernetSymbol;
        [SerializeField] private GameObject wifiSymbol;

        [SerializeField] public TextMesh healthText;

        /// <summary>
        /// Textures 0–4 paint a filled slot by colour, in the same slot order as UIManager's
        /// request board, and texture 5 paints an empty slot.
        /// </summary>
        [SerializeField] private MeshRenderer[] packageBarMeshRenderers = new MeshRenderer[5];
        [SerializeField] private Texture[] packageBarTextures = new Texture[6];
        /// <summary>
        /// A null entry is a free slot, and a filled entry's PreviewIndex equals its array index.
        /// </summary>
        private PreviewPackage[] packagesArray = new PreviewPackage[5];
        
        private LevelManager levelManager;
        private PoolManager poolManager;
        private SoundManager soundManager;

        private MeshRenderer textMeshRenderer;

        /// <summary>
        /// References are looked up only while still null, so re-enabling keeps those already
        /// found.
        /// </summary>
        private void OnEnable() {
            if (levelManager == null) {
                levelManager = LevelManager.Instance;
            }

            if (poolManager == null) {
                poolManager = PoolManager.Instance;
            }

            if (soundManager == null) {
                soundManager = SoundManager.Instance;
            }

            textMeshRenderer = healthText.GetComponent<MeshRenderer>();

            LevelManager.HealthUpdated += LevelManager_HealthUpdated;
            LevelManager.PlayerEnteringHub += ToggleHealthTextOff;
            LevelManager.PlayerLeavingHub += ToggleHealthTextOn;

            wifiSymbol.SetActive(false);
            ethernetSymbol.SetActive(false);
            // Without a LevelManager instance, the health text keeps whatever visibility it had.
            if (levelManager) {
                if (levelManager.PlayerIsInHub) {
                    ToggleHealthTextOff();
                } else {
                    ToggleHealthTextOn();
                }
            }
            UpdateHealthTextUI();
        }

        private void OnDisable() {
            LevelManager.HealthUpdated -= LevelManager_HealthUpdated;
            LevelManager.PlayerEnteringHub -= ToggleHealthTextOff;
            LevelManager.PlayerLeavingHub -= ToggleHealthTextOn;
        }

        private void LevelManager_HealthUpdated(int health) {
            healthText.text = health.ToString();
        }

        private void UpdateHealthTextUI() {
            if (levelManager) {
                healthText.text = levelManager.CurrentHealth.ToString();
            }
        }

        private void ToggleHealthTextOn() {
            UpdateHealthTextUI();
            textMeshRenderer.enabled = true;
        }

        /// <summary>
        /// Entering the hub hides the health text and empties the gun and its bar.
        /// </summary>
        private void ToggleHealthTextOff() {
            textMeshRenderer.enabled = false;
            ClearGun();
        }

        /// <summary>
        /// When the pool returns no object nothing happens, not even the symbol change. Otherwise
        /// the symbol reflects the most recently added package.
        /// </summary>
        public void PackageAdded(Package packAdded) {
            GameObject go = poolManager.PreviewPackagePool.GetPooledObject();
            if(go != null) {
                PreviewPackage preview = go.GetComponent<PreviewPackage>();

                if (packAdded.IsWifiPackage) {
                    wifiSymbol.SetActive(true);
                    ethernetSymbol.SetActive(false);
                } else {
                    ethernetSymbol.SetActive(true);
                    wifiSymbol.SetActive(false);
                }

                if (preview != null) {
                    preview.SetPreviewAttributes(packAdded, levelManager);
                    go.transform.parent = transform;
                    // Copying ChamberEntry's local position places the preview at the chamber when
                    // ChamberEntry is a direct child of the gun, since the preview is parented to
                    // the gun just above.
                    go.transform.localPosition = ChamberEntry.localPosition;

                    go.SetActive(true);
                    preview.ShootPackage(this);

                    MeshRenderer meshRenderer = null;
                    // Takes the lowest free slot, and the bar renderer with that same index is
                    // painted below.
                    for (int i = 0; i < packagesArray.Length; i++) {
                        if(packagesArray[i] == null) {
                            packagesArray[i] = preview;
                            preview.PreviewIndex = i;
                            meshRenderer = packageBarMeshRenderers[i];
                            break;
                        }
                    }

                    // The first matching colour wins, and a colour that matches none leaves the
                    // slot's previous texture.
                    if (preview.PreviewColor == levelManager.SmallRequestColors[0]) {
                        meshRenderer.material.SetTexture("_MainTex", packageBarTextures[0]);
                    } else if (preview.PreviewColor == levelManager.SmallRequestColors[1]) {
                        meshRenderer.material.SetTexture("_MainTex", packageBarTextures[1]);
                    } else if (preview.PreviewColor == levelManager.MediumRequestColors[0]) {
                        meshRenderer.material.SetTexture("_MainTex", packageBarTextures[2]);
                    } else if (preview.PreviewColor == levelManager.MediumRequestColors[1]) {
                        meshRenderer.material.SetTexture("_MainTex", packageBarTextures[3]);
                    } else if (preview.PreviewColor == levelManager.LargeRequestColors[0]) {
                        meshRenderer.material.SetTexture("_MainTex", packageBarTextures[4]);
                    }
                }
            }
        }

        /// <summary>
        /// Matches by colour, not by instance, so with two previews of one colour the one in the
        /// lower slot is released. If no slot matches, nothing is released.
        /// </summary>
        public void PackageRemoved(Package packRemoved) {

            for (int i = 0; i < packagesArray.Length; i++) {
                if(packagesArray[i] != null && packagesArray[i].PreviewColor == packRemoved.PackageColor) {
                    packagesArray[i].ReleasePackage();
                    packageBarMeshRenderers[packagesArray[i].PreviewIndex].material.SetTexture("_MainTex", packageBarTextures[5]);
                    packagesArray[i] = null;
                    break;
                }
            }

            // Both symbols are hidden only once all five slots are empty.
            int nullCounter = 0;
            foreach(PreviewPackage p in packagesArray) {
                if (p == null) {
                    nullCounter++;
                }
            }

            if(nullCounter == packagesArray.Length) {
                wifiSymbol.SetActive(false);
                ethernetSymbol.SetActive(false);
            }
        }

        /// <summary>
        /// Looks the sound manager up itself if OnEnable has not yet stored it, then plays a random
        /// clip. Random.Range with integers excludes the upper bound, so any index from 0 to Count
        /// − 1 can come up.
        /// </summary>
        public void PlayGunSuckSound() {
            if (soundManager == null) {
                soundManager = SoundManager.Instance;
            }

            AudioClip ac = soundManager.GunSuckSFX[Random.Range(0, soundManager.GunSuckSFX.Count)];
            audioSource.volume = 0.5f;
            audioSource.PlayOneShot(ac);
        }

        public void PlayGunBlowSound() {
            if (soundManager == null) {
                soundManager = SoundManager.Instance;
            }

            AudioClip ac = soundManager.GunBlowSFX[Random.Range(0, soundManager.GunBlowSFX.Count)];
            audioSource.volume = 1.1f;
            audioSource.PlayOneShot(ac);
        }

        /// <summary>
        /// Releases every preview and resets the whole bar to the empty texture.
        /// </summary>
        public void ClearGun() {
            wifiSymbol.SetActive(false);
            ethernetSymbol.SetActive(false);

            for (int i = 0; i < packagesArray.Length; i++) {
                if (packagesArray[i] != null) {
                    packagesArray[i].ReleasePackage();
                    packagesArray[i] = null;
                }
            }

            for (int i = 0; i < packageBarMeshRenderers.Length; i++) {
                packageBarMeshRenderers[i].material.SetTexture("_MainTex", packageBarTextures[5]);
            }
        }
    }
}
