/*
 * Exercises the live data of a project: point collections built from and read back as data
 * strings, update and delete events, write requests applied by the runtime extension, range
 * alarms, BACnet container points, a client cache, remote service requests, history without a
 * store and binary serialization. Most tests start from ServerData; the write and alarm tests
 * instead build a whole project, mark it running and hand it to the runtime extension before
 * sending values through WriteRequest. Tests that wait for an event block or poll with a time
 * limit, so a missing event fails the test instead of hanging it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using VALTABEX.Interface;
using VALTABEX.Interface.Internal.Communication;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration.Data;
using VALTABEX.Interface.Project.Configuration.Data.BACnet;
using VALTABEX.Interface.Project.Data;
using VALTABEX.Interface.Project.Data.Live;
using VALTABEX.Interface.Project.Data.Live.BACnet;
using VALTABEX.Interface.Project.Data.Services;
using VALTABEX.Interface.Project.Extensions;
using VALTABEX.Interface.Static;
using VALTABEX.Project.Configuration.Data;
using VALTABEX.Project.Configuration.Data.BACnet;
using VALTABEX.Project.Data.Live;
using VALTABEX.Project.Data.Services;
using Xunit;

namespace VALTABEX.Tests {
	public class DataTests {

		static DataTests() {
			// Config is static, so this port is shared by every test in the class and is set once,
			// before any of them creates a project's data.
			Config.TcpMessagingPort = Ports.Free();
		}

		/// <summary>
		/// A project's Data as a server project sets it up.
		/// </summary>
		static IBCONProjectData ServerData() {
			IBCONProjectData data = ObjectFactory.CreateInstance<IBCONProjectData>();
			// Each test built on ServerData gets its child collections set up for the server
			// project type on the loopback address before it touches DataPoints, RemoteServices or
			// History.
			data.SetupChildCollections(VALTABEXProjectType.ProjectServer, "", "127.0.0.1", null);
			return data;
		}

		/// <summary>
		/// The live point of a configured BACnet object "Dev1|AI1" with its present value and
		/// status flags, created within 3 licence credits (one for the object, one each property).
		/// </summary>
		static IBACnetLiveDataPoint LiveSensor(out int RemainingCredits) {
			IConfigurationDataPoints configuration = ObjectFactory.CreateInstance<IConfigurationDataPoints>();
			configuration.LicenseCreditsGranted = 3;
			IConfigurationDataPoint sensor = new BACnetDataPoint { OPCTag = "Dev1|AI1", BACnetProperties = new IBACnetProperty[] {
				new BACnetProperty(BACnetPropertyIdentifier.PresentValue) { OPCTag = "Dev1|AI1|PV" },
				new BACnetProperty(BACnetPropertyIdentifier.Property_statusFlags) { OPCTag = "Dev1|AI1|SF" } } };
			// CreateLiveDataPoint takes its credits from RemainingCredits by reference, so the
			// caller sees what is left: 3 granted minus 3 used leaves 0.
			RemainingCredits = configuration.LicenseCreditsGranted;
			return (IBACnetLiveDataPoint)sensor.CreateLiveDataPoint(ref RemainingCredits);
		}

		[Fact]
		public void DataPointsAreAddedFoundUpdatedAndReadBackAsDataStrings() {
			ILiveDataPoints points = ServerData().DataPoints;

			// Rows are OPC tag and formula; a row without a tag makes no point and takes no index
			ILiveDataPoint[] added = points.AddItemsFromDataString("Hall|Temp\t\r\n\tno tag\r\nHall|Pump\tHall|Temp * 2", "\t", "\r\n");
			// The formatted results show the skipped row: Hall|Temp gets legacy index 0 and
			// Hall|Pump index 1, not 2.
			Assert.Equal(new[] { "Hall|Temp 0", "Hall|Pump 1" }, added.Select(DataPoint => DataPoint.ToString("{ID} {LegacyIndex}")));
			Assert.Equal("Hall|Temp * 2", points.FindByLegacyIndex(1).Formula);
			// Items is keyed by ID, which for these rows equals the OPC tag, so the key lookup and
			// the tag lookup return the same object.
			Assert.Same(points.Items["Hall|Temp"], points.FindByOPCTag("Hall|Temp"));

			// Update rows are ID, value, time stamp (seconds since 1904) and state; unknown IDs are skipped
			ILiveDataPoint[] updated = points.UpdateItemsFromDataString("Hall|Temp\t21.5\t3797395200\tdvsOPCValue\r\nHall|Unknown\t1");
			Assert.Equal(new[] { "Hall|Temp" }, updated.Select(DataPoint => DataPoint.ID));
			// Hall|Pump was never updated, so its value string is empty, its time stamp 0 and its
			// state dvsUnknown, which gives "Hall|Pump= 0 dvsUnknown".
			Assert.Equal("Hall|Temp=21.5 3797395200 dvsOPCValue\r\nHall|Pump= 0 dvsUnknown", points.GetItemsAsDataString("{ID}={ValueString} {Timestamp} {ValueState}", "\r\n"));
		}

		[Fact]
		public void UpdateEventsArriveBatchedAsTabSeparatedDataStrings() {
			ILiveDataPoints points = ServerData().DataPoints;
			// Without separators given, the rows are split by tab and CR LF.
			points.AddItemsFromDataString("A\t\r\nB\t");
			var batches = new List<string[]>();
			var arrived = new ManualResetEvent(false);
			points.OnUpdateDataPoints += (s, e) => { batches.Add(e.LiveDataPointStrings); arrived.Set(); };

			// The rows use semicolon and LF, but the event carries tab separated strings; row B
			// has no time stamp or state, which come out as 0 and dvsUnknown.
			points.UpdateItemsFromDataString("A;1;100;dvsClientWrite\nB;0", ";", "\n", true);

			Assert.True(arrived.WaitOne(5000));
			// Assert.Single checks that both updates came in one event rather than one event per
			// point.
			Assert.Equal(new[] { "A\t1\t100\tdvsClientWrite", "B\t0\t0\tdvsUnknown" }, Assert.Single(batches));
		}

		[Fact]
		public void DataPointIsDeletedForAnyClientAndTheRestCleared() {
			ILiveDataPoints points = ServerData().DataPoints;
			points.AddItemsFromDataString("A\t\r\nB\t\r\nC\t");
			var deleted = new List<string>();
			points.OnDeleteDataPoint += (s, e) => deleted.Add(e.LiveDataPoint == null ? "none" : e.LiveDataPoint.ID);
			ILiveDataPoint[] cleared = null;
			points.OnClearDataPoints += (s, e) => cleared = e.LiveDataPoints;

			// A client's call reaches the server with the client's ID
			Assert.Equal("A", points.DeleteDataPoint("A", "ClientB").ID);
			// The second delete of A finds nothing and returns null, yet OnDeleteDataPoint is
			// still raised with no point, which is the "none" entry.
			Assert.Null(points.DeleteDataPoint("A"));
			// Sorted because only the set of cleared IDs is checked, not the order in which they
			// are returned.
			Assert.Equal(new[] { "B", "C" }, points.ClearDataPoints().Select(DataPoint => DataPoint.ID).OrderBy(ID => ID));

			Assert.Empty(points.Items);
			Assert.Equal(new[] { "A", "none" }, deleted);
			Assert.Equal(2, cleared.Length);
		}

		[Fact]
		public void ValueWriteRequestIsAppliedByTheRuntimeAndBroadcastAsAnUpdate() {
			// A whole project rather than ServerData, so that the configuration, the running state
			// and the runtime extension all take part.
			var project = new VALTABEX.Project.VALTABEXProject();
			project.Configuration.DataPoints.LicenseCreditsGranted = 1;
			project.Configuration.DataPoints.AddDataPoint(new ConfigurationDataPoint { OPCTag = "Hall|Setpoint" });
			project.ProjectState = ProjectStateType.pstRunning;
			// Hands the running project to the runtime extension as after project start, so that
			// it acts on the write requests that follow.
			new VALTABEX.Project.Extensions.LabVIEWRuntime.Extension().HandleValtabexState(project, ValtabexState.AfterProjectStart);
			string[] updated = null;
			// Subscribed only now, so updates raised while the project started are not captured.
			project.Data.DataPoints.OnUpdateDataPoints += (s, e) => updated = e.LiveDataPointStrings;

			WriteRequest(project, "Hall|Setpoint", "22");

			// Polls for up to about five seconds, 50 times 100 ms, for the update that broadcasts
			// the write.
			for (int i = 0; i < 50 && updated == null; i++) Thread.Sleep(100);
			// The update string is tab separated with the point's ID first.
			Assert.Equal("Hall|Setpoint", Assert.Single(updated).Split('\t')[0]);
			ILiveDataPoint point = project.Data.DataPoints.GetDataPoint("Hall|Setpoint");
			Assert.Equal("22", point.ValueString);
			Assert.True(point.Timestamp > 0);
		}

		[Fact]
		public void RangeAlarmIsRaisedOutOfRangeKeptForNoNumberAndGoneBackInRange() {
			var project = new VALTABEX.Project.VALTABEXProject();
			project.Configuration.DataPoints.LicenseCreditsGranted = 1;
			// Alarm handling on with a range of 0 to 80, so 95 lies above it and 20 lies within
			// it.
			project.Configuration.DataPoints.AddDataPoint(new ConfigurationDataPoint { OPCTag = "Kessel|Temperatur", AlarmHandler = true, AlarmRangeMin = 0, AlarmRangeMax = 80 });
			project.ProjectState = ProjectStateType.pstRunning;
			new VALTABEX.Project.Extensions.LabVIEWRuntime.Extension().HandleValtabexState(project, ValtabexState.AfterProjectStart);
			// An alarm counts as raised while any data alarm has its condition set.
			Func<bool> raised = () => project.Events.DataAlarms.ItemArray.Any(alarm => alarm.Condition);

			WriteRequest(project, "Kessel|Temperatur", "95");
			for (int i = 0; i < 50 && !raised(); i++) Thread.Sleep(100);
			Assert.Equal("Kessel|Temperatur", Assert.Single(project.Events.DataAlarms.ItemArray).SourceID);
			// A value that is not a number leaves the alarm as it is; the one-second wait gives
			// the runtime time to act before the condition is checked again.
			WriteRequest(project, "Kessel|Temperatur", "abc");
			Thread.Sleep(1000);
			Assert.True(raised());
			WriteRequest(project, "Kessel|Temperatur", "20");
			for (int i = 0; i < 50 && raised(); i++) Thread.Sleep(100);
			Assert.False(raised());
		}

		static void WriteRequest(VALTABEX.Project.VALTABEXProject Project, string OPCTag, string Value) {
			// Sends a value as a write request: a carrier point holding only the OPC tag and the
			// new value string, with its ID taken from the tag so the collection can match it to
			// the configured point.
			ILiveDataPoint carrier = ObjectFactory.CreateInstance<ILiveDataPoint>();
			carrier.OPCTag = OPCTag;
			carrier.ValueString = Value;
			carrier.AdoptIDfromOPCTag();
			Project.Data.DataPoints.UpdateDataPointRequest(carrier);
		}

		[Fact]
		public void ConfiguredBACnetObjectIsFoundByItsContainerPathAndTakesItsPresentValue() {
			int credits;
			IBACnetLiveDataPoint sensor = LiveSensor(out credits);
			Assert.Equal(0, credits);
			// All three credits are used up, so a plain configured point gets no live point and
			// null comes back.
			Assert.Null(new ConfigurationDataPoint { OPCTag = "Hall|Meter" }.CreateLiveDataPoint(ref credits));
			ILiveDataPoints points = ServerData().DataPoints;
			points.AddDataPoint(sensor);

			ILiveDataPoint presentValue = points.GetDataPoint("Dev1|AI1|PV");
			// The present value tag resolves to the sensor's default item, which is a live BACnet
			// property of type PresentValue.
			Assert.Same(sensor.DefaultItem, presentValue);
			Assert.Equal(BACnetPropertyIdentifier.PresentValue, ((IBACnetLiveProperty)presentValue).BACnetPropertyIdentifier);
			// The default property's value is the object's value; another property's is its own
			Assert.Equal(new ILiveDataPoint[] { sensor }, points.UpdateItemsFromDataString("Dev1|AI1|PV\t7.5"));
			Assert.Equal(new[] { "Dev1|AI1|SF" }, points.UpdateItemsFromDataString("Dev1|AI1|SF\t0").Select(DataPoint => DataPoint.ID));
			// Sensor and present value both read 7.5; the status flags' 0 left the object's value
			// alone.
			Assert.Equal("7.5", sensor.ValueString);
			Assert.Equal("7.5", presentValue.ValueString);

			// Cleared containers take their contained points along
			points.ClearDataPoints();
			Assert.Null(points.GetDataPoint("Dev1|AI1|PV"));
		}

		[Fact]
		public void ClientCacheKeepsContainedPointsAndTakesOverTheirUpdates() {
			int credits;
			IBACnetLiveDataPoint sensor = LiveSensor(out credits);
			// Cast to the concrete LiveDataPoints to reach ServiceProxy and MaintainClientCache;
			// this data object is not set up as a server.
			var points = (LiveDataPoints)ObjectFactory.CreateInstance<IBCONProjectData>().DataPoints;
			points.ServiceProxy = ObjectFactory.CreateInstance<IServiceProxy>();
			points.MaintainClientCache = true;
			// Kept before the sensor enters the cache, to check later that updates change this
			// same object.
			ILiveDataPoint statusFlags = sensor.GetContainedItem("Dev1|AI1|SF");

			// The proxy hands the server's results to the RaiseOn... functions
			points.RaiseOnAddDataPoint(sensor);
			// A separate point with the same ID carries the server's values; the cache copies
			// value, time stamp and state into the contained point rather than replacing it.
			ILiveDataPoint fromServer = ObjectFactory.CreateInstance<ILiveDataPoint>();
			fromServer.OPCTag = "Dev1|AI1|SF";
			fromServer.AdoptIDfromOPCTag();
			fromServer.UpdateItemFromDataString("Dev1|AI1|SF\t1\t100\tdvsOPCValue");
			points.RaiseOnUpdateDataPoint(fromServer);
			Assert.Equal("1 100 dvsOPCValue", statusFlags.ToString("{ValueString} {Timestamp} {ValueState}"));
			fromServer.ValueString = "0";
			// The batched variant takes the same path: the value becomes 0 and the cached object
			// stays the one found by GetDataPoint.
			points.RaiseOnUpdateDataPoints(new[] { fromServer });

			Assert.Equal("0", statusFlags.ValueString);
			Assert.Same(statusFlags, points.GetDataPoint("Dev1|AI1|SF"));
			Assert.Null(points.LastException);
		}

		[Fact]
		public void RemoteServiceRequestIsRaisedOnTheServer() {
			IRemoteServices services = ServerData().RemoteServices;
			IRemoteService requested = null;
			services.OnInvokeMethodRequest += (s, e) => requested = e.RemoteService;
			var call = new RemoteService { MethodName = "ResetCounter", Parameters = new object[] { "Hall|Meter" } };

			// On the server, InvokeMethodRequest returns the same call object and raises
			// OnInvokeMethodRequest with it.
			Assert.Same(call, services.InvokeMethodRequest(call));
			Assert.Same(call, requested);
		}

		[Fact]
		public void HistoryWithoutAReachableStoreAnswersEmpty() {
			ILiveDataPointsHistory history = ServerData().DataPoints.History;
			Assert.False(history.UseMSSQLDataStore("np:db-server", "VALTABEX", "sa", "secret"));
			// The failed connection returns false and keeps its exception; the store state reads 0
			// afterwards.
			Assert.NotNull(history.LastException);
			Assert.Equal(0, history.GetMSSQLDataStoreState());
			IMethodMetadata metadata = new MethodMetadata();

			// Queries still answer with empty results and a method result of 0 rather than
			// throwing.
			Assert.Empty(history.GetDataPoints("{Meta.TableName}\tDataValuesNumeric", ref metadata));
			Assert.Equal(0, metadata.MethodResult);
			Assert.Empty(history.GetHistoryDataPerInterval("2024-05-01T00:00:00Z", "2024-05-02T00:00:00Z", 0, 3600, new[] { "Hall|Temp" }));
		}

		[Fact]
		public void DataKeepsItsCollectionsButNotItsLiveValuesThroughSerialization() {
			IBCONProjectData data = ServerData();
			data.DataPoints.AddItemsFromDataString("Hall|Temp\t");

			var stream = new MemoryStream();
			new BinaryFormatter().Serialize(stream, data);
			stream.Position = 0;
			var copy = (IBCONProjectData)new BinaryFormatter().Deserialize(stream);

			// The collection keeps its ID and has a History again, while no failure is kept after
			// the round trip.
			Assert.Equal(data.DataPoints.ID, copy.DataPoints.ID);
			Assert.NotNull(copy.DataPoints.History);
			// Live points are created again from the configuration
			Assert.Empty(copy.DataPoints.Items);
			Assert.Null(copy.DataPoints.GetDataPoint("Hall|Temp"));
			Assert.Null(copy.DataPoints.LastException);
		}
	}
}
