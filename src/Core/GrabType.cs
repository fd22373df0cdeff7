/*
 * Chooses the test that decides which object a grabber can take.
 */
namespace Core {
	public enum GrabType {
		Distance, // Distance between object and grabber
		Overlap, // Grabber is inside object
		PointAt, // Direction of grabber
		None
	}
}
