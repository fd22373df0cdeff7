/*
 * Four directions, plus None for when no direction applies.
 */
namespace Core {
	public enum Direction {
		Up,
		Down,
		Left,
		Right,
		None
	}
}
