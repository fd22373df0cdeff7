/*
 * Names the interaction events that can have a sound effect.
 */
namespace Core {
	public enum SFXInteractionType {
		Select,
		Unselect,
		Highlight,
		Unhighlight
	}
}
