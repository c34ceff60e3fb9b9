/*
 * Tests the report mailer end to end. Each mail test loads the mailer through the extension
 * collection, points its mail server port at a TcpListener on loopback, adds profiles timed a few
 * seconds ahead and checks what the small SMTP server below receives. Mail content comes from
 * handlers on the static Profile.ContentCreation event, so each test detaches its handler, stops
 * the listener and deletes the configuration file in finally. The configuration file is also
 * deleted first, so that profiles left from another run cannot be read back. The frequency test
 * puts a scheduler of its own into the static Schedule.Quartz and sets it back to null afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Quartz;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Extensions;
using VALTABEX.Project;
using VALTABEX.Project.Extensions;
using VALTABEX.Project.Extensions.AutoMailer;
using Xunit;

namespace VALTABEX.Tests {

	/// <summary>
	/// The report mailer as the server loads it: profiles of its .dll.json scheduled on Quartz, their
	/// mails built by the content handlers and sent to an SMTP server on loopback.
	/// </summary>
	public class AutoMailerTests {

		/// <summary>
		/// The ID by which GetExtension in Load finds the mailer in the extension collection.
		/// </summary>
		const string AutoMailerID = "ea30b008-f6a8-4a3a-8ddf-dce1d323f765";

		/// <summary>
		/// Beside the assembly's original file, not its shadow copy.
		/// </summary>
		static readonly string ConfigurationFile = new Uri(typeof(Profile).Assembly.EscapedCodeBase).LocalPath + ".json";

		/// <summary>
		/// The whole SMTP conversation of the first client, commands and mail text, as the server
		/// saw it.
		/// </summary>
		static Task<string> ReceiveMail(TcpListener Listener) {
			// Runs on a pool thread, so the test can await the transcript with a timeout while
			// AcceptTcpClient blocks until the mailer connects.
			return Task.Run(() => {
				using (var client = Listener.AcceptTcpClient()) {
					var stream = client.GetStream();
					var reader = new StreamReader(stream, Encoding.ASCII);
					var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
					var transcript = new StringBuilder();
					// An SMTP client waits for the 220 greeting before it sends its first command.
					writer.WriteLine("220 localhost");
					string line;
					// A null line means the client closed the connection, which also ends the
					// loop.
					while ((line = reader.ReadLine()) != null) {
						transcript.AppendLine(line);
						// After DATA, the mail text is recorded up to the line holding only a dot,
						// and the dot itself is not recorded; line is then ".", so that line gets
						// a 250 OK reply.
						if (line == "DATA") {
							writer.WriteLine("354 end with .");
							while ((line = reader.ReadLine()) != ".") transcript.AppendLine(line);
						}
						// Every command other than QUIT, including the end of the mail text, gets
						// 250 OK; QUIT gets 221, and reading stops.
						writer.WriteLine(line.StartsWith("QUIT") ? "221 bye" : "250 OK");
						if (line.StartsWith("QUIT")) break;
					}
					// The transcript holds the commands and the mail text, not the server's
					// replies.
					return transcript.ToString();
				}
			});
		}

		/// <summary>
		/// The mailer loaded by the extension collection with a project, sending to the listener.
		/// </summary>
		static IBCONExtension Load(TcpListener Listener) {
			// Start comes first: with port 0 the system picks the port when the listener starts,
			// and that port is read from LocalEndpoint after loading.
			Listener.Start();
			var extension = new VALTABEXProjectExtensions().GetExtension(AutoMailerID);
			// The instance is loaded by the AfterProjectStart state with a project; the last test
			// expects LoadInstance without a project to throw.
			extension.HandleValtabexState(new VALTABEXProject { Name = "Heizung" }, ValtabexState.AfterProjectStart);
			((Controller)extension.Instance).Configuration.MailServer.Port = ((IPEndPoint)Listener.LocalEndpoint).Port;
			return extension;
		}

		/// <summary>
		/// Adds a profile with frequency 0 at Time and one recipient, then calls ActivateChanges.
		/// The frequency test expects frequency 0 to fire daily.
		/// </summary>
		static void AddProfile(Controller Controller, string Name, DateTime Time) {
			var profile = new Profile { Name = Name, Schedule = Schedule.CreateFromValue(0) };
			profile.Schedule.AdoptFromValue(0, Time);
			profile.Recipients.Add(new Recipient { Name = "Hausmeister", MailAddress = "hausmeister@example.org" });
			Controller.Configuration.Profiles.Add(profile);
			Controller.Configuration.ActivateChanges();
		}

		[Fact]
		public async Task ScheduledProfileMailsItsContentToTheSmtpServerAndIsSavedOnRelease() {
			// With no saved configuration at the start, the single profile read back at the end
			// must be the one added here.
			File.Delete(ConfigurationFile);
			var listener = new TcpListener(IPAddress.Loopback, 0);
			// Two seconds ahead gives the profile time to be added before it fires; the same value
			// is compared with the saved schedule time at the end.
			var at = DateTime.Now.AddSeconds(2);
			string report = Path.GetTempFileName();
			File.WriteAllText(report, "Kessel 1: 71.5");
			// Every mail gets the sender name VALTABEX, a subject with the profile's name, a body
			// and the report file attached with the flag true; the test then expects that file to
			// be gone.
			ContentCreationEvent handler = (sender, e) => e.SetMailData("VALTABEX", "Report " + ((Profile)sender).Name, "Monthly values", new AutoMailerAttachment(report, true));
			Profile.ContentCreation += handler;
			try {
				var extension = Load(listener);
				var controller = (Controller)extension.Instance;
				try {
					Assert.Equal("automailer@localhost", controller.Configuration.MailServer.DefaultSenderMailAddress);
					AddProfile(controller, "Heizung", at);
					var mail = ReceiveMail(listener);
					// WhenAny returns the mail task only if the mail arrived within 20 s;
					// otherwise the delay wins and Assert.Same fails instead of the test hanging.
					Assert.Same(mail, await Task.WhenAny(mail, Task.Delay(20000)));
					string text = await mail;
					Assert.Contains("RCPT TO:<hausmeister@example.org>", text);
					// The sender name set by the handler comes with the server's default sender
					// address checked above.
					Assert.Contains("From: \"VALTABEX\" <automailer@localhost>", text);
					Assert.Contains("Subject: Report Heizung", text);
					Assert.Contains("Monthly values", text);
					// The attachment travels Base64-encoded, so the file text is looked for in
					// that form.
					Assert.Contains(Convert.ToBase64String(Encoding.ASCII.GetBytes("Kessel 1: 71.5")), text);
					// Waits up to 50 × 100 ms = 5 s for the file to be deleted, because the
					// deletion may come after the mail has gone.
					for (int wait = 0; File.Exists(report) && wait < 50; wait++) Thread.Sleep(100);
					Assert.False(File.Exists(report));
				}
				finally {
					// Releasing in finally shuts the instance down even after a failed assertion;
					// the profile is read from the file only after this.
					extension.HandleValtabexState(null, ValtabexState.BeforeProjectStop);
				}
				// Read back from the file after release, the profile keeps its name, its recipient
				// and its exact time.
				var saved = Configuration.CreateFromFile().Profiles.Single();
				Assert.Equal("Heizung", saved.Name);
				Assert.Equal("hausmeister@example.org", saved.Recipients.Single().MailAddress);
				Assert.Equal(at, saved.Schedule.Time);
			}
			finally {
				Profile.ContentCreation -= handler;
				listener.Stop();
				File.Delete(ConfigurationFile);
			}
		}

		[Fact]
		public async Task CancelledContentOrContentWithoutMailDataSendsNothing() {
			File.Delete(ConfigurationFile);
			var listener = new TcpListener(IPAddress.Loopback, 0);
			// One signal for each of the two profiles; the wait below ends once the handler has
			// been asked for both.
			var asked = new CountdownEvent(2);
			ContentCreationEvent handler = (sender, e) => {
				if (((Profile)sender).Name == "Cancelled") {
					// Mail data is set here, but Cancel is also set; the Empty profile gets no
					// mail data at all.
					e.SetMailData("VALTABEX", "Cancelled", "");
					e.Cancel = true;
				}
				asked.Signal();
			};
			Profile.ContentCreation += handler;
			try {
				var extension = Load(listener);
				var controller = (Controller)extension.Instance;
				try {
					AddProfile(controller, "Cancelled", DateTime.Now.AddSeconds(2));
					AddProfile(controller, "Empty", DateTime.Now.AddSeconds(2));
					var mail = ReceiveMail(listener);
					// Both profiles have been asked before the check, so any mail would already be
					// on its way.
					Assert.True(asked.Wait(20000));
					// The 2 s delay must win: no mail arrived for either profile in that time.
					Assert.NotSame(mail, await Task.WhenAny(mail, Task.Delay(2000)));
				}
				finally {
					extension.HandleValtabexState(null, ValtabexState.BeforeProjectStop);
				}
			}
			finally {
				Profile.ContentCreation -= handler;
				listener.Stop();
				File.Delete(ConfigurationFile);
			}
		}

		[Fact]
		public async Task SendFrequencyFiresDailyWeeklyOnMondaysAndMonthlyOnTheFirstAndAnUnknownOneIsRefused() {
			// A scheduler of its own in the static Schedule.Quartz; Activate registers triggers on
			// it, and the finally block shuts it down and sets it back to null.
			Schedule.Quartz = await new Quartz.Impl.StdSchedulerFactory().GetScheduler();
			try {
				// 6:30 today, so the next daily fire falls today or tomorrow, depending on the
				// clock.
				var at = DateTime.Today.AddHours(6.5);
				Func<int, Task<DateTime?>> next = async Frequency => {
					var profile = new Profile { Schedule = Schedule.CreateFromValue(Frequency) };
					profile.Schedule.AdoptFromValue(Frequency, at);
					// Activate returns false for a frequency it refuses; the lambda then gives
					// null, which the last assertion expects for frequency 3.
					if (!profile.Schedule.Activate(profile)) return null;
					// The trigger is found under the profile's ID; its next UTC fire time is
					// turned into local time to compare with at.
					return (await Schedule.Quartz.GetTrigger(new TriggerKey(profile.ID))).GetNextFireTimeUtc().Value.LocalDateTime;
				};
				var daily = (await next(0)).Value;
				Assert.Equal(at.TimeOfDay, daily.TimeOfDay);
				// The next daily fire is after now and at most one day ahead.
				Assert.True(daily > DateTime.Now && daily <= DateTime.Now.AddDays(1));
				var weekly = (await next(1)).Value;
				Assert.Equal(DayOfWeek.Monday, weekly.DayOfWeek);
				Assert.Equal(at.TimeOfDay, weekly.TimeOfDay);
				var monthly = (await next(2)).Value;
				Assert.Equal(1, monthly.Day);
				Assert.Equal(at.TimeOfDay, monthly.TimeOfDay);
				Assert.Null(await next(3));
			}
			finally {
				await Schedule.Quartz.Shutdown();
				Schedule.Quartz = null;
			}
		}

		[Fact]
		public void LoadingWithoutAProjectIsRefusedAndANullConfigurationFileGivesAnEmptyOne() {
			// Loading without a project must throw ArgumentException.
			Assert.Throws<ArgumentException>(() => new Extension().LoadInstance());
			// A file that holds only the JSON literal null must give a configuration with no
			// profiles, not null.
			File.WriteAllText(ConfigurationFile, "null");
			try {
				Assert.Empty(Configuration.CreateFromFile().Profiles);
			}
			finally {
				File.Delete(ConfigurationFile);
			}
		}
	}
}
