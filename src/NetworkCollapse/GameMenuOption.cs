/*
 * Forwards its configured MenuOption to the assigned GameMenu when OptionClickedOn is called.
 */
using UnityEngine;

namespace NetworkCollapse
{
    public class GameMenuOption : MonoBehaviour
    {
        [SerializeField] private MenuOption menuOption;
        [SerializeField] private GameMenu gameMenu;
        
        public void OptionClickedOn()
        {
            gameMenu.MenuOptionClickedOn(menuOption);
        }
    }
}
