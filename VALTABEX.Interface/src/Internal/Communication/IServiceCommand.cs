/*
 * Declares a command that carries a function name, its parameters, its result and routing data
 * such as the client location, source ID and send port. Serialize turns the whole command into a
 * byte array.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace VALTABEX.Interface.Internal.Communication
{
    public interface IServiceCommand : IInternalCore
    {
        #region IServiceCommand properties

        string FunctionName { get; set; }
        object[] Parameters { get; set; }
        object FunctionResult { get; set; }
        bool UsingMetadata { get; set; }
        string ClientLocation { get; set; }
        string SourceID { get; set; }
        bool ExclusiveResponse { get; set; }
        /// <summary>
        /// This is get-only, so callers of this interface can read the last failure but cannot set
        /// or clear it.
        /// </summary>
        Exception LastException { get; }
        int PartCount { get; set; }
        int PartTotal { get; set; }
        int ClientSendPort { get; set; }
		bool IsBroadcasted { get; set; }

        #endregion

        #region IServiceCommand functions

        byte[] Serialize();

        #endregion
    }
}
