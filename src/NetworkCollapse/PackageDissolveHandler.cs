/*
 * The pooled dissolve effect of a delivered wifi package: like the other pooled effects it is
 * tinted with the package colour and deactivates itself after its lifetime; SetPSimVars places it
 * at the package and gives it the package's scale.
 */
using UnityEngine;

namespace NetworkCollapse
{
    public class PackageDissolveHandler : PFXHandler
    {
        public void SetPSimVars(Vector3 position, Vector3 scale, Color color)
        {
            SetPSimVars(position, transform.rotation, color);
            transform.localScale = scale;
        }
    }
}
