/*
 * Names which hand or hands something applies to, including Both and None.
 */
namespace Core {
	public enum Handedness {
		Left,
		Right,
		Both,
		None
	}
}
