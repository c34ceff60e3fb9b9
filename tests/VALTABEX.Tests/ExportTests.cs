/*
 * Tests the meter-data report export as CSV, XLSX and PDF, filled from the templates in the
 * Reporttemplates folder beside the test assembly. Each test builds day-by-day meter sections with
 * Meter and wraps them with Report in an export from ExportBase.CreateExport. It then writes the
 * export to a fresh temp path with CreateFile and reads the result back: CSV as text lines, XLSX
 * as ClosedXML cells, and PDF as text from the external pdftotext tool, which must be on the path.
 * With no templates at the given folder, each export type reports unknown data and writes nothing.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using ClosedXML.Excel;
using VALTABEX.Project.Data.Export;
using Xunit;

namespace VALTABEX.Tests {
	/// <summary>
	/// Each test writes its own uniquely named temp file and deletes it once its assertions pass,
	/// so a failing test leaves its file behind for inspection.
	/// </summary>
	public class ExportTests {

		/// <summary>
		/// The templates are looked up below the test run's base directory, so they must be copied
		/// into the build output. MissingTemplateIsRefused passes a folder without templates
		/// instead.
		/// </summary>
		static readonly string TemplateFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Reporttemplates");
		/// <summary>
		/// Start of every section and of the report period. Report ends the period two days later,
		/// which matches the two diffs that most tests pass to Meter.
		/// </summary>
		static readonly DateTime From = new DateTime(2024, 3, 1);

		/// <summary>
		/// A meter section as the history analyses' report builds it: one record per day.
		/// </summary>
		static MeterSection Meter(string Description, string OpcTag, double Start, params double[] Diffs) {
			// TimestampEnd lies one day per diff after From, so two diffs end the section two days
			// after From.
			var section = new MeterSection { Description = Description, OpcTag = OpcTag, Unit = "kWh", TimestampStart = From, TimestampEnd = From.AddDays(Diffs.Length) };
			// Each record starts where the one before ended. Start 1000 with diffs 12.5 and 7
			// gives records from 1000 to 1012.5 and from 1012.5 to 1019.5.
			double value = Start;
			for (int day = 0; day < Diffs.Length; day++) {
				section.Records.Add(new MeterRecord { Timestamp = From.AddDays(day), IntervalValueStart = value, IntervalValueEnd = value + Diffs[day], IntervalValueDiff = Diffs[day] });
				value += Diffs[day];
			}
			// The section totals span all records. In that example ValueDiff is 19.5, the sum of
			// the diffs, which the CSV shows on its Verbrauch line.
			section.ValueStart = Start;
			section.ValueEnd = value;
			section.ValueDiff = value - Start;
			return section;
		}

		/// <summary>
		/// Builds the export for the type and template and sets the header fields the tests look
		/// for. The sections are appended in the order given, and that order decides which meter
		/// lands in which column or sheet.
		/// </summary>
		static ExportBase Report(ExportType Type, TemplateType Template, params DataSection[] Sections) {
			// The type and template chosen here decide the DataType and the template that
			// CreateFile later uses.
			ExportBase export = ExportBase.CreateExport(Type, Template, TemplateFolder);
			export.Creator = "Hausmeister";
			export.Description = "Liegenschaft Süd";
			export.TimestampPeriodBegin = From;
			export.TimestampPeriodEnd = From.AddDays(2);
			export.Sections.AddRange(Sections);
			return export;
		}

		/// <summary>
		/// A new GUID for each call keeps tests from writing over each other's output. The file is
		/// only named here; CreateFile creates it.
		/// </summary>
		static string OutputFile(string Extension) {
			return Path.Combine(Path.GetTempPath(), "valtabex-export-" + Guid.NewGuid() + Extension);
		}

		/// <summary>
		/// Expected numbers are formatted in the current culture, as the export writes them. Under
		/// a German culture 12.5 becomes "12,5", so the assertions hold on any machine.
		/// </summary>
		static string N(double Value) {
			return Value.ToString(CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// pdftotext writes the extracted text to standard output because of the "-" argument. The
		/// path is quoted because temp paths may contain spaces.
		/// </summary>
		static string PdfText(string File) {
			var start = new ProcessStartInfo("pdftotext", "\"" + File + "\" -") { RedirectStandardOutput = true, UseShellExecute = false };
			using (Process process = Process.Start(start)) {
				// Standard output is read to the end before WaitForExit. Waiting first could block
				// once the pipe buffer fills.
				string text = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return text;
			}
		}

		/// <summary>
		/// Checks the CSV layout. The first three lines are the header in fixed positions. The
		/// meter blocks are matched anywhere in the file, each as a Messstelle line, a Verbrauch
		/// line and rows of number;timestamp;start;end;diff.
		/// </summary>
		[Fact]
		public void CsvReportRepeatsTheSectionForEveryMeter() {
			ExportBase export = Report(ExportType.Csv, TemplateType.TableOnly, Meter("Zähler Nord", "N1", 1000, 12.5, 7), Meter("Zähler Ost", "O1", 500, 3, 4.25));
			// Meter sections make the export's data type MeterData.
			Assert.Equal(DataType.MeterData, export.DataType);
			string file = OutputFile(".csv");
			Assert.True(export.CreateFile(file));

			string[] lines = File.ReadAllLines(file);
			Assert.Equal("Liegenschaft Süd", lines[0]);
			Assert.Equal("Zeitraum;01.03.2024;03.03.2024", lines[1]);
			Assert.Equal("Erstellt von;Hausmeister", lines[2]);
			Assert.Contains("Messstelle;Zähler Nord;kWh;N1", lines);
			Assert.Contains("Verbrauch;" + N(19.5), lines);
			// The first Nord record runs from 1000 to 1012.5 with a diff of 12.5. Whole numbers
			// such as 1000 and 7 appear without decimals.
			Assert.Contains("1;01.03.2024 00:00;1000;" + N(1012.5) + ";" + N(12.5), lines);
			Assert.Contains("2;02.03.2024 00:00;" + N(1012.5) + ";" + N(1019.5) + ";7", lines);
			Assert.Contains("Messstelle;Zähler Ost;kWh;O1", lines);
			// The second Ost record starts at 500 + 3 = 503 and ends at 507.25.
			Assert.Contains("2;02.03.2024 00:00;503;" + N(507.25) + ";" + N(4.25), lines);
			// No template placeholder in braces may remain in any line.
			Assert.DoesNotContain(lines, line => line.Contains("{"));
			File.Delete(file);
		}

		/// <summary>
		/// With the combined template, each meter fills one column from C on: its name and unit in
		/// row 5, one row per day from row 6, the row number in A and the timestamp in B. With two
		/// meters, the columns from E through J stay hidden.
		/// </summary>
		[Fact]
		public void XlsxReportFillsTheTableOfTheTemplate() {
			ExportBase export = Report(ExportType.Xlsx, TemplateType.ColBarChartAndTableAndPie, Meter("Zähler Nord", "N1", 1000, 12.5, 7), Meter("Zähler Ost", "O1", 500, 3, 4.25));
			string file = OutputFile(".xlsx");
			Assert.True(export.CreateFile(file));

			using (var book = new XLWorkbook(file)) {
				IXLWorksheet sheet = book.Worksheet(1);
				Assert.Equal("Liegenschaft Süd", sheet.Cell("A1").GetText());
				Assert.Equal("Zeitraum: 01.03.2024 - 03.03.2024", sheet.Cell("A2").GetText());
				Assert.Equal("Erstellt von: Hausmeister", sheet.Cell("A3").GetText());
				Assert.Equal("Zähler Nord (kWh)", sheet.Cell("C5").GetText());
				Assert.Equal("Zähler Ost (kWh)", sheet.Cell("D5").GetText());
				// Row 7 is the second day, one day after From.
				Assert.Equal(From.AddDays(1), sheet.Cell("B7").GetDateTime());
				Assert.Equal(new[] { 1, 12.5, 3 }, new[] { sheet.Cell("A6").GetDouble(), sheet.Cell("C6").GetDouble(), sheet.Cell("D6").GetDouble() });
				Assert.Equal(new[] { 2, 7, 4.25 }, new[] { sheet.Cell("A7").GetDouble(), sheet.Cell("C7").GetDouble(), sheet.Cell("D7").GetDouble() });
				Assert.False(sheet.Column("D").IsHidden);
				Assert.True(sheet.Column("E").IsHidden && sheet.Column("J").IsHidden);
			}
			File.Delete(file);
		}

		/// <summary>
		/// The PDF is the filled sheet printed, checked only through its extracted text. The two
		/// diffs are formatted with N, so they match the culture of the printout.
		/// </summary>
		[Fact]
		public void PdfReportPrintsTheFilledSheet() {
			ExportBase export = Report(ExportType.Pdf, TemplateType.TableOnly, Meter("Zähler Nord", "N1", 1000, 12.5, 7), Meter("Zähler Ost", "O1", 500, 3, 4.25));
			string file = OutputFile(".pdf");
			Assert.True(export.CreateFile(file));

			string text = PdfText(file);
			Assert.Contains("Liegenschaft Süd", text);
			Assert.Contains("Erstellt von: Hausmeister", text);
			Assert.Contains("Zähler Nord (kWh)", text);
			Assert.Contains("Zähler Ost (kWh)", text);
			Assert.Contains(N(12.5), text);
			Assert.Contains(N(4.25), text);
			// With only two meters, the text "Wert 3" may not appear anywhere in the printout.
			Assert.DoesNotContain("Wert 3", text);
			File.Delete(file);
		}

		/// <summary>
		/// The folder under the temp path is never created here. For each of the three export
		/// types, DataType stays UnknownData, and CreateFile returns false without leaving a file
		/// at the target.
		/// </summary>
		[Fact]
		public void MissingTemplateIsRefused() {
			string folder = Path.Combine(Path.GetTempPath(), "valtabex-no-templates");
			foreach (ExportType type in new[] { ExportType.Csv, ExportType.Xlsx, ExportType.Pdf }) {
				ExportBase missing = ExportBase.CreateExport(type, TemplateType.TableOnly, folder);
				missing.Sections.Add(Meter("Zähler Nord", "N1", 1000, 12.5));
				Assert.Equal(DataType.UnknownData, missing.DataType);
				string file = OutputFile(".out");
				Assert.False(missing.CreateFile(file));
				Assert.False(File.Exists(file));
			}
		}

		/// <summary>
		/// A single section whose records carry IntervalRefValue gets one Vergleichswert column in
		/// D, and E is hidden. A second section a year earlier is taken as a comparison period: its
		/// timestamps go in D, its diffs go in E as Vergleichswert, and F is hidden.
		/// </summary>
		[Fact]
		public void MeterTableAddsReferenceOrComparisonPeriodColumns() {
			MeterSection withReference = Meter("Zähler Nord", "N1", 1000, 12.5, 7);
			((MeterRecord)withReference.Records[0]).IntervalRefValue = 11;
			((MeterRecord)withReference.Records[1]).IntervalRefValue = 8;
			// Its diffs of 9 and 6 are the values expected in E6 and E7.
			MeterSection lastYear = Meter("Zähler Nord", "N1", 600, 9, 6);
			// Only the record timestamps move back a year. TimestampStart and TimestampEnd of the
			// section keep the dates set by Meter.
			lastYear.Records.ForEach(record => record.Timestamp = record.Timestamp.AddYears(-1));

			// Runs the same report twice, first with the reference values and then with the
			// comparison period. sections.Length tells the two apart in the assertions.
			foreach (var sections in new[] { new[] { withReference }, new[] { Meter("Zähler Nord", "N1", 1000, 12.5, 7), lastYear } }) {
				string file = OutputFile(".xlsx");
				Assert.True(Report(ExportType.Xlsx, TemplateType.ColBarChartOnly, sections).CreateFile(file));
				using (var book = new XLWorkbook(file)) {
					IXLWorksheet sheet = book.Worksheet(1);
					// In both set-ups the first diff of the current meter stays in C6.
					Assert.Equal(12.5, sheet.Cell("C6").GetDouble());
					if (sections.Length == 1) {
						Assert.Equal("Vergleichswert", sheet.Cell("D5").GetText());
						Assert.Equal(new[] { 11.0, 8 }, new[] { sheet.Cell("D6").GetDouble(), sheet.Cell("D7").GetDouble() });
						Assert.True(sheet.Column("E").IsHidden);
					} else {
						Assert.Equal("Zeitstempel", sheet.Cell("D5").GetText());
						Assert.Equal("Vergleichswert", sheet.Cell("E5").GetText());
						Assert.Equal(From.AddYears(-1), sheet.Cell("D6").GetDateTime());
						Assert.Equal(new[] { 9.0, 6 }, new[] { sheet.Cell("E6").GetDouble(), sheet.Cell("E7").GetDouble() });
						Assert.True(sheet.Column("F").IsHidden);
					}
				}
				File.Delete(file);
			}
		}

		[Fact]
		public void PieAndPerMeterReportsPlaceEachMeterApart() {
			string pie = OutputFile(".xlsx"), perMeter = OutputFile(".xlsx");
			Assert.True(Report(ExportType.Xlsx, TemplateType.PieChartOnly, Meter("Zähler Nord", "N1", 1000, 12.5, 7), Meter("Zähler Ost", "O1", 500, 3, 4.25)).CreateFile(pie));
			Assert.True(Report(ExportType.Xlsx, TemplateType.ColBarChartAndPieChart, Meter("Zähler Nord", "N1", 1000, 12.5, 7), Meter("Zähler Ost", "O1", 500, 3, 4.25)).CreateFile(perMeter));

			using (var book = new XLWorkbook(pie)) {
				IXLWorksheet sheet = book.Worksheet(1);
				Assert.Equal("Zähler Ost (kWh)", sheet.Cell("B7").GetText());
				Assert.Equal(new[] { 12.5, 3 }, new[] { sheet.Cell("C6").GetDouble(), sheet.Cell("C7").GetDouble() });
			}
			using (var book = new XLWorkbook(perMeter)) {
				Assert.Equal("Zähler Nord (kWh)", book.Worksheet(2).Cell("C1").GetText());
				Assert.Equal(7, book.Worksheet(2).Cell("C3").GetDouble());
				Assert.Equal("Zähler Ost (kWh)", book.Worksheet(3).Cell("C1").GetText());
				Assert.Equal(4.25, book.Worksheet(3).Cell("C3").GetDouble());
			}
			File.Delete(pie);
			File.Delete(perMeter);
		}
	}
}
