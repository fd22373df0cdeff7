/*
 * The pooled dissolve effect of a delivered wifi package: SetPSimVars places it at the package,
 * gives it the package's scale and tints its renderers with the package colour; once its lifetime
 * has passed since it was activated it deactivates itself, so its pool can hand it out again.
 */
using UnityEngine;

namespace NetworkCollapse
{
    public class PackageDissolveHandler : MonoBehaviour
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

        public void SetPSimVars(Vector3 position, Vector3 scale, Color color)
        {
            transform.position = position;
            transform.localScale = scale;
            foreach (Renderer r in GetComponentsInChildren<Renderer>())
            {
                r.material.color = color;
            }
        }
    }
}
