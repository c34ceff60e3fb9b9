/*
 * Tests the portal modules that need the history database and the licence dongle, without either.
 * xunit creates a new instance for each test, so the constructor builds a fresh running project in
 * a temp folder with one operator and two data points, plus a session holding that operator. Each
 * test creates the module's controller or logic, which makes its methods known to
 * ExportMethodAttribute. Call then finds one method by action and name and invokes it on the
 * object that exported it. Dispose removes the session again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ExtDirectStack;
using ExtDirectStack.Attributes;
using ExtDirectStack.Invoker;
using Newtonsoft.Json.Linq;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Data.Live;
using VALTABEX.Interface.Project.Extensions;
using VALTABEX.Internal.Communication;
using VALTABEX.Project;
using VALTABEX.Project.Configuration.Data;
using VALTABEX.Project.Data.Export;
using VALTABEX.Project.Data.Live;
using VALTABEX.Project.DataHandling;
using VALTABEX.Project.Extensions.Portal._00_Core.ClassExtensions;
using VALTABEX.Project.Extensions.Portal._40_HistoryAnalyses.WebHelper;
using VALTABEX.Project.Extensions.Portal.Interfaces;
using Xunit;
using Operator = VALTABEX.Project.Configuration.Access.Operator;
using Tools = VALTABEX.Project.Extensions.Connectivity.DAE.Tools;

namespace VALTABEX.Tests {

	/// <summary>
	/// The portal modules behind the history database and the licence dongle: measurement data
	/// logging, history analyses, history and report management. Neither is on these hosts, so
	/// the modules refuse to start; their logic is created as their controllers create it and
	/// called as the portal's API calls it, with an operator's session.
	/// </summary>
	public class PortalDatabaseModulesTests : IDisposable {
		/// <summary>
		/// A new folder for each test instance. It holds the project's hosting collection and the
		/// extension configuration.
		/// </summary>
		readonly string _Folder = Path.Combine(Path.GetTempPath(), "valtabex-modules-" + Guid.NewGuid());
		readonly VALTABEXProject _Project;
		/// <summary>
		/// The session lives in the static session store until Dispose removes it.
		/// </summary>
		readonly Session2 _Session = Session2.CreateSession();
		/// <summary>
		/// The ID that the configuration gave the meter point. The report and history calls take
		/// IDs, not tags.
		/// </summary>
		readonly string _Meter;

		public PortalDatabaseModulesTests() {
			Directory.CreateDirectory(_Folder);
			_Project = new VALTABEXProject { Name = "Heizzentrale", Description = "Heizzentrale Nord" };
			var configuration = _Project.Configuration;
			var admin = new Operator { Login = "admin", Password = "geheim" };
			configuration.AccessManager.AddOperator(admin);
			// The licence credit count is set before the two data points are added.
			configuration.DataPoints.LicenseCreditsGranted = 2;
			// LegacyIndex counts up from 1, so the two points get 1 and 2.
			foreach (string tag in new[] { "Waerme.Zaehler", "Heizung.Vorlauf" })
				configuration.DataPoints.AddDataPoint(new ConfigurationDataPoint { OPCTag = tag, LegacyIndex = configuration.DataPoints.Items.Count + 1, Description = tag, Unit = "kWh" });
			_Meter = configuration.DataPoints.ItemArray.Single(point => point.OPCTag == "Waerme.Zaehler").ID;
			// Module logic takes the project as running.
			_Project.ProjectState = ProjectStateType.pstRunning;
			_Project.HostingCollection = new VALTABEXProjects(_Folder);
			_Project.Extensions.ConfigurationFolder = new DataFolder<IExtensionBase> { FolderLocation = _Folder };
			// as the login puts the operator into the session
			_Session.Data["operator"] = admin;
		}

		public void Dispose() {
			Session2.RemoveSession(_Session.ID);
		}

		/// <summary>
		/// Calls the method that the last created logic exported, as the portal's API does.
		/// </summary>
		static ExtDirectResult Call(string Action, string Method, params object[] Arguments) {
			// Single throws if no method, or more than one, matches the action and name. Creating
			// the same logic twice within one run would therefore break Call.
			var exported = ExportMethodAttribute.GetExportedMethods().Values.Single(method => method.Action == Action && method.ExportedMethod.Name == Method);
			// The exported method runs on the instance that registered it, with the arguments in
			// its declared order.
			return (ExtDirectResult)exported.ExportedMethod.Invoke(exported.ObjectInstance, Arguments);
		}

		MetaInformation Meta() {
			return new MetaInformation { Session = _Session };
		}

		[Fact]
		public void ModulesRefuseToStartWithoutDatabaseAndLicence() {
			// Each of the four modules refuses CanStart and LoadInstance on this host and keeps
			// its Instance null.
			var modules = new IDockableExtension[] {
				new VALTABEX.Project.Extensions.Portal._32_MeasurementDataLogging.Extension(),
				new VALTABEX.Project.Extensions.Portal._40_HistoryAnalyses.Extension(),
				new VALTABEX.Project.Extensions.Portal._41_History.Extension(),
				new VALTABEX.Project.Extensions.Portal._90_ReportManagement.Extension() };
			foreach (var module in modules) {
				Assert.False(module.CanStart());
				Assert.False(module.LoadInstance(_Project));
				Assert.Null(module.Instance);
			}
		}

		[Fact]
		public void LoggedMeasurementIsWrittenIntoTheLiveDataPoint() {
			// The controller is created only so that its methods get exported.
			new VALTABEX.Project.Extensions.Portal._32_MeasurementDataLogging.Controller(_Project);
			var time = new DateTime(2026, 3, 1, 8, 0, 0, DateTimeKind.Local);

			// Writes a value with a local timestamp into the live point found by tag.
			var written = Call("MeasurementDataLogging", "WriteData", "Waerme.Zaehler", time, 1234.5);
			Assert.True(written.success);
			ILiveDataPoint point = _Project.Data.DataPoints.GetDataPoint("Waerme.Zaehler");
			Assert.Equal(1234.5, point.ValueDouble);
			Assert.Equal(DataPointValueState.LocalOverride, point.ValueState);
			// The live point keeps its timestamp as seconds since 1904 in UTC. Converted back to
			// local time, it is the written time.
			Assert.Equal(time, Tools.TimeFromSecSince1904(point.Timestamp).ToLocalTime());
			// An unknown tag makes the call fail.
			Assert.False(Call("MeasurementDataLogging", "WriteData", "Unbekannt", time, 1.0).success);
		}

		[Fact]
		public async Task UserDefinedReportIsExportedFromTheMeterValuesOfTheHistory() {
			// Its controller would first install the report tables in the database.
			ExportMethodAttribute.ScanForMethods<object>(Activator.CreateInstance(typeof(ReportParameters).Assembly.GetType("VALTABEX.Project.Extensions.Portal._40_HistoryAnalyses.Logic.HistoryAnalysesLogic"), _Project, null));
			// The history answers as a server answers its client: the call goes out through the
			// proxy, and the answer is raised when it arrives.
			var history = (LiveDataPointsHistory)_Project.Data.DataPoints.History;
			// The proxy carries the history request out, and RaiseOnGetHistoryDataPerInterval
			// raises the answer.
			history.ServiceProxy = new ServiceProxy();
			var from = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Local);
			// Two hourly slots in UTC. Slot 0 runs from 100 to 110 and slot 1 from 110 to 120,
			// each with a diff of 10.
			var slots = Enumerable.Range(0, 2).Select(hour => {
				var slot = new HistoryDataPerInterval { IntervalStart = from.AddHours(hour).ToUniversalTime(), IntervalEnd = from.AddHours(hour + 1).ToUniversalTime(), TimeStamp = from.AddHours(hour).ToUniversalTime() };
				// The value arrays are set up for one data point before index 0 is filled.
				slot.IntitializeValues(1);
				slot.StartValues[0] = 100 + 10 * hour;
				slot.EndValues[0] = 110 + 10 * hour;
				slot.Values[0] = 10;
				return (IHistoryDataPerInterval)slot;
			}).ToArray();
			// One meter over two hours at an interval of 3600 seconds, as a grid exported to CSV.
			var parameters = new ReportParameters { From = from, To = from.AddHours(2), DatapointIds = new List<string> { _Meter }, Interval = 3600, Presentation = Presentation.GridOnly, ExportType = ExportType.Csv };

			// The report runs on another task because it waits for the history answer.
			var report = Task.Run(() => Call("HistoryAnalyses", "CreateUserDefinedReport", parameters, "Wärme", false, false, Meta()));
			// Every 100 ms until the report finishes, the prepared slots are raised again, so the
			// answer reaches the report whenever it starts waiting.
			while (await Task.WhenAny(report, Task.Delay(100)) != report)
				history.RaiseOnGetHistoryDataPerInterval(slots);

			var result = await report;
			Assert.True(result.success);
			// The result is a download ticket ID kept in the session. The file name and bytes are
			// read from that ticket.
			var ticket = _Session.GetDownloadTicket((string)result.result);
			Assert.Equal("Waerme.Zaehler (2026-01-01-00-00 - 2026-01-01-02-00) - Stundenwerte.csv", ticket.DownloadFileName);
			string csv = Encoding.UTF8.GetString(ticket.GetData());
			// The creator is the login of the session's operator.
			Assert.Contains("Erstellt von;admin", csv);
			// Each slot becomes one numbered row: local start time, start value, end value, diff.
			Assert.Contains("1;01.01.2026 00:00;100;110;10", csv);
			Assert.Contains("2;01.01.2026 01:00;110;120;10", csv);
		}

		[Fact]
		public void HistoryCsvKeepsTheColumnsOfKnownDataPointsWhenTheirQueryFails() {
			new VALTABEX.Project.Extensions.Portal._41_History.Controller(_Project);

			// One known and one unknown ID over the day before today, with no history behind them.
			var export = Call("History", "GetHistoryDataAsCsv", new List<string> { _Meter, "unbekannt" }, DateTime.Today.AddDays(-1), DateTime.Today, Meta());
			Assert.True(export.success);
			var ticket = _Session.GetDownloadTicket((string)JObject.FromObject(export.result)["downloadTicket"]);
			// Only the known point keeps its three header columns. A leading byte order mark is
			// trimmed before comparing.
			Assert.Equal("Timestamp (Waerme.Zaehler);Timestamp UTC (Waerme.Zaehler);Value (Waerme.Zaehler)\r\n", Encoding.UTF8.GetString(ticket.GetData()).TrimStart('\uFEFF'));
		}

		[Fact]
		public void ReportMailingOffersTheTemplatesOfTheExport() {
			// Its controller would first install the mailing tables in the database.
			ExportMethodAttribute.ScanForMethods(new VALTABEX.Project.Extensions.Portal._90_ReportManagement.Logic.MailReportLogic(_Project));
			// The templates are read in the background: the list is complete once it holds all 21.
			long total = 0;
			// Polls up to 300 times at 100 ms until the total reaches 21. Invocation errors while
			// the list is still loading are ignored.
			for (int i = 0; i < 300 && total < 21; i++) {
				System.Threading.Thread.Sleep(100);
				try { total = Call("AutoMailer", "GetTemplates", "*").total; }
				catch (System.Reflection.TargetInvocationException) { }
			}
			// The pattern "*.pdfx" narrows the list to the seven PDF templates.
			var found = JArray.FromObject(Call("AutoMailer", "GetTemplates", "*.pdfx").result);
			Assert.Equal(7, found.Count);
			// Each template carries a name, an ID of its path from the root, and its report type.
			Assert.Contains(found, template => (string)template["name"] == "Zähler Tabelle" && (string)template["id"] == "/Zähler Tabelle.pdfx" && (string)template["reportType"] == "meter");
		}
	}
}
