using System;
using VALTABEX.Interface.Internal.Communication;
using VALTABEX.Interface.Static;

namespace VALTABEX.Internal.Communication
{
    /// <summary>
    /// Creates the message server and client of the provider that Config.MessagingProvider
    /// names; TCP is the provider there is.
    /// </summary>
    public static class MessageProviderFactory
    {
        public static IMSMQServer CreateServer()
        {
            checkProvider();
            return new TcpMessageServer();
        }

        public static IMSMQClient CreateClient()
        {
            checkProvider();
            return new TcpMessageClient();
        }

        private static void checkProvider()
        {
            if (Config.MessagingProvider != MessagingProviderType.Default && Config.MessagingProvider != MessagingProviderType.TCP)
                throw new NotSupportedException("Messaging provider " + Config.MessagingProvider + " is not available.");
        }
    }
}
