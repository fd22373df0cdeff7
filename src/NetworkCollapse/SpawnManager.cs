/*
 * Runs each level's spawning: places pooled conveyors at registered locations unlocked for the
 * current difficulty, hands the level's package requests to registered package spawners so that no
 * spawner receives a request of its own colour, then starts the spawners on staggered, cumulative
 * delays and may schedule one DoS attack. Locations and spawners join through the Register and
 * Unregister methods, and levelManager supplies difficulty, requests, colours and delay ranges.
 * SetupPackageSpawners ends by calling StartSpawning, so request matching always finishes before
 * any spawner starts.
 */
using Core;
using Core.Util;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NetworkCollapse
{
    public class SpawnManager : Singleton<SpawnManager>
    {
        /// <summary>
        /// Computed in StartSpawning as baseSpawnRate divided by the difficulty multiplier, e.g.
        /// 1.5 / 2 = 0.75 seconds, so higher multipliers spawn faster.
        /// </summary>
        public float PackageSpawnRate { get; private set; }
        /// <summary>
        /// Scaled the same way as the rate, e.g. 0.5 / 2 = 0.25.
        /// </summary>
        public float PackageSpawnVariance { get; private set; }
        [Tooltip("The base spawn rate in seconds for packages.")]
        [SerializeField] private float baseSpawnRate = 1.5f;
        [Tooltip("The variance in spawn rates as a +/- modifier to the base rate. This value represents a range between 0 and itself. When a package is spawned, a random number ischosen between 0 and this value, and added onto the base spawn rate.")]
        [SerializeField] private float baseSpawnRateVariance = 0.5f;
        [Tooltip("The range in seconds between spawners beginning their spawn requests. A number is chosen randomly within this range.")]
        [SerializeField] private Vector2 requestSpawnRateRange = new Vector2(6, 13);
        [Tooltip("The range in seconds between spawners beginning their spawn requests. A number is chosen randomly within this range. The game will use this range when reaching the higher levels")]
        [SerializeField] private Vector2 requestSpawnRateRangeHighLevel = new Vector2(10, 18);

        [SerializeField] private LevelManager levelManager = null;
        [SerializeField] private GameObject conveyorPrefab = null;
        [SerializeField] private PoolManager poolManager = null;

        [Tooltip("If set to true, the conveyor color positions will always be the same. eg. purple will always be in the same spot, etc. If false, it will be random every level.")]
        [SerializeField] private bool conveyorPositionsAreSet = true;

        /// <summary>
        /// Each registered transform must carry a ConveyorSpawnLocation component, since
        /// SpawnConveyorBelts reads it without a null check.
        /// </summary>
        private List<Transform> conveyorSpawnLocations = new List<Transform>();
        private List<Transform> availableConveyorLocations = new List<Transform>();
        /// <summary>
        /// During SetupPackageSpawners this same list is padded with repeated spawners and then
        /// replaced by a distinct copy.
        /// </summary>
        private List<PackageSpawner> packageSpawners = new List<PackageSpawner>();
        /// <summary>
        /// One cumulative start delay per spawner, index-aligned with packageSpawners.
        /// </summary>
        private List<float> spawnDelays = new List<float>();

        /// <summary>
        /// Overwritten with the count of unlocked locations on each SpawnConveyorBelts call.
        /// </summary>
        private int numConveyorsToSpawn = 2;
        private int numPackagesToSpawn;
        private int numPackagesSpawned;
        private int totalCounter;



        private IEnumerator ie_spawnCoroutine = null;
        private IEnumerator IE_SpawnCoroutine
        {
            get { return ie_spawnCoroutine; }
            set
            {
                if (ie_spawnCoroutine == null)
                    ie_spawnCoroutine = value;
                else
                {
                    StopCoroutine(ie_spawnCoroutine);
                    ie_spawnCoroutine = null;
                    ie_spawnCoroutine = value;
                }
            }
        }

        private void OnEnable()
        {
            // If the min of the request rate is higher than the max of the request range, we need to correct that
            if (requestSpawnRateRange.x > requestSpawnRateRange.y)
            {
                // Example: a range of (13, 6) becomes (6, 6), so Random.Range always gets min no
                // greater than max.
                requestSpawnRateRange.x = requestSpawnRateRange.y;
            }
            if (requestSpawnRateRangeHighLevel.x > requestSpawnRateRangeHighLevel.y)
            {
                requestSpawnRateRangeHighLevel.x = requestSpawnRateRangeHighLevel.y;
            }
        }

        public void SpawnConveyorBelts()
        {
            availableConveyorLocations.Clear();

            foreach (Transform t in conveyorSpawnLocations)
            {
                ConveyorSpawnLocation loc = t.GetComponent<ConveyorSpawnLocation>();

                // At difficulty 2, locations unlocked at 0, 1 or 2 are used and higher ones are
                // skipped.
                if (loc.LevelAvailable <= levelManager.CurrentDifficultyLevel)
                {
                    availableConveyorLocations.Add(t);
                }
            }

            // Every unlocked location gets a conveyor, so the shuffle only changes which colour
            // each location receives when colours come from AvailablePackageColors.
            GARTEZA_Util.Shuffle(availableConveyorLocations);

            numConveyorsToSpawn = availableConveyorLocations.Count;

            for (int i = 0; i < numConveyorsToSpawn; i++)
            {
                Transform location = availableConveyorLocations[i];

                GameObject conv = poolManager.ConveyorPool.GetPooledObject();

                ConveyorParent parent = conv.GetComponentInChildren<ConveyorParent>();

                // Placement happens before SetActive, so the pooled conveyor appears already in
                // place.
                conv.transform.position = location.position;
                conv.transform.rotation = location.rotation;

                if (conveyorPositionsAreSet)
                {
                    ConveyorSpawnLocation loc = availableConveyorLocations[i].GetComponent<ConveyorSpawnLocation>();
                    parent.SetConveyorColor(loc.SpawnerColor);
                }
                else
                {
                    // Colours are taken by loop position, so AvailablePackageColors needs at least
                    // as many entries as there are unlocked locations.
                    parent.SetConveyorColor(levelManager.AvailablePackageColors[i]);
                }

                conv.SetActive(true);
            }
        }

        public void SetupPackageSpawners()
        {
            // requests and spawners are the same list objects as levelManager's request list and
            // the packageSpawners field, so the changes below touch those lists directly.
            List<PackageRequest> requests = levelManager.CurrentLevelPackageRequests;
            List<PackageSpawner> spawners = packageSpawners;

            GARTEZA_Util.Shuffle(requests);

            //populate the extras (kept getting out of range errors so just going to cheese it)
            int spawnerCount = spawners.Count;
            // spawnerCount is fixed before the loop because the list grows; e.g. 3 spawners and 5
            // requests add spawners[0] and spawners[1] at positions 3 and 4. The matching loop
            // indexes requests by spawner position, so it needs at least as many requests as
            // spawners.
            for (int i = 0; i < requests.Count; i++)
            {
                if (i >= spawners.Count)
                {
                    spawners.Add(spawners[i - spawnerCount]);
                }
            }

            bool complete = false;

            // markedRequests[i] turns true once requests[i] has gone to some spawner; the requests
            // keep their order, so the flags stay aligned.
            List<bool> markedRequests = new List<bool>();
            // Becomes true once every distinct spawner holds a request; after that, requests may
            // also go to spawners that are already busy.
            bool allOccupied = false;

            foreach (PackageRequest r in requests)
            {
                markedRequests.Add(false);
            }
            int counter = 0;
            while (!complete)
            {
                // After more than 20 rounds, the first unassigned request goes to the first
                // spawner with no requests if their colours differ; on a colour clash every
                // assignment is wiped and counting restarts.
                if (counter > 20)
                {
                    int index = 0;
                    // The black placeholder means no unassigned request was found, so a real black
                    // request would be treated the same way.
                    PackageRequest request = new PackageRequest(Color.black, 1, 0, false, false);
                    PackageSpawner sp = null;


                    for (int i = 0; i < markedRequests.Count; i++)
                    {
                        if (!markedRequests[i])
                        {
                            request = requests[i];
                            index = i;
                            // Pushing i past the bound ends the loop at the first match.
                            i = 1000;
                        }
                    }

                    for (int i = 0; i < spawners.Count; i++)
                    {
                        if (spawners[i].ThisSpawnersRequests.Count == 0)
                        {
                            sp = spawners[i];
                            i = 1000;

                        }
                    }

                    if (request.PackageColor != Color.black && sp != null)
                    {
                        if (request.PackageColor != sp.ThisPackageSpawnerColor)
                        {
                            sp.UpdateSpawnRequests(request);


                            markedRequests[index] = true;
                        }
                        else
                        {
                            markedRequests.Clear();
                            foreach (PackageRequest r in requests)
                            {
                                markedRequests.Add(false);
                            }

                            foreach (PackageSpawner s in spawners)
                            {
                                s.ClearSpawnRequests();
                            }

                            counter = 0;
                            // Skips this round's matching and completion checks; the next pass
                            // starts fresh with counter at 0.
                            continue;
                        }

                    }

                }


                // Reshuffling pairs each request with a different spawner position every round.
                GARTEZA_Util.Shuffle(spawners);

                for (int i = 0; i < spawners.Count; i++)
                {
                    // Request i is offered to the spawner at the same position only when their
                    // colours differ, and only to an idle spawner unless allOccupied is already
                    // true.
                    if (requests[i].PackageColor != spawners[i].ThisPackageSpawnerColor)
                    {


                        if (spawners[i].ThisSpawnersRequests.Count == 0)
                        {
                            if (!markedRequests[i])
                            {
                                spawners[i].UpdateSpawnRequests(requests[i]);


                                markedRequests[i] = true;
                            }
                        }
                        else if (allOccupied && !markedRequests[i])
                        {
                            spawners[i].UpdateSpawnRequests(requests[i]);


                            markedRequests[i] = true;
                        }
                    }
                    else
                    {
                        // On a colour clash the list is reshuffled mid-pass, so later positions
                        // face new spawners and request i waits for a later round.
                        GARTEZA_Util.Shuffle(spawners);
                    }

                }

                complete = true;


                foreach (bool b in markedRequests)
                {
                    if (!b)
                    {
                        complete = false;
                    }
                }
                allOccupied = true;

                // Distinct keeps the padded repeats from being checked twice.
                foreach (PackageSpawner s in spawners.Distinct())
                {
                    if (s.ThisSpawnersRequests.Count == 0)
                    {
                        allOccupied = false;
                    }
                }
                // Counter rises by one per round either way, so the fallback above first runs on
                // round 22.
                if (!allOccupied)
                {

                    counter++;
                }
                else
                {

                    counter++;
                }
            }

            // Drops the padded repeats so each spawner appears once before spawning starts.
            packageSpawners = spawners.Distinct().ToList();
            StartSpawning();
        }

        //starts processes on all spawners
        private void StartSpawning()
        {
            // A zero multiplier would make the rate infinite.
            PackageSpawnRate = baseSpawnRate / levelManager.CurrentDifficultyMultiplier;
            PackageSpawnVariance = baseSpawnRateVariance / levelManager.CurrentDifficultyMultiplier;

            spawnDelays.Clear();

            // Only at exactly the difficulty that introduces WiFi is the WiFi spawner moved to the
            // front, where it gets the short first delay.
            if (levelManager.CurrentDifficultyLevel == levelManager.DifficultyToAddWifi)
            {
                // this shuffles up the spawners and movese the 'wifi spawner' to the front of the list
                PackageSpawner wifiSpawner = null;
                bool wifiAlreadyAdded = false;
                foreach (PackageSpawner ps in packageSpawners)
                {
                    foreach (PackageRequest pr in ps.ThisSpawnersRequests)
                    {
                        if (pr.IsWifiRequest)
                        {
                            // we now have our package spawner, remove it and put it at the start of the list
                            wifiSpawner = ps;
                            // Removing during the foreach is followed straight away by break,
                            // leaving both loops before enumeration resumes.
                            packageSpawners.Remove(ps);
                            wifiAlreadyAdded = true;
                            break;
                        }
                    }
                    if (wifiAlreadyAdded)
                    {
                        break;
                    }
                }
                // put the wifi spawner to the front
                List<PackageSpawner> newSpawners = packageSpawners.Distinct().ToList();
                newSpawners.Insert(0, wifiSpawner);
                packageSpawners = newSpawners;
            }

            for (int i = 0; i < packageSpawners.Count; i++)
            {
                if (i == 0)
                {
                    // we always want the first package spawner to immediately start sending packages along the conveyors
                    spawnDelays.Add(0.5f);
                }
                else
                {
                    float delay = 5;
                    // because the game progress is a lot faster, add a random spawn time depending on the level
                    if (levelManager.CurrentDifficultyLevel >= levelManager.DifficultyToAddViruses)
                    {
                        delay = UnityEngine.Random.Range(requestSpawnRateRangeHighLevel.x, requestSpawnRateRangeHighLevel.y);
                    }
                    else
                    {
                        delay = UnityEngine.Random.Range(requestSpawnRateRange.x, requestSpawnRateRange.y);
                    }

                    // Delays add up: with draws of 8 and 10 the starts are 0.5, 8.5 and 18.5
                    // seconds.
                    spawnDelays.Add(delay + spawnDelays[i - 1]);
                }

                packageSpawners[i].StartSpawningPackages(spawnDelays[i]);
            }

            //decide which spawner to spawn the dos from
            if (levelManager.CurrentDifficultyLevel >= levelManager.DifficultyToAddDOS)
            {
                // The integer range excludes its maximum, so any spawner in the list can be
                // picked.
                int dosSpawnerIndex = UnityEngine.Random.Range(0, packageSpawners.Count);
                float dosAttackDelay = UnityEngine.Random.Range(levelManager.DOSAttackDelay.x, levelManager.DOSAttackDelay.y);
                packageSpawners[dosSpawnerIndex].WillHaveDOSAttack(dosAttackDelay);
            }

        }

        /// <summary>
        /// Stops and clears every spawner in the list.
        /// </summary>
        public void StopSpawningPackages()
        {
            foreach (PackageSpawner p in packageSpawners)
            {
                p.StopSpawningPackages();
                p.ClearSpawnRequests();
            }
        }

        public void ClearAllSpawnerRequests()
        {
            foreach (PackageSpawner p in packageSpawners)
            {
                p.ClearSpawnRequests();
            }
        }

        public void RegisterConveyorSpawnLocation(Transform conveyorSpawnLocationToRegister)
        {
            // Repeat registrations are ignored, and unregistering an absent location does nothing;
            // spawner registration below behaves the same way.
            if (!conveyorSpawnLocations.Contains(conveyorSpawnLocationToRegister))
            {
                conveyorSpawnLocations.Add(conveyorSpawnLocationToRegister);
            }
        }

        public void UnregisterConveyorSpawnLocation(Transform conveyorSpawnLocationToUnregister)
        {
            if (conveyorSpawnLocations.Contains(conveyorSpawnLocationToUnregister))
            {
                conveyorSpawnLocations.Remove(conveyorSpawnLocationToUnregister);
            }
        }

        public void RegisterPackageSpawner(PackageSpawner packageSpawnerToRegister)
        {
            if (!packageSpawners.Contains(packageSpawnerToRegister))
            {
                packageSpawners.Add(packageSpawnerToRegister);
            }
        }

        public void UnregisterPackageSpawner(PackageSpawner packageSpawnerToUnregister)
        {
            if (packageSpawners.Contains(packageSpawnerToUnregister))
            {
                packageSpawners.Remove(packageSpawnerToUnregister);
            }
        }
    }
}
