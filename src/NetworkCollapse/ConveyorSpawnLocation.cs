/*
 * Marks a spawn point. On every enable it hides its placeholder mesh and registers its transform
 * with SpawnManager.
 */
using UnityEngine;

namespace NetworkCollapse
{
    public class ConveyorSpawnLocation : MonoBehaviour
    {
        [SerializeField] private GameObject visualMesh;
        [SerializeField] public Color SpawnerColor;
        [SerializeField] public int LevelAvailable = 1;

        private void OnEnable()
        {
            visualMesh.SetActive(false);
            SpawnManager.Instance.RegisterConveyorSpawnLocation(transform);
        }
    }
}
