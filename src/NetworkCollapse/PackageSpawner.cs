using Core;
using Core.RapidPrototype;
using Core.Util;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NetworkCollapse
{
    public class PackageSpawner : MonoBehaviour
    {
        #region Variables
        /// <summary>
        /// Singletons
        /// </summary>
        private SpawnManager spawnManager;
        private PackageManager packageManager;
        private PoolManager poolManager;

        /// <summary>
        /// List of package requests spawner can fulfill
        /// </summary>
        private List<PackageRequest> thisSpawnersRequests = new List<PackageRequest>();

        /// <summary>
        /// List of total amounts of each package to spawn
        /// </summary>
        private List<PackageRequest> totalPackages = new List<PackageRequest>();
        
        /// <summary>
        /// For adding randomness to package position as it spawns into a belt
        /// </summary>
        private Vector3 spawnOffset;

        /// <summary>
        /// Minimum and maximum scale of spawned packages
        /// </summary>
        private Vector2 packageSizeVariance = new Vector2(0.4f, 0.9f);

        /// <summary>
        /// Transform the package spawns at in the world
        /// </summary>
        [SerializeField] private Transform wifiSpawnPoint;

        /// <summary>
        /// Base time between package spawns
        /// </summary>
        private float spawnRate = 1.5f;
        /// <summary>
        /// Random extra time added to the spawn rate
        /// </summary>
        private float spawnVariance = 1f;
        /// <summary>
        /// Time waited before the next package spawn
        /// </summary>
        private float adjustedSpawnRate = 1f;


        /// <summary>
        /// Number of packages this spawner spawns
        /// </summary>
        private float numberOfPackagesToSpawn;
        /// <summary>
        /// Keeps track of how many packages this spawner has spawned
        /// </summary>
        private int numPackagesSpawned;

        /// <summary>
        /// Keeps track of whether spawner is spawning packages or not
        /// </summary>
        private bool packagesAreSpawning;

        /// <summary>
        /// Keeps track of whether spawning is paused due to a DOS attack
        /// </summary>
        private bool packageSpawningPaused;

        /// <summary>
        /// Conveyor this spawner pushes packages onto
        /// </summary>
        [SerializeField] private ConveyorParent conveyorParent;

        [SerializeField] private GameObject pfx_portal;

        /// <summary>
        /// The color of packages this spawner will release
        /// </summary>
        public Color ThisPackageSpawnerColor { get; set; }

        /// <summary>
        /// Returns list of requests spawner must fulfill
        /// </summary>
        public List<PackageRequest> ThisSpawnersRequests
        {
            get { return thisSpawnersRequests; }
        }

        #region Coroutines
        private IEnumerator ie_spawnCoroutine;
        private IEnumerator IE_SpawnCoroutine
        {
            get { return ie_spawnCoroutine; }
            set
            {
                if (ie_spawnCoroutine == null)
                    this.ie_spawnCoroutine = value;
                else
                {
                    StopCoroutine(this.ie_spawnCoroutine);
                    this.ie_spawnCoroutine = null;
                    this.ie_spawnCoroutine = value;
                }
            }
        }
        private IEnumerator ie_attackCoroutine;
        private IEnumerator IE_AttackCoroutine
        {
            get { return ie_attackCoroutine; }
            set
            {
                if (ie_attackCoroutine == null)
                    this.ie_attackCoroutine = value;
                else
                {
                    StopCoroutine(this.ie_attackCoroutine);
                    this.ie_attackCoroutine = null;
                    this.ie_attackCoroutine = value;
                }
            }
        }
        #endregion
        #endregion

        #region Functions
        private void OnEnable()
        {
            poolManager = PoolManager.Instance;
            packageManager = PackageManager.Instance;
            spawnManager = SpawnManager.Instance;

            //Registers this package spawner to spawn manger
            if (spawnManager != null)
                spawnManager.RegisterPackageSpawner(this);

            //Subscribe to level manager events
            LevelManager.OnlyOneRequestRemaining += IncreaseSpawnRate;
        }

        private void OnDisable()
        {
            //Unregisters this package spawner from spawn manger
            if (spawnManager != null)
                spawnManager.UnregisterPackageSpawner(this);

            //Unsubscribe from level manager events
            LevelManager.OnlyOneRequestRemaining -= IncreaseSpawnRate;
        }

        /// <summary>
        /// Initializes each spawner and passes necessary values to the coroutine
        /// </summary>
        public void StartSpawningPackages(float spawnDelay)
        {
            totalPackages.Clear();

            foreach (PackageRequest pr in thisSpawnersRequests)
            {
                for (int i = 0; i < pr.RequestSize; i++)
                    totalPackages.Add(pr);
            }

            //Shuffle our list of total packages before we spawn them
            GARTEZA_Util.Shuffle(totalPackages);
            
            //Gather spawn datas
            spawnRate = spawnManager.PackageSpawnRate;
            spawnVariance = spawnManager.PackageSpawnVariance;
            packageSizeVariance = packageManager.PackageSizeVariance;

            //Starts spawning coroutine
            IE_SpawnCoroutine = SpawnPackageCoroutine(spawnDelay);
            StartCoroutine(IE_SpawnCoroutine);
        }

        public void StopSpawningPackages()
        {
            packagesAreSpawning = false;
            packageSpawningPaused = false;

            StopCoroutine(this.IE_SpawnCoroutine);
            if (IE_AttackCoroutine != null)
                StopCoroutine(this.IE_AttackCoroutine);
        }

        void IncreaseSpawnRate()
        {
            spawnRate = spawnManager.PackageSpawnRate * 0.4f;
            spawnVariance = spawnManager.PackageSpawnVariance * 0.4f;
        }

        /// <summary>
        /// Updates a spawner as requests are fulfilled/added by level manager
        /// </summary>
        /// <param name="newPackageRequest"></param>
        public void UpdateSpawnRequests(PackageRequest newPackageRequest)
        {
            thisSpawnersRequests.Add(newPackageRequest);
        }

        /// <summary>
        /// Clears spawn requests from spawner
        /// </summary>
        public void ClearSpawnRequests()
        {
            thisSpawnersRequests.Clear();
            totalPackages.Clear();
        }

        /// <summary>
        /// Waits to deploy DOS attack until millessecond before starting to spawn
        /// </summary>
        /// <param name="delay"></param>
        public void WillHaveDOSAttack(float delay)
        {
            IE_AttackCoroutine = WaitToDeployDOSAttack(delay);
            StartCoroutine(IE_AttackCoroutine);
        }

        /// <summary>
        /// Resumes package spawning after DOS attack
        /// </summary>
        public void ResumeSpawning()
        {
            IE_SpawnCoroutine = ResumePackageSpawning();
            StartCoroutine(IE_SpawnCoroutine);
        }

        /// <summary>
        /// Revives and sets new package attributes to a pooled package
        /// </summary>
        /// <param name="pr"></param>
        /// <param name="isDOSPackage"></param>
        /// <param name="isWifiDOSAttack"></param>
        void PoolNewPackage(PackageRequest pr, bool isDOSPackage, bool isWifiDOSAttack)
        {
            GameObject pack = poolManager.PackagePool.GetPooledObject();

            if (pack != null)
            {
                Package packageToMove = pack.GetComponent<Package>();

                //Sets attributes on a new package pulled out of the pool of packages
                if (packageToMove != null)
                {
                    if (isDOSPackage)
                    {
                        Color randomColor = new Color(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f));
                        packageToMove.SetDOSPackageAttributes(randomColor,
                            isWifiDOSAttack);
                    }
                    else
                        packageToMove.SetPackageAttributes(pr, conveyorParent);
                }

                if (packageToMove.IsWifiPackage)
                {
                    pack.transform.position = wifiSpawnPoint.position +
                        this.transform.right * Random.Range(-0.5f, 0.5f) +
                        this.transform.up * Random.Range(-0.2f, 0.5f);

                    spawnOffset = Vector3.zero;
                }
                else
                {
                    //Moves and randomizes spawn point for pooled packages
                    pack.transform.position = this.transform.position +
                        this.transform.right * Random.Range(-0.15f, 0.15f) +
                        this.transform.forward * Random.Range(0f, 0.15f);

                    spawnOffset = pack.transform.position - this.transform.position;

                }
                
                //Ensures variance max doesn't exceed variance minto prevent errors in game object scaling
                if (packageSizeVariance.x > packageSizeVariance.y)
                    packageSizeVariance.x = packageSizeVariance.y;

                if (packageSizeVariance.y < packageSizeVariance.x)
                    packageSizeVariance.y = packageSizeVariance.x;

                //Scales new package randomly
                float randScale = Random.Range(packageSizeVariance.x, packageSizeVariance.y);
                pack.transform.localScale = new Vector3(randScale, randScale, randScale);

                //Rotates object randomly around the UP axis
                pack.transform.Rotate(pack.transform.up, Random.Range(-80, 80));

                if (packageToMove.IsWifiPackage)
                {
                    //spawn particles
                    //Rotates object randomly around the Right axis
                    pack.transform.Rotate(pack.transform.right, Random.Range(-80, 80));

                    //Rotates object randomly around the Forward axis
                    pack.transform.Rotate(pack.transform.forward, Random.Range(-80, 80));

                    GameObject portal = PoolManager.Instance.PFXWiFiSpawnPool.GetPooledObject();
                    portal.SetActive(true);
                    portal.GetComponent<PFXHandler>().SetPSimVars(pack.transform.position, pack.transform.localRotation, packageToMove.PackageColor);
                }
                

                //Activates the package
                pack.SetActive(true);

                if(isDOSPackage)
                {
                    packageToMove.TogglePackagePickup(false);
                }

                if (packageToMove.IsVirus)
                {
                    packageToMove.TogglePackagePickup(false);
                    conveyorParent.PlayVirusAlert();
                }

                //Moves package down conveyor
                if (packageToMove.IsWifiPackage)
                {
                    packageToMove.MoveWifiPackage();
                }
                else
                {
                    packageToMove.MoveEthernetPackage(conveyorParent.InConveyorBelt.EndPoint, spawnOffset, false);
                }
            }
        }
        #endregion

        #region Coroutines
        IEnumerator SpawnPackageCoroutine(float spawnDelay)
        {
            packagesAreSpawning = false;

            //Gets number
            yield return new WaitForSeconds(spawnDelay);
            packagesAreSpawning = true;
            
            numberOfPackagesToSpawn = totalPackages.Count;
            numPackagesSpawned = 0;

            while (numPackagesSpawned < numberOfPackagesToSpawn)
            {
                //Delays after initial package spawn
                if (numPackagesSpawned > 0)
                {
                    adjustedSpawnRate = Random.Range(spawnRate, spawnRate + spawnVariance);
                    yield return new WaitForSeconds(adjustedSpawnRate);
                }

                PoolNewPackage(totalPackages[numPackagesSpawned], false, false);
                numPackagesSpawned++;

            }
            packagesAreSpawning = false;
        }

        IEnumerator ResumePackageSpawning()
        {
            packagesAreSpawning = true;
            
            while (numPackagesSpawned < numberOfPackagesToSpawn)
            {
                if (numPackagesSpawned > 0)
                {
                    adjustedSpawnRate = Random.Range(spawnRate, spawnRate + spawnVariance);
                    yield return new WaitForSeconds(adjustedSpawnRate);
                }

                PoolNewPackage(totalPackages[numPackagesSpawned], false, false);
                numPackagesSpawned++;
            }

            packagesAreSpawning = false;
        }

        IEnumerator WaitToDeployDOSAttack(float delay)
        {
            yield return new WaitUntil(() => packagesAreSpawning);
            yield return new WaitForSeconds(delay);
            conveyorParent.PlayDOSAlert();

            StopCoroutine(IE_SpawnCoroutine);
            IE_AttackCoroutine = DOSAttack();
            StartCoroutine(IE_AttackCoroutine);
        }

        IEnumerator DOSAttack()
        {
            packagesAreSpawning = false;
            packageSpawningPaused = true;

            int dosPacksRemaining = (int)Random.Range(LevelManager.Instance.DOSAttackSize.x, LevelManager.Instance.DOSAttackSize.y);

            while (dosPacksRemaining > 0)
            {
                bool isWifi = Random.Range(0, 100) <= 65;
                float attackRate;

                if (isWifi)
                    attackRate = 0.65f;
                else
                    attackRate = 1.05f;

                yield return new WaitForSeconds(attackRate);

                PoolNewPackage(default(PackageRequest), true, isWifi);

                dosPacksRemaining--;
            }
            packageSpawningPaused = false;

            conveyorParent.PlayDOSEndedAlert();
            ResumeSpawning();
        }
        #endregion
    }
}
