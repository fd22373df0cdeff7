/*
 * Pages through credit textures on one renderer. It starts at the first texture on each enable and
 * wraps around at both ends.
 */
using UnityEngine;

namespace NetworkCollapse
{
    public class Credits : MonoBehaviour
    {
        [SerializeField] private MeshRenderer creditsMeshRenderer;
        [SerializeField] private Texture[] creditTextures = new Texture[4];
        private int currCreditIndex;

        private void OnEnable()
        {
            currCreditIndex = 0;
            // Index 0 is read here, so creditTextures must not be empty.
            creditsMeshRenderer.material.SetTexture("_MainTex", creditTextures[currCreditIndex]);
        }

        /// <summary>
        /// Wraps from the last index to the first; with four textures, forward from index 3 goes to
        /// 0.
        /// </summary>
        public void ForwardArrowClicked()
        {
            if (currCreditIndex == creditTextures.Length - 1)
            {
                currCreditIndex = 0;
            }
            else
            {
                currCreditIndex += 1;
            }
            
            creditsMeshRenderer.material.SetTexture("_MainTex", creditTextures[currCreditIndex]);
        }
        
        /// <summary>
        /// Wraps from the first index to the last; with four textures, back from index 0 goes to 3.
        /// </summary>
        public void BackArrowClicked()
        {
            if (currCreditIndex == 0)
            {
                currCreditIndex = creditTextures.Length - 1;
            }
            else
            {
                currCreditIndex -= 1;
            }
            
            creditsMeshRenderer.material.SetTexture("_MainTex", creditTextures[currCreditIndex]);
        }
    }
}
