/*
 * Names the protection kinds, firewall or antivirus, or none.
 */
namespace NetworkCollapse {
    public enum ProtectionType {
        Firewall,
        Antivirus,
        None
    }
}
