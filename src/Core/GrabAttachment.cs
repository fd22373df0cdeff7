/*
 * Chooses where a grabbed object sits relative to the hand that holds it.
 */
namespace Core {
	public enum GrabAttachment {
		AttachToHand, // Attach to position of hand when grabbed
		KeepOffset // Keep the position offset when grabbed
	}
}
