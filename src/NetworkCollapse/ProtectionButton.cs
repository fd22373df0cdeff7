/*
 * Forwards clicks and hover changes for one protection type to its conveyor's protections, which
 * handle deploying, the preview and the tooltip.
 */
using Core;
using UnityEngine;

namespace NetworkCollapse
{
    public class ProtectionButton : MonoBehaviour
    {
        [SerializeField]
        ConveyorProtections conveyorProtections;
        [SerializeField]
        ProtectionType protection;

        public void ButtonClickedOn()
        {
            if (conveyorProtections != null)
                conveyorProtections.ProtectionButtonClickedOn(protection);
        }

        public void ButtonHovered(bool hovered)
        {
            conveyorProtections.ProtectionButtonHovered(protection, hovered);
        }
    }
}
