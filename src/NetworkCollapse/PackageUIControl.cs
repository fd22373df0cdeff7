/*
 * Scales a package's UI once, on enable, making it larger the farther it is from the main camera
 * and the smaller the package is.
 */
using Core;
using Core.Util;
using UnityEngine;

namespace NetworkCollapse
{
    public class PackageUIControl : MonoBehaviour
    {
        #region Variables
        [SerializeField] private Transform package;
        private PackageManager packageManager;
        #endregion

        private void OnEnable()
        {
            if (packageManager == null)
                packageManager = PackageManager.Instance;

            float dist = Vector3.Magnitude(this.transform.position - Camera.main.transform.position);
            // For example, with a size range of 0.4 to 0.9, a package scaled 0.4 adds 1 and one
            // scaled 0.9 adds 0; at 7 units the distance term is 1.75, giving 2.75.
            float size = GARTEZA_Util.RemapRangeClamped(package.localScale.x, packageManager.PackageSizeVariance.x, packageManager.PackageSizeVariance.y, 1f, 0f);
            float scale = GARTEZA_Util.RemapRangeClamped(dist, 1.5f, 7f, 1f, 1.75f) + size;

            this.transform.localScale = new Vector3(scale, scale, scale);
        }
    }
}
