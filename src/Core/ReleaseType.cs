/*
 * Chooses what a held object does when it is let go.
 */
namespace Core {
	public enum ReleaseType {
		StayPut, // Leave in place upon release
		SnapBack // Revert position upon release
	}
}
