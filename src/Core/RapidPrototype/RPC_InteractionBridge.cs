/*
 * Components that only expose UnityEvent fields: interaction begin and end, plus highlight begin
 * and end in the advanced one; neither raises them.
 */
namespace Core.RapidPrototype
{
    using UnityEngine.Events;

    public class RPC_InteractionBridge : RPC_Base
    {
        public UnityEvent BeginInteractionEvent;

        public UnityEvent EndInteractionEvent;
    }

    public class RPC_InteractionBridgeAdvanced : RPC_Base
    {
        public UnityEvent BeginInteractionEvent;

        public UnityEvent EndInteractionEvent;

        public UnityEvent BeginHighlightEvent;

        public UnityEvent EndHighlightEvent;
    }
}
