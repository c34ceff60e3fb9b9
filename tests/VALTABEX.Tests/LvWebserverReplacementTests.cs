/*
 * Runs the web server replacement against a temp site whose www folder is the root, with a file
 * placed one level above it. Requests go out as raw HTTP/1.0 over TcpClient to check file serving,
 * the redirect of a bare path to the index file, 404 for traversal and for missing files, and
 * snapshot requests handed to OnPictureRequest. The server is reached either through the extension
 * collection and the project-state events or through Extension.LoadInstance and ReleaseInstance.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using VALTABEX.Interface.Project;
using VALTABEX.Project.Extensions;
using VALTABEX.Project.Extensions.LvWebserverReplacement;
using Xunit;

namespace VALTABEX.Tests {

	/// <summary>
	/// The LabVIEW web server replacement as its host drives it: the Controller taken from the
	/// extension's Instance. Its file paths use backslashes, so the tests run with MONO_IOMAP=all.
	/// </summary>
	public class LvWebserverReplacementTests {

		/// <summary>
		/// Returns the www folder. secret.txt lies in its parent, so a request for "../secret.txt"
		/// shows whether the server leaves the root.
		/// </summary>
		static string NewSite() {
			string folder = Path.Combine(Path.GetTempPath(), "lv-" + Guid.NewGuid());
			Directory.CreateDirectory(Path.Combine(folder, "www", "sub"));
			File.WriteAllText(Path.Combine(folder, "www", "index.html"), "<h1>VI</h1>");
			File.WriteAllText(Path.Combine(folder, "www", "sub", "style.css"), "body{}");
			File.WriteAllText(Path.Combine(folder, "secret.txt"), "secret");
			return Path.Combine(folder, "www");
		}

		/// <summary>
		/// The whole answer, byte for byte as Latin-1, to a request line sent as it is written, so
		/// that "../" and escapes reach the server unchanged.
		/// </summary>
		static string Get(int Port, string Path) {
			// Under HTTP/1.0 the server closes the connection after its answer, so ReadToEnd
			// returns the whole response. The five-second receive timeout keeps a silent server
			// from hanging the test.
			using (var client = new TcpClient("127.0.0.1", Port)) {
				client.ReceiveTimeout = 5000;
				var stream = client.GetStream();
				byte[] request = Encoding.ASCII.GetBytes("GET " + Path + " HTTP/1.0\r\nHost: 127.0.0.1\r\n\r\n");
				stream.Write(request, 0, request.Length);
				return new StreamReader(stream, Encoding.GetEncoding("ISO-8859-1")).ReadToEnd();
			}
		}

		/// <summary>
		/// The server is the extension's Instance, cast to its interface. Callers must release the
		/// extension themselves.
		/// </summary>
		static ILvWebServerReplacement Load(out Extension Extension) {
			Extension = new Extension();
			Assert.True(Extension.LoadInstance());
			return (ILvWebServerReplacement)Extension.Instance;
		}

		[Fact]
		public void ServerStartedExtensionServesFilesRedirectsRefusesAndAsksForSnapshots() {
			// The extension is looked up by its ID in the project extension collection. It has no
			// Instance until the project-start state is handled.
			var extension = new VALTABEXProjectExtensions().GetExtension("A5060508-004F-4537-AA59-FA6926928CFE");
			extension.HandleValtabexState(null, ValtabexState.AfterProjectStart);
			var server = (ILvWebServerReplacement)extension.Instance;
			string requested = null;
			// The handler records the requested name and answers four bytes of a PNG signature
			// with a PNG MIME type.
			server.OnPictureRequest += (string Name, out string MimeType) => { requested = Name; MimeType = "image/png"; return new byte[] { 0x89, 0x50, 0x4E, 0x47 }; };
			// Every test takes its own free port, so the servers never clash with each other.
			int port = Ports.Free();
			// Arguments: site root, index file, port, virtual path.
			Assert.True(server.Start(NewSite(), "index.html", port, "/"));
			try {
				Assert.True(server.IsStarted);
				string file = Get(port, "/sub/style.css");
				Assert.StartsWith("HTTP/1.1 200", file);
				Assert.Contains("Content-Type: text/css", file);
				Assert.EndsWith("\r\n\r\nbody{}", file);
				string redirect = Get(port, "/");
				Assert.StartsWith("HTTP/1.1 301", redirect);
				Assert.Contains("Location: /index.html", redirect);
				// Before the root is checked, the path still holds "../" as sent.
				string refused = Get(port, "/../secret.txt");
				Assert.StartsWith("HTTP/1.1 404", refused);
				// Only the part from the header gap on is checked, so the word may appear in
				// headers but not in the body.
				Assert.DoesNotContain("secret", refused.Substring(refused.IndexOf("\r\n\r\n")));
				string missing = Get(port, "/missing.html");
				Assert.StartsWith("HTTP/1.1 404", missing);
				Assert.Contains("<title>File not Found</title>", missing);
				// The picture name is the query up to the first &, with %20 decoded to a space.
				// The refresh parameter is not part of the name.
				string snapshot = Get(port, "/vis/.snap?Kessel%201.png&refresh=1");
				Assert.Equal("Kessel 1.png", requested);
				Assert.Contains("Content-Type: image/png", snapshot);
				Assert.EndsWith("\r\n\r\n\u0089PNG", snapshot);
			}
			finally {
				// Handling the stop state stops the server and drops the extension's Instance, as
				// the two assertions after the block confirm.
				extension.HandleValtabexState(null, ValtabexState.BeforeProjectStop);
			}
			Assert.Null(extension.Instance);
			Assert.False(server.IsStarted);
		}

		[Fact]
		public void VirtualPathWithoutSlashIsServedAndAnEscapedBarePathRedirects() {
			// Two separate extension instances, one serving under "/lv" and one under "/lv/".
			Extension withoutSlash, withSlash;
			var first = Load(out withoutSlash);
			var second = Load(out withSlash);
			int firstPort = Ports.Free(), secondPort = Ports.Free();
			Assert.True(first.Start(NewSite(), "index.html", firstPort, "/lv"));
			Assert.True(second.Start(NewSite(), "index.html", secondPort, "/lv/"));
			try {
				// With the virtual path "/lv", a request below it is served from the site root.
				Assert.EndsWith("\r\n\r\nbody{}", Get(firstPort, "/lv/sub/style.css"));
				// "/%6cv" is the bare "/lv", shorter decoded than the virtual path "/lv/"
				Assert.Contains("Location: /lv/index.html", Get(secondPort, "/%6cv"));
			}
			finally {
				// Both are released even when an assertion fails, so their ports are freed.
				withoutSlash.ReleaseInstance();
				withSlash.ReleaseInstance();
			}
		}

		[Fact]
		public void StartOnABusyPortFailsAndAStopBeforeAnyStartIsRefused() {
			Extension extension;
			var server = Load(out extension);
			// Stop and ReleaseInstance both fail before any Start, and the Instance stays in
			// place.
			Assert.False(server.Stop());
			Assert.False(extension.ReleaseInstance());
			Assert.Same(server, extension.Instance);
			// Port 0 lets the system choose a free port, which then stays taken until busy.Stop.
			var busy = new TcpListener(IPAddress.Any, 0);
			busy.Start();
			try {
				// Start fails on the taken port and leaves the server not started.
				Assert.False(server.Start(NewSite(), "index.html", ((IPEndPoint)busy.LocalEndpoint).Port, "/"));
				Assert.False(server.IsStarted);
			}
			finally {
				busy.Stop();
			}
		}
	}
}
