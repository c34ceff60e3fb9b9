/*
 * Client and Auto alias DualChannelCrossCommunication (zero), so runtime values cannot tell them
 * apart.
 */
namespace VALTABEX.Interface.Static
{
    public enum TcpMessagingConcept
    {
        DualChannelCrossCommunication = 0,
        SingleChannelBidirectional = 1,
        Client = DualChannelCrossCommunication,
        Auto = DualChannelCrossCommunication,
    }
}
