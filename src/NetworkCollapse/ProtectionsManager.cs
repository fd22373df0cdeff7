/*
 * Relays each deployment to every subscribed ConveyorProtections through static events that start
 * with empty handlers. Each listener switches off its own protection of that type unless it sent
 * the event.
 */
using Core;
using UnityEngine;

namespace NetworkCollapse
{
	public class ProtectionsManager : Singleton<ProtectionsManager>
    {
        public delegate void ProtectionEvent(ConveyorProtections cp);
        public static event ProtectionEvent FirewallDeployed = delegate { };
        public static event ProtectionEvent AntivirusDeployed = delegate { };

        public void NewFirewallDeployed(ConveyorProtections newConveyorProtection)
        {
            FirewallDeployed(newConveyorProtection);
        }

        public void NewAntivirusDeployed(ConveyorProtections newConveyorProtection)
        {
            AntivirusDeployed(newConveyorProtection);
        }
    }
}
