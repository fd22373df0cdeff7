/*
 * Names the start and end alerts for virus and DOS attacks, plus None.
 */
namespace NetworkCollapse {
    public enum AttackAlerts {
        VirusStarted,
        VirusQuarantined,
        DOSStarted,
        DOSNeutralized,
        None
    }
}
