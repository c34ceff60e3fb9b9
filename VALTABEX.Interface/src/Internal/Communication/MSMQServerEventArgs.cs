/*
 * Event data carrying an optional IServiceCommand and the UTC time the args object was built.
 */
namespace VALTABEX.Interface.Internal.Communication
{
    using System;

    public class MSMQServerEventArgs : EventArgs
    {
        public readonly IServiceCommand ClientCommand;
        public readonly DateTime EventTime = DateTime.UtcNow;

        /// <summary>
        /// Leaves ClientCommand null.
        /// </summary>
        public MSMQServerEventArgs()
        {
        }

        public MSMQServerEventArgs(IServiceCommand ClientCommand)
        {
            this.ClientCommand = ClientCommand;
        }
    }
}
