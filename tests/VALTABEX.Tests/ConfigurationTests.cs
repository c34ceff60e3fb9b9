/*
 * Tests the configuration collections of the project model. The generic helpers Lifecycle and
 * ClearIsReported take a collection's own methods as delegates, so one scenario covers every
 * collection type. "A" and "B" act as two client IDs that compete for an item's edit lock. The
 * remaining facts cover lookups, aggregate evaluation, license credits, server state, login
 * checks, access mappings and a binary serialization round trip. Each test builds fresh
 * collections, so no state is shared between tests.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Access;
using VALTABEX.Interface.Project.Configuration.Alarm;
using VALTABEX.Interface.Project.Configuration.Data;
using VALTABEX.Interface.Project.Configuration.Data.BACnet;
using VALTABEX.Interface.Project.Configuration.Data.Complex;
using VALTABEX.Interface.Project.Configuration.Message;
using VALTABEX.Interface.Project.Configuration.Timer;
using VALTABEX.Interface.Project.Configuration.User;
using VALTABEX.Interface.Project.Configuration.Web;
using VALTABEX.Interface.Static;
using VALTABEX.Project.Configuration.Access;
using VALTABEX.Project.Configuration.Alarm;
using VALTABEX.Project.Configuration.Data;
using VALTABEX.Project.Configuration.Data.BACnet;
using VALTABEX.Project.Configuration.Data.Complex;
using VALTABEX.Project.Configuration.Message;
using VALTABEX.Project.Configuration.Timer;
using VALTABEX.Project.Configuration.User;
using VALTABEX.Project.Configuration.Web;
using Xunit;

namespace VALTABEX.Tests {
	public class ConfigurationTests {

		/// <summary>
		/// Client A adds an item, locks it, updates and releases it, locks it again and deletes it;
		/// client B is refused while A holds the lock.
		/// </summary>
		static void Lifecycle<T>(IConfigurationCollection<T> Collection, T Item, Func<T, string, T> Add, Func<string, string, T> Edit,
			Func<T, string, T> Update, Func<string, string, T> Release, Func<string, string, T> Delete) where T : class, IConfigurationBase {
			// The handler is attached before Add, so every change event in the scenario is
			// counted. The final count of 3 means only three of the six successful calls raise
			// OnCollectionChange, and refused calls raise none.
			int changes = 0;
			Collection.OnCollectionChange += (sender, e) => changes++;
			Assert.Same(Item, Add(Item, "A"));
			Assert.NotNull(Edit(Item.ID, "A"));
			// While A holds the lock from Edit, the same request from B is expected to be refused
			// with null.
			Assert.Null(Edit(Item.ID, "B"));
			Assert.Null(Update(Item, "B"));
			// The name is changed before A's update, so the update carries a real change.
			Item.Name = "changed";
			Assert.Same(Item, Update(Item, "A"));
			// Only the lock holder may release. B gets null here, and A's release on the next line
			// succeeds.
			Assert.Null(Release(Item.ID, "B"));
			Assert.NotNull(Release(Item.ID, "A"));
			// A takes the lock again, so that the delete below is tried while A holds it.
			Assert.NotNull(Edit(Item.ID, "A"));
			Assert.Null(Delete(Item.ID, "B"));
			Assert.Same(Item, Delete(Item.ID, "A"));
			// After the successful delete, nothing of the single added item may remain.
			Assert.Empty(Collection.Items);
			Assert.Equal(3, changes);
		}

		[Fact]
		public void CollectionsLockUpdateReleaseAndDelete() {
			// Method groups bind directly to the helper's delegates. The records and data points
			// get a descriptor or OPCTag, and the alarm device is a MailReceiver acting as the
			// IAlarmDevice.
			var operators = new Operators();
			Lifecycle<IOperator>(operators, new Operator(), operators.AddOperator, operators.EditOperator, operators.UpdateOperator, operators.ReleaseOperator, operators.DeleteOperator);
			var profiles = new AccessProfiles();
			Lifecycle<IAccessProfile>(profiles, new AccessProfile(), profiles.AddProfile, profiles.EditProfile, profiles.UpdateProfile, profiles.ReleaseProfile, profiles.DeleteProfile);
			var timers = new TimerPrograms();
			Lifecycle<ITimerProgram>(timers, new TimerProgram(), timers.AddProgram, timers.EditProgram, timers.UpdateProgram, timers.ReleaseProgram, timers.DeleteProgram);
			var records = new ConfigurationUserRecords();
			Lifecycle<IConfigurationUserRecord>(records, new ConfigurationUserRecord { RecordDescriptor = new[] { "Wartung", "Kessel" } }, records.AddRecord, records.EditRecord, records.UpdateRecord, records.ReleaseRecord, records.DeleteRecord);
			var points = new ConfigurationDataPoints();
			Lifecycle<IConfigurationDataPoint>(points, new ConfigurationDataPoint { OPCTag = "Heizung.Vorlauf" }, points.AddDataPoint, points.EditDataPoint, points.UpdateDataPoint, points.ReleaseDataPoint, points.DeleteDataPoint);
			var programs = new AlarmPrograms();
			Lifecycle<IAlarmProgram>(programs, new AlarmProgram(), programs.AddProgram, programs.EditProgram, programs.UpdateProgram, programs.ReleaseProgram, programs.DeleteProgram);
			var devices = new AlarmDevices();
			Lifecycle<IAlarmDevice>(devices, new MailReceiver { ReceiverAddress = "hausmeister@example.org" }, devices.AddDevice, devices.EditDevice, devices.UpdateDevice, devices.ReleaseDevice, devices.DeleteDevice);
		}

		/// <summary>
		/// Client A adds an item and clears the collection; the clear is reported as a change, so the
		/// project saves it.
		/// </summary>
		static void ClearIsReported<T>(IConfigurationCollection<T> Collection, T Item, Func<T, string, T> Add, Func<string, T[]> Clear) where T : class, IConfigurationBase {
			Assert.Same(Item, Add(Item, "A"));
			// The handler is attached only after Add, so the expected single change comes from the
			// clear alone.
			int changes = 0;
			Collection.OnCollectionChange += (sender, e) => changes++;
			// Clear returns the removed items, and with one item added it must return exactly one.
			Assert.Single(Clear("A"));
			Assert.Empty(Collection.Items);
			Assert.Equal(1, changes);
		}

		[Fact]
		public void ClearedCollectionsReportTheChange() {
			var operators = new Operators();
			ClearIsReported<IOperator>(operators, new Operator(), operators.AddOperator, operators.ClearOperators);
			var profiles = new AccessProfiles();
			ClearIsReported<IAccessProfile>(profiles, new AccessProfile(), profiles.AddProfile, profiles.ClearProfiles);
			var timerProfiles = new TimerProfiles();
			ClearIsReported<ITimerProfile>(timerProfiles, new TimerProfile(), timerProfiles.AddProfile, timerProfiles.ClearProfiles);
			var timers = new TimerPrograms();
			ClearIsReported<ITimerProgram>(timers, new TimerProgram(), timers.AddProgram, timers.ClearPrograms);
			var programs = new AlarmPrograms();
			ClearIsReported<IAlarmProgram>(programs, new AlarmProgram(), programs.AddProgram, programs.ClearPrograms);
			var devices = new AlarmDevices();
			ClearIsReported<IAlarmDevice>(devices, new MailReceiver { ReceiverAddress = "hausmeister@example.org" }, devices.AddDevice, devices.ClearDevices);
			var servers = new AlarmServers();
			ClearIsReported<IAlarmServer>(servers, new AlarmServer(), servers.AddServer, servers.ClearServers);
			var sites = new WebSites();
			ClearIsReported<IWebSite>(sites, new WebSite(), sites.AddSite, sites.ClearSites);
			var records = new ConfigurationUserRecords();
			ClearIsReported<IConfigurationUserRecord>(records, new ConfigurationUserRecord { RecordDescriptor = new[] { "Wartung" } }, records.AddRecord, records.ClearRecords);
		}

		[Fact]
		public void SiteInitialisedUnderANewIDIsKeptUnderIt() {
			var sites = new WebSites();
			// The first argument becomes the site's ID. A second call with the same ID must return
			// the same instance rather than add another.
			IWebSite site = sites.InitializeSite("Nebenstelle", null, "", 0, "", 0, 5);
			Assert.Equal("Nebenstelle", site.ID);
			Assert.Same(site, sites.InitializeSite("Nebenstelle", null, "", 0, "", 0, 5));
			Assert.Single(sites.ItemArray);
		}

		[Fact]
		public void RecordsAreFoundByWholeDescriptorElements() {
			// A second record has a single descriptor element that only begins with the searched
			// element "Wartung". Because each search expects a single result, that record must not
			// match, so only whole elements count.
			var records = new ConfigurationUserRecords();
			var boiler = records.AddRecord(new ConfigurationUserRecord { RecordDescriptor = new[] { "Wartung", "Kessel" } }, "A");
			records.AddRecord(new ConfigurationUserRecord { RecordDescriptor = new[] { "Wartungsplan" } }, "A");
			Assert.Same(boiler, Assert.Single(records.GetRecords(new[] { "Wartung" })));
			Assert.Same(boiler, Assert.Single(records.GetRecords(new[] { "Wartung", "Kessel" })));
		}

		[Fact]
		public void DataPointsAreFoundByOPCTagAndLegacyIndex() {
			var points = new ConfigurationDataPoints();
			var flow = new ConfigurationDataPoint { OPCTag = "Heizung.Vorlauf", LegacyIndex = 3 };
			var pump = new ConfigurationDataPoint { OPCTag = "Heizung.Pumpe", LegacyIndex = 12 };
			points.AddDataPoints(new IConfigurationDataPoint[] { flow, pump });
			Assert.Same(pump, points.FindByOPCTag("Heizung.Pumpe"));
			Assert.Same(flow, points.FindByLegacyIndex(3));
			Assert.Null(points.FindByOPCTag("Lueftung"));
			// This runs before MaxLegacyIndex is read, which is then expected to hold 12, the
			// larger of the indexes 3 and 12.
			points.MaintainMaxLegacyIndex();
			Assert.Equal(12, points.MaxLegacyIndex);
			// With argument 1, both added points are expected back.
			Assert.Equal(2, points.GetDataPoints(1).Length);
		}

		[Fact]
		public void BACnetDataPointCountsItsPropertiesAndNeedsTheirCredits() {
			// The second property is inactive and the first is switched on below. The expected
			// counts are 3 with false and 2 with true.
			var point = new BACnetDataPoint { OPCTag = "BACnet.AI1", BACnetProperties = new IBACnetProperty[] { new BACnetProperty(BACnetPropertyIdentifier.PresentValue), new BACnetProperty(BACnetPropertyIdentifier.PresentValue) { Active = false } } };
			point.BACnetProperties[0].Active = true;
			Assert.Equal(3, point.CountLicenseCreditsUsed(false));
			Assert.Equal(2, point.CountLicenseCreditsUsed(true));
			var points = new ConfigurationDataPoints();
			points.AddDataPoint(point);
			// A newly created collection grants no credits. With remaining at 0, no live point is
			// expected and remaining stays 0.
			Assert.Equal(0, points.LicenseCreditsGranted);
			int remaining = 0;
			Assert.Null(point.CreateLiveDataPoint(ref remaining));
			Assert.Equal(0, remaining);
		}

		[Fact]
		public void AggregatePointEvaluatesItsRulesOverValues() {
			// Worked example for the values "3,5" and "4": the first rule gives 2 × 3.5 + 1 = 8,
			// the second gives 4 × 0.5 = 2 and is subtracted, so the result is 6. This also shows
			// that "3,5" is read as 3.5.
			var sum = new AggregateDataPoint { Rules = new IAggregationRule[] {
				new AggregationRule { RuleCombination = AggregationOperation.Add, Factor = 2, OffsetOperation = OffsetOperation.Add, Offset = 1 },
				new AggregationRule { RuleCombination = AggregationOperation.Subtract, Factor = 1, OffsetOperation = OffsetOperation.Multiply, Offset = 0.5 } } };
			Assert.Equal(AggregationResultType.Numeric, sum.ResultType);
			Assert.Equal(2 * 3.5 + 1 - 4 * 0.5, sum.Evaluate(new[] { "3,5", "4" }));
			// Adding an Equal rule is expected to turn the result type to Boolean. Equal values
			// then give 1 and unequal values give 0.
			var check = new AggregateDataPoint { Rules = new IAggregationRule[] {
				new AggregationRule { Factor = 1 },
				new AggregationRule { RuleCombination = AggregationOperation.Equal, Factor = 1 } } };
			Assert.Equal(AggregationResultType.Boolean, check.ResultType);
			Assert.Equal(1, check.Evaluate(new[] { "5", "5" }));
			Assert.Equal(0, check.Evaluate(new[] { "5", "6" }));
			// A rule evaluated with no value is expected to give NaN.
			Assert.True(double.IsNaN(new AggregationRule { Factor = 1 }.Evaluate()));
		}

		[Fact]
		public void AlarmServersInitializeAndStartAServer() {
			var servers = new AlarmServers();
			// With an empty ID, the second call with empty host and port 0 must return the same
			// server. It updates MaximumClientCount to 7.
			IAlarmServer server = servers.InitializeServer("", null, "localhost", 8090, "", 0, 5);
			Assert.Equal(8090, server.LANPort);
			Assert.Same(server, servers.InitializeServer("", null, "", 0, "", 0, 7));
			Assert.Equal(7, server.MaximumClientCount);
			Assert.Same(server, servers.SetServerState(server.ID, ServerStateType.Started, "test"));
			Assert.Equal(ServerStateType.Started, server.ServerState);
			// A state change that carries the extra argument "other client" is expected to be
			// refused. The call without it on the next line succeeds.
			Assert.Null(servers.SetServerState(server.ID, ServerStateType.Stopped, "test", "other client"));
			servers.SetServerState(server.ID, ServerStateType.Stopped, "test");
			Assert.Equal(ServerStateType.Stopped, server.ServerState);
		}

		[Fact]
		public void OperatorsValidateLoginByPassword() {
			var operators = new Operators();
			var admin = new Operator { Login = "Admin", Password = "geheim" };
			operators.AddOperator(admin);
			// The login is matched regardless of case. With the third argument set to true, the
			// same credentials are expected to be refused.
			Assert.Same(admin, operators.ValidateLogin("admin", "geheim", false));
			Assert.Null(operators.ValidateLogin("admin", "geheim", true));
			// A wrong password gives null and raises the operator's FailedPasswordValidations
			// counter to 1.
			Assert.Null(operators.ValidateLogin("Admin", "falsch"));
			Assert.Equal(1, admin.FailedPasswordValidations);
		}

		[Fact]
		public void AccessFollowsTheOperatorsMappingsWhileOperatorsAreActive() {
			var operators = new Operators();
			var reader = new Operator { Login = "reader", AccessMappings = new IAccessMapping[] { new AccessMapping { ObjectType = typeof(TimerPrograms), AccessPermission = AccessPermissionType.Read } } };
			operators.AddOperator(reader);
			var timers = new TimerPrograms { AccessManager = operators };
			// Inactive operators leave every access open
			Assert.NotNull(timers.AddProgram(new TimerProgram(), "anyone"));
			// Once operators are active, each request is checked against the caller's mappings.
			// The reader's Read mapping allows the listing, which returns the one program added
			// earlier. Adding is refused, and an unknown ID gets null.
			operators.Active = true;
			Assert.Single(timers.GetPrograms(reader.ID));
			Assert.Null(timers.AddProgram(new TimerProgram(), reader.ID));
			Assert.Null(timers.GetPrograms("anyone"));
		}

		[Fact]
		public void ConfigurationRootKeepsItsCollectionsThroughSerialization() {
			var root = ObjectFactory.CreateInstance<IBCONProjectConfiguration>();
			var admin = new Operator { Login = "admin", Password = "geheim" };
			root.AccessManager.AddOperator(admin);
			root.TimerPrograms.AddProgram(new TimerProgram { Name = "Nacht" });
			root.MessageProfiles.AddProfile(new MessageProfile { Channels = new IMessageChannel[] { new MessageChannel { ChannelType = MessageChannelType.mctEmail, Address = "hausmeister@example.org" } } });
			// The root is serialized with BinaryFormatter into memory and read back from position
			// 0. The copy must still validate the operator's password, and its collections must
			// keep their items and nested channels.
			var stream = new MemoryStream();
			new BinaryFormatter().Serialize(stream, root);
			stream.Position = 0;
			var copy = (IBCONProjectConfiguration)new BinaryFormatter().Deserialize(stream);
			Assert.True(copy.AccessManager.GetOperator(admin.ID).ValidatePassword("geheim"));
			Assert.Equal("Nacht", Assert.Single(copy.TimerPrograms.ItemArray).Name);
			Assert.Equal("hausmeister@example.org", Assert.Single(copy.MessageProfiles.ItemArray).Channels[0].Address);
		}
	}
}
