/*
 * Tests small connectivity and interface helpers, each on its own. It covers time conversion
 * against the 1904 and 1970 epochs, a string encryption round trip, the tab-separated log file
 * writer, the batching TimedQueue, and JSON responses with compression plus the length prefix of
 * TCP messages.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using VALTABEX.Project.Extensions.Connectivity;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using VALTABEX.Project.Extensions.Connectivity.Storage;
using VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier;
using Xunit;

namespace VALTABEX.Tests {
	public class InterfaceAndConnectivityTests {

		[Fact]
		public void ToolsConvertTimesSince1904And1970() {
			DateTime time = new DateTime(2024, 2, 29, 12, 30, 15, DateTimeKind.Utc);
			// One day after the 1904 epoch is 86400 seconds.
			Assert.Equal(86400.0, new DateTime(1904, 1, 2, 0, 0, 0, DateTimeKind.Utc).TimeToSecSince1904());
			// A leap day with seconds must survive the conversion both ways.
			Assert.Equal(time, Tools.TimeFromSecSince1904(Tools.TimeToSecSince1904(time)));
			// One second after the 1970 epoch is 1000 milliseconds.
			Assert.Equal(1000L, Tools.TimeToMsSince1970(new DateTime(1970, 1, 1, 0, 0, 1, DateTimeKind.Utc)));
			Assert.Equal(time, Tools.TimeFromMsSince1970(Tools.TimeToMsSince1970(time)));
		}

		[Fact]
		public void ToolsDecryptWhatTheyEncrypt() {
			// The text holds umlauts and ß, so the round trip also covers non-ASCII characters.
			string encrypted = Tools.EncryptString("Grüße an Kessel 3", "secret");
			Assert.NotEqual("Grüße an Kessel 3", encrypted);
			Assert.Equal("Grüße an Kessel 3", Tools.DecryptString(encrypted, "secret"));
		}

		[Fact]
		public void LogFileWriterAppendsNumberedEntries() {
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(folder);
			// Renew.None keeps a single file named after the writer, Test.log, in the folder.
			var writer = new LogFileWriter("Test", folder, LogFileWriter.Renew.None);
			writer.AppendEntryAsync(new[] { "Pump", "started" }, EventLogEntryType.Warning);
			string file = Path.Combine(folder, "Test.log");
			// The entry is written in the background. The loop polls up to 50 times at 100 ms
			// until the file holds a complete line.
			for (int i = 0; i < 50 && !(File.Exists(file) && File.ReadAllText(file).Contains("\n")); i++) Thread.Sleep(100);
			string[] columns = File.ReadAllLines(file)[0].Split('\t');
			// Columns are tab-separated: entry number 1, then a column left unchecked, then the
			// entry type and one column per text part.
			Assert.Equal(new[] { "1", "Warning", "Pump", "started" }, new[] { columns[0], columns[2], columns[3], columns[4] });
			// A folder that does not exist leaves the writer unready
			Assert.False(new LogFileWriter("Test", Path.Combine(folder, "missing")).Ready);
		}

		[Fact]
		public void TimedQueueDeliversItemsAsOneBatch() {
			var batches = new List<int[]>();
			var delivered = new ManualResetEvent(false);
			// The callback collects each delivered batch and signals the event.
			var queue = new VALTABEX.Interface.Static.TimedQueue<int>(items => { batches.Add(items); delivered.Set(); }, 300);
			queue.EnqueueWithLock(1);
			queue.EnqueueWithLock(new[] { 2, 3 });
			// Items enqueued alone and as an array arrive together in one batch, in order. The
			// wait gives up after five seconds.
			Assert.True(delivered.WaitOne(5000));
			Assert.Equal(new[] { 1, 2, 3 }, batches[0]);
		}

		[Fact]
		public void JsonToolsCarryAResponseThroughCompression() {
			var tools = new JsonTools { UseCompression = true };
			var result = new ValueWrapper();
			// The result holds the integer 8080 at index 0. It is read back with the same index
			// after compression and decompression.
			result.SetIntValue(0, 8080);
			string methodName;
			string message = tools.CreateResponseSerialization("GetConfiguration", new ValueWrapper(), result);
			Assert.Equal(8080, tools.ExtractResponseResult(message, out methodName).GetIntValue(0, 0, 0));
			Assert.Equal("GetConfiguration", methodName);
			// The length in front of a message counts its bytes, so text beyond ASCII is framed whole
			byte[] frame = "Rücklauf 72 °C".ToTCPMessageByteArray();
			// The first four bytes are the big-endian length of the rest. With ü and ° encoded in
			// more than one byte, this length exceeds the character count.
			Assert.Equal(frame.Length - 4, frame[0] << 24 | frame[1] << 16 | frame[2] << 8 | frame[3]);
		}
	}
}
