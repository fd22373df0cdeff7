/*
 * At Start, creates amountToPool inactive copies of objectToPool and keeps them in a fixed list
 * for reuse.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectPooler : MonoBehaviour
{
    public List<GameObject> pooledObjects;
    public GameObject objectToPool;
    public int amountToPool;

    void Start()
    {
        pooledObjects = new List<GameObject>();
        
        for (int i=0; i<amountToPool; i++)
        {
            GameObject objectToStore = Instantiate(objectToPool);
            objectToStore.SetActive(false);

            pooledObjects.Add(objectToStore);
        }
    }

    /// <summary>
    /// Gives back the first object that is inactive in the hierarchy; the pool never grows, so this
    /// returns null once every object is active.
    /// </summary>
    public GameObject GetPooledObject()
    {
        for (int i=0; i < pooledObjects.Count; i++)
        {
            if(!pooledObjects[i].activeInHierarchy)
            {
                return pooledObjects[i];
            }
        }

        return null;
    }
}
