/*
 * Enlarges a pause-menu button while it is hovered and passes clicks, tagged with its configured
 * button value, to the pause menu.
 */
using UnityEngine;

namespace NetworkCollapse
{
    public class PauseButton : MonoBehaviour
    {
        #region Variables
        [SerializeField] private PauseButtons button;
        [SerializeField] private PauseMenu pauseMenu;

        [SerializeField] private float hoverScaleMult = 1.25f;

        private Vector3 origScale;
        #endregion

        #region Functions
        private void Awake()
        {
            // The scale at wake is the resting size; hovering multiplies it, so 1 becomes 1.25
            // with the default multiplier.
            origScale = transform.localScale;
        }

        public void ButtonHovered(bool hovered)
        {
            transform.localScale = hovered ? origScale * hoverScaleMult : origScale;
        }

        public void ButtonClickedOn()
        {
            if (pauseMenu)
                pauseMenu.PauseButtonClickedOn(button);
        }
        #endregion
    }
}
