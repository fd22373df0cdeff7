/*
 * Runs a single package in the vacuum-gun game. A request or attack sets its colour, type,
 * collider size and symbol, and coroutines move it along conveyors or toward the WiFi target.
 * While held in a hand, a WiFi package is fired from the gun when a conveyor target is clicked; it
 * then floats under reduced gravity before reporting success and dissolving. OnEnable caches the
 * singletons, registers with PackageManager and subscribes to the click and level-end events, and
 * OnDisable undoes that state. It must run before the attribute setters, which read packageManager
 * and levelManager. The move and UI enumerators each have a setter that stops the previous
 * coroutine before storing the new one, so at most one of each is running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Core;

namespace NetworkCollapse
{
    public class Package : MonoBehaviour
    {
        // * * * OBJECT REFERENCES * * * //
        [SerializeField] MeshRenderer meshRenderer = default;
        [SerializeField] BoxCollider collider = default;
        [SerializeField] GameObject uiParent = default;
        [SerializeField] GameObject handFullUI = default;
        [SerializeField] GameObject typeMismatchUI = default;

        // * * * PACKAGE SETTINGS * * * //
        [SerializeField] float wifiColliderScale = 1.5f;
        /// <summary>
        /// The collider is scaled from its Awake size by this factor for non-WiFi packages
        /// (wifiColliderScale is used for WiFi ones), e.g. an original size of (1,1,1) becomes
        /// (1.5,1.5,1.5). Enabling physics or being shot restores the original size.
        /// </summary>
        [SerializeField] float colliderScale = 1.5f;
        /// <summary>
        /// SetSymbol indexes entries 0 to 4 directly, matching two small, two medium and one large
        /// request colour, so the array needs at least five non-null entries.
        /// </summary>
        [SerializeField] GameObject[] symbols = new GameObject[5];


        // * * * PRIVATE FIELDS * * * //

        // Shooting
        VRController previouslyHoldingHand;
        public Color PackageColor {get; private set;}
        public int PackageIndex { get; private set; }
        public bool IsWifiPackage { get; private set; }
        public bool IsDOSAttackPackage { get; private set; }
        public bool IsVirus { get; set; }

        Core.RapidPrototype.RPC_Pickup attachedPickup;
        Rigidbody thisRBD;
        /// <summary>
        /// These defaults are overwritten by both attribute setters with PackageManager's
        /// difficulty-adjusted times.
        /// </summary>
        float wifiTravelTime = 4.5f;
        float ethernetTravelTime = 7.0f;
        /// <summary>
        /// Added to the aim direction before the shot force is applied to lift the arc, e.g. aiming
        /// along (0,0,1) pushes along (0,0.25,1).
        /// </summary>
        Vector3 shootUpDir = new Vector3 (0, 0.25f, 0);

        PackageManager packageManager;
        LevelManager levelManager;
        Core.HandManager handManager;
        SoundManager soundManager;
        WIFITarget wifiTarget;

        /// <summary>
        /// Captured when a move starts and restored in ShootPackage, because PackageSnapper shrinks
        /// the package to zero scale while it is sucked into the gun.
        /// </summary>
        Vector3 spawnedScale;
        /// <summary>
        /// Base size for every collider scaling and reset, captured once in Awake before any
        /// multiplier is applied.
        /// </summary>
        Vector3 originalColliderScale;
        Vector3 spawnMoveOffset;
        ConveyorParent spawnConveyor;

        IEnumerator ie_uiCoroutine;
        /// <summary>
        /// Assigning a new enumerator stops the stored one first, so callers assign and then call
        /// StartCoroutine with the same property.
        /// </summary>
        IEnumerator IE_UICoroutine
        {
            get { return ie_uiCoroutine; }
            set
            {
                if (ie_uiCoroutine == null)
                {
                    ie_uiCoroutine = value;
                }
                else 
                {
                    StopCoroutine(ie_uiCoroutine);
                    ie_uiCoroutine = null;
                    ie_uiCoroutine = value;
                }
            }
        }

        IEnumerator ie_moveCoroutine;
        /// <summary>
        /// Shared by MoveToTarget and ApplyNegativeGravity, so starting either kind of movement
        /// cancels whichever one was stored before.
        /// </summary>
        IEnumerator IE_MoveCoroutine
        {
            get { return ie_moveCoroutine; }
            set
            {
                if (ie_moveCoroutine == null)
                {
                    ie_moveCoroutine = value;
                }
                else 
                {
                    StopCoroutine(ie_moveCoroutine);
                    ie_moveCoroutine = null;
                    ie_moveCoroutine = value;
                }
            }
        }


        private void Awake()
        {
            originalColliderScale = collider.size;
        }

        private void OnEnable()
        {
            // These two are fetched again on every enable. Registering again is harmless because
            // RegisterPackage ignores packages already in its list.
            wifiTarget = WIFITarget.Instance;
            packageManager = PackageManager.Instance;
            if (packageManager)
            {
                packageManager.RegisterPackage(this);
            }

            if (levelManager == null)
            {
                levelManager = LevelManager.Instance;
            }

            if (attachedPickup == null)
            {
                attachedPickup = GetComponent<Core.RapidPrototype.RPC_Pickup>();
            }

            if (handManager == null)
            {
                handManager = Core.HandManager.Instance;
            }

            if (soundManager == null)
            {
                soundManager = SoundManager.Instance;
            }

            if (thisRBD == null)
            {
                thisRBD = GetComponent<Rigidbody>();
            }

            // Each enable puts the package back into a grabbable state with its collider on and
            // all warning UI hidden, whatever state it was disabled in.
            TogglePackagePickup(true);
            TogglePackageCollider(true);
            TogglePackageUI(false, false, true);
            // These subscriptions are paired with the removals in OnDisable, so inactive packages
            // do not react to clicks or level ends.
            ConveyorPackageTarget.TargetClickedOn += WiFi_TargetClickedOn;
            LevelManager.LevelCompletedOrFailed += DisablePackagesWhenLevelEnds;
        }

        private void OnDisable()
        {
            // Stops both move and UI coroutines, then restores the collider size, physics and
            // rotation so the next enable starts from the unscaled setup.
            StopAllCoroutines();
            collider.size = originalColliderScale;
            TogglePackagePhysics(false, RigidbodyInterpolation.None);
            transform.rotation = Quaternion.identity;
            ConveyorPackageTarget.TargetClickedOn -= WiFi_TargetClickedOn;
            LevelManager.LevelCompletedOrFailed -= DisablePackagesWhenLevelEnds;
        }

        /// <summary>
        /// Only grabbing is turned off here; stopping movement is done separately through
        /// PackageManager.StopAllPackages.
        /// </summary>
        private void DisablePackagesWhenLevelEnds()
        {
            TogglePackagePickup(false);
        }

        /// <summary>
        /// Every enabled package receives this broadcast and decides for itself. A WiFi package is
        /// fired from the right hand when it is the clicked result, or from the left hand when the
        /// left hand holds it. Both cases are skipped while the pickup is still interpolating.
        /// Before the shot, the grab ends and pickup is disabled so it cannot be caught mid-flight,
        /// and physics is enabled.
        /// </summary>
        void WiFi_TargetClickedOn(Transform target, Transform firstPackageResult)
        {
            if (IsWifiPackage)
            {
                if (firstPackageResult == transform)
                {
                    if (!attachedPickup.IsInterpolating)
                    {
                        previouslyHoldingHand = handManager.RightHand;
                        attachedPickup.PublicEndInteraction();
                        collider.size = originalColliderScale;
                        TogglePackagePickup(false);
                        TogglePackageCollider(true);
                        TogglePackagePhysics(true, RigidbodyInterpolation.Interpolate);
                        ShootPackage(handManager.RightHand.Forward);
                    }   
                }
                else if (handManager.LeftHeld == transform)
                {
                    if (!attachedPickup.IsInterpolating)
                    {
                        previouslyHoldingHand = handManager.LeftHand;
                        attachedPickup.PublicEndInteraction();
                        collider.size = originalColliderScale;
                        TogglePackagePickup(false);
                        TogglePackageCollider(true);
                        TogglePackagePhysics(true, RigidbodyInterpolation.Interpolate);
                        ShootPackage(handManager.LeftHand.Forward);
                    }
                }
            }
        }


        /// <summary>
        /// Configures a package from a spawn request. Besides colour, index, type and travel times,
        /// it stores the spawn conveyor that DestroyedByProtections later uses for the antivirus
        /// effect position. It then sizes the collider and shows the matching symbol.
        /// </summary>
        public void SetPackageAttributes(PackageRequest thisPackageRequest, ConveyorParent spawnConveyorParent)
        {
            PackageColor = thisPackageRequest.PackageColor;
            meshRenderer.material.color = PackageColor;
            PackageIndex = thisPackageRequest.RequestIndex;
            IsWifiPackage = thisPackageRequest.IsWifiRequest;
            ethernetTravelTime = packageManager.EthernetPackageTravelTime;
            wifiTravelTime = packageManager.WifiPackageTravelTime;
            IsDOSAttackPackage = false;
            IsVirus = thisPackageRequest.IsVirus;
            spawnConveyor = spawnConveyorParent;
            gameObject.layer = 13;
            SetPackageColliderSize();
            SetSymbol(false);
        }

        /// <summary>
        /// Attack packages get the fixed index 999, are never viruses, and have their symbols
        /// cleared rather than matched to a colour. They are also skipped by PackageDespawner's
        /// success report.
        /// </summary>
        public void SetDOSPackageAttributes(Color color, bool isWifiPackage)
        {
            PackageColor = color;
            meshRenderer.material.color = PackageColor;
            PackageIndex = 999;
            IsWifiPackage = isWifiPackage;
            ethernetTravelTime = packageManager.EthernetPackageTravelTime;
            wifiTravelTime = packageManager.WifiPackageTravelTime;
            IsDOSAttackPackage = true;
            IsVirus = false;
            gameObject.layer = 14;
            SetPackageColliderSize();
            SetSymbol(true);
        }

        /// <summary>
        /// All symbols are hidden first. The one shown is picked by exact colour equality against
        /// the level's small, medium and large colour lists, in that order; a colour that matches
        /// none leaves every symbol hidden.
        /// </summary>
        private void SetSymbol(bool clearOnly)
        {
            foreach (GameObject symbol in symbols)
            {
                symbol.SetActive(false);
            }

            if (clearOnly == true)
            {
                return;
            }

            if (PackageColor == levelManager.SmallRequestColors[0])
            {
                symbols[0].SetActive(true);
            }
            else if (PackageColor == levelManager.SmallRequestColors[1])
            {
                symbols[1].SetActive(true);
            }
            else if (PackageColor == levelManager.MediumRequestColors[0])
            {
                symbols[2].SetActive(true);
            }
            else if (PackageColor == levelManager.MediumRequestColors[1])
            {
                symbols[3].SetActive(true);
            }
            else if (PackageColor == levelManager.LargeRequestColors[0])
            {
                symbols[4].SetActive(true);
            }
        }

        private void SetPackageColliderSize()
        {
            if (IsWifiPackage)
            {
                collider.size = originalColliderScale * wifiColliderScale;
            }
            else
            {
                collider.size = originalColliderScale * colliderScale;
            }
        }

        /// <summary>
        /// A missing pickup component is tolerated here, unlike in TogglePackagePhysics, which
        /// calls it unchecked.
        /// </summary>
        public void TogglePackagePickup(bool isEnabled)
        {
            if (attachedPickup)
            {
                attachedPickup.enabled = isEnabled; 
            }
        }

        public void SetInactiveColor()
        {
            meshRenderer.material.color = Color.grey;
        }

        public void TogglePackageCollider(bool enabled)
        {
            collider.enabled = enabled;
        }

        /// <summary>
        /// Aims the package along the direction and places it at the hand's shoot point. It
        /// restores the scale the gun shrank to zero and pushes it with (direction + shootUpDir)
        /// times WifiPackageShootForce. The random spin ranges over -4 to 1 on x and -2 to 2 on y.
        /// The gun then drops the package from its contents, and the float-and-despawn coroutine
        /// replaces any stored move.
        /// </summary>
        public void ShootPackage(Vector3 direction)
        {
            transform.rotation = Quaternion.LookRotation(direction, Vector3.up);
            transform.position = previouslyHoldingHand.WifiPackageShootLocation.position;
            transform.localScale = spawnedScale;
            Vector3 pushForce = direction + shootUpDir;
            thisRBD.AddForce(pushForce * packageManager.WifiPackageShootForce);
            thisRBD.angularVelocity = new Vector3(Random.Range(-4f, 1f), Random.Range(-2f, 2f), 0f);
            previouslyHoldingHand.VacuumGunRef.PackageRemoved(this);
            previouslyHoldingHand.VacuumGunRef.PlayGunBlowSound();
            gameObject.layer = 15; // Set to no collision with Player;
            IE_MoveCoroutine = ApplyNegativeGravity();
            StartCoroutine(IE_MoveCoroutine);
        }

        /// <summary>
        /// Physics is turned off before the lerp takes over the transform. Packages on the out
        /// conveyor travel in half the time, see MoveToTarget.
        /// </summary>
        public void MoveEthernetPackage(Transform target, Vector3 offset, bool isOnOutConveyor)
        {
            spawnedScale = transform.localScale;
            TogglePackagePhysics(false, RigidbodyInterpolation.None);
            IE_MoveCoroutine = MoveToTarget(target, offset, isOnOutConveyor);
            StartCoroutine(IE_MoveCoroutine);
        }

        public void MoveWifiPackage()
        {
            spawnedScale = transform.localScale;
            TogglePackagePhysics(false, RigidbodyInterpolation.None);
            // The WiFi target was cached in OnEnable, and the zero offset aims at its exact
            // position.
            IE_MoveCoroutine = MoveToTarget(wifiTarget.transform, Vector3.zero, false);
            StartCoroutine(IE_MoveCoroutine);
        }

        /// <summary>
        /// The move is stopped explicitly before deactivation, though OnDisable would also stop all
        /// coroutines.
        /// </summary>
        public void DespawnWifiPackage()
        {
            if (IE_MoveCoroutine != null)
            {
                StopCoroutine(IE_MoveCoroutine);   
            }
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Both flags may be true, and each plays its own effects; neither branch deactivates the
        /// package. The firewall effect appears 0.35 units above the package with a random sizzle
        /// clip. The antivirus effect is placed at the spawn conveyor's point, so it relies on
        /// spawnConveyor set by SetPackageAttributes.
        /// </summary>
        public void DestroyedByProtections(bool byFirewall, bool byAntivirus)
        {
            if (byFirewall)
            {
                var fw_impact_PFX = PoolManager.Instance.PFXPackageBurnPool.GetPooledObject();
                fw_impact_PFX.transform.position = transform.position + new Vector3 (0f, 0.35f, 0f);
                fw_impact_PFX.SetActive(true);

                var burnSFX = soundManager.PackageSizzleSFX[Random.Range(0, soundManager.PackageSizzleSFX.Count)];
                AudioSource.PlayClipAtPoint(burnSFX, transform.position, 0.3f);
            }

            if (byAntivirus)
            {
                var av_impact_PFX = PoolManager.Instance.PFXPackageBlockedPool.GetPooledObject();
                av_impact_PFX.transform.position = spawnConveyor.AntivirusFXSpawnPoint.position;
                av_impact_PFX.transform.rotation = spawnConveyor.AntivirusFXSpawnPoint.rotation;
                av_impact_PFX.SetActive(true);

                // Start Spawn PFX
                var pfxGO = PoolManager.Instance.PFXWiFiSpawnPool.GetPooledObject();
                pfxGO.SetActive(true);
                pfxGO.GetComponent<PFXHandler>().SetPSimVars(transform.position, transform.localRotation, PackageColor);

                AudioSource.PlayClipAtPoint(soundManager.AntivirusBlockSFX, transform.position, 0.2f);
            }
        }

        /// <summary>
        /// toggleAllOff wins over the other flags, and a full hand wins over a type mismatch; with
        /// all three false nothing changes. A shown message hides after one second, and a new
        /// message restarts that timer because the setter stops the old one.
        /// </summary>
        public void TogglePackageUI(bool handIsFull, bool packageTypeMismatch, bool toggleAllOff)
        {
            if (toggleAllOff)
            {
                uiParent.SetActive(false);
                handFullUI.SetActive(false);
                typeMismatchUI.SetActive(false);
                return;
            }

            if (handIsFull)
            {
                handFullUI.SetActive(true);
                typeMismatchUI.SetActive(false);
                uiParent.SetActive(true);
                IE_UICoroutine = DelayUITurnOff();
                StartCoroutine(IE_UICoroutine);
            }
            else if (packageTypeMismatch)
            {
                handFullUI.SetActive(false);
                typeMismatchUI.SetActive(true);
                uiParent.SetActive(true);
                IE_UICoroutine = DelayUITurnOff();
                StartCoroutine(IE_UICoroutine);
            }
        }

        public void StopMovingPackage(bool levelIsEnding)
        {
            if (IE_MoveCoroutine != null)
            {
                StopCoroutine(IE_MoveCoroutine);
            }

            // At level end a WiFi package is handed back to physics instead of being left frozen
            // where its move stopped; other packages just stop.
            if (IsWifiPackage && levelIsEnding)
            {
                TogglePackagePhysics(true, RigidbodyInterpolation.Interpolate);
            }
        }

        public void TogglePackagePhysics(bool enabled, RigidbodyInterpolation interpolation)
        {
            if (enabled)
            {
                // Enabling physics shrinks the collider back from its WiFi or ethernet
                // enlargement; disabling leaves the enlarged size in place.
                collider.size = originalColliderScale;
            }
            attachedPickup.TogglePhysics(enabled, interpolation);
        }

        /// <summary>
        /// Advances t by deltaTime/travelTime, so the trip lasts travelTime seconds. For example,
        /// at 4.5 s and 60 fps t grows by about 0.0037 per frame, taking roughly 270 frames. The
        /// target position is re-read each frame, so a moving target is followed, and Vector3.Lerp
        /// clamps the final overshoot of t to the target. On arrival a non-WiFi package gets
        /// physics back and is pushed along the target's backward direction, which is captured at
        /// the start.
        /// </summary>
        IEnumerator MoveToTarget (Transform targetTransform, Vector3 offset, bool isOnOutConveyor)
        {
            Vector3 originalPosition = transform.position;
            Vector3 velocity = -targetTransform.forward;
            float t = 0.0f;
            float randRotation = Random.Range(0.25f, 1f);
            float travelTime = IsWifiPackage ? wifiTravelTime : ethernetTravelTime;
            if (isOnOutConveyor)
            {
                // For example, an ethernet time of 7 s becomes 3.5 s on the out conveyor.
                travelTime *= 0.5f;
            }
            while (t < 1.0f)
            {
                t += Time.deltaTime / travelTime;
                transform.position = Vector3.Lerp(originalPosition, targetTransform.position + offset, t);

                if (IsWifiPackage)
                {
                    // WiFi packages spin one degree per frame about their own up axis while
                    // travelling.
                    transform.Rotate(Vector3.up, 1f, Space.Self);
                }
                yield return null;
            }

            if (!IsWifiPackage)
            {
                TogglePackagePhysics(true, RigidbodyInterpolation.Interpolate);
                thisRBD.AddForce(velocity * packageManager.EndConveyorForce);
            }
        }

        /// <summary>
        /// Runs for WifiPackageDespawnTime seconds, 5 by default. Each frame it adds a force of 0.4
        /// times gravity pointing upward, so the shot package sinks more slowly. It then reports
        /// success to LevelManager, spawns the pooled dissolve effect and explode sound, and
        /// deactivates itself.
        /// </summary>
        IEnumerator ApplyNegativeGravity()
        {
            float t = 0.0f;
            float despawnTime = packageManager.WifiPackageDespawnTime;
            while (t < 1.0f)
            {
                t += Time.deltaTime / despawnTime;
                thisRBD.AddForce(Physics.gravity * -0.4f);
                yield return null;
            }
            LevelManager.Instance.PackageSuccessfullyDespawned(this);
            var pfxGO = PoolManager.Instance.PFXDissolvePool.GetPooledObject();
            pfxGO.SetActive(true);
            pfxGO.GetComponent<PackageDissolveHandler>().SetPSimVars(transform.position, transform.localScale, PackageColor);
            levelManager.SoundManager.PlayWiFiExplodeSFX(1f, transform.position);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Hides all warning UI one second after a message was shown, unless a newer message
        /// replaced this coroutine first.
        /// </summary>
        IEnumerator DelayUITurnOff()
        {
            yield return new WaitForSeconds(1f);
            TogglePackageUI(false, false, true);
        }
    }
}
