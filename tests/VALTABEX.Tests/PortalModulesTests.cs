/*
 * Runs the portal modules that need no database behind a real HTTP listener. The constructor
 * builds a running project with two operators and their page rights, three meters with locations
 * and media, and one aggregate point. It then creates the controllers of the core, alarm,
 * measurement point, visualization and app center modules and starts a SimpleWebServer with the
 * ApiHandler on a free port. Call posts an Ext.Direct request with a session ID and returns the
 * first result, and Login performs the token handshake. The Portal collection keeps these tests
 * from running alongside other portal tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ExtDirectStack;
using Newtonsoft.Json.Linq;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration.Data;
using VALTABEX.Interface.Project.Configuration.Data.Complex;
using VALTABEX.Interface.Project.Events;
using VALTABEX.Interface.Project.Extensions;
using VALTABEX.Project;
using VALTABEX.Project.Configuration.Data;
using VALTABEX.Project.Configuration.Data.Complex;
using VALTABEX.Project.Configuration.Data.Settings;
using VALTABEX.Project.DataHandling;
using VALTABEX.Repository;
using Xunit;
using Operator = VALTABEX.Project.Configuration.Access.Operator;
using CoreController = VALTABEX.Project.Extensions.Portal._00_Core.Controller;

namespace VALTABEX.Tests {

	/// <summary>
	/// The portal modules without a database as their controllers join them to a running project:
	/// alarms, measurement points, user content, visualization pages and the app center, called
	/// through the Ext.Direct handler on a listener of a free port. Their exported methods and the
	/// sessions are static, as are the core's, so these tests share a collection with the other
	/// portal tests.
	/// </summary>
	[Collection("Portal")]
	public class PortalModulesTests : IDisposable {
		/// <summary>
		/// The measurement point module keeps its points in this file of the working folder.
		/// </summary>
		const string MeasurementPointFile = ".\\VALTABEX.Project.Extensions.Portal._21_MeasurmentPointConfiguration.json";
		/// <summary>
		/// An empty FilterLink. It lets every item through, and with no alarm ID, EditAlarm applies
		/// to all alarms.
		/// </summary>
		static readonly JObject NoFilter = new JObject { ["$model"] = "FilterLink", ["LinkedChilds"] = new JArray() };

		/// <summary>
		/// A new project folder for each test. SavePage writes its pages under files/pages inside
		/// it.
		/// </summary>
		readonly string _Folder = Path.Combine(Path.GetTempPath(), "valtabex-modules-" + Guid.NewGuid());
		readonly VALTABEXProject _Project;
		/// <summary>
		/// The operators are kept so tests can log in with them and use their generated IDs as keys
		/// in the module settings files.
		/// </summary>
		readonly Operator _Admin = new Operator { Login = "admin", Password = "geheim" };
		readonly Operator _Guest = new Operator { Login = "gast", Password = "gast" };
		readonly SimpleWebServer _Server;
		readonly string _Api;

		public PortalModulesTests() {
			// The file lies in the working folder, not in _Folder, so a leftover from an earlier
			// run is removed before each test and again in Dispose.
			File.Delete(MeasurementPointFile);
			Directory.CreateDirectory(Path.Combine(_Folder, "files", "pages"));
			_Project = new VALTABEXProject { Name = "Heizzentrale" };
			var configuration = _Project.Configuration;
			// Halle.vi with all rights and Keller.vi to view for the admin, only Keller.vi for the guest
			_Admin.Storage["UserProfile"] = "{\"VisuPagesActive\":true,\"VIRightsTitle\":[[\"Halle.vi\",\"0\",\"Halle\"],[\"Keller.vi\",\"1\",\"Keller\"]]}";
			// The guest's profile lists only Keller.vi, so Halle.vfs is refused to the guest.
			_Guest.Storage["UserProfile"] = "{\"VisuPagesActive\":true,\"VIRightsTitle\":[[\"Keller.vi\",\"1\",\"Keller\"]]}";
			configuration.AccessManager.AddOperator(_Admin);
			configuration.AccessManager.AddOperator(_Guest);
			// Each meter gives its tag, location and medium. GetLocationList and GetMediumsList
			// collect these.
			foreach (string[] meter in new[] { new[] { "Zaehler.Strom", "Keller", "Strom" }, new[] { "Zaehler.Waerme", "Halle", "Waerme" }, new[] { "Zaehler.Wasser", "Keller", "Wasser" } })
				configuration.DataPoints.AddDataPoint(new ConfigurationDataPoint { OPCTag = meter[0], LegacyIndex = configuration.DataPoints.Items.Count + 1, Description = meter[0], MeasurementSetting = new MeasurementSetting { Location = meter[1], Medium = meter[2] } });
			// The aggregate adds Zaehler.Strom times 2 and subtracts Zaehler.Waerme times 1.
			// GetAggregateDataPointRules returns the rules in this order.
			var sum = new AggregateDataPoint { OPCTag = "Summe.Strom", LegacyIndex = 4, Rules = new IAggregationRule[] {
				new AggregationRule { DataPointID = "Zaehler.Strom", Factor = 2 },
				new AggregationRule { DataPointID = "Zaehler.Waerme", RuleCombination = AggregationOperation.Subtract, Factor = 1 } } };
			// The aggregate's ID becomes its tag, so "Summe.Strom" finds it.
			sum.AdoptIDfromOPCTag();
			configuration.DataPoints.AddDataPoint(sum);
			_Project.ProjectState = ProjectStateType.pstRunning;
			_Project.HostingCollection = new VALTABEXProjects(_Folder);
			_Project.Extensions.ConfigurationFolder = new DataFolder<IExtensionBase> { FolderLocation = _Folder };
			// the server's setup creates the alarm history, which the alarm collection writes to
			Assert.NotNull(_Project.Events.DataAlarms.History);

			// Each controller joins its module to the project and exports its methods. None is
			// kept in a variable.
			new CoreController(_Project);
			new VALTABEX.Project.Extensions.Portal._20_Aem.Controller(_Project);
			new VALTABEX.Project.Extensions.Portal._21_MeasurmentPointConfiguration.Controller(_Project);
			new VALTABEX.Project.Extensions.Portal._60_Visualization.Controller(_Project);
			new VALTABEX.Project.Extensions.Portal._999_AppCenter.Controller(_Project);
			// The handler answers requests under this path; the same path is used in _Api.
			var handler = new ApiHandler("/portal/api/");
			int port = Ports.Free();
			_Server = new SimpleWebServer(port, handler.ApiEndpoint, handler.HandleApiAccess);
			// Start blocks while listening, so it runs on a pool thread. The loop waits up to five
			// seconds for IsListening before any call is made.
			ThreadPool.QueueUserWorkItem(_Server.Start);
			for (int i = 0; i < 50 && !_Server.IsListening; i++) Thread.Sleep(100);
			_Api = "http://127.0.0.1:" + port + "/portal/api/";
		}

		/// <summary>
		/// Stops the listener so the next test can start its own on a new port.
		/// </summary>
		public void Dispose() {
			_Server.Stop();
			File.Delete(MeasurementPointFile);
		}

		JToken Call(string Session, string Action, string Method, params object[] Data) {
			// A single Ext.Direct RPC with tid 1. The arguments become the data array in the order
			// given.
			var call = new JObject { ["action"] = Action, ["method"] = Method, ["data"] = JArray.FromObject(Data), ["tid"] = 1, ["type"] = "rpc" };
			var body = new JObject { ["sessionId"] = Session, ["data"] = new JArray(call) };
			// The reply's data array holds one entry per call, and only the first result is
			// returned.
			using (var client = new WebClient { Encoding = Encoding.UTF8 })
				return JObject.Parse(client.UploadString(_Api, body.ToString()))["data"][0]["result"];
		}

		/// <summary>
		/// Logs in as the web client does (see PortalTests) and answers the session ID.
		/// </summary>
		string Login(Operator User, string Password) {
			// The token carries an ID and a key.
			var token = Call("", "Authentication", "GetAuthenticationToken")["data"];
			byte[] key = Encoding.UTF8.GetBytes((string)token["key"]);
			// The password is padded with spaces to the key's length. Only as many bytes as the
			// key holds are used.
			byte[] password = Encoding.UTF8.GetBytes(Password.PadRight(key.Length));
			// Each password byte is XORed with the key byte at the same position and written in
			// decimal, joined by "|". A key byte of 0x41 and a password byte of 0x61 give "32".
			string credentials = string.Join("|", key.Select((b, i) => (password[i] ^ b).ToString()));
			// AuthenticateUser takes the token ID, the login and the encoded credentials, and
			// answers the new session ID.
			return (string)Call("", "Authentication", "AuthenticateUser", (string)token["id"], User.Login, credentials, "")["data"]["SessionID"];
		}

		static JObject Filter(string Property, string Value) {
			// One EqualsTo expression on a single property, wrapped in a FilterLink.
			return new JObject { ["$model"] = "FilterLink", ["LinkedChilds"] = new JArray(new JObject { ["$model"] = "FilterExpression", ["Property"] = Property, ["Operator"] = "EqualsTo", ["Value"] = Value }) };
		}

		/// <summary>
		/// Adds alarms as the alarm engine does, by their data lines: ID, Active, AlertingTime,
		/// Condition, Description, SourceID, Priority, State, TriggerTime, UserID,
		/// ModificationValue, AlarmVI, Group, Instructions.
		/// </summary>
		string[] AddAlarms(params string[][] Alarms) {
			// The generated IDs are returned in the order of the alarms, so tests can address
			// them.
			var ids = Alarms.Select(alarm => Guid.NewGuid().ToString()).ToArray();
			// From each alarm, item 0 is the description, 1 the priority, 2 the state and 3 the
			// group. All other fields are fixed: active, source Kessel, and the same alerting and
			// trigger time.
			var lines = Alarms.Select((alarm, i) => string.Join("\t", ids[i], "True", "2026-01-05T08:00:00Z", "True", alarm[0], "Kessel", alarm[1], alarm[2], "2026-01-05T08:00:00Z", "", "", "", alarm[3], ""));
			// The data string separates fields with tabs and lines with CRLF.
			_Project.Events.DataAlarms.AddItemsFromDataString(string.Join("\r\n", lines), "\t", "\r\n");
			return ids;
		}

		[Fact]
		public void AlarmsAreListedPagedFilteredSortedAndCounted() {
			string session = Login(_Admin, "geheim");
			string[] ids = AddAlarms(new[] { "Kessel 1 heiss", "1", "astNew", "Halle" }, new[] { "Filter voll", "3", "astAcknowledged", "Keller" }, new[] { "Pumpe 2 aus", "2", "astNew", "Keller" });

			// without sorters the new alarms come first
			var page = Call(session, "Alarms", "GetAlarms", 1, 0, 2, NoFilter, new object[0], new object[0], new[] { "Description", "State" });
			// The total counts all three alarms, although a page of two was asked for.
			Assert.Equal(3, (int)page["total"]);
			Assert.Equal(new[] { 1, 1 }, page["result"].Select(alarm => (int)alarm["State"]));
			// Page 2 starts at 2 and holds only the one alarm left, the acknowledged one.
			var rest = Call(session, "Alarms", "GetAlarms", 2, 2, 2, NoFilter, new object[0], new object[0], new[] { "Description" });
			Assert.Equal("Filter voll", (string)Assert.Single(rest["result"])["Description"]);
			// In group Keller, sorted by descending priority: priority 3 comes before priority 2.
			var keller = Call(session, "Alarms", "GetAlarms", 1, 0, 25, Filter("Group", "Keller"), new[] { new { property = "Priority", direction = "DESC" } }, new object[0], new[] { "Description" });
			Assert.Equal(new[] { "Filter voll", "Pumpe 2 aus" }, keller["result"].Select(alarm => (string)alarm["Description"]));

			// The count is grouped by state: two new alarms and one acknowledged.
			var count = Call(session, "Alarms", "GetAlarmCount", NoFilter)["result"];
			Assert.Equal(2, (int)count["astNew"]);
			Assert.Equal(1, (int)count["astAcknowledged"]);
			// the history answers from its store, here none, without waiting for it
			var history = Call(session, "Alarms", "GetAlarmHistory", ids[0], 1, 0, 25, NoFilter, new object[0], new object[0], new[] { "State" });
			// The alarm history has no store here, so it answers at once with success and no
			// entries.
			Assert.True((bool)history["success"]);
			Assert.Equal(0, (int)history["total"]);
		}

		[Fact]
		public void EditAlarmIsAppliedByTheProjectsAlarmHandling() {
			string session = Login(_Admin, "geheim");
			string[] ids = AddAlarms(new[] { "Kessel 1 heiss", "1", "astNew", "Halle" }, new[] { "Pumpe 2 aus", "2", "astNew", "Keller" });
			// The alarm edits take effect only once this extension has handled the project start.
			// They are applied in the background, so the loops below poll up to five seconds.
			new VALTABEX.Project.Extensions.LabVIEWRuntime.Extension().HandleValtabexState(_Project, ValtabexState.AfterProjectStart);
			var alarms = _Project.Events.DataAlarms;

			// State 3 with a comment on the second alarm. The answer's total is the number of
			// alarms edited.
			Assert.Equal(1, (int)Call(session, "Alarms", "EditAlarm", ids[1], 3, "Dichtung <neu>", NoFilter)["total"]);
			for (int i = 0; i < 50 && alarms.GetAlarm(ids[1]).State != AlarmStateType.astAcknowledged; i++) Thread.Sleep(100);
			// Only the edited alarm changes. It records the editing login and the comment as sent,
			// angle brackets included.
			Assert.Equal(new[] { "astNew", "astAcknowledged admin Dichtung <neu>" }, ids.Select(id => alarms.GetAlarm(id)).Select(alarm => alarm.State + (alarm.UserID == "" ? "" : " " + alarm.UserID + " " + alarm.UserComment)));
			// without an alarm and without filters the request is meant for all alarms
			Assert.Equal(2, (int)Call(session, "Alarms", "EditAlarm", "", 4, "", NoFilter)["total"]);
			// State 4 suppresses every alarm once all have been processed.
			for (int i = 0; i < 50 && alarms.ItemArray.Any(alarm => alarm.State != AlarmStateType.astSuppressed); i++) Thread.Sleep(100);
			Assert.All(alarms.ItemArray, alarm => Assert.Equal(AlarmStateType.astSuppressed, alarm.State));
			// an alarm that the filters leave out is not edited
			Assert.Equal(0, (int)Call(session, "Alarms", "EditAlarm", ids[1], 3, "", Filter("Group", "Halle"))["total"]);
		}

		[Fact]
		public void RegisteredSessionGetsAnEventForMatchingAlarmChanges() {
			string session = Login(_Admin, "geheim");
			// The answer is a handler ID, which is needed to unregister.
			string handler = (string)Call(session, "Alarms", "RegisterForAlarmChanges", Filter("Group", "Halle"))["result"];

			// The event request is held open by the server until something matches. It runs on a
			// task and is started a second before the alarms are added.
			var events = Task.Run(() => new WebClient().DownloadString(_Api + "Application/GetEvents?session=" + session));
			Thread.Sleep(1000);
			// The Keller alarm does not match the Halle filter, so only the second addition raises
			// the single event.
			AddAlarms(new[] { "Pumpe 2 aus", "2", "astNew", "Keller" });
			AddAlarms(new[] { "Kessel 1 heiss", "1", "astNew", "Halle" });
			Assert.Equal("Alarms.StateChanged", (string)Assert.Single(JArray.Parse(events.Result))["name"]);

			// Unregistering succeeds once. The second attempt finds no handler.
			Assert.True((bool)Call(session, "Alarms", "UnregisterForAlarmChanges", handler)["success"]);
			Assert.False((bool)Call(session, "Alarms", "UnregisterForAlarmChanges", handler)["success"]);
		}

		[Fact]
		public void MeasurementPointIsCreatedReadBackAndDeleted() {
			string session = Login(_Admin, "geheim");
			// An empty ID creates a new point. A "NaN" border is left empty in the stored formula.
			var point = new JObject { ["ID"] = "", ["Description"] = "Heizung gesamt", ["Unit"] = "kWh", ["AlarmBorderBussinesDay"] = 120.5, ["AlarmBorderWeekend"] = "NaN",
				["AssignedDataPoints"] = new JArray(new JObject { ["DatapointId"] = "Zaehler.Waerme", ["Operator"] = 1, ["Scale"] = 1.0 }) };
			// The new ID is "B-CON|COMPLEX|" followed by the description.
			string id = (string)Call(session, "MeasurementPoints", "ModifyMeasurementPoint", point)["result"];
			Assert.Equal("B-CON|COMPLEX|Heizung gesamt", id);
			IConfigurationDataPoint created = _Project.Configuration.DataPoints.GetDataPoint(id);
			Assert.Equal(DataPointObjectType.COMPLEX, created.ObjectType);
			// The formula keeps the unit in field 4 and the business-day border in field 6 of its
			// "|"-separated fields. The weekend border goes in field 7, empty here because it is
			// NaN.
			Assert.Equal("|||kWh||120.5|", created.Formula);

			// Reads back the stored configuration, with the data point and its assigned points.
			var stored = Call(session, "MeasurementPoints", "GetMeasurmentPointConfig", id)["result"];
			Assert.Equal("Heizung gesamt", (string)stored["Datapoint"]["Description"]);
			Assert.Equal("Zaehler.Waerme", (string)Assert.Single(stored["AssignedDataPoints"])["DatapointId"]);

			// After deleting, the read and a second delete both fail.
			Assert.True((bool)Call(session, "MeasurementPoints", "DeleteMeasurementPoint", id)["success"]);
			Assert.Null(_Project.Configuration.DataPoints.GetDataPoint(id));
			Assert.False((bool)Call(session, "MeasurementPoints", "GetMeasurmentPointConfig", id)["success"]);
			Assert.False((bool)Call(session, "MeasurementPoints", "DeleteMeasurementPoint", id)["success"]);
		}

		[Fact]
		public void StoredMeasurementPointFollowsItsDataPoint() {
			string session = Login(_Admin, "geheim");
			// A point with no assigned data points and both borders unset.
			var point = new JObject { ["ID"] = "", ["Description"] = "Heizung", ["Unit"] = "kWh", ["AlarmBorderBussinesDay"] = "NaN", ["AlarmBorderWeekend"] = "NaN", ["AssignedDataPoints"] = new JArray() };
			string id = (string)Call(session, "MeasurementPoints", "ModifyMeasurementPoint", point)["result"];
			// a second point of the same name gets a free tag
			Assert.Equal("B-CON|COMPLEX|Heizung_0", (string)Call(session, "MeasurementPoints", "ModifyMeasurementPoint", point)["result"]);

			// Passing the existing ID changes that point instead of creating one.
			point["ID"] = id;
			point["Unit"] = "MWh";
			point["AlarmBorderWeekend"] = 80;
			Call(session, "MeasurementPoints", "ModifyMeasurementPoint", point);
			// The unit moves to MWh and the weekend border 80 fills field 7, while field 6 stays
			// empty because the business-day border is NaN.
			Assert.Equal("|||MWh|||80", (string)Call(session, "MeasurementPoints", "GetMeasurmentPointConfig", id)["result"]["Datapoint"]["Formula"]);

			// a change made elsewhere in the project reaches the stored point too
			IConfigurationDataPoint changed = _Project.Configuration.DataPoints.EditDataPoint(id);
			// The data point is edited through the configuration alone, without the module. The
			// point is checked out, updated and released again.
			changed.Description = "Heizung Halle";
			_Project.Configuration.DataPoints.UpdateDataPoint(changed);
			_Project.Configuration.DataPoints.ReleaseDataPoint(id);
			Assert.Equal("Heizung Halle", (string)Call(session, "MeasurementPoints", "GetMeasurmentPointConfig", id)["result"]["Datapoint"]["Description"]);
		}

		[Fact]
		public void LocationsMediumsAndAggregateRulesAreListed() {
			string session = Login(_Admin, "geheim");
			// Each location appears once. The results are ordered here, so the order the server
			// returns does not matter.
			Assert.Equal(new[] { "Halle", "Keller" }, Call(session, "MeasurementPoints", "GetLocationList")["result"].Select(location => (string)location).OrderBy(location => location));
			Assert.Equal(new[] { "Strom", "Waerme", "Wasser" }, Call(session, "MeasurementPoints", "GetMediumsList")["result"].Select(medium => (string)medium).OrderBy(medium => medium));

			var rules = Call(session, "AggregateDataPoints", "GetAggregateDataPointRules", "Summe.Strom");
			Assert.Equal(new[] { "Zaehler.Strom", "Zaehler.Waerme" }, rules["result"].Select(rule => (string)rule["DataPointID"]));
			// An ordinary meter has no aggregation rules, so the call fails.
			Assert.False((bool)Call(session, "AggregateDataPoints", "GetAggregateDataPointRules", "Zaehler.Strom")["success"]);
		}

		[Fact]
		public void CoreListsTheOperatorsActiveModulesWithTheLinksOfHisUserContent() {
			// the users' settings of a module lie beside its assembly
			string userContentFile = new Uri(typeof(VALTABEX.Project.Extensions.Portal._30_UserContent.Controller).Assembly.EscapedCodeBase).LocalPath + ".json";
			// Each module's settings file is its assembly's local path plus ".json", keyed by
			// operator ID.
			string alarmFile = new Uri(typeof(VALTABEX.Project.Extensions.Portal._20_Aem.Controller).Assembly.EscapedCodeBase).LocalPath + ".json";
			// The admin has user content active with one iframe link. The guest has it active
			// without links.
			File.WriteAllText(userContentFile, new JObject {
				[_Admin.ID] = new JObject { ["active"] = true, ["moduleName"] = "Alt", ["userContent"] = new JArray(new JObject { ["text"] = "Wetter", ["type"] = "iframe", ["url"] = "http://wetter.example/" }) },
				[_Guest.ID] = new JObject { ["active"] = true } }.ToString());
			// The alarm module is switched off for the admin and on for the guest.
			File.WriteAllText(alarmFile, new JObject { [_Admin.ID] = new JObject { ["active"] = false }, [_Guest.ID] = new JObject { ["active"] = true } }.ToString());
			// the project's portal extension docks the modules found beside it
			IBCONExtension portal = _Project.Extensions.GetExtension("70764f5d-146f-40a8-a6da-0da045db041c");
			// Loading the portal extension docks the modules found beside it. The finally block
			// releases it even when an assertion fails.
			Assert.True(portal.LoadInstance(_Project));
			try {
				// Only user content is left for the admin, and it carries the admin's own link.
				var modules = Call(Login(_Admin, "geheim"), "Global", "GetAvailablePortalModules")["result"];
				var userContent = Assert.Single(modules);
				Assert.Equal("VALTABEX.Project.Extensions.Portal.UserContent", (string)userContent["moduleName"]);
				Assert.Equal("de.norretor.userContent.Module", (string)userContent["entryPoint"]);
				Assert.Equal("http://wetter.example/", (string)Assert.Single(userContent["userContent"])["url"]);

				// The guest gets both modules, ordered by name for the comparison.
				var guests = Call(Login(_Guest, "gast"), "Global", "GetAvailablePortalModules")["result"];
				Assert.Equal(new[] { "VALTABEX.Project.Extensions.Portal.Aem", "VALTABEX.Project.Extensions.Portal.UserContent" }, guests.Select(module => (string)module["moduleName"]).OrderBy(name => name));
			}
			finally {
				// The settings files lie beside the assemblies and outlive the temp folder, so
				// they are removed here.
				File.Delete(userContentFile);
				File.Delete(alarmFile);
				// Mono has no OleDb: releasing the connection pool at the end of the stop throws
				try { portal.ReleaseInstance(); } catch (NotImplementedException) { }
			}
		}

		/// <summary>
		/// Saves a visualization page in a container of the project's own form below files/pages.
		/// </summary>
		void SavePage(string Name, string Configuration) {
			// Each page is a container file named after the page, holding its configuration as
			// /config.json.
			var container = VirtualFileSystem.CreateFromContainer(Path.Combine(_Folder, "files", "pages", Name + ".vfs"));
			container.Add(new VirtualFile("/config.json", Encoding.UTF8.GetBytes(Configuration)));
		}

		[Fact]
		public void VisualizationPageIsReadFromItsContainerByTheOperatorsRight() {
			// Halle holds only an operating control. Keller holds a label and an operating
			// control.
			SavePage("Halle", "{\"items\":[{\"xtype\":\"vcfourstateopbutton\",\"operatingDataPoint\":\"Pumpe\"}]}");
			SavePage("Keller", "{\"items\":[{\"xtype\":\"vclabel\",\"dataPoint\":\"Zaehler.Strom\"},{\"xtype\":\"vcfourstateopbutton\",\"operatingDataPoint\":\"Pumpe\"}]}");
			// A copy of Halle in the project folder, outside the pages root. "/../Halle.vfs" would
			// find it if the path were not held inside the root.
			File.Copy(Path.Combine(_Folder, "files", "pages", "Halle.vfs"), Path.Combine(_Folder, "Halle.vfs"));
			string admin = Login(_Admin, "geheim"), guest = Login(_Guest, "gast");

			// The admin has full rights on Halle, so the page comes back unchanged.
			var full = JObject.Parse((string)Call(admin, "Visualization", "GetVisualizationPage", "/pages/Halle.vfs")["result"]);
			Assert.Equal("Pumpe", (string)full["items"][0]["operatingDataPoint"]);
			// to view only: the operating controls are locked and lose their data point
			var view = JObject.Parse((string)Call(guest, "Visualization", "GetVisualizationPage", "/pages/Keller.vfs")["result"]);
			// The label keeps its data point on a page the guest may only view.
			Assert.Equal("Zaehler.Strom", (string)view["items"][0]["dataPoint"]);
			Assert.True((bool)view["items"][1]["accessDenied"]);
			Assert.Equal("", (string)view["items"][1]["operatingDataPoint"]);
			// no right, or outside the pages' root
			Assert.False((bool)Call(guest, "Visualization", "GetVisualizationPage", "/pages/Halle.vfs")["success"]);
			Assert.False((bool)Call(admin, "Visualization", "GetVisualizationPage", "/../Halle.vfs")["success"]);

			// The admin lists both pages; the guest lists only the page granted in the profile.
			Assert.Equal(new[] { "/pages/Halle.vfs", "/pages/Keller.vfs" }, Call(admin, "Visualization", "GetRecursivePagesList", NoFilter, "/")["result"].Select(page => (string)page).OrderBy(page => page));
			Assert.Equal("/pages/Keller.vfs", (string)Assert.Single(Call(guest, "Visualization", "GetRecursivePagesList", NoFilter, "/")["result"]));
			// Browsing the root shows the pages folder. Browsing inside it shows the file by its
			// alias.
			var browsed = Call(guest, "Visualization", "BrowseVisualizationSites", NoFilter, new object[0], "/")["result"];
			Assert.Equal("/pages", (string)Assert.Single(browsed)["path"]);
			Assert.Equal("Keller.vfs", (string)Assert.Single(Call(guest, "Visualization", "BrowseVisualizationSites", NoFilter, new object[0], "/pages")["result"])["alias"]);
		}

		[Fact]
		public void AppIsBuiltAndDownloadedOnceThroughItsTicket() {
			string session = Login(_Admin, "geheim");
			// a PNG of one red pixel
			string icon = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==";
			// The arguments are the portal address, the app's name, a query, the icon as Base64
			// and a flag. The result is a download ticket.
			var built = Call(session, "AppCenter", "GetApp", "http://127.0.0.1:8090/portal/index.html", "Alarme", "lang=de", icon, true);
			Assert.True((bool)built["success"]);

			// The download parameters are a JSON array of the ticket and an empty string, escaped
			// into the query, with the session.
			string address = _Api + "Global/Download?params=" + Uri.EscapeDataString("[\"" + (string)built["result"] + "\",\"\"]") + "&session=" + session;
			byte[] program = new WebClient().DownloadData(address);
			// a PE program: "MZ", and at the offset found at 0x3C the signature "PE\0\0"
			Assert.Equal("MZ", Encoding.ASCII.GetString(program, 0, 2));
			Assert.Equal("PE\0\0", Encoding.ASCII.GetString(program, BitConverter.ToInt32(program, 0x3C), 4));
			// The program is written to disk so its assembly name can be read.
			string saved = Path.Combine(_Folder, "Alarme.exe");
			File.WriteAllBytes(saved, program);
			// The built assembly is named after the app.
			Assert.Equal("Alarme", AssemblyName.GetAssemblyName(saved).Name);
			// A second download with the same ticket no longer returns the program, so the ticket
			// works once.
			Assert.DoesNotContain("MZ", Encoding.ASCII.GetString(new WebClient().DownloadData(address).Take(2).ToArray()));
		}
	}
}
