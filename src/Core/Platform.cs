/*
 * Names the VR headset platforms so code can branch on them by value.
 */
namespace Core {
	public enum Platform {
		Vive,
		Oculus,
		Cardboard,
		GearVR,
		Daydream
	}
}
