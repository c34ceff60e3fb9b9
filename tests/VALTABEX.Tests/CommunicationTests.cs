using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using VALTABEX.Interface.Internal.Communication;
using VALTABEX.Interface.Static;
using Xunit;

namespace VALTABEX.Tests {

	/// <summary>
	/// Host collection of the server side: the stub invokes its methods by name.
	/// </summary>
	public class Calculator {
		public int Calls;
		public int Add(int A, int B) { Calls++; return A + B; }
	}

	/// <summary>
	/// Server side in an application domain of its own, as a server project runs in a process
	/// of its own: the message routing of a domain serves either the server or the client of a
	/// collection.
	/// </summary>
	public class CalculatorServer : MarshalByRefObject {
		IServiceStub _Stub;
		readonly StringBuilder _Log = new StringBuilder();

		public bool Start(int Port) {
			DebugEngine.State = DebugEngine.ExternalHandler = true;
			DebugEngine.DebugMessageHandler = (Message, EntryType) => { lock (_Log) _Log.AppendLine(Message); };
			Config.TcpMessagingPort = Port;
			_Stub = ObjectFactory.CreateInstance<IServiceStub>();
			_Stub.LocalQueuename = "[VALTABEX.Server][Calculator]";
			_Stub.PreferredLocalIP = "127.0.0.1";
			_Stub.HostCollection = new Calculator();
			return _Stub.EnableClientHandling();
		}

		public bool Broadcast(string FunctionName, object FunctionResult) { return _Stub.BroadcastFunctionResult(FunctionName, FunctionResult); }

		public void Stop() { _Stub.DisableClientHandling(); }

		public int Calls { get { return ((Calculator)_Stub.HostCollection).Calls; } }

		/// <summary>
		/// The log of the calls the stub received, once it has kept a failure.
		/// </summary>
		public string LastError { get { lock (_Log) return _Stub.LastException == null ? null : _Log.ToString(); } }
	}

	/// <summary>
	/// Host collection of the client side: the proxy hands each result to RaiseOn&lt;Function&gt;.
	/// </summary>
	public class CalculatorClient {
		public readonly Dictionary<string, object> Results = new Dictionary<string, object>();
		public readonly AutoResetEvent Received = new AutoResetEvent(false);
		public void RaiseOnAdd(object Result) { lock (Results) Results["Add"] = Result; Received.Set(); }
		public void RaiseOnTotalChanged(object Result) { lock (Results) Results["TotalChanged"] = Result; Received.Set(); }
	}

	public class CommunicationTests {

		[Fact]
		public void ProxyCallsTheStubAndReceivesResultsAndBroadcasts() {
			int port = Ports.Free();
			AppDomain domain = AppDomain.CreateDomain("Server", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
			var server = (CalculatorServer)domain.CreateInstanceAndUnwrap(typeof(CalculatorServer).Assembly.FullName, typeof(CalculatorServer).FullName);
			Assert.True(server.Start(port));

			Config.TcpMessagingPort = port;
			var client = new CalculatorClient();
			IServiceProxy proxy = ObjectFactory.CreateInstance<IServiceProxy>();
			proxy.LocalQueuename = "[VALTABEX.Client][Calculator]{" + Guid.NewGuid() + "}";
			proxy.MulticastAddress = "225.5.5.1:80";
			proxy.PreferredLocalIP = "127.0.0.1";
			proxy.HostCollection = client;
			var attached = new ManualResetEvent(false);
			proxy.OnServerNotification += (sender, e) => { if (e.ServerNotification == ServerNotificationType.sntClientAttached) attached.Set(); };
			Assert.True(proxy.AttachToServer("127.0.0.1"));
			Assert.True(attached.WaitOne(10000));

			proxy.ForwardFunctionCall("Add", new object[] { 2, 3 });
			Assert.True(client.Received.WaitOne(10000));
			Assert.Equal(5, client.Results["Add"]);

			// A command whose length header arrives in two pieces is still read whole
			var command = new VALTABEX.Internal.Communication.ServiceCommand("Add", new object[] { 4, 5 }, "127.0.0.1") { SourceID = proxy.LocalQueuename };
			byte[] frame = command.Serialize().Compress().ToTCPMessageByteArray();
			using (var raw = new System.Net.Sockets.TcpClient("127.0.0.1", port) { NoDelay = true }) {
				raw.GetStream().Write(frame, 0, 2);
				Thread.Sleep(300);
				raw.GetStream().Write(frame, 2, frame.Length - 2);
				Assert.True(client.Received.WaitOne(10000));
			}
			Assert.Equal(9, client.Results["Add"]);

			Assert.True(server.Broadcast("TotalChanged", "5 kWh"));
			Assert.True(client.Received.WaitOne(10000));
			Assert.Equal("5 kWh", client.Results["TotalChanged"]);

			// A function the host does not have is not answered; the stub keeps the failure of the call it logged by name
			proxy.ForwardFunctionCall("Subtract", new object[] { 2, 3 });
			Assert.False(client.Received.WaitOne(2000));
			Assert.Contains("_MSMQServerOfStub_OnMessageReceived(): Subtract", server.LastError);

			// Once client handling is off, a call no longer reaches the host
			server.Stop();
			proxy.ForwardFunctionCall("Add", new object[] { 6, 7 });
			Thread.Sleep(2000);
			Assert.Equal(2, server.Calls);
		}

		[Fact]
		public void WebServerAnswersThroughOnRequestReceived() {
			int port = Ports.Free();
			IWebServer server = ObjectFactory.CreateInstance<IWebServer>();
			server.AddPrefix(string.Format("http://127.0.0.1:{0}/ds/", port));
			server.OnRequestReceived += (sender, e) => e.ResponseString = "value=" + e.Request.QueryString["tag"];
			new Thread(server.Start) { IsBackground = true }.Start();
			try {
				string answer = null;
				for (int i = 0; i < 50 && answer == null; i++) {
					try { answer = new WebClient().DownloadString(string.Format("http://127.0.0.1:{0}/ds/?tag=Pump1", port)); }
					catch (WebException) { Thread.Sleep(100); }
				}
				Assert.Equal("value=Pump1", answer);
			}
			finally {
				server.Stop();
			}
		}
	}
}
