using System;
using System.Net.Security;

namespace VALTABEX.Project.Extensions.Connectivity.Interfaces
{
    /// <summary>
    /// Provides data for the events raised along the <see cref="IConnectible"/> interface.
    /// </summary>
    public class ConnectionEventArgs : EventArgs
    {

        /// <summary>
        /// Gets the underlying <see cref="byte">byte[]</see> of a raised event.
        /// </summary>
        public readonly byte[] Message;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionEventArgs"/> class.
        /// </summary>
        /// <param name="message">A message associated with the raised event.</param>
        public ConnectionEventArgs(byte[] message) { Message = message; }

        /// <summary>
        /// Returns the raw byte array as a <see cref="String"/>, translating it using the desired encoding.
        /// </summary>
        /// <param name="encoding">The encoding to use when getting the string from the raw byte array.</param>
        /// <returns>The <see cref="String"/> representation of the byte array.</returns>
        public string GetMessageString(System.Text.Encoding encoding) { return encoding.GetString(Message); }

    }

}
