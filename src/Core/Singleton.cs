/*
 * Gives each subclass a static Instance. On first access, or after the cached object is destroyed,
 * it searches the scene with FindObjectOfType and caches the result, returning null if none
 * exists.
 */
using UnityEngine;

namespace Core
{
    /// <summary>
    /// A base class that can be extended to create 'manager' classes that only have one instance in the scene.
    /// </summary>
    /// <typeparam name="T">The 'manager' Type.</typeparam>
    public class Singleton<T> : MonoBehaviour where T : Component
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<T>();
                }
                return _instance;
            }
        }
    }
}
