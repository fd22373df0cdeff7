/*
 * A pooled particle effect (package spawn portal and similar): SetPSimVars places it and tints its
 * renderers with the package colour, and once its lifetime has passed since it was activated it
 * deactivates itself, so its pool can hand it out again.
 */
using UnityEngine;

namespace NetworkCollapse
{
    public class PFXHandler : MonoBehaviour
    {
        [SerializeField] private float lifetime = 2f;

        private float endTime;

        private void OnEnable()
        {
            endTime = Time.time + lifetime;
        }

        private void Update()
        {
            if (Time.time >= endTime)
            {
                gameObject.SetActive(false);
            }
        }

        public void SetPSimVars(Vector3 position, Quaternion rotation, Color color)
        {
            transform.position = position;
            transform.rotation = rotation;
            foreach (Renderer r in GetComponentsInChildren<Renderer>())
            {
                r.material.color = color;
            }
        }
    }
}
