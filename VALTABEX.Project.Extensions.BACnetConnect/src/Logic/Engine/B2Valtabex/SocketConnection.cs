/*
 * Wraps an accepted socket, records its remote end point, and sends string messages without
 * blocking the caller. SendMessageAsync queues sendMessageWorker on the thread pool, which starts
 * an asynchronous socket send that SendHandler completes. While Guarded is true, a 15-second timer
 * sends a "SocketConnectionEvent" message holding the current UTC time in seconds since 1904,
 * serialized by a shared JsonTools that compresses. BadSends counts consecutive failures to start
 * a send and resets when a start succeeds. Sending, and the logging of errors, are skipped while
 * Controller.Stopping is set.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

using VALTABEX.Project.Extensions.BACnetConnect.DAE;
using VALTABEX.Project.Extensions.BACnetConnect.Webserver.Carrier;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine.B2Valtabex
{
  public class SocketConnection : Identity
  {
    public static readonly int HEAD_SIZE = 4;

    /// <summary>
    /// 5,242,880 bytes is 5 × 1024 × 1024 (5 MiB), and each connection allocates this receive
    /// buffer when it is created.
    /// </summary>
    public static readonly int BUFFER_SIZE = 5242880;

    public Socket WorkSocket = null;

    public byte[] ReceiveBuffer = new byte[BUFFER_SIZE];

    private static JsonTools _JsonTools = new JsonTools() { UseCompression = true, };

    /// <summary>
    /// The interval is in milliseconds, so the guard message goes out every 15 seconds while the
    /// timer is enabled.
    /// </summary>
    private System.Timers.Timer _GuardConnectionTimer = new System.Timers.Timer(15000);

    private ValueWrapper _GuardConnectionInfo = new ValueWrapper(1, 0, 1, 0);

    private string _RemoteEndPoint;

    private IPAddress _Address;

    private int _Port;

    private int _BadSends;

    public SocketConnection(Socket socket)
    {
      WorkSocket = socket;
      // The string form is taken for any end point type, but Address and Port are set only for an
      // IPEndPoint; otherwise they stay null and 0.
      RemoteEndPoint = socket.RemoteEndPoint.ToString();
      var remoteEndPoint = socket.RemoteEndPoint as IPEndPoint;
      if (remoteEndPoint != null)
      {
        Address = remoteEndPoint.Address;
        Port = remoteEndPoint.Port;
      }

      _GuardConnectionInfo.SetStringValue(0, "GuardConnectionInformation");

      // Going through the property both subscribes the Elapsed handler and starts the timer.
      Guarded = true;
    }

    public string RemoteEndPoint { get => _RemoteEndPoint; private set => _RemoteEndPoint = value; }

    public IPAddress Address { get => _Address; private set => _Address = value; }

    public int Port { get => _Port; private set => _Port = value; }

    public int BadSends { get => _BadSends; private set => _BadSends = value; }

    public bool Guarded
    {
      get
      {
        return _GuardConnectionTimer.Enabled;
      }

      set
      {
        // Comparing with the current state means the handler is attached at most once and detached
        // only if it was attached, so a repeated assignment does nothing.
        if (value != _GuardConnectionTimer.Enabled)
        {
          if (value)
          {
            _GuardConnectionTimer.Elapsed += (_GuardConnectionTimer_Elapsed);
          }
          else
          {
            _GuardConnectionTimer.Elapsed -= (_GuardConnectionTimer_Elapsed);
          }

          _GuardConnectionTimer.Enabled = value;
        }
      }
    }

    private void _GuardConnectionTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
      // The guard wrapper is overwritten on every tick, so each message carries the time of that
      // tick.
      _GuardConnectionInfo.SetDoubleValue(0, DAE.Tools.TimeToSecSince1904(DateTime.UtcNow));
      var msg = _JsonTools.CreateResponseSerialization("SocketConnectionEvent", null, _GuardConnectionInfo);
      SendMessageAsync(msg);
    }

    private void sendMessageWorker(Object state)
    {
      // Once Controller.Stopping is set, queued messages are dropped without touching the socket.
      if (Controller.Stopping)
      {
        return;
      }

      try
      {
        var message = (string)state;
        if (!string.IsNullOrEmpty(message))
        {
          var sndBuf = message.ToTCPMessageByteArray();
          WorkSocket.BeginSend(sndBuf, 0, sndBuf.Length, SocketFlags.None, SendHandler, null);
          // The count resets as soon as BeginSend returns without an exception, before the data
          // has gone out, so failures reported later in SendHandler do not count.
          BadSends = 0;
        }
      }
      catch (Exception ex)
      {
        if (!Controller.Stopping)
        {
          var info = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
          DebugEngine.CreateLogEntry(info + ex.Message, EventLogEntryType.Error);
          // Only exceptions thrown while building the buffer or starting the send reach this line
          // and increase BadSends.
          BadSends++;
        }
      }
    }

    private void SendHandler(IAsyncResult asyncResult)
    {
      try
      {
        // EndSend finishes the send begun in sendMessageWorker; errors here are logged but leave
        // BadSends unchanged.
        var bytesSent = WorkSocket.EndSend(asyncResult);
      }
      catch (Exception ex)
      {
        if (!Controller.Stopping)
        {
          var info = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
          DebugEngine.CreateLogEntry(info + ex.Message, EventLogEntryType.Error);
        }
      }
    }

    public bool SendMessageAsync(string message)
    {
      // The result says only whether the work item was queued, not whether the message was sent; a
      // null or empty message is dropped later by the worker.
      return ThreadPool.QueueUserWorkItem(new WaitCallback(sendMessageWorker), message);
    }
  }
}
