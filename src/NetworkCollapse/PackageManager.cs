/*
 * Holds the shared package tuning values and the list of packages currently registered. It derives
 * the travel times that packages copy from their base values and the level's difficulty, and it
 * stops or clears all registered packages at once.
 */
using Core;
using System.Collections.Generic;
using UnityEngine;

namespace NetworkCollapse
{
    public class PackageManager : Singleton<PackageManager>
    {
        [SerializeField] LevelManager levelManager = default;

        [Tooltip("The variance in size that packages spawn at.")]
        [SerializeField] public Vector2 PackageSizeVariance = new Vector2 (0.4f, 0.9f);

        [Tooltip("The base travel time in seconds that wifi packages travel from the spawn point to the hub.")]
        [SerializeField] float baseEthernetPackageTravelTime = 7f;

        [Tooltip("The base travel time in seconds that wifi packages travel from the spawn point to the hub.")]
        [SerializeField] float baseWifiPackageTravelTime = 4.5f;

        [Tooltip("When the difficulty level increases, the base travel time is decreased by this amount.")]
        [SerializeField] float packageTravelTimeDecrement = 0.15f;

        [Tooltip("Packages that fall into the player hub will despawn after this time (in seconds). Currently unused.")]
        [SerializeField] public float PackageDespawnTime = 8f;

        [Tooltip("WiFi packages despawn after this long (in seconds) after being shot.")]
        [SerializeField] public float WifiPackageDespawnTime = 5f;

        [Tooltip("Shooting force when launching WiFi packages.")]
        [SerializeField] public int WifiPackageShootForce = 450;

        [Tooltip("Force to apply to a package as it comes off a conveyor belt.")]
        [SerializeField] public int EndConveyorForce = 35;

        List<Package> packagesInScene = new List<Package>();
        public float EthernetPackageTravelTime { get; private set; }
        public float WifiPackageTravelTime { get; private set; }

        private void OnEnable()
        {
            UpdatePackageAttributes();
        }

        public void UpdatePackageAttributes()
        {
            // Each difficulty level above 1 subtracts the decrement, e.g. at level 3 ethernet
            // becomes 7 − 2 × 0.15 = 6.7 s and WiFi 4.5 − 0.3 = 4.2 s. Packages copy these values
            // only when their attributes are set, so a change applies to packages configured
            // afterwards.
            EthernetPackageTravelTime = baseEthernetPackageTravelTime - ((levelManager.CurrentDifficultyLevel - 1) * packageTravelTimeDecrement);
            WifiPackageTravelTime = baseWifiPackageTravelTime - ((levelManager.CurrentDifficultyLevel - 1) * packageTravelTimeDecrement);
        }

        public void ClearAllPackages()
        {
            // Package.OnDisable does not unregister, so the list is emptied explicitly after every
            // package is deactivated.
            foreach (var package in packagesInScene)
            {
                package.gameObject.SetActive(false);
            }

            packagesInScene.Clear();
        }

        public void StopAllPackages()
        {
            // Passes true so WiFi packages get their physics back while ethernet packages simply
            // stop.
            foreach (var package in packagesInScene)
            {
                package.StopMovingPackage(true);
            }
        }

        /// <summary>
        /// Packages register on every enable, so duplicates are ignored and the list holds each
        /// package once.
        /// </summary>
        public void RegisterPackage(Package packageToRegister)
        {
            if (!packagesInScene.Contains(packageToRegister))
            {
                packagesInScene.Add(packageToRegister);
            }
        }

        public void UnregisterPackage(Package packageToUnregister)
        {
            if (packagesInScene.Contains(packageToUnregister))
            {
                packagesInScene.Remove(packageToUnregister);
            }
        }
    }
}
