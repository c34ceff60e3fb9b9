/*
 * Exchanges byte messages over a named pipe: one instance listens and any number send. StartServer
 * runs a background loop that accepts one client at a time, reads bytes until that client closes
 * its end, and passes the collected bytes to RaiseOnMessageReceived. SendMessage opens a new
 * client for each message, writes it and disposes the client, which is what marks the end of the
 * message for the listener. Consecutive send failures are counted, and once there are more than
 * AllowedFailedSends, sending stops for PauseDuration. StopServer ends the loop by sending the
 * stop code through the same pipe.
 */
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Linq;
using System.Threading.Tasks;



using VALTABEX.Project.Extensions.Connectivity.DAE;


namespace VALTABEX.Project.Extensions.Connectivity.Communication
{
    public class NamedPipeConnection : ConnectionBase
    {
        // synonymous with null, but we can't send a zero length byte[], so this will have to do
        private readonly byte[] _StopCode = new byte[1];

        public NamedPipeConnection()
        {
            AllowedFailedSends = 3;
            PauseDuration = new TimeSpan(0, 0, 3); // 3 seconds
        }

        public NamedPipeConnection(string pipeName)
            : this()
        {
            PipeName = pipeName;
        }

        private string _PipeName;
        public string PipeName
        {
            get { return _PipeName; }
            private set { _PipeName = value; }
        }

        private void waitForMessage()
        {
            try
            {
                // The server stream is created once and reused for each client through Disconnect.
                // Any exception, including one thrown by a message handler, ends the loop and is
                // only logged, so listening stops until StartServer is called again.
                using (NamedPipeServerStream pipeServer = new NamedPipeServerStream(PipeName))
                {
                    // one server to 1_to_many clients..
                    while (true)
                    {
                        List<byte> bytes = new List<byte>();
                        int ibyte = 0;

                        // waits for and accepts client connection
                        pipeServer.WaitForConnection();

                        // pull data from pipe until -1 get stream terminator
                        while (ibyte != -1)
                        {
                            // ReadByte returns -1 once the client has closed its end, which
                            // SendMessage does by disposing its stream after the write.
                            ibyte = pipeServer.ReadByte();
                            if (ibyte != -1)
                                bytes.Add((byte)ibyte);
                        }

                        pipeServer.Disconnect();
                        byte[] message = bytes.ToArray();

                        // if the message is is our stop code, stop the loop.
                        if (message.SequenceEqual(_StopCode))
                            break;

                        // process the message
                        RaiseOnMessageReceived(message);
                    }
                }
            }
            catch (Exception ex)
            {
                string err = System.Reflection.MethodBase.GetCurrentMethod().Name + ":\r\n";
                DebugEngine.CreateLogEntry(err + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        public override void StartServer()
        {
            Task.Run(() => waitForMessage());
        }

        public override void StopServer()
        {
            // Moves PausedUntil to the current moment, ending any pause left by failed sends,
            // before the stop code goes out through SendMessage.
            PausedUntil = DateTime.Now;
            SendMessage(_StopCode);        // our terminator byte[]     
        }

        public override bool SendMessage(byte[] message)
        {
            bool isSent = false;
            if (IsPaused)
                return isSent;

            try
            {
                using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(PipeName))
                {
                    // Waits at most 500 ms for the listener; a timeout throws and counts as a
                    // failed send.
                    pipeClient.Connect(500);
                    pipeClient.Write(message, 0, message.Length);
                }
                isSent = true;
            }
            catch (Exception ex)
            {
                string err = System.Reflection.MethodBase.GetCurrentMethod().Name + ":\r\n";
                DebugEngine.CreateLogEntry(err + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }
            finally
            {
                if (isSent)
                    FailedSends = 0;
                else
                    FailedSends += 1;

                // Example with AllowedFailedSends 3: the fourth failure in a row pauses sending
                // for PauseDuration. Calls made during the pause return false without touching the
                // counter, and one success resets the counter to 0.
                if (FailedSends > AllowedFailedSends)
                    PausedUntil = DateTime.Now + PauseDuration;

            }

            return isSent;
        }
    }
}
