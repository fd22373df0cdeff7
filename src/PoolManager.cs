/*
 * Gathers the package, conveyor, preview and particle-effect pools into one singleton, with each
 * pool assigned in the inspector.
 */
using UnityEngine;
using Core;

public class PoolManager : Singleton<PoolManager>
{
    [SerializeField] public ObjectPooler PackagePool;
    [SerializeField] public ObjectPooler ConveyorPool;
    [SerializeField] public ObjectPooler PFXDissolvePool;
    [SerializeField] public ObjectPooler PreviewPackagePool;
    [SerializeField] public ObjectPooler PFXWiFiSpawnPool;
    [SerializeField] public ObjectPooler PFXPackageBurnPool;
    [SerializeField] public ObjectPooler PFXPackageBlockedPool;
}
