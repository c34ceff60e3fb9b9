using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VALTABEX.Project.Extensions.BACnetConnect;
using VALTABEX.Project.Extensions.Connectivity;
using VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier;
using Xunit;

namespace VALTABEX.Tests {

	/// <summary>
	/// One BACnetConnect controller for all tests, on free ports, started as the extension starts
	/// it; its stack finds the simulated device of the stack's network (device 1200 "AHU 1").
	/// </summary>
	public class BACnetConnectFixture : IDisposable {
		public const string Device = "B-CON|BACnet|AHU 1 [1200]";
		public readonly int HttpPort = FreePort();
		public readonly int B2ValtabexPort = FreePort();
		public readonly bool Compressed;
		readonly Extension _Extension = new Extension();

		static int FreePort() {
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public BACnetConnectFixture() {
			var settings = ExtensionSettings.BuildFromConfig();
			settings.HttpPort = HttpPort;
			settings.B2ValtabexLocalPort = B2ValtabexPort;
			settings.PersistSubscriptions = false;
			settings.NetworkAutoScanPeriod = 0;
			Compressed = settings.UseJsonCompression;
			if (!_Extension.LoadInstance(settings))
				throw new InvalidOperationException("BACnetConnect did not start");
			WaitFor(() => Post("GetPropertyTags", "127.0.0.1", "setup", new[] { Device + "|Supply air temperature" }, false)["StringValues"][0].Any());
		}

		public static void WaitFor(Func<bool> Condition) {
			for (int i = 0; i < 300 && !Condition(); i++)
				Thread.Sleep(100);
		}

		/// <summary>
		/// Calls a LogicPost method over HTTP; the result's Value.
		/// </summary>
		public JToken Post(string Method, params object[] Parameters) {
			using (var client = new WebClient()) {
				string body = JsonConvert.SerializeObject(new { Method = new { Name = Method, Parameters = Parameters } });
				string url = string.Format("http://127.0.0.1:{0}/bacnet2b-con/post/{1}.json", HttpPort, Method);
				return JObject.Parse(client.UploadString(url, body))["Method"]["Result"]["Value"];
			}
		}

		public void Dispose() {
			_Extension.ReleaseInstance();
		}
	}

	/// <summary>
	/// A client of the B2Valtabex adapter: length-prefixed transport carriers over TCP.
	/// </summary>
	public class B2ValtabexClient : IDisposable {
		readonly TcpClient _Client;
		readonly NetworkStream _Stream;
		readonly JsonTools _Tools;

		public B2ValtabexClient(int Port, bool Compressed) {
			_Client = new TcpClient("127.0.0.1", Port);
			_Stream = _Client.GetStream();
			_Stream.ReadTimeout = 10000;
			_Tools = new JsonTools { UseCompression = Compressed };
		}

		public void Send(string Method, ValueWrapper Parameters) {
			byte[] data = _Tools.CreateRequestSerialization(Method, Parameters).ToTCPMessageByteArray();
			_Stream.Write(data, 0, data.Length);
		}

		byte[] read(int Count) {
			var data = new byte[Count];
			for (int done = 0; done < Count; ) {
				int read = _Stream.Read(data, done, Count - done);
				if (read <= 0) throw new IOException("connection closed");
				done += read;
			}
			return data;
		}

		/// <summary>
		/// The next message of the method; messages of others (pushed values, information) are
		/// skipped.
		/// </summary>
		public TransportCarrier Receive(string Method) {
			while (true) {
				byte[] head = read(4);
				if (BitConverter.IsLittleEndian) Array.Reverse(head);
				var message = _Tools.DeserializeTransportCarrier(Encoding.Default.GetString(read(BitConverter.ToInt32(head, 0))));
				if (message.Method != null && message.Method.Name == Method)
					return message;
			}
		}

		public void Dispose() {
			_Client.Close();
		}
	}

	public class BACnetConnectTests : IClassFixture<BACnetConnectFixture> {
		const string Device = BACnetConnectFixture.Device;
		readonly BACnetConnectFixture _Fixture;

		public BACnetConnectTests(BACnetConnectFixture Fixture) {
			_Fixture = Fixture;
		}

		static string[] Row(JToken Wrapper, string Rows, int Index) {
			return Wrapper[Rows][Index].ToObject<string[]>();
		}

		/// <summary>
		/// The cached value of a property, from the "tag, time stamp, value" lines of its object.
		/// </summary>
		string ValueOf(string Tag) {
			string objectTag = Tag.Substring(0, Tag.LastIndexOf('|'));
			return Row(_Fixture.Post("GetPropertyValues", "127.0.0.1", "t", new[] { objectTag }), "StringValues", 0)
				.Select(v => v.Split(new[] { "\r\n" }, StringSplitOptions.None)).Where(v => v[0] == Tag).Select(v => v[2]).FirstOrDefault();
		}

		[Fact]
		public void ServerIsReadyAndReportsTheStackUnregistered() {
			Assert.True((bool)_Fixture.Post("ServerIsReady", "127.0.0.1", "t")["BoolValues"][0][0]);
			var info = _Fixture.Post("GetServerInfo")["AnyValue"];
			Assert.Equal(0, (int)info["RegistrationState"]);
			Assert.Equal(0, (int)info["EvalDaysLeft"]);
			Assert.False((bool)_Fixture.Post("RegisterDriver", "ANY-CODE")["BoolValues"][0][0]);
		}

		[Fact]
		public void ScanNetworkFindsTheSimulatedDeviceOnline() {
			Assert.True((bool)_Fixture.Post("ScanNetwork")["BoolValues"][0][0]);
			var tags = _Fixture.Post("GetDeviceTags", "127.0.0.1", "t", true);
			int index = Array.IndexOf(Row(tags, "StringValues", 0), Device);
			Assert.True(index >= 0);
			Assert.Equal(Device + "|AHU 1", Row(tags, "StringValues", 1)[index]);
			Assert.True((bool)tags["BoolValues"][0][index]);
			Assert.Contains("1200", Row(_Fixture.Post("GetDeviceInstances", "127.0.0.1", "t"), "IntValues", 0));
		}

		[Fact]
		public void ObjectAndPropertyTagsAndValuesComeFromTheDevice() {
			var objects = _Fixture.Post("GetObjectTags", "127.0.0.1", "t", new[] { Device, "B-CON|BACnet|4711" });
			Assert.Contains(Device + "|Supply air temperature", Row(objects, "StringValues", 0));
			Assert.Empty(Row(objects, "StringValues", 1));
			var properties = _Fixture.Post("GetPropertyTags", "127.0.0.1", "t", new[] { Device + "|Supply air temperature" }, false);
			Assert.Contains(Device + "|Supply air temperature|present-value", Row(properties, "StringValues", 0));
			var values = _Fixture.Post("GetPropertyValuesFiltered", "127.0.0.1", "t", new[] { Device + "|Supply air temperature" }, new[] { 85, 117 });
			Assert.Equal(new[] { "21.5", "62" }, Row(values, "StringValues", 0).Select(v => v.Split(new[] { "\r\n" }, StringSplitOptions.None)[2]));
		}

		[Fact]
		public void GetRequestConvertsItsParameters() {
			string url = string.Format("http://127.0.0.1:{0}/bacnet2b-con/get/GetPropertyValuesFiltered.json?param1=127.0.0.1&param2=t&param3={1}&param4=85",
				_Fixture.HttpPort, Uri.EscapeDataString(Device + "|Supply air temperature"));
			using (var client = new WebClient()) {
				var value = JObject.Parse(client.DownloadString(url))["Method"]["Result"]["Value"]["AnyValue"][0]["PropertyValues"][0];
				Assert.Equal("21.5", (string)value["Value"]);
			}
		}

		[Fact]
		public void WrittenValueIsReadBackAndRefusedWritesAnswerFalse() {
			string tag = Device + "|Supply air setpoint|relinquish-default";
			Assert.Contains(tag, Row(_Fixture.Post("GetPropertyTags", "127.0.0.1", "t", new[] { Device + "|Supply air setpoint" }, false), "StringValues", 0));
			Assert.True((bool)_Fixture.Post("WriteValue", "127.0.0.1", "t", tag, "19.5")["BoolValues"][0][0]);
			BACnetConnectFixture.WaitFor(() => ValueOf(tag) == "19.5");
			Assert.Equal("19.5", ValueOf(tag));
			var refused = _Fixture.Post("WriteValues", "127.0.0.1", "t",
				new[] { Device + "|Supply air temperature|present-value", tag, Device + "|Nothing|present-value" }, new[] { "30", "warm", "1" });
			Assert.Equal(new[] { false, false, false }, refused["BoolValues"][0].ToObject<bool[]>());
		}

		[Fact]
		public void SubscribedChangeArrivesAtTheB2ValtabexClient() {
			string tag = Device + "|Fan enable|present-value";
			using (var client = new B2ValtabexClient(_Fixture.B2ValtabexPort, _Fixture.Compressed)) {
				BACnetConnectFixture.WaitFor(() => _Fixture.Post("GetServerInfo")["AnyValue"]["Connections"].Any());
				var accepted = _Fixture.Post("UpdateSubscription", "127.0.0.1", "t", new[] { tag, Device + "|Nothing|present-value" });
				Assert.Equal(new[] { tag }, Row(accepted, "StringValues", 0));
				Assert.True((bool)_Fixture.Post("WriteValue", "127.0.0.1", "t", tag, "1")["BoolValues"][0][0]);
				string update = null;
				while (update == null)
					update = client.Receive("UpdateSubscribedValues").Method.Result.GetStringValues(0).FirstOrDefault(v => v.Contains(tag + "|#°1|"));
				Assert.StartsWith("0|~°127.0.0.1|~°" + tag, update);
				Assert.True((bool)_Fixture.Post("ClearSubscription", "127.0.0.1", "t")["BoolValues"][0][0]);
				Assert.Empty(Row(_Fixture.Post("GetSubscription", "127.0.0.1", "t"), "StringValues", 0));
			}
		}

		[Fact]
		public void B2ValtabexCallsReachLogicPost() {
			using (var client = new B2ValtabexClient(_Fixture.B2ValtabexPort, _Fixture.Compressed)) {
				client.Send("GetConfiguration", new ValueWrapper());
				var configuration = client.Receive("GetConfiguration");
				Assert.Equal(200, configuration.Head.Status);
				Assert.Equal(_Fixture.HttpPort, configuration.Method.Result.GetIntValue(0));
				client.Send("NoSuchMethod", new ValueWrapper());
				Assert.Equal(404, client.Receive("NoSuchMethod").Head.Status);
			}
		}
	}
}
