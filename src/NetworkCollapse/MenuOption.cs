/*
 * Lists the menu choices, including the sound and voice toggles, plus None.
 */
namespace NetworkCollapse {
    public enum MenuOption {
        Play,
        Controls,
        Stats,
        Options,
        Credits,
        Restart,
        Back,
        SFXToggle,
        VoiceToggle,
        None
    }
}
