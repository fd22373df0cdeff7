/*
 * Builds a child copy of this object's mesh, without shadows and using the highlight material,
 * which ShowHighlight and HideHighlight switch on and off. The copy is created in Start and begins
 * hidden.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Core
{
    public class VRControllerHighlight : MonoBehaviour
    {
        private MeshFilter meshFilter;

        public Material HighlightMaterial;

        private VRController thisVRControllerParent;
        private HandManager handManager;

        private MeshFilter childMeshFilter;
        private MeshRenderer childMeshRenderer;

        private GameObject child;

        private void Start()
        {
            thisVRControllerParent = GetComponentInParent<VRController>();
            handManager = HandManager.Instance;

            // The null guard means the highlight child is built only once, even if Start logic
            // runs again.
            if (child == null)
            {
                child = new GameObject("HandHighlight");
                child.transform.SetParent(transform, false);

                meshFilter = GetComponent<MeshFilter>();

                childMeshFilter = child.AddComponent<MeshFilter>();
                childMeshRenderer = child.AddComponent<MeshRenderer>();

                // Reading MeshFilter.mesh gives the child its own mesh instance rather than
                // sharing the asset.
                childMeshFilter.mesh = meshFilter.mesh;
                childMeshRenderer.shadowCastingMode = ShadowCastingMode.Off;
                childMeshRenderer.receiveShadows = false;
                childMeshRenderer.material = HighlightMaterial;
                childMeshRenderer.enabled = false;
            }
        }

        /// <summary>
        /// Needs a VRController among the parents, found in Start. Both hands act identically, and
        /// before Start has built the renderer this does nothing.
        /// </summary>
        public void ShowHighlight()
        {
            switch (thisVRControllerParent.CoreHand)
            {
                case Handedness.Left:
                    if (childMeshRenderer != null)
                    {
                        childMeshRenderer.enabled = true;
                    }
                    break;
                case Handedness.Right:
                    if (childMeshRenderer != null)
                    {
                        childMeshRenderer.enabled = true;
                    }
                    break;
            }
        }

        public void HideHighlight()
        {
            if (childMeshRenderer != null)
            {
                childMeshRenderer.enabled = false;
            }
        }
    }
}
