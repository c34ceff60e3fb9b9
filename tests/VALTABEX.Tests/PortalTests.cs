/*
 * Tests the portal's Ext.Direct API end to end over HTTP. The constructor gives each test its own
 * temporary folder with a files tree, sets up a running project with one operator and three data
 * points, attaches the core controller and starts a SimpleWebServer on a free port with an
 * ApiHandler. Requests go through Post, which wraps one or more calls built by Rpc in a body
 * holding sessionId and data; Call sends one call and returns its answer. Most tests first get a
 * session through Login, which fetches a token and then authenticates, and Dispose stops the
 * server.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ExtDirectStack;
using Newtonsoft.Json.Linq;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Data.Live;
using VALTABEX.Interface.Project.Extensions;
using VALTABEX.Interface.Static.Filters;
using VALTABEX.Project;
using VALTABEX.Project.Configuration.Data;
using VALTABEX.Project.DataHandling;
using VALTABEX.Project.Extensions.Portal._00_Core.ClassExtensions;
using VALTABEX.Repository;
using Xunit;
using Operator = VALTABEX.Project.Configuration.Access.Operator;
using CoreController = VALTABEX.Project.Extensions.Portal._00_Core.Controller;
using PortalController = VALTABEX.Project.Extensions.Portal.Controller;
using PortalExtension = VALTABEX.Project.Extensions.Portal.Extension;

namespace VALTABEX.Tests {

	/// <summary>
	/// The portal's web API as the portal starts it: the core module's logic on a running project
	/// with one operator and three data points, and the Ext.Direct handler on a listener of a free
	/// port below /portal/api/.
	/// </summary>
	public class PortalTests : IDisposable {
		/// <summary>
		/// xUnit builds a new instance for each test, so the fresh GUID keeps the tests' folders
		/// apart.
		/// </summary>
		readonly string _Folder = Path.Combine(Path.GetTempPath(), "valtabex-portal-" + Guid.NewGuid());
		readonly VALTABEXProject _Project;
		readonly SimpleWebServer _Server;
		readonly string _Api;

		public PortalTests() {
			// Creating files/logs also creates files; the browse test expects exactly /logs and
			// /readme.txt in that root.
			Directory.CreateDirectory(Path.Combine(_Folder, "files", "logs"));
			// The download test compares against this exact text.
			File.WriteAllText(Path.Combine(_Folder, "files", "readme.txt"), "Kessel 1: 72 C");
			_Project = new VALTABEXProject { Name = "Heizzentrale" };
			var configuration = _Project.Configuration;
			configuration.AccessManager.AddOperator(new Operator { Login = "admin", Password = "geheim" });
			// The credits granted equal the number of data points added just below.
			configuration.DataPoints.LicenseCreditsGranted = 3;
			// LegacyIndex is read before each add, so the three points get 1, 2 and 3 in order.
			foreach (string tag in new[] { "Heizung.Vorlauf", "Heizung.Ruecklauf", "Heizung.Pumpe" })
				configuration.DataPoints.AddDataPoint(new ConfigurationDataPoint { OPCTag = tag, LegacyIndex = configuration.DataPoints.Items.Count + 1, Description = tag });
			_Project.ProjectState = ProjectStateType.pstRunning;
			_Project.HostingCollection = new VALTABEXProjects(_Folder);
			// The hosting collection and the extensions' configuration folder both use the
			// temporary folder.
			_Project.Extensions.ConfigurationFolder = new DataFolder<IExtensionBase> { FolderLocation = _Folder };

			// Only the constructor's effect on the project is needed; the controller reference is
			// not kept.
			new CoreController(_Project);
			var handler = new ApiHandler("/portal/api/");
			int port = Ports.Free();
			_Server = new SimpleWebServer(port, handler.ApiEndpoint, handler.HandleApiAccess);
			// Start runs on a pool thread; the loop waits at most 50 × 100 ms = 5 s for
			// IsListening and goes on even if the server is still not listening.
			ThreadPool.QueueUserWorkItem(_Server.Start);
			for (int i = 0; i < 50 && !_Server.IsListening; i++) Thread.Sleep(100);
			_Api = "http://127.0.0.1:" + port + "/portal/api/";
		}

		public void Dispose() {
			// Only the constructor's server is stopped here; the portal test releases its own
			// instance.
			_Server.Stop();
		}

		/// <summary>
		/// All calls go in one POST, and the answers come back under data in call order, which the
		/// batch test relies on. UTF-8 on the client keeps non-ASCII text intact.
		/// </summary>
		JObject Post(string Session, params JObject[] Calls) {
			var body = new JObject { ["sessionId"] = Session, ["data"] = new JArray(Calls) };
			using (var client = new WebClient { Encoding = Encoding.UTF8 })
				return JObject.Parse(client.UploadString(_Api, body.ToString()));
		}

		static JObject Rpc(string Action, string Method, params object[] Data) {
			// Every call carries tid 1. JArray.FromObject serializes anonymous objects, arrays and
			// filters as JSON arguments.
			return new JObject { ["action"] = Action, ["method"] = Method, ["data"] = JArray.FromObject(Data), ["tid"] = 1, ["type"] = "rpc" };
		}

		JToken Call(string Session, string Action, string Method, params object[] Data) {
			// Reads only the first answer, so it suits single-call posts only.
			return Post(Session, Rpc(Action, Method, Data))["data"][0];
		}

		/// <summary>
		/// Logs in as the web client does: the password padded to the token key's length, each
		/// byte XOR the key's byte, joined by "|".
		/// </summary>
		JToken Login(string User, string Password) {
			// The token is fetched with an empty session, since none exists yet.
			var token = Call("", "Authentication", "GetAuthenticationToken")["result"]["data"];
			byte[] key = Encoding.UTF8.GetBytes((string)token["key"]);
			byte[] password = Encoding.UTF8.GetBytes(Password.PadRight(key.Length));
			// Select runs over the key, so credentials hold one number per key byte, and password
			// bytes past the key's length are not sent. For example, key byte 65 and password byte
			// 103 ('g') give 103 ^ 65 = 38.
			string credentials = string.Join("|", key.Select((b, i) => (password[i] ^ b).ToString()));
			// The answer holds isAuthenticated and, on success, data.SessionID.
			return Call("", "Authentication", "AuthenticateUser", (string)token["id"], User, credentials, "")["result"];
		}

		string Session() {
			return (string)Login("admin", "geheim")["data"]["SessionID"];
		}

		[Fact]
		public void PortalDocksTheCoreAndServesItsDefaultPageAndTheApi() {
			var portal = new PortalExtension();
			// LoadInstance starts the whole portal, which is separate from the server the
			// constructor started.
			Assert.True(portal.LoadInstance(_Project));
			try {
				var controller = (PortalController)portal.Instance;
				Assert.Contains(controller.DockedExtensions, extension => extension.Name == "VALTABEX.Project.Extensions.Portal._00_Core");
				string site = "http://127.0.0.1:" + controller.Port + controller.VirtualPath;
				string page = null;
				// Each failed download sleeps 100 ms; once i reaches 50 the filter no longer
				// catches, so the WebException fails the test.
				for (int i = 0; page == null; i++) {
					try { page = new WebClient().DownloadString(site); }
					catch (WebException) when (i < 50) { Thread.Sleep(100); }
				}
				Assert.Contains("VALTABEX Portal", page);
				var actions = JObject.Parse(new WebClient().DownloadString(site + "api/Application/GetApi"))["result"][0]["actions"];
				// The length 4 matches the four arguments Login passes to AuthenticateUser.
				Assert.Contains(actions["Authentication"], method => (string)method["name"] == "AuthenticateUser" && (int)method["len"] == 4);
			}
			finally {
				// Mono has no OleDb: releasing the connection pool at the end of the stop throws,
				// after the listeners have stopped.
				try { portal.ReleaseInstance(); } catch (NotImplementedException) { }
			}
		}

		[Fact]
		public void OperatorLogsInAndCallsWithoutAValidSessionAreRefused() {
			Assert.False((bool)Login("admin", "falsch")["isAuthenticated"]);
			string session = Session();
			// An empty session gets the error text instead of a result.
			Assert.Equal("Authentication error", (string)Call("", "Global", "GetProjectID")["error"]);
			Assert.Equal(_Project.ID, (string)Call(session, "Global", "GetProjectID")["result"]);

			// a session is valid only from the address that logged in
			var request = (HttpWebRequest)WebRequest.Create(_Api + "Global/GetProjectID?session=" + session);
			request.ConnectionGroupName = "other address";
			request.ServicePoint.BindIPEndPointDelegate = (point, remote, retry) => new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0);
			using (var reader = new StreamReader(request.GetResponse().GetResponseStream()))
				Assert.Equal("Authentication error", (string)JObject.Parse(reader.ReadToEnd())["error"]);

			Assert.True((bool)Call(session, "Authentication", "TerminateSession")["result"]["success"]);
			// After TerminateSession the same ID is refused like an empty one.
			Assert.Equal("Authentication error", (string)Call(session, "Global", "GetProjectID")["error"]);
		}

		[Fact]
		public void BatchedCallsAnswerEachOneAndUnknownOrRawOnesAreRefused() {
			string session = Session();
			// The second call passes an argument to a method called without one above and gets
			// "method not found". The third asks LoadTextFile for a raw answer, which a batch
			// refuses, while the other calls still get their own answers.
			var answers = Post(session, Rpc("Global", "GetProjectID"), Rpc("Global", "GetProjectID", 1), Rpc("FileSystem", "LoadTextFile", "/readme.txt", true))["data"];
			Assert.Equal(_Project.ID, (string)answers[0]["result"]);
			Assert.Equal("method not found", (string)answers[1]["error"]);
			Assert.Equal("RAW-responses in composite-requests/responses are not allowed", (string)answers[2]["error"]);

			var options = (HttpWebRequest)WebRequest.Create(_Api);
			options.Method = "OPTIONS";
			// The timeout stops a missing OPTIONS answer from hanging the test.
			options.Timeout = 5000;
			using (var response = options.GetResponse())
				Assert.Equal("GET, POST, OPTIONS", response.Headers["ALLOW"]);
		}

		[Fact]
		public void DataPointListIsFilteredSortedAndPaged() {
			string session = Session();
			// The Or link matches Heizung.Pumpe and Heizung.Vorlauf. Sorting descending puts
			// Vorlauf ('V') before Pumpe ('P'), so with the limit 1 the single item on the page is
			// Vorlauf while total still counts both.
			var filter = new FilterLink { LinkType = LinkTypes.Or, LinkedChilds = {
				new FilterExpression { Property = "Description", Operator = Operators.EndsWidth, Value = "Pumpe" },
				new FilterExpression { Property = "Description", Operator = Operators.BeginsWith, Value = "Heizung.V" } } };
			var sorters = new[] { new { property = "Description", direction = "DESC" } };
			var page = Call(session, "DataPoints", "GetConfigDpList", 1, 0, 1, filter, sorters, new[] { "Description" })["result"];
			Assert.Equal(2, (int)page["total"]);
			Assert.Equal("Heizung.Vorlauf", (string)Assert.Single(page["result"])["Description"]);

			// A null filter and empty sorters keep all three points.
			var all = Call(session, "DataPoints", "GetConfigDpList", 1, 0, 25, null, new object[0], new[] { "Description" })["result"];
			Assert.Equal(3, (int)all["total"]);
			// Without a limit the list runs to its last item
			Assert.Equal(3, Call(session, "DataPoints", "GetConfigDpList", 1, 0, -1, null, new object[0], new[] { "Description" })["result"]["result"].Count());
		}

		[Fact]
		public void ListElementIsSelectedByItsIndexAndIsNullPastTheEnd() {
			var items = new[] { new { Items = new System.Collections.Generic.List<int> { 5, 6 } } };
			// "Items[1]" selects 6 from the two-item list; "Items[4]" lies past its end and yields
			// null rather than throwing.
			var selected = VALTABEX.Project.Extensions.Portal.ClassExtensions.ExtensionMethods.SelectPropertiesFromItems(items, new[] { "Items[1]", "Items[4]" }).Single();
			Assert.Equal(new object[] { 6, null }, selected.Values);
		}

		[Fact]
		public void ValuesReducedByMonthKeepTheLastMonth() {
			// Three points on consecutive days of one month, at noon UTC and each valued 5,
			// reduced over that month give one point.
			var points = Enumerable.Range(10, 3).Select(day => {
				var point = VALTABEX.Interface.Static.ObjectFactory.CreateInstance<ILiveDataPoint>();
				point.Timestamp = VALTABEX.Project.Extensions.Connectivity.DAE.Tools.TimeToSecSince1904(new DateTime(2026, 1, day, 12, 0, 0, DateTimeKind.Utc));
				point.ValueString = "5";
				return point;
			}).ToArray();
			Assert.Single(points.ReduceByMonth(new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc), new DateTime(2026, 1, 31, 0, 0, 0, DateTimeKind.Utc)));
		}

		[Fact]
		public void LiveValueIsWrittenIntoTheProjectAndReadBack() {
			string session = Session();
			var write = new { ID = "Heizung.Vorlauf", ValueString = "55.5", ChangedProperties = new[] { "ValueString" } };
			// The array is wrapped in object[] so that params passes it as one argument instead of
			// spreading it.
			Assert.True((bool)Call(session, "LiveDataPoints", "WriteDataPoints", new object[] { new[] { write } })["result"]["success"]);

			ILiveDataPoint point = _Project.Data.DataPoints.GetDataPoint("Heizung.Vorlauf");
			Assert.Equal("55.5", point.ValueString);
			// A written value is marked UserModified.
			Assert.Equal(DataPointValueState.UserModified, point.ValueState);
			// The nested array likewise makes the tag list one argument.
			var read = Call(session, "LiveDataPoints", "GetLiveDataSimple", new[] { new[] { "Heizung.Vorlauf" } })["result"];
			Assert.Equal("55.5", (string)Assert.Single(read["result"])["ValueString"]);
		}

		[Fact]
		public void ChangedDataPointIsPushedToGetEventsAndToThePollHandler() {
			string session = Session();
			var filter = new FilterLink { LinkedChilds = { new FilterExpression { Property = "ID", Operator = Operators.EqualsTo, Value = "Heizung.Pumpe" } } };
			// The returned registration ID names the event that GetEvents delivers later.
			string registration = (string)Call(session, "LiveDataPoints", "RegisterForDataPointChanges", filter)["result"]["result"];
			string poll = (string)Call(session, "LiveDataPoints", "CreateLiveDataCovHandler", new[] { new[] { "Heizung.Pumpe" } })["result"]["result"]["id"];
			// This poll comes before the change, so the poll at the end is expected to return just
			// the changed pump.
			Call(session, "LiveDataPoints", "GetUpdatedDataPointValues", poll);

			// GetEvents runs in a background task while the loop changes the pump.
			var events = Task.Run(() => new WebClient().DownloadString(_Api + "Application/GetEvents?session=" + session));
			// The value is written again each round, up to 40 rounds with 500 ms waits, which is
			// at most about 20 s. An update made before the event request is listening is
			// therefore not missed.
			for (int i = 0; i < 40 && !events.IsCompleted; i++) {
				ILiveDataPoint pump = _Project.Data.DataPoints.GetDataPoint("Heizung.Pumpe");
				pump.ValueString = "1";
				_Project.Data.DataPoints.UpdateDataPoints(new[] { pump });
				events.Wait(500);
			}
			// The event name is UpdateDatapoints_ followed by the registration ID.
			var pushed = JArray.Parse(events.Result).First(e => (string)e["name"] == "UpdateDatapoints_" + registration);
			Assert.Equal("1", (string)Assert.Single(pushed["data"]["data"])["ValueString"]);
			var polled = Call(session, "LiveDataPoints", "GetUpdatedDataPointValues", poll)["result"]["result"];
			Assert.Equal("1", (string)Assert.Single(polled)["ValueString"]);
		}

		[Fact]
		public void ConfigurationDataPointsAreWrittenAddedAndDeletedAndTheChangesSignalled() {
			string session = Session();
			var type = typeof(ConfigurationDataPoint).AssemblyQualifiedName;
			string vorlauf = _Project.Configuration.DataPoints.ItemArray.Single(point => point.OPCTag == "Heizung.Vorlauf").ID;
			// The first change edits an existing point by its ID. The second adds a point whose
			// dotted key sets the nested MeasurementSetting.Location, which GetLocations then
			// lists.
			var changes = new[] {
				new { D = new JObject { ["ID"] = vorlauf, ["Unit"] = "°C" }, DataType = type },
				new { D = new JObject { ["ID"] = "neu", ["OPCTag"] = "Heizung.Kessel", ["MeasurementSetting.Location"] = "Keller" }, DataType = type } };
			Assert.Equal(3, (int)Call(session, "DataPoints", "WriteConfigDataPoints", new object[] { changes })["result"]["total"]);
			Assert.Equal("°C", _Project.Configuration.DataPoints.GetDataPoint(vorlauf).Unit);
			Assert.Equal("Keller", (string)Assert.Single(Call(session, "Location", "GetLocations")["result"]["result"]));
			string[] signalled = SignalledChanges();
			Assert.Equal("Heizung.Kessel", signalled[0]);
			Assert.Contains(vorlauf, signalled[1].Split(';'));

			Assert.Equal(1, (int)Call(session, "DataPoints", "DeleteConfigDataPoints", new[] { new[] { "Heizung.Kessel" } })["result"]["total"]);
			Assert.Null(_Project.Configuration.DataPoints.GetDataPoint("Heizung.Kessel"));
			Assert.Equal("Heizung.Kessel", SignalledChanges()[2]);
			var unique = Call(session, "DataPoints", "GetUniqueDatapointTags", new[] { new[] { "Kessel" } })["result"];
			Assert.True((bool)unique["success"]);
			Assert.Equal("VALTABEX|Complex|Kessel", (string)Assert.Single(unique["result"]));
		}

		/// <summary>
		/// The added, changed and deleted data point IDs of the last change, a line each.
		/// </summary>
		string[] SignalledChanges() {
			var record = _Project.Configuration.UserRecords.GetRecord(new[] { "B-CON_SYSTEM", "ConfigDB", "SysUpdDBAny" });
			// Splitting on CRLF with StringSplitOptions.None keeps empty lines, so the added,
			// changed and deleted lines stay at indexes 0, 1 and 2.
			return ((string)record.DataObject).Split(new[] { "\r\n" }, StringSplitOptions.None);
		}

		[Fact]
		public void FilesAreListedInsideTheRootOnlyAndDownloadedOnceThroughATicket() {
			string session = Session();
			var listed = Call(session, "FileSystem", "BrowseFileSystem", null, new object[0], "/")["result"]["result"];
			Assert.Equal(new[] { "/logs", "/readme.txt" }, listed.Select(entry => (string)entry["key"]));
			// "/.." points above the root and is answered with success false.
			Assert.False((bool)Call(session, "FileSystem", "BrowseFileSystem", null, new object[0], "/..")["result"]["success"]);
			// A text file is handed out raw as it was written
			File.WriteAllText(Path.Combine(_Folder, "files", "grad.txt"), "Kessel 1: 72 °C");
			var raw = new JObject { ["sessionId"] = session, ["data"] = new JArray(Rpc("FileSystem", "LoadTextFile", "/grad.txt", true)) };
			using (var client = new WebClient())
				Assert.Equal("Kessel 1: 72 °C", Encoding.UTF8.GetString(client.UploadData(_Api, Encoding.UTF8.GetBytes(raw.ToString()))));

			// The ticket is made directly on the server's session object for the readme file.
			string ticket = Session2.GetSession(session).CreateFileSystemDownloadTicket(Path.Combine(_Folder, "files", "readme.txt"), false, "text/plain", "readme.txt", true);
			WebResponse response;
			Assert.Equal("Kessel 1: 72 C", Download(session, ticket, out response));
			Assert.EndsWith("/Global/Download/readme.txt", response.ResponseUri.AbsolutePath);
			Assert.Equal("attachment; filename=\"readme.txt\"", response.Headers["Content-Disposition"]);
			// A used ticket fails inside the download, which answers with an error result
			string used = Download(session, ticket, out response);
			Assert.DoesNotContain("Kessel", used);
			Assert.True((bool)JObject.Parse(used)["result"]["error"]);

			// The export covers one day up to today and returns a download ticket.
			string export = (string)Call(session, "DataPoints", "GetHistoryDataAsCsv", new[] { "Heizung.Vorlauf" }, DateTime.Today.AddDays(-1), DateTime.Today)["result"]["result"];
			Download(session, export, out response);
			// The redirect target ends in the generated Export file name.
			Assert.Matches(@"/Global/Download/Export_[0-9_-]+\.csv$", response.ResponseUri.AbsolutePath);
		}

		/// <summary>
		/// Downloads a ticket as the web client does, by the address Global/Download, which
		/// redirects to the address that ends in the file's name.
		/// </summary>
		string Download(string Session, string Ticket, out WebResponse Response) {
			// params is a JSON array of the ticket and an empty string, escaped into the query.
			// GetResponse follows the redirect, so ResponseUri is the final address.
			Response = WebRequest.Create(_Api + "Global/Download?params=" + Uri.EscapeDataString("[\"" + Ticket + "\",\"\"]") + "&session=" + Session).GetResponse();
			using (var reader = new StreamReader(Response.GetResponseStream()))
				return reader.ReadToEnd();
		}

		[Fact]
		public void FilterLinksJoinTheirChildrenAndTravelAsJson() {
			var items = new[] { new { Name = "Pumpe 1", Pressure = 10 }, new { Name = "Pumpe 2", Pressure = 5 }, new { Name = "Ventil", Pressure = 12 } };
			var pumps = new FilterExpression { Property = "Name", Operator = Operators.BeginsWith, Value = "Pumpe" };
			var high = new FilterExpression { Property = "Pressure", Operator = Operators.GreaterThan, Value = "9" };
			// With And, only Pumpe 1 both starts with Pumpe and has pressure above 9. With Or,
			// Pumpe 2 matches by name and Ventil by pressure, so all 3 match.
			Assert.Equal(new[] { "Pumpe 1" }, items.FilterBy(new FilterLink { LinkType = LinkTypes.And, LinkedChilds = { pumps, high } }).Select(item => item.Name));
			Assert.Equal(3, items.FilterBy(new FilterLink { LinkType = LinkTypes.Or, LinkedChilds = { pumps, high } }).Count());
			// A link without children and a null filter both keep all three items.
			Assert.Equal(3, items.FilterBy(new FilterLink { LinkType = LinkTypes.Or }).Count());
			Assert.Equal(3, items.FilterBy(null).Count());
			// Not inverts a comparison; an object without the property does not match
			Assert.Equal(new[] { "Ventil" }, items.FilterBy(new FilterExpression { Property = "Name", Operator = Operators.Not | Operators.BeginsWith, Value = "Pumpe" }).Select(item => item.Name));
			Assert.Empty(items.FilterBy(new FilterExpression { Property = "Speed", Operator = Operators.Empty }));

			// The inner link sets no LinkType, and its result (Pumpe 1 but not Pumpe 2) shows that
			// it joins its children with And. Ventil comes in through the Or.
			var nested = new FilterLink { LinkType = LinkTypes.Or, LinkedChilds = { new FilterLink { LinkedChilds = { pumps, high } }, new FilterExpression { Property = "Name", Operator = Operators.EqualsTo, Value = "Ventil" } } };
			// One round trip uses the filters' own JSON form and the other plain Json.NET, and
			// both must filter alike.
			var typed = (FilterLink)AbstractFilter.DeserializeFromJson(nested.SerializeToJson());
			var modelled = JObject.FromObject(nested).ToObject<FilterLink>();
			foreach (var filter in new[] { typed, modelled })
				Assert.Equal(new[] { "Pumpe 1", "Ventil" }, items.FilterBy(filter).Select(item => item.Name));
		}
	}
}
