/*
 * Chooses how a teleport destination area is defined, or marks that it cannot be used.
 */
namespace Core {
	public enum TeleportAreaType {
		Zone, // Collider area
		Hotspot, // A point
		None // Cannot teleport to this area
	}
}
