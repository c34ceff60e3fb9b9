/*
 * Tests the DS web site through its query-string protocol. StartSite builds a running project with
 * the given function modules, one operator with two control rows, three data points and an
 * eight-channel timer program, then adds, initializes and activates a site on a free port. Get
 * sends a GET, or a form POST when a body is given, from a chosen local address and retries while
 * no connection can be made. Each test sets the site Offline in its finally block.
 */
using System;
using System.Linq;
using System.Net;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Timer;
using VALTABEX.Interface.Project.Configuration.Web;
using VALTABEX.Project;
using VALTABEX.Project.Configuration;
using VALTABEX.Project.Configuration.Access;
using VALTABEX.Project.Configuration.Data;
using VALTABEX.Project.Configuration.Timer;
using VALTABEX.Project.Configuration.Web;
using Xunit;

namespace VALTABEX.Tests {
	public class WebSiteTests {

		/// <summary>
		/// A running project with one operator, three data points, a timer program and its DS site
		/// started on a free port, as the server's start does.
		/// </summary>
		static IBCONProject StartSite(FunctionModuleType Modules, out string Address, out ITimerProgram Timer) {
			var project = new VALTABEXProject { Name = "Heizzentrale" };
			var configuration = project.Configuration;
			((VALTABEXProjectConfiguration)configuration).EnabledFunctionModules = Modules;
			// The first tab-separated row has ten fields and the second nine; the live-data test
			// relies on the shorter row being left out.
			configuration.AccessManager.AddOperator(new Operator { Login = "admin", Password = "geheim", MaxiApplet = new[] { "True\tHeizung.Vorlauf\tVorlauf\t1\tC\t0\t0,5\t100\t1\t0", "True\tHeizung.Pumpe\tPumpe\t1\t-\t0\t1\t1\t1" } });
			configuration.DataPoints.LicenseCreditsGranted = 3;
			foreach (string tag in new[] { "Heizung.Vorlauf", "Heizung.Ruecklauf", "Heizung.Pumpe" })
				configuration.DataPoints.AddDataPoint(new ConfigurationDataPoint { OPCTag = tag, LegacyIndex = configuration.DataPoints.Items.Count + 1, Description = tag });
			// Of the eight channels, only the first is active, and each holds the value 17.
			Timer = configuration.TimerPrograms.AddProgram(new TimerProgram { Name = "Nacht", Usage = TimerProgramUsage.TimerOperatedLine, Channels = Enumerable.Range(0, 8).Select(i => (ITimerChannel)new TimerChannel { Active = i == 0, ValueString = "17" }).ToArray() });
			project.ProjectState = ProjectStateType.pstRunning;
			int port = Ports.Free();
			IWebSite site = configuration.WebServer.AddSite(new WebSite { Port = port, VirtualPath = "/b-con/ds/" });
			configuration.WebServer.InitializeSite(site.ID, project, "", 0, "", 0, 5);
			// The site must report Active before any request is made.
			Assert.Equal(SiteStateType.Active, configuration.WebServer.SetSiteState(site.ID, SiteStateType.Active).SiteState);
			Address = "127.0.0.1:" + port;
			return project;
		}

		/// <summary>
		/// Requests the site from the local address From, 127.0.0.1 unless named.
		/// </summary>
		static string Get(string Address, string Query, string Body = null, string From = "127.0.0.1") {
			// Only a WebException without a response (no connection yet) is retried, up to 20
			// times with 100 ms waits. HTTP error answers carry a response and are thrown, which
			// the timer test relies on for the 500.
			for (int i = 0; ; i++) {
				try {
					var request = WebRequest.CreateHttp("http://" + Address + "/b-con/ds/?" + Query);
					request.Timeout = request.ReadWriteTimeout = 10000;
					// A new connection for each request makes the binding delegate apply to every
					// call.
					request.KeepAlive = false;
					request.ServicePoint.BindIPEndPointDelegate = (point, remote, retries) => new IPEndPoint(IPAddress.Parse(From), 0);
					if (Body != null) {
						request.Method = "POST";
						request.ContentType = "application/x-www-form-urlencoded";
						using (var writer = new System.IO.StreamWriter(request.GetRequestStream())) writer.Write(Body);
					}
					using (var reader = new System.IO.StreamReader(request.GetResponse().GetResponseStream())) return reader.ReadToEnd();
				}
				catch (WebException e) when (e.Response == null && i < 20) { System.Threading.Thread.Sleep(100); }
			}
		}

		[Fact]
		public void OperatorLogsInListsSetsAValueAndLogsOff() {
			IBCONProject project = StartSite(FunctionModuleType.WFControlSystem, out string address, out _);
			try {
				// A wrong password answers DataInfo false.
				Assert.Contains("\"DataInfo\": \"false\"", Get(address, "action=login&user=admin&pass=falsch"));
				string login = Get(address, "action=login&user=admin&pass=geheim");
				Assert.Contains("\"DataInfo\": \"true\"", login);
				string user = project.Configuration.AccessManager.ItemArray.Single().ID;
				// The login answer carries the operator's ID, which later requests pass as user.
				Assert.Contains(user, login);

				Assert.Contains("Datenpunkte (3)", Get(address, "user=" + user + "&action=list"));
				// The user's ID continues the session only from the address that logged in
				Assert.Contains("Die Bedienerdaten sind ungültig", Get(address, "user=" + user + "&action=list", From: "127.0.0.2"));
				// The new value is sent as a form body through POST.
				Assert.Contains("Wert: 55.5", Get(address, "user=" + user + "&action=editapply&dpid=Heizung.Vorlauf", "newvalue=55.5"));
				Assert.Equal("55.5", project.Data.DataPoints.GetDataPoint("Heizung.Vorlauf").ValueString);
				// A control row without all its columns is left out of the live data
				string live = Get(address, "user=" + user + "&action=ds-data-live");
				Assert.Contains("{ \"ID\": \"Heizung.Vorlauf\", \"Value\": \"55.5\" }", live);
				Assert.DoesNotContain("Pumpe", live);
				// Only a data point among the operator's controls is set
				var requested = new System.Collections.Generic.List<string>();
				// The handler records every data point the site asks to update; Heizung.Ruecklauf
				// is not in the operator's rows, so it must not appear.
				project.Data.DataPoints.OnUpdateDataPointRequest += (sender, e) => requested.Add(e.LiveDataPoint.ID);
				Get(address, "user=" + user + "&action=ds-data-live&actiondetail=setvalue&datapointid=Heizung.Ruecklauf&newvalue=9");
				Get(address, "user=" + user + "&action=ds-data-live&actiondetail=setvalue&datapointid=Heizung.Vorlauf&newvalue=60");
				Assert.Equal(new[] { "Heizung.Vorlauf" }, requested);
				// The theme is written into the page as text
				Assert.Contains("<body class=\"Nacht &amp; Tag\">", Get(address, "theme=Nacht+%26+Tag"));

				Get(address, "user=" + user + "&action=logoff");
				// After logoff the same ID is refused.
				Assert.Contains("Die Bedienerdaten sind ungültig", Get(address, "user=" + user + "&action=list"));
			}
			finally {
				project.Configuration.WebServer.SetSiteState(project.Configuration.WebServer.ItemArray.Single().ID, SiteStateType.Offline);
			}
		}

		[Fact]
		public void TimerProgramIsReadAndChangedUnderItsLock() {
			IBCONProject project = StartSite(FunctionModuleType.WFControlSystem, out string address, out ITimerProgram timer);
			try {
				string user = project.Configuration.AccessManager.ItemArray.Single().ID;
				Get(address, "action=login&user=admin&pass=geheim");
				Assert.Contains("\"Nacht\", true, 0, \"\", \"00:00\", \"17\"", Get(address, "user=" + user + "&action=ds-data-configuration&gettimers=" + timer.ID));
				// A successful settimer renames the program, sets the weekdays and changes channel
				// 0, and its answer shows the new values.
				string changed = Get(address, "user=" + user + "&action=ds-data-configuration&actiondetail=settimer&id=" + timer.ID + "&name=Absenkung&active=true&weekdays=31&value0=20&time0=05:30");
				Assert.Contains("\"Absenkung\", true, 31, \"\", \"05:30\", \"20\"", changed);
				Assert.Equal("Absenkung", project.Configuration.TimerPrograms.GetProgram(timer.ID).Name);
				// The program must be unlocked again after the change.
				Assert.Equal(EditStateType.StateUnlocked, project.Configuration.TimerPrograms.GetProgram(timer.ID).EditState.StateType);
				// A refused change and a failed one, answered with an error, leave neither a lock nor a change
				ITimerProgram other = project.Configuration.TimerPrograms.AddProgram(new TimerProgram { Name = "Tag" });
				Get(address, "user=" + user + "&action=ds-data-configuration&actiondetail=settimer&id=" + other.ID + "&name=Nacht&active=false&weekdays=31");
				// The time 25:99 makes the site answer with status 500.
				var failed = Assert.Throws<WebException>(() => Get(address, "user=" + user + "&action=ds-data-configuration&actiondetail=settimer&id=" + timer.ID + "&name=Fehler&active=false&weekdays=31&value0=9&time0=25:99"));
				Assert.Equal(HttpStatusCode.InternalServerError, ((HttpWebResponse)failed.Response).StatusCode);
				// Neither the refused rename nor the failed change altered the names.
				Assert.Equal(new[] { "Absenkung", "Tag" }, project.Configuration.TimerPrograms.ItemArray.Select(program => program.Name).OrderBy(name => name));
				Assert.All(project.Configuration.TimerPrograms.ItemArray, program => Assert.Equal(EditStateType.StateUnlocked, program.EditState.StateType));
			}
			finally {
				project.Configuration.WebServer.SetSiteState(project.Configuration.WebServer.ItemArray.Single().ID, SiteStateType.Offline);
			}
		}

		[Fact]
		public void ProjectWithoutTheControlSystemModuleAnswersTheInactiveFunctionPage() {
			IBCONProject project = StartSite(FunctionModuleType.fmtAEM, out string address, out _);
			try {
				// Without the control system module, even a valid login gets the inactive-function
				// page.
				Assert.Contains("nicht freigeschaltet", Get(address, "action=login&user=admin&pass=geheim"));
			}
			finally {
				project.Configuration.WebServer.SetSiteState(project.Configuration.WebServer.ItemArray.Single().ID, SiteStateType.Offline);
			}
		}
	}
}
