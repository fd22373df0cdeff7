/*
 * Names which controller a value refers to: left, right, mobile or none.
 */
namespace Core {
	public enum Controller {
		Left,
		Right,
		Mobile,
		None
	}
}
