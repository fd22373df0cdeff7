/*
 * Names the pause menu's buttons: quit level, quit game and return.
 */
namespace NetworkCollapse {
    public enum PauseButtons {
        QuitLevel,
        QuitGame,
        Return,
        None
    }
}
