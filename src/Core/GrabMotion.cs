/*
 * Chooses how a grabbed object reaches its held position.
 */
namespace Core {
    public enum GrabMotion {
        Instant, // Move to position immediately
        Interpolate // Lerp to position
    }
}
