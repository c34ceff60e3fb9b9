/*
 * Drives the client Controller against the BACnetConnect controller that the fixture shares. Each
 * test gets a client started in the constructor and stopped in Dispose; it reads a schedule or a
 * property, changes it, and checks the new value after a wait. The collection attributes make
 * xUnit give every class of the collection one fixture instance and run those classes one after
 * the other. The last test builds a client on a port that nothing listens on; its Start must fail
 * and its calls must throw.
 */
using System;
using System.Linq;
using System.Threading;
using JsonNetWrapper;
using VALTABEX.Project.Extensions.BACnetConnectClient;
using Xunit;

namespace VALTABEX.Tests {

	/// <summary>
	/// A process runs one BACnetConnect controller only: the classes that talk to it share it.
	/// </summary>
	[CollectionDefinition("BACnetConnect")]
	public class BACnetConnectCollection : ICollectionFixture<BACnetConnectFixture> {
	}

	/// <summary>
	/// The client of BACnetConnect against the shared controller on loopback.
	/// </summary>
	[Collection("BACnetConnect")]
	public class BACnetConnectClientTests : IDisposable {
		/// <summary>
		/// Tags are paths separated by '|': device, then object, then property, as in Schedule +
		/// "|weekly-schedule".
		/// </summary>
		const string Device = BACnetConnectFixture.Device, Schedule = Device + "|Setpoint schedule";
		readonly Controller _Client;

		public BACnetConnectClientTests(BACnetConnectFixture Fixture) {
			_Client = client(Fixture.B2ValtabexPort, Fixture.HttpPort);
			// Start must succeed here; the last test shows it returns false when no server
			// answers.
			Assert.True(_Client.Start());
		}

		static Controller client(int B2ValtabexPort, int HttpPort) {
			// No project is passed; the two ports tie the client to the fixture's controller.
			return new Controller(null, new ExtensionSettings { ServerLocation = "127.0.0.1", B2ValtabexPort = B2ValtabexPort, HttpPort = HttpPort, VirtualPath = "bacnet2b-con", WriteQueueInterval = 200 });
		}

		public void Dispose() {
			_Client.Stop();
		}

		/// <summary>
		/// A value read less than the server's read durability ago is not read again.
		/// </summary>
		static void waitForReadDurability() {
			// After 600 ms, the read back gets the written value and not the result of the earlier
			// read.
			Thread.Sleep(600);
		}

		[Fact]
		public void WeeklyScheduleChangeIsWrittenAndReadBack() {
			var weekly = _Client.ReadWeeklySchedules(new[] { Schedule + "|weekly-schedule" }).Single();
			var first = weekly.DailySchedules[0].TimeValues[0];
			// Adding 0.5 gives a value different from the current one, whatever that is.
			double changed = Convert.ToDouble(first.Value) + 0.5;
			first.Value = changed;
			// The same data under the tag of the calendar object: its write is expected to fail
			// while the real schedule's write succeeds.
			var notSchedule = new BACnetWeeklySchedule { Name = weekly.Name, Address = weekly.Address, Tag = Device + "|Holidays|weekly-schedule", DailySchedules = weekly.DailySchedules };
			Assert.Equal(new[] { true, false }, _Client.WriteWeeklySchedules(new[] { weekly, notSchedule }));
			waitForReadDurability();
			Assert.Equal(changed, Convert.ToDouble(_Client.ReadWeeklySchedules(new[] { Schedule + "|weekly-schedule" }).Single().DailySchedules[0].TimeValues[0].Value));
		}

		[Fact]
		public void ExceptionScheduleChangeIsWrittenAndReadBack() {
			var exceptions = _Client.ReadExceptionSchedules(new[] { Schedule + "|exception-schedule" }).Single();
			var holidays = exceptions.SpecialEvents[0];
			// The first special event refers to a calendar; the read back checks that the
			// reference is kept after the write.
			Assert.Equal(BACnetSpecialEventPeriodType.BACnetSpecialEventPeriodTypeCalendarReference, holidays.PeriodType);
			double changed = Convert.ToDouble(holidays.TimeValues[0].Value) + 0.5;
			holidays.TimeValues[0].Value = changed;
			Assert.Equal(new[] { true }, _Client.WriteExceptionSchedules(new[] { exceptions }));
			waitForReadDurability();
			var read = _Client.ReadExceptionSchedules(new[] { Schedule + "|exception-schedule" }).Single().SpecialEvents[0];
			Assert.Equal(Device + "|Holidays", read.CalendarReferenceObjectTag);
			Assert.Equal(changed, Convert.ToDouble(read.TimeValues[0].Value));
		}

		[Fact]
		public void QueuedWriteReachesTheDevice() {
			string setpoint = Device + "|Supply air setpoint";
			// Reads the property anew on each call, so the polling below sees the current
			// relinquish-default.
			Func<string> relinquishDefault = () => _Client.ReadPropertyValuesFiltered(new[] { setpoint }, new[] { BACnetPropertyIdentifier.Property_relinquishDefault })[0].PropertyValues[0].Value;
			// The value must differ from 17.5 at the start, or the wait below would prove nothing.
			Assert.NotEqual("17.5", relinquishDefault());
			// A queued write reaches the device later, so the value is polled with WaitFor and
			// then checked.
			Assert.True(_Client.QueueWriteValues(new[] { setpoint + "|relinquish-default" }, new object[] { 17.5 }));
			BACnetConnectFixture.WaitFor(() => relinquishDefault() == "17.5");
			Assert.Equal("17.5", relinquishDefault());
		}

		[Fact]
		public void ClientWithoutServerRefusesCalls() {
			// The same free port serves as both ports, so neither connection finds a server.
			int closedPort = Ports.Free();
			var unreachable = client(closedPort, closedPort);
			Assert.False(unreachable.Start());
			Assert.Throws<ApplicationException>(() => unreachable.ReadWeeklySchedules(new[] { Schedule + "|weekly-schedule" }));
			unreachable.Stop();
		}
	}
}
