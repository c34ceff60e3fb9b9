/*
 * Tests the BACnetConnect controller through its two interfaces: LogicPost calls over HTTP and the
 * B2Valtabex TCP adapter. LogicPost calls are sent as a JSON body to post, or as param1, param2 …
 * query values to get. Adapter messages are transport carriers, each after a 4-byte length.
 * BACnetConnectFixture starts one extension on free ports for the whole collection and waits until
 * the simulated device answers. Tests read results from the wrapper's StringValues, BoolValues,
 * IntValues, DoubleValues or AnyValue. Because all tests share one device and its cache, written
 * values are checked after WaitFor polling or a read durability wait.
 */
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
		/// <summary>
		/// The tag of the simulated device; every tag in these tests starts with it.
		/// </summary>
		public const string Device = "B-CON|BACnet|AHU 1 [1200]";
		/// <summary>
		/// Both ports come from Ports.Free, so the tests do not depend on fixed ports.
		/// </summary>
		public readonly int HttpPort = Ports.Free();
		public readonly int B2ValtabexPort = Ports.Free();
		public readonly bool Compressed;
		readonly Extension _Extension = new Extension();

		public BACnetConnectFixture() {
			var settings = ExtensionSettings.BuildFromConfig();
			settings.HttpPort = HttpPort;
			settings.B2ValtabexLocalPort = B2ValtabexPort;
			// Subscriptions are not persisted and the auto scan period is 0; the tests start scans
			// themselves with ScanNetwork.
			settings.PersistSubscriptions = false;
			settings.NetworkAutoScanPeriod = 0;
			// The adapter client must match the server's JSON compression, so the setting is
			// passed on to B2ValtabexClient.
			Compressed = settings.UseJsonCompression;
			// LoadInstance returning false fails the whole collection here, before any test runs.
			if (!_Extension.LoadInstance(settings))
				throw new InvalidOperationException("BACnetConnect did not start");
			// The controller counts as ready once the first list of property tags of the supply
			// air temperature object is not empty.
			WaitFor(() => Post("GetPropertyTags", "127.0.0.1", "setup", new[] { Device + "|Supply air temperature" }, false)["StringValues"][0].Any());
		}

		public static void WaitFor(Func<bool> Condition) {
			// Polls for at most 300 × 100 ms = 30 s and returns without failing, so callers assert
			// the condition again afterwards.
			for (int i = 0; i < 300 && !Condition(); i++)
				Thread.Sleep(100);
		}

		/// <summary>
		/// Calls a LogicPost method over HTTP; the result's Value.
		/// </summary>
		public JToken Post(string Method, params object[] Parameters) {
			using (var client = new WebClient()) {
				// The body is {Method: {Name, Parameters}}, and the parameters are positional in
				// the order the method takes them.
				string body = JsonConvert.SerializeObject(new { Method = new { Name = Method, Parameters = Parameters } });
				string url = string.Format("http://127.0.0.1:{0}/bacnet2b-con/post/{1}.json", HttpPort, Method);
				// Only the Value of the answer's Method.Result is returned; the status is not
				// checked here.
				return JObject.Parse(client.UploadString(url, body))["Method"]["Result"]["Value"];
			}
		}

		public void Dispose() {
			// Releasing the instance frees both ports when the collection ends.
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
			// A 10 s read timeout makes a missing answer throw instead of blocking the test.
			_Stream.ReadTimeout = 10000;
			_Tools = new JsonTools { UseCompression = Compressed };
		}

		public void Send(string Method, ValueWrapper Parameters) {
			byte[] data = _Tools.CreateRequestSerialization(Method, Parameters).ToTCPMessageByteArray();
			_Stream.Write(data, 0, data.Length);
		}

		byte[] read(int Count) {
			var data = new byte[Count];
			// Read may return fewer bytes than asked for, so it loops until Count bytes have
			// arrived; 0 bytes means the peer closed the connection.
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
				// The 4-byte length is taken as big-endian: on a little-endian machine the bytes
				// are reversed before ToInt32, so 00 00 01 2C gives 300.
				byte[] head = read(4);
				if (BitConverter.IsLittleEndian) Array.Reverse(head);
				// The body is decoded with the system's default encoding.
				var message = _Tools.DeserializeTransportCarrier(Encoding.Default.GetString(read(BitConverter.ToInt32(head, 0))));
				// Messages with no method, or with another method, are dropped and the next one is
				// read, so Receive blocks until the method comes or the read timeout throws.
				if (message.Method != null && message.Method.Name == Method)
					return message;
			}
		}

		public void Dispose() {
			_Client.Close();
		}
	}

	[Collection("BACnetConnect")]
	public class BACnetConnectTests {
		const string Device = BACnetConnectFixture.Device;
		readonly BACnetConnectFixture _Fixture;

		public BACnetConnectTests(BACnetConnectFixture Fixture) {
			_Fixture = Fixture;
		}

		/// <summary>
		/// Gives one list of a result row, e.g. Row(x, "StringValues", 0) is the first list of
		/// strings.
		/// </summary>
		static string[] Row(JToken Wrapper, string Rows, int Index) {
			return Wrapper[Rows][Index].ToObject<string[]>();
		}

		/// <summary>
		/// The cached value of a property, from the "tag, time stamp, value" lines of its object.
		/// </summary>
		string ValueOf(string Tag) {
			// The object tag is the tag up to its last '|', e.g. Device|Room
			// temperature|present-value gives Device|Room temperature.
			string objectTag = Tag.Substring(0, Tag.LastIndexOf('|'));
			// Each string value holds the tag, time stamp and value separated by CRLF; this
			// returns the value of the line whose tag matches, or null if no line does.
			return Row(_Fixture.Post("GetPropertyValues", "127.0.0.1", "t", new[] { objectTag }), "StringValues", 0)
				.Select(v => v.Split(new[] { "\r\n" }, StringSplitOptions.None)).Where(v => v[0] == Tag).Select(v => v[2]).FirstOrDefault();
		}

		[Fact]
		public void ServerIsReadyAndReportsTheStackUnregistered() {
			// An unregistered stack: registration state 0, no evaluation days left, and any code
			// refused by RegisterDriver.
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
			// Row 0 holds the device tags, row 1 holds the tag each device names, and
			// BoolValues[0] holds the online flags, all at the same index.
			int index = Array.IndexOf(Row(tags, "StringValues", 0), Device);
			Assert.True(index >= 0);
			Assert.Equal(Device + "|AHU 1", Row(tags, "StringValues", 1)[index]);
			Assert.True((bool)tags["BoolValues"][0][index]);
			Assert.Contains("1200", Row(_Fixture.Post("GetDeviceInstances", "127.0.0.1", "t"), "IntValues", 0));
		}

		[Fact]
		public void ObjectAndPropertyTagsAndValuesComeFromTheDevice() {
			// An unknown device gives an empty second list instead of an error.
			var objects = _Fixture.Post("GetObjectTags", "127.0.0.1", "t", new[] { Device, "B-CON|BACnet|4711" });
			Assert.Contains(Device + "|Supply air temperature", Row(objects, "StringValues", 0));
			Assert.Empty(Row(objects, "StringValues", 1));
			var properties = _Fixture.Post("GetPropertyTags", "127.0.0.1", "t", new[] { Device + "|Supply air temperature" }, false);
			Assert.Contains(Device + "|Supply air temperature|present-value", Row(properties, "StringValues", 0));
			// Two property identifiers are filtered; their values come back in that order as the
			// third CRLF field of each line.
			var values = _Fixture.Post("GetPropertyValuesFiltered", "127.0.0.1", "t", new[] { Device + "|Supply air temperature" }, new[] { 85, 117 });
			Assert.Equal(new[] { "21.5", "62" }, Row(values, "StringValues", 0).Select(v => v.Split(new[] { "\r\n" }, StringSplitOptions.None)[2]));
		}

		[Fact]
		public void GetRequestConvertsItsParameters() {
			// Query values param1 to param4 take the places of the post's parameters; the tag is
			// escaped because it holds '|', spaces and brackets.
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
			// The written value appears in the cache only after the device has taken it, so it is
			// polled and then checked.
			BACnetConnectFixture.WaitFor(() => ValueOf(tag) == "19.5");
			Assert.Equal("19.5", ValueOf(tag));
			// Three writes, each expected to be refused: the supply air temperature's present
			// value, a non-numeric value for the setpoint, and a tag of no object.
			var refused = _Fixture.Post("WriteValues", "127.0.0.1", "t",
				new[] { Device + "|Supply air temperature|present-value", tag, Device + "|Nothing|present-value" }, new[] { "30", "warm", "1" });
			Assert.Equal(new[] { false, false, false }, refused["BoolValues"][0].ToObject<bool[]>());
		}

		[Fact]
		public void SubscribedChangeArrivesAtTheB2ValtabexClient() {
			string tag = Device + "|Fan enable|present-value";
			using (var client = new B2ValtabexClient(_Fixture.B2ValtabexPort, _Fixture.Compressed)) {
				// Waits until the server lists the adapter connection, so the change below has a
				// client to be pushed to.
				BACnetConnectFixture.WaitFor(() => _Fixture.Post("GetServerInfo")["AnyValue"]["Connections"].Any());
				// Only the known tag is accepted; the unknown object is missing from the answer.
				var accepted = _Fixture.Post("UpdateSubscription", "127.0.0.1", "t", new[] { tag, Device + "|Nothing|present-value" });
				Assert.Equal(new[] { tag }, Row(accepted, "StringValues", 0));
				Assert.True((bool)_Fixture.Post("WriteValue", "127.0.0.1", "t", tag, "1")["BoolValues"][0][0]);
				string update = null;
				// Updates are read until one has an entry for the written tag and value; other
				// updates are skipped.
				while (update == null)
					update = client.Receive("UpdateSubscribedValues").Method.Result.GetStringValues(0).FirstOrDefault(v => v.Contains(tag + "|#°1|"));
				Assert.StartsWith("0|~°127.0.0.1|~°" + tag, update);
				// After clearing, the subscription list is empty.
				Assert.True((bool)_Fixture.Post("ClearSubscription", "127.0.0.1", "t")["BoolValues"][0][0]);
				Assert.Empty(Row(_Fixture.Post("GetSubscription", "127.0.0.1", "t"), "StringValues", 0));
			}
		}

		/// <summary>
		/// The tags of the event elements of all summaries in the wrapper's AnyValue.
		/// </summary>
		static string[] EventTags(JToken Wrapper) {
			// Joins the event elements of all summaries, so one list of tags can be checked for an
			// object.
			return Wrapper["AnyValue"].SelectMany(s => s["EventElements"]).Select(e => (string)e["EventObjectIdentifierTag"]).ToArray();
		}

		[Fact]
		public void SchedulesAndDateListsAreWrittenAndReadBack() {
			string schedule = Device + "|Setpoint schedule", calendar = Device + "|Holidays";
			// Two objects are asked for, but one weekly schedule of 7 daily schedules comes back,
			// from the schedule and not from the calendar.
			var weekly = _Fixture.Post("ReadWeeklySchedules", "127.0.0.1", "t", new[] { schedule, calendar })["AnyValue"];
			Assert.Equal(new[] { 7 }, weekly.Select(w => w["DailySchedules"].Count()));
			// The seventh day's first value becomes 23.5, which is read back at the end.
			weekly[0]["DailySchedules"][6]["TimeValues"][0]["Value"] = 23.5;
			// A copy tagged as the calendar's weekly schedule is added; its write is expected to
			// fail, giving true, false.
			var notSchedule = weekly[0].DeepClone();
			notSchedule["Tag"] = calendar + "|weekly-schedule";
			((JArray)weekly).Add(notSchedule);
			Assert.Equal(new[] { true, false }, _Fixture.Post("WriteWeeklySchedules", new { AnyValue = weekly })["BoolValues"].Select(b => (bool)b[0]));

			var exceptions = _Fixture.Post("ReadExceptionSchedules", "127.0.0.1", "t", new[] { schedule })["AnyValue"];
			Assert.Equal(calendar, (string)exceptions[0]["SpecialEvents"][0]["CalendarReferenceObjectTag"]);
			var dated = (JObject)exceptions[0]["SpecialEvents"][0].DeepClone();
			// A second special event with a dated calendar entry in place of the calendar
			// reference; its year 2027 is read back from the second event.
			dated["PeriodType"] = 0;
			dated["CalendarEntry"] = JObject.FromObject(new { CalendarEntryType = 0, Date = new { Year = 2027, Month = 5, Day = 1, DayOfWeek = 6 } });
			((JArray)exceptions[0]["SpecialEvents"]).Add(dated);
			Assert.True((bool)_Fixture.Post("WriteExceptionSchedules", new { AnyValue = exceptions })["BoolValues"][0][0]);

			var dateLists = _Fixture.Post("ReadDateLists", "127.0.0.1", "t", new[] { calendar, schedule })["AnyValue"];
			((JArray)dateLists[0]["CalendarEntries"]).RemoveAt(0);
			Assert.True((bool)_Fixture.Post("WriteDateLists", new { AnyValue = dateLists })["BoolValues"][0][0]);

			// A value read less than the read durability ago is not read again.
			Thread.Sleep(600);
			Assert.Equal(23.5, (double)_Fixture.Post("ReadWeeklySchedules", "127.0.0.1", "t", new[] { schedule })["AnyValue"][0]["DailySchedules"][6]["TimeValues"][0]["Value"]);
			Assert.Equal(2027, (int)_Fixture.Post("ReadExceptionSchedules", "127.0.0.1", "t", new[] { schedule })["AnyValue"][0]["SpecialEvents"][1]["CalendarEntry"]["Date"]["Year"]);
			Assert.Equal(new[] { 1, 2 }, _Fixture.Post("ReadDateLists", "127.0.0.1", "t", new[] { calendar })["AnyValue"][0]["CalendarEntries"].Select(e => (int)e["CalendarEntryType"]));
			// The schedule's first object property reference is checked as object type, instance
			// and property identifier.
			var reference = _Fixture.Post("ReadListOfObjectPropertyReferences", "127.0.0.1", "t", new[] { schedule })["AnyValue"][0]["DeviceObjectPropertyReferences"][0];
			Assert.Equal(new[] { 2, 1, 85 }, new[] { (int)reference["ObjectIdentifierObjectType"], (int)reference["ObjectIdentifierObjectInstance"], (int)reference["PropertyIdentifier"] });
		}

		[Fact]
		public void TrendLogBufferHoldsEachChangeOfItsProperty() {
			string room = Device + "|Room temperature", log = Device + "|Room temperature log";
			_Fixture.Post("GetPropertyTags", "127.0.0.1", "t", new[] { room }, false);
			Assert.True((bool)_Fixture.Post("WriteValue", "127.0.0.1", "t", room + "|present-value", "22.25")["BoolValues"][0][0]);
			// The room object is not a trend log, so its buffer comes back empty.
			var buffers = _Fixture.Post("ReadTrendLogBuffers", "127.0.0.1", "t", new[] { log, room });
			var values = buffers["DoubleValues"][0].ToObject<double[]>();
			// The newest logged value is the one just written, and each value has one time stamp
			// string.
			Assert.Equal(22.25, values.Last());
			Assert.Equal(values.Length, Row(buffers, "StringValues", 0).Length);
			Assert.Empty(buffers["DoubleValues"][1]);
		}

		[Fact]
		public void AlarmIsNotifiedListedAndAcknowledged() {
			string room = Device + "|Room temperature", other = Device + "|Supply air temperature";
			_Fixture.Post("GetPropertyTags", "127.0.0.1", "t", new[] { room }, false);
			using (var client = new B2ValtabexClient(_Fixture.B2ValtabexPort, _Fixture.Compressed)) {
				BACnetConnectFixture.WaitFor(() => _Fixture.Post("GetServerInfo")["AnyValue"]["Connections"].Any());
				// The subscription for the Alarms object is accepted, and the one for the room
				// object is refused.
				var subscribed = _Fixture.Post("SubscribeNotifications", "127.0.0.1", "t", new[] { Device + "|Alarms", room });
				Assert.Equal(new[] { true, false }, subscribed["BoolValues"].Select(b => (bool)b[0]));
				Assert.True((bool)_Fixture.Post("WriteValue", "127.0.0.1", "t", room + "|present-value", "30")["BoolValues"][0][0]);
				// The notification arrives over the adapter as a BACnetEvent message with a list
				// of events in AnyValue.
				var notified = ((JArray)client.Receive("BACnetEvent").Method.Result.AnyValue)[0];
				Assert.Equal(room, (string)notified["EventObjectIdentifierTag"]);
				Assert.Equal(3, (int)notified["ToState"]);
			}
			Assert.Contains(room, EventTags(_Fixture.Post("ReadAlarmSummaries", "127.0.0.1", "t", true, new[] { Device })));
			Assert.Contains(room, EventTags(_Fixture.Post("GetAlarmSummaries", "127.0.0.1", "t", true, new[] { Device })));
			Assert.Contains(room, EventTags(_Fixture.Post("ReadEnrolmentSummaries", "127.0.0.1", "t", false, new[] { Device })));
			// The value goes back to 21 before the acknowledgement, and the event still shows in
			// ReadEventInformation until it is acknowledged.
			Assert.True((bool)_Fixture.Post("WriteValue", "127.0.0.1", "t", room + "|present-value", "21")["BoolValues"][0][0]);
			Assert.Contains(room, EventTags(_Fixture.Post("ReadEventInformation", "127.0.0.1", "t", false, new[] { Device })));
			// Three acknowledgements, two for the room with different states and one for the other
			// object; the returned list holds only the other object.
			var acknowledged = _Fixture.Post("AcknowledgeEvents", "127.0.0.1", "t", new[] { room, room, other }, new[] { 3, 0, 3 }, new[] { "", "", "" }, new[] { 1, 1, 1 });
			Assert.Equal(new[] { other }, Row(acknowledged, "StringValues", 0));
			Assert.DoesNotContain(room, EventTags(_Fixture.Post("ReadEventInformation", "127.0.0.1", "t", false, new[] { Device })));
			Assert.True((bool)_Fixture.Post("UnsubscribeNotifications", "127.0.0.1", "t", new[] { Device + "|Alarms" })["BoolValues"][0][0]);
		}

		[Fact]
		public void PersistedEdeFileIsImportedWithItsCommandableObjects() {
			string setpoint = Device + "|Supply air setpoint", file = Path.Combine(Path.GetTempPath(), "BACnetConnectTests.ede.csv");
			_Fixture.Post("GetPropertyTags", "127.0.0.1", "t", new[] { setpoint }, false);
			// Writes the cached objects to an EDE CSV file in the temp folder, then imports that
			// file along with a missing one, which gives false.
			Assert.True((bool)_Fixture.Post("PersistCacheEde", "127.0.0.1", "t", file)["BoolValues"][0][0]);
			var imported = _Fixture.Post("ImportEdeFiles", "127.0.0.1", "t", new[] { file, file + ".missing" });
			Assert.Equal(new[] { true, false }, imported["BoolValues"].Select(b => (bool)b[0]));
			Assert.Contains(Device, Row(_Fixture.Post("GetEdeDeviceTags", "127.0.0.1", "t", false), "StringValues", 0));
			Assert.Contains(setpoint, Row(_Fixture.Post("GetEdeObjectTags", "127.0.0.1", "t", new[] { Device }), "StringValues", 0));
			Assert.Contains(setpoint + "|priority-array", Row(_Fixture.Post("GetEdePropertyTags", "127.0.0.1", "t", new[] { setpoint }, false), "StringValues", 0));
			// After DeleteEdeCache no EDE device is left.
			Assert.True((bool)_Fixture.Post("DeleteEdeCache", "127.0.0.1", "t")["BoolValues"][0][0]);
			Assert.Empty(Row(_Fixture.Post("GetEdeDeviceTags", "127.0.0.1", "t", false), "StringValues", 0));
		}

		/// <summary>
		/// A device restored from the cache has its schedules and trend logs read from the device,
		/// not from the cache. The local device with an internal object is then persisted and
		/// restored alone; the scan finds the simulated device again, as it was.
		/// </summary>
		[Fact]
		public void RestoredCacheBringsBackInternalObjects() {
			string schedule = Device + "|Setpoint schedule", room = Device + "|Room temperature";
			Func<JToken> weekly = () => _Fixture.Post("ReadWeeklySchedules", "127.0.0.1", "t", new[] { schedule })["AnyValue"];
			// The last value of the room log's buffer, or 0 when the buffer is empty.
			Func<double> logged = () => _Fixture.Post("ReadTrendLogBuffers", "127.0.0.1", "t", new[] { room + " log" })["DoubleValues"][0].Select(v => (double)v).LastOrDefault();
			// Internal objects are kept in the user's settings and made again on start.
			_Fixture.Post("ClearInternalObjects", "127.0.0.1", "t");
			// Creates one internal object for source src-1; its tag comes back in the second
			// string row, and cutting off the object part leaves the tag of the local device.
			var created = _Fixture.Post("CreateInternalObjects", "127.0.0.1", "t", new[] { "src-1" }, new[] { "Outside|temperature" }, new[] { 2 }, new[] { "Outside temperature" }, new[] { 62 }, false);
			string local = Row(created, "StringValues", 1).Single().Replace("|Outside_temperature", string.Empty);
			string folder = Path.Combine(Path.GetTempPath(), "BACnetConnectTests.cache");
			// The schedule and the log buffer are read before persisting, so the cache holds them.
			var changed = weekly();
			_Fixture.Post("GetPropertyTags", "127.0.0.1", "t", new[] { room }, false);
			logged();
			// The cache is written as one file per device; the simulated device's file is
			// 1200.device, deleted below.
			var persisted = _Fixture.Post("PersistCacheBinaryMulti", "127.0.0.1", "t", folder);
			Assert.Contains(1200, persisted["IntValues"][0].ToObject<int[]>());
			// Changed after persisting: if the restore took schedules and logs from the cache, the
			// old values would come back, so 24 and 22.75 after restore and scan show they are
			// read from the device.
			changed[0]["DailySchedules"][0]["TimeValues"][0]["Value"] = 24.0;
			Assert.True((bool)_Fixture.Post("WriteWeeklySchedules", new { AnyValue = changed })["BoolValues"][0][0]);
			Assert.True((bool)_Fixture.Post("WriteValue", "127.0.0.1", "t", room + "|present-value", "22.75")["BoolValues"][0][0]);
			Assert.True((bool)_Fixture.Post("RestoreCacheBinaryMulti", "127.0.0.1", "t", folder)["BoolValues"][0][0]);
			Assert.True((bool)_Fixture.Post("ScanNetwork")["BoolValues"][0][0]);
			BACnetConnectFixture.WaitFor(() => (double)weekly()[0]["DailySchedules"][0]["TimeValues"][0]["Value"] == 24.0 && logged() == 22.75);
			Assert.Equal(24.0, (double)weekly()[0]["DailySchedules"][0]["TimeValues"][0]["Value"]);
			Assert.Equal(22.75, logged());
			// Without the simulated device's file, only the local device is restored, and
			// GetCacheInfo reports 1.
			File.Delete(Path.Combine(folder, "1200.device"));
			Assert.True((bool)_Fixture.Post("RestoreCacheBinaryMulti", "127.0.0.1", "t", folder)["BoolValues"][0][0]);
			Assert.Equal(1, (int)_Fixture.Post("GetCacheInfo", "127.0.0.1", "t")["IntValues"][0][0]);
			Assert.True((bool)_Fixture.Post("ScanNetwork")["BoolValues"][0][0]);
			// After the scan, the simulated device is found again next to the restored local
			// device.
			BACnetConnectFixture.WaitFor(() => Row(_Fixture.Post("GetDeviceTags", "127.0.0.1", "t", false), "StringValues", 0).Length == 2);
			Assert.Equal(new[] { Device, local }, Row(_Fixture.Post("GetDeviceTags", "127.0.0.1", "t", false), "StringValues", 0).OrderBy(t => t));
			// The source ID given at creation is kept as a property of the internal object.
			Assert.Equal("src-1", ValueOf(local + "|Outside_temperature|valtabex-source-id"));
			// Internal present values are written by the source path given at creation; an unknown
			// path gives false.
			Assert.Equal(new[] { true, false }, _Fixture.Post("WriteInternalPresentValues", "127.0.0.1", "t", new[] { "Outside|temperature", "Nothing" }, new[] { "12.5", "1" }, -1)["BoolValues"][0].ToObject<bool[]>());
			// Clearing returns the names of the removed objects, so the internal object does not
			// remain for other tests.
			Assert.Equal(new[] { "Outside_temperature" }, Row(_Fixture.Post("ClearInternalObjects", "127.0.0.1", "t"), "StringValues", 0));
		}

		[Fact]
		public void B2ValtabexCallsReachLogicPost() {
			using (var client = new B2ValtabexClient(_Fixture.B2ValtabexPort, _Fixture.Compressed)) {
				client.Send("GetConfiguration", new ValueWrapper());
				var configuration = client.Receive("GetConfiguration");
				// GetConfiguration over the adapter answers with status 200 and the HTTP port.
				Assert.Equal(200, configuration.Head.Status);
				Assert.Equal(_Fixture.HttpPort, configuration.Method.Result.GetIntValue(0));
				client.Send("NoSuchMethod", new ValueWrapper());
				// An unknown method comes back with status 404 under its own name, which is what
				// Receive matches.
				Assert.Equal(404, client.Receive("NoSuchMethod").Head.Status);
			}
		}
	}
}
