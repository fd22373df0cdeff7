/*
 * Lists, by name, the controller buttons that input code can refer to.
 */
namespace Core {
	public enum Buttons {
		Trigger,
		Grip,
		Touchpad,
		Joystick,
		Menu,
		A,
		B,
		X,
		Y
	}
}
