/*
 * Picks the messaging transport; an unset field is zero, meaning Default.
 */
namespace VALTABEX.Interface.Static
{
    public enum MessagingProviderType
    {
        Default = 0,
        MSMQ = 1,
        HTTP = 2,
        TCP = 3,
    }
}
