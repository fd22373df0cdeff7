/*
 * Names the three spatial axes, so code can pick one by value.
 */
namespace Core {
	public enum Axes {
		X,
		Y,
		Z
	}
}
