/*
 * Selects which voice-over set a UIManager window sequence plays; only Level01 to Level04 play
 * lines.
 */
namespace NetworkCollapse {
    public enum UIVoiceOvers {
        Level01,
        Level02,
        Level03,
        Level04,
        LevelCompleted,
        LevelFailed,
        None
    }
}
