/*
 * Serves the HistoryAnalyses and Reports remote methods: it fetches data point history from the
 * hosting project's history service, reduces, filters and pages it for the client, and builds
 * report files from meter data. Each history fetch subscribes a handler to a history event, sends
 * the request, blocks on an AutoResetEvent for a bounded time and then unsubscribes. When no reply
 * arrives in time, the data stays null and the returned result leaves success unset. Reports are
 * rendered through an export picked by presentation and export type, written to a temp folder,
 * then handed out as a file download ticket or stored in the BinaryData and Reports tables.
 * Archived reports are listed and downloaded from those tables, limited to the caller's own
 * reports and public ones.
 */
using VALTABEX.Interface;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration.Data;
using VALTABEX.Interface.Project.Data;
using VALTABEX.Interface.Project.Data.Live;
using VALTABEX.Interface.Static;
using VALTABEX.Interface.Static.Filters;
using VALTABEX.Project.Data.Export;
using VALTABEX.Project.Extensions.Portal.ClassExtensions;
using VALTABEX.Project.Extensions.Portal._00_Core.ClassExtensions;
using VALTABEX.Project.Extensions.Portal._40_HistoryAnalyses.WebHelper;
using ExtDirectStack;
using ExtDirectStack.Attributes;
using ExtDirectStack.ClassExtensions;
using ExtDirectStack.Invoker;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using System.Diagnostics;
using System.Reflection;
using System.IO;
using VALTABEX.Repository;
using Tools = VALTABEX.Project.Extensions.Connectivity.DAE.Tools;

using System.Xml.Linq;



namespace VALTABEX.Project.Extensions.Portal._40_HistoryAnalyses.Logic
{
	/// <summary>
	/// Every method reads data point configuration and history through the hosting project given to
	/// the constructor.
	/// </summary>
	internal class HistoryAnalysesLogic
	{
		/// <summary>
		/// Supplies configuration data points, the access manager, the project description and the
		/// history service used by every request below.
		/// </summary>
		private VALTABEX.Interface.Project.IBCONProject _HostingProject;
		private Controller _Controller;

		public HistoryAnalysesLogic(IBCONProject project, Controller controller)
		{
			this._HostingProject = project;
			this._Controller = controller;
		}

		/// <summary>
		/// Fetches raw history of one data point between from and to, and blocks the calling thread
		/// until the matching reply arrives or 60 seconds pass. The request is tagged with a fresh
		/// GUID under the "requestId" context. The handler picks out only the reply carrying that
		/// same pair, which ignores events the shared history service raises for other concurrent
		/// callers. Returns null when the wait times out.
		/// </summary>
		private VALTABEX.Interface.Project.Data.Live.ILiveDataPoint[] LoadHistoryData(string datapointId, DateTime from, DateTime to)
		{
			IMethodMetadata metadate = new MethodMetadata();
			IMethodInformation methodInformation = new MethodInformation();
			methodInformation.Message = Guid.NewGuid().ToString();
			methodInformation.MethodContext = "requestId";
			metadate.AddMethodInformation(methodInformation);

			// Starts unsignalled; the handler sets it only after the matching reply has been
			// stored, which releases the WaitOne below.
			var waitHandle = new AutoResetEvent(false);

			VALTABEX.Interface.Project.Data.Live.ILiveDataPoint[] resultDatapoints = null;

			// Runs on whichever thread raises the event. It scans every method information entry
			// in the reply and accepts it only when both the context and the message equal this
			// request's tag.
			var onGetDataPoints = new LiveDataPointsEvent(delegate(object sender, LiveDataPointsEventArgs e)
			{
				foreach (var interfaceObject in e.Metadata.MethodInformation)
				{
					if ("requestId" == interfaceObject.MethodContext && interfaceObject.Message == methodInformation.Message)
					{
						resultDatapoints = e.LiveDataPoints;

						waitHandle.Set();
						break;
					}
				}
			});

			// The history request addresses the point by its DatabaseID from configuration, not by
			// the id the caller passed in.
			var id = this._HostingProject.Configuration.DataPoints.GetDataPoint(datapointId).DatabaseID;

			// Subscribing before the request is sent means a reply raised quickly, even during
			// GetDataPoints itself, still reaches the handler.
			this._HostingProject.Data.DataPoints.History.OnGetDataPoints += onGetDataPoints;
			// Builds a tab-separated list of key/value pairs: table name, database id, start time
			// and end time. The doubled braces are format escapes, so keys come out literally, as
			// in {Meta.TableName}. from and to use the current culture's default DateTime text.
			var request = string.Format("{{Meta.TableName}}\tDataValuesNumeric\t{{Meta.DatabaseID}}\t{0}\t{{Timestamp.DateTimeFrom}}\t{1}\t{{Timestamp.DateTimeTo}}\t{2}", id, from, to);

			this._HostingProject.Data.DataPoints.History.GetDataPoints(request, ref metadate);

			// The bool returned by WaitOne is ignored, so on timeout resultDatapoints simply stays
			// null and callers treat that as no data.
			waitHandle.WaitOne(60000);
			// Removing the handler after the wait keeps later replies from writing into this
			// finished call's locals.
			this._HostingProject.Data.DataPoints.History.OnGetDataPoints -= onGetDataPoints;

			return resultDatapoints;
		}

		/// <summary>
		/// Names an interval code in download file names. -1 stands for monthly reduction, and 3600
		/// and 86400 for hourly and daily values. Any other code appears as its plain number.
		/// </summary>
		private Dictionary<int, string> _IntervalNames = new Dictionary<int, string>()
		{
			{ -1, "Monatswerte" },
			{ 3600, "Stundenwerte" },
			{ 86400, "Tageswerte" },
		};

		/// <summary>
		/// Loads raw history, then reduces it by the interval code. -1 calls ReduceByMonth, and a
		/// positive value is passed to ReduceByInterval. Zero or any other negative code returns
		/// the raw points unchanged, and a null load passes through as null.
		/// </summary>
		private VALTABEX.Interface.Project.Data.Live.ILiveDataPoint[] LoadReducedHistoryData(string datapointId, DateTime from, DateTime to, int interval)
		{
			var history = LoadHistoryData(datapointId, from, to);
			if (history != null)
			{
				if (interval == -1)
				{
					history = DataManipulation.ReduceByMonth(history, from, to);
				}
				else if (interval > 0)
				{
					history = DataManipulation.ReduceByInterval(history, from, to, interval);
				}
			}
			return history;
		}

		/// <summary>
		/// Builds "Description (from - to) - IntervalName.ext" and passes it through
		/// FileUtility.FilenameEncode. Times are written as yyyy-MM-dd-HH-mm, so they contain no
		/// colons. For example, interval 86400 with ExportType.Pdf ends in " - Tageswerte.pdf",
		/// while interval 900 ends in " - 900.pdf".
		/// </summary>
		private string buildReportDownloadFileName(string datapointId, DateTime from, DateTime to, int interval, ExportType exportType)
		{
			var fileName = string.Format("{0} ({1} - {2}) - {3}.{4}", _HostingProject.Configuration.DataPoints.GetDataPoint(datapointId).Description,
				from.ToString("yyyy-MM-dd-HH-mm"), to.ToString("yyyy-MM-dd-HH-mm"),
				_IntervalNames.ContainsKey(interval) ? _IntervalNames[interval] : Convert.ToString(interval),
				exportType.ToString().ToLower());

			return FileUtility.FilenameEncode(fileName);
		}

		/// <summary>
		/// Looks up an archived report, but only one the caller created or one marked public. On a
		/// hit it rebuilds the PDF file name from the stored period, interval and data point, and
		/// returns a database download ticket for the stored binary. An unknown id or a report the
		/// caller may not see leaves success unset and result empty.
		/// </summary>
		[ExportMethod("HistoryAnalyses")]
		public object GetDownloadTicketForArchivedReport(int reportId, MetaInformation metaInformation)
		{
			ExtDirectResult result = new ExtDirectResult();
			int binaryDataId = -1;

			DateTime from, to;
			int interval = -2;
			string datapoint = string.Empty;

			using (var connection = DbConnector.PooledOpenConnection)
			using (var downloadCmd = connection.CreateCommand())
			{
				// The ? placeholders are positional, so parameters must be added in the order they
				// appear in the SQL: report id first, then the operator id. The names given to
				// AddWithValue only label them.
				downloadCmd.CommandText = @"SELECT ""BINARY_DATA"", ""FROM"", ""TO"", ""INTERVAL"", ""DATAPOINT"" FROM Reports WHERE ID = ? AND (CREATED_BY = ? OR IS_PUBLIC = 1)";
				downloadCmd.Parameters.AddWithValue("@ID", reportId);
				downloadCmd.Parameters.AddWithValue("@USER_ID", metaInformation.Session.GetOperator().ID);

				using (var reader = downloadCmd.ExecuteReader())
				{
					// Only the first matching row is used; ID is expected to select a single
					// report.
					if (reader.HasRows && reader.Read())
					{
						binaryDataId = reader["BINARY_DATA"].AsType<int>();

						from = reader["FROM"].AsType<DateTime>();
						to = reader["TO"].AsType<DateTime>();
						interval = reader["INTERVAL"].AsType<int>();

						datapoint = reader["DATAPOINT"].AsType<string>();

						var fileName = buildReportDownloadFileName(datapoint, from, to, interval, ExportType.Pdf);

						result.success = true;
						result.result = metaInformation.Session.CreateDatabaseDownloadTicket(binaryDataId, fileName);
					}

					reader.Close();
				}

			}

			return result;
		}

		/// <summary>
		/// Asks the history service for per-interval values of the listed data points, and waits up
		/// to 30 seconds for the OnGetHistoryDataPerInterval reply. The time zone offset sent is 0.
		/// total is the count before paging. Paging is applied only when both page and limit are
		/// positive: for example, start 20 and limit 10 select the range 20 to 30. Otherwise every
		/// row is returned.
		/// </summary>
		[ExportMethod("HistoryAnalyses")]
		public object GetHistoryDataPerInterval(int page, int start, int limit, FilterLink filters, List<Sorter> sorters, List<Grouper> groups, List<string> properties, DateTime timeFrom, DateTime timeTo, long offset, long interval, List<string> dataPoints)
		{
			ExtDirectResult result = new ExtDirectResult();

			var datapoints = dataPoints.ToArray();
			// Convert.ToInt32 throws OverflowException for a long outside the int range.
			var intervalInt = Convert.ToInt32(interval);

			var timeZoneOffset = 0;

			_HostingProject.Data.DataPoints.History.GetMSSQLDataStoreState();
			var waitHandle = new System.Threading.AutoResetEvent(false);

			List<VALTABEX.Interface.Project.Data.Live.IHistoryDataPerInterval> historyData = null;

			var eventHandler = new LiveDataPointsHistoryEvent((sender, e) =>
			{
				historyData = new List<VALTABEX.Interface.Project.Data.Live.IHistoryDataPerInterval>(e.HistoryData);

				waitHandle.Set();
			});

			_HostingProject.Data.DataPoints.History.OnGetHistoryDataPerInterval += eventHandler;

			// Both bounds are sent as ISO 8601 round-trip ("o") strings, which keep the
			// DateTimeKind offset information.
			_HostingProject.Data.DataPoints.History.GetHistoryDataPerInterval(timeFrom.ToString("o"), timeTo.ToString("o"), timeZoneOffset, intervalInt, datapoints);


			// On timeout historyData stays null, and the result below is returned with success
			// unset.
			waitHandle.WaitOne(30000);
			_HostingProject.Data.DataPoints.History.OnGetHistoryDataPerInterval -= eventHandler;

			if(historyData != null)
			{
				result.total = historyData.Count;
				result.result = (page > 0 && limit > 0 ? historyData.IndexRange(start, start + limit) : historyData).SelectPropertiesFromItems(properties);

				result.success = true;
			}

			return result;
		}

		/// <summary>
		/// Same request/wait pattern as the per-interval method, but on the monthly event and with
		/// the client's time zone offset converted to int. Paging here depends only on start being
		/// zero or more. For example, start 0 and limit 25 pass the range 0 to 25, while a negative
		/// start returns every row.
		/// </summary>
		[ExportMethod("HistoryAnalyses")]
		public object GetHistoryDataPerMonth(int page, int start, int limit, FilterLink filters, List<Sorter> sorters, List<Grouper> grouper, List<string> properties, DateTime timeFrom, DateTime timeTo, long timeZoneOffset, List<string> dataPoints)
		{
			ExtDirectResult result = new ExtDirectResult();

			string[] datapoints = dataPoints.ToArray();
			var timeZoneOffsetInt = Convert.ToInt32(timeZoneOffset);

			var waitHandle = new System.Threading.AutoResetEvent(false);

			List<VALTABEX.Interface.Project.Data.Live.IHistoryDataPerInterval> historyData = null;

			var eventHandler = new LiveDataPointsHistoryEvent((sender, e) =>
			{
				historyData = new List<VALTABEX.Interface.Project.Data.Live.IHistoryDataPerInterval>(e.HistoryData);

				waitHandle.Set();
			});

			_HostingProject.Data.DataPoints.History.OnGetHistoryDataPerMonth += eventHandler;

			_HostingProject.Data.DataPoints.History.GetHistoryDataPerMonth(timeFrom.ToString("o"), timeTo.ToString("o"), timeZoneOffsetInt, datapoints);

			waitHandle.WaitOne(30000);
			_HostingProject.Data.DataPoints.History.OnGetHistoryDataPerMonth -= eventHandler;

			if(historyData != null)
			{
				result.total = historyData.Count;
				result.result = (start >= 0 ? historyData.IndexRange(start, start + limit) : historyData).SelectPropertiesFromItems(properties);

				result.success = true;
			}

			return result;
		}

		/// <summary>
		/// Loads raw history, then thins it with ReduceByTimeline to at most maximumResultCount
		/// points across from..to. Next it applies the client filters, keeps the requested
		/// properties and converts Timestamp into a DateTime. total is taken after reduction but
		/// before filtering, so it can exceed the number of items returned.
		/// </summary>
		[ExportMethod("HistoryAnalyses")]
		public object GetReducedHistoryData(string datapointId, DateTime from, DateTime to, int maximumResultCount, FilterLink filters, List<string> properties)
		{
			ExtDirectResult result = new ExtDirectResult();

			var history = LoadHistoryData(datapointId, from, to);
			if (history != null)
			{
				history = DataManipulation.ReduceByTimeline(history, from, to, maximumResultCount);

				var items = history.FilterBy(filters).SelectPropertiesFromItems(properties);

				var final = new List<Dictionary<string, object>>();

				foreach (var item in items)
				{
					if (item.ContainsKey("Timestamp"))
					{
						// The cast requires Timestamp to hold a boxed double.
						// Tools.TimeFromSecSince1904 turns that number into the DateTime sent to
						// the client.
						item["Timestamp"] = Tools.TimeFromSecSince1904((double)item["Timestamp"]);
					}

					final.Add(item);
				}

				result.total = history.Length;
				result.result = final;
				result.success = true;
			}

			return result;
		}

		/// <summary>
		/// Works like GetReducedHistoryData, but the reduction comes from the interval code through
		/// LoadReducedHistoryData: -1 gives months, a positive value gives buckets, and any other
		/// value returns raw points. The Timestamp conversion and the meaning of total are the
		/// same.
		/// </summary>
		[ExportMethod("HistoryAnalyses")]
		public object GetHistoryData(
			string datapointId, DateTime @from, DateTime to, int intervall,
			FilterLink filters, List<string> properties)
		{
			ExtDirectResult result = new ExtDirectResult();
			var metadate = new MethodMetadata();
			var methodInformation = new MethodInformation();
			methodInformation.Message = Guid.NewGuid().ToString();
			methodInformation.MethodContext = "requestId";
			metadate.AddMethodInformation(methodInformation);

			var history = LoadReducedHistoryData(datapointId, from, to, intervall);
			if (history != null)
			{
				var items = history.FilterBy(filters).SelectPropertiesFromItems(properties);

				var final = new List<Dictionary<string, object>>();

				foreach (var item in items)
				{
					if (item.ContainsKey("Timestamp"))
					{
						item["Timestamp"] = Tools.TimeFromSecSince1904((double)item["Timestamp"]);
					}

					final.Add(item);
				}

				result.total = history.Length;
				result.result = final;
				result.success = true;
			}

			return result;
		}

		[ExportMethod("HistoryAnalyses")]
		public object CreateUserDefinedReport(ReportParameters reportParameters, string name, bool isPublic, bool archiveReport, MetaInformation metaInformation)
		{
			var result = new ExtDirectResult();

			//Reportdaten  holen
			var meterRecords = GetMeterData(reportParameters.DatapointIds, reportParameters.From, reportParameters.To, reportParameters.Interval);
			// Comparison meter records are fetched only when the parameters ask for a comparison
			// period; otherwise this stays null.
			List<IHistoryDataPerInterval> comparisonMeterRecords = null;
			var datapoints = new IConfigurationDataPoint[reportParameters.DatapointIds.Count];
			// Without a comparison period this is just the comparison start. With one, it becomes
			// that start plus the main period's length. For example, a 7-day main period and
			// comparison start S give S plus 7 days.
			var comparisonEndTime = reportParameters.ComparisonPeriodFrom;

			// Configurations are resolved in the order of DatapointIds. That order must match the
			// value columns in each meter record, because index i is used for both.
			for (int i = 0; i < reportParameters.DatapointIds.Count; i++)
			{
				datapoints[i] = _HostingProject.Configuration.DataPoints.GetDataPoint(reportParameters.DatapointIds[i]);
			}

			if (reportParameters.HasComparisonPeriod)
			{
				comparisonEndTime = reportParameters.ComparisonPeriodFrom + (reportParameters.To - reportParameters.From);
				comparisonMeterRecords = GetMeterData(reportParameters.DatapointIds, reportParameters.ComparisonPeriodFrom, comparisonEndTime, reportParameters.Interval);
			}

			VALTABEX.Interface.Project.Data.Live.ILiveDataPoint[] referenceData = null;
			// The reference point is reduced with the same interval code as the meter data, so its
			// rows can line up with the meter records by index.
			if (!string.IsNullOrEmpty(reportParameters.ReferenceDataPoint))
			{
				referenceData = LoadReducedHistoryData(reportParameters.ReferenceDataPoint, reportParameters.From,
					reportParameters.To, reportParameters.Interval);
			}

			var templateType = default(VALTABEX.Project.Data.Export.TemplateType);

			// Translates the requested presentation into a report template; any presentation not
			// listed falls back to the default TemplateType.
			if (reportParameters.Presentation == Presentation.ColumnBarChartAndGrid)
			{
				templateType = TemplateType.ColBarChartAndTableAndPie;
			}
			else if (reportParameters.Presentation == Presentation.ColumnBarChartOnly)
			{
				templateType = TemplateType.ColBarChartOnly;
			}
			else if (reportParameters.Presentation == Presentation.PieChartOnly)
			{
				templateType = TemplateType.PieChartOnly;
			}
			else if (reportParameters.Presentation == Presentation.StackedBarChartAndGrid)
			{
				templateType = TemplateType.StackedBarChartAndTable;
			}
			else if (reportParameters.Presentation == Presentation.StackedBarChartOnly)
			{
				templateType = TemplateType.StackedBarChartOnly;
			}
			else if (reportParameters.Presentation == Presentation.GridOnly)
			{
				templateType = TemplateType.TableOnly;
			}
			else if (reportParameters.Presentation == Presentation.MultibleColumnBarCharts)
			{
				templateType = TemplateType.ColBarChartAndPieChart;
			}
			else
			{
				templateType = default(TemplateType);
			}

			// Templates are looked up in the Reporttemplates folder beside the executing assembly.
			var dir = Path.Combine(System.Reflection.Assembly.GetExecutingAssembly().GetAssemblyDirectory(), "Reporttemplates");

			// The export type decides the file format, while the template type and template folder
			// shape the layout.
			var export = VALTABEX.Project.Data.Export.ExportBase.CreateExport(reportParameters.ExportType, templateType, dir);


			export.TimestampPeriodBegin = reportParameters.From;
			export.TimestampPeriodEnd = reportParameters.To;
			export.Creator = metaInformation.Session.GetOperator().Login;
			export.Description = _HostingProject.Description;

			// Adds one section per data point, in DatapointIds order. Each meter record row
			// contributes this point's column i. Its timestamps are converted to local time, and
			// TimestampUtc keeps the value as delivered.
			for (int i = 0; i < datapoints.Length; i++)
			{
				var datapoint = datapoints[i];
				var section = new MeterSection();
				section.Description = datapoint.Description;
				section.OpcTag = datapoint.OPCTag;
				section.TimestampStart = reportParameters.From;
				section.TimestampEnd = reportParameters.To;
				section.Unit = datapoint.Unit;

				for (int r = 0; r < meterRecords.Count; r++)
				{
					var meterRecord = meterRecords[r];

					var rec = new MeterRecord
					{
						IntervalValueDiff = meterRecord.Values[i],
						IntervalValueEnd = meterRecord.EndValues[i],
						IntervalValueStart = meterRecord.StartValues[i],
						Timestamp = meterRecord.TimeStamp.ToLocalTime(),
						TimestampUtc = meterRecord.TimeStamp,
						TimestampIntervalBegin = meterRecord.IntervalStart.ToLocalTime(),
						TimestampIntervalEnd = meterRecord.IntervalEnd.ToLocalTime()
					};

					if (!string.IsNullOrEmpty(reportParameters.ReferenceDataPoint))
					{
						// Reference values are taken by row index r, so the reference series needs
						// at least as many rows as there are meter records.
						rec.IntervalRefValue = referenceData[r].ValueDouble;
					}

					section.Records.Add(rec);
				}

				// Section totals take the start value of the first record and the end value of the
				// last one. With no meter records, First and Last throw InvalidOperationException.
				section.ValueEnd = section.Records.Last().AsType<MeterRecord>().IntervalValueEnd;
				section.ValueStart = section.Records.First().AsType<MeterRecord>().IntervalValueStart;

				section.ValueDiff = section.ValueEnd - section.ValueStart;

				export.Sections.Add(section);
			}

			//Anschlussvorjahreswert innerhalb der ersten Datapoint Section zwischenspeichern
			if (reportParameters.HasComparisonPeriod)
			{
				// The comparison section uses only the first data point and its value column 0,
				// and is appended after all main sections. Here timestamps stay as delivered, and
				// TimestampUtc is derived with ToUniversalTime.
				var datapoint = datapoints.First();
				var section = new MeterSection();
				section.Description = datapoint.Description;
				section.OpcTag = datapoint.OPCTag;
				section.TimestampStart = reportParameters.ComparisonPeriodFrom;
				section.TimestampEnd = comparisonEndTime;
				section.Unit = datapoint.Unit;

				for (int r = 0; r < comparisonMeterRecords.Count; r++)
				{
					var meterRecord = comparisonMeterRecords[r];

					var rec = new MeterRecord
					{
						IntervalValueDiff = meterRecord.Values[0],
						IntervalValueEnd = meterRecord.EndValues[0],
						IntervalValueStart = meterRecord.StartValues[0],
						Timestamp = meterRecord.TimeStamp,
						TimestampIntervalBegin = meterRecord.IntervalStart,
						TimestampIntervalEnd = meterRecord.IntervalEnd,
						TimestampUtc = meterRecord.TimeStamp.ToUniversalTime()
					};

					section.Records.Add(rec);
				}

				section.ValueStart = section.Records.First().AsType<MeterRecord>().IntervalValueStart;
				section.ValueEnd = section.Records.Last().AsType<MeterRecord>().IntervalValueEnd;

				section.ValueDiff = section.ValueEnd - section.ValueStart;

				export.Sections.Add(section);
			}


			// The file name is built from the first data point and the main period only, even when
			// several points are in the report.
			var downloadFile = buildReportDownloadFileName(reportParameters.DatapointIds.First(), reportParameters.From, reportParameters.To, reportParameters.Interval, reportParameters.ExportType);

			// Output goes to a valtabex_data folder under the system temp path, which is created
			// on first use.
			var fileDir = Path.Combine(Path.GetTempPath(), "valtabex_data");
			var localFile = Path.Combine(fileDir, downloadFile);

			if (!Directory.Exists(fileDir)) Directory.CreateDirectory(fileDir);
			export.CreateFile(localFile);

			var downloadTicket = string.Empty;

			// When archiving, the file bytes go into BinaryData and a Reports row points at them.
			// Otherwise the temp file itself is offered for download.
			if (archiveReport)
			{
				int binaryDataId = -1;

				using (var connection = DbConnector.PooledOpenConnection)
				{
					using (var insertBinaryDataCmd = connection.CreateCommand())
					{
						insertBinaryDataCmd.CommandText = @"INSERT INTO BinaryData(DATA, MIMETYPE) OUTPUT INSERTED.ID VALUES(?, 'application/pdf')";
						// The parameter receives the file bytes before the temp file is deleted on
						// the next step, so from here on those bytes are the only copy.
						insertBinaryDataCmd.Parameters.AddWithValue("@DATA", File.ReadAllBytes(localFile));

						File.Delete(localFile);

						try
						{
							object lastInsertID = null;
							lastInsertID = insertBinaryDataCmd.ExecuteScalar();
							// If the insert fails, binaryDataId stays -1, no report row is written and the
							// returned ticket is empty with success set to false.
							binaryDataId = Convert.ToInt32(lastInsertID);
						}
						catch (Exception ex)
						{
							// A failed insert is only logged, so the code continues with
							// binaryDataId still -1.
							DebugHandler.Cle(ex.Message, EventLogEntryType.Error);
						}
					}

					var rowId = -1;

					// The report row and data point mappings are written only when the binary
					// insert returned an id.
					if (binaryDataId >= 0)
					{
						using (var saveReportCmd = connection.CreateCommand())
						{
							// Slots {0} and {1} receive the COMMENT column and an extra ? when a
							// comment exists, or nothing otherwise. @COMMENT is added last,
							// matching the final positional placeholder.
							var sql = @"INSERT INTO Reports(""CREATIONTIME"", ""FROM"", ""TO"", ""INTERVAL"", ""DATAPOINT"", ""CREATED_BY"", ""IS_PUBLIC"", ""NAME"", ""BINARY_DATA"" {0})
                                                                    OUTPUT INSERTED.ID
                                                                    VALUES(?, ?, ?, ?, ?, ?, ?, ?, ? {1})";


							saveReportCmd.Parameters.AddWithValue("@CREATIONTIME", DateTime.Now).Scale = 7;
							saveReportCmd.Parameters.AddWithValue("@FROM", reportParameters.From).Scale = 7;
							saveReportCmd.Parameters.AddWithValue("@TO", reportParameters.To).Scale = 7;
							saveReportCmd.Parameters.AddWithValue("@INTERVAL", reportParameters.Interval);
							saveReportCmd.Parameters.AddWithValue("@DATAPOINT", reportParameters.DatapointIds.FirstOrDefault());
							saveReportCmd.Parameters.AddWithValue("@CREATED_BY", metaInformation.Session.GetOperator().ID);
							saveReportCmd.Parameters.AddWithValue("@IS_PUBLIC", isPublic);
							saveReportCmd.Parameters.AddWithValue("@NAME", name);
							saveReportCmd.Parameters.AddWithValue("@BINARY_DATA", binaryDataId);

							if (string.IsNullOrEmpty(reportParameters.Comment))
							{
								sql = String.Format(sql, "", "");
							}
							else
							{
								sql = String.Format(sql, @",""COMMENT""", ", ?");
								saveReportCmd.Parameters.AddWithValue("@COMMENT", reportParameters.Comment);
							}

							saveReportCmd.CommandText = sql;

							// OUTPUT INSERTED.ID makes ExecuteScalar return the new report's id. A
							// download ticket is issued only when that id is positive.
							rowId = Convert.ToInt32(saveReportCmd.ExecuteScalar());
							if (rowId > 0)
							{
								downloadTicket = metaInformation.Session.CreateDatabaseDownloadTicket(binaryDataId, downloadFile);
							}
						}

						// Writes one ReportDataPoints row per data point of the report, each keyed
						// by the report id returned above.
						foreach (var datapoint in datapoints)
						{
							using (var insertReportDatapointMappingCmd = connection.CreateCommand())
							{
								insertReportDatapointMappingCmd.CommandText = @"INSERT INTO ""ReportDataPoints""(""REPORT_ID"", ""DATAPOINT_ID"") VALUES(?, ?)";
								insertReportDatapointMappingCmd.Parameters.AddWithValue("@REPORT_ID", rowId);
								insertReportDatapointMappingCmd.Parameters.AddWithValue("@DATAPOINT_ID", datapoint.ID);
								insertReportDatapointMappingCmd.ExecuteNonQuery();
							}
						}
					}
				}
			}
			else
			{
				// Hands out a download ticket for the temp file itself; no database rows are
				// written in this branch.
				downloadTicket = metaInformation.Session.CreateFileSystemDownloadTicket(localFile, true, "", downloadFile);
			}

			// A non-archived report always reports success. An archived one succeeds only if a
			// ticket was created, which requires both inserts to return ids.
			result.success = !archiveReport || !string.IsNullOrEmpty(downloadTicket);
			result.result = downloadTicket;

			return result;
		}
		/// <summary>
		/// Gets all reports created by the user and all public reports
		/// </summary>
		[ExportMethod("Reports")]
		public object GetReportList(int page, int start,
										int limit, FilterLink filters,
										List<Sorter> sorters, List<string> properties, MetaInformation metaInformation)
		{
			// The operator id limits the query to the caller's own reports plus public ones.
			string userId = metaInformation.Session.GetOperator().ID;

			ExtDirectResult result = new ExtDirectResult();

			List<ReportMetaData> reports = new List<ReportMetaData>();

			try
			{
				using (var connection = DbConnector.PooledOpenConnection)
				{
					using (var reportCmd = connection.CreateCommand())
					{
						// HAS_COMMENT is computed in SQL as 0 or 1, so the client can tell that a
						// comment exists without inspecting the text.
						reportCmd.CommandText = @"SELECT ""ID"", ""CREATIONTIME"", ""FROM"", ""TO"", ""COMPARISONPERIOD_START"", ""INTERVAL"", ""DATAPOINT"", ""REF_DATAPOINT"", ""CREATED_BY"", ""IS_PUBLIC"", ""NAME"", CASE WHEN ""COMMENT"" IS NULL THEN 0 ELSE 1 END AS HAS_COMMENT, ""COMMENT""
                                        FROM ""Reports""
                                        WHERE ""CREATED_BY"" = ? OR ""IS_PUBLIC"" = 1";
						reportCmd.Parameters.AddWithValue("@USER_ID", userId);

						using (var reader = reportCmd.ExecuteReader())
						{
							if (reader.HasRows)
							{
								while (reader.Read())
								{
									var rowId = reader["ID"].AsType<int>();
									var creationTime = reader["CREATIONTIME"].AsType<DateTime>();
									var from = reader["FROM"].AsType<DateTime>();
									var to = reader["TO"].AsType<DateTime>();
									// Nullable columns are checked with IsDBNull before
									// conversion. A missing comparison start becomes null, a
									// missing reference point becomes null, and a missing comment
									// becomes an empty string.
									var comparisonPeriodStart = !reader.IsDBNull(reader.GetOrdinal("COMPARISONPERIOD_START")) ? reader["COMPARISONPERIOD_START"].AsType<DateTime?>() : new DateTime?();
									var interval = reader["INTERVAL"].AsType<int>();
									var datapoint = reader["DATAPOINT"].AsType<string>();
									var refDatapoint = reader.IsDBNull(reader.GetOrdinal("REF_DATAPOINT")) ? null : reader["REF_DATAPOINT"].AsType<string>();
									var createdBy = reader["CREATED_BY"].AsType<string>();
									var hasComments = Convert.ToBoolean(reader["HAS_COMMENT"]);
									var comment = reader.IsDBNull(reader.GetOrdinal("COMMENT")) ? "" : reader["COMMENT"].AsType<string>();
									var isPublic = reader["IS_PUBLIC"].AsType<bool>();
									var name = reader["NAME"].AsType<string>();

									// When the access manager does not know the creator id, the
									// creator's raw id is shown instead of a login.
									var creator = _HostingProject.Configuration.AccessManager.GetOperator(createdBy);

									// Stored times are stamped as Local with SpecifyKind. This
									// changes only their kind, not their value, so serialization
									// treats them as local time.
									reports.Add(
										new ReportMetaData
										{
											id = rowId,
											creationTime = DateTime.SpecifyKind(creationTime, DateTimeKind.Local),
											from = DateTime.SpecifyKind(from, DateTimeKind.Local),
											to = DateTime.SpecifyKind(to, DateTimeKind.Local),
											comparisonPeriodStart = comparisonPeriodStart,
											interval = interval,
											datapoint = datapoint,
											datapointDesc = _HostingProject.Configuration.DataPoints.GetDataPoint(datapoint).Description,
											refDatapoint = refDatapoint,
											refDatapointDesc = refDatapoint == null ? null : _HostingProject.Configuration.DataPoints.GetDataPoint(refDatapoint).Description,
											createdBy = creator != null ? creator.Login : createdBy,
											hasComment = hasComments,
											comment = comment,
											isPublic = isPublic,
											name = name
										}
									);
								}
							}
						}
					}

					connection.Close();
				}

				// total counts every visible report before filtering and paging, so the client
				// still sees the full count.
				var reportsTotal = reports.Count;
				// With no sorters, the list is ordered by id ascending.
				var final = reports.FilterBy(filters).OrderBy(sorters.DefaultIfEmpty(new Sorter("id", Sorter.DIRECTION.ASC)));

				// Paging applies when start is zero or more and limit is positive.
				if(start >= 0 && limit > 0)
				{
					final = final.IndexRange(start, start + limit);
				}

				result.result = final.SelectPropertiesFromItems(properties);
				result.total = reportsTotal;

				result.success = true;
			}
			catch { }

			// Any exception while reading or shaping the list is swallowed, so failures return a
			// result with success unset.
			return result;
		}

		/// <summary>
		/// Fetches meter data for the report. A positive interval uses the per-interval event and
		/// request, and zero or a negative interval uses the monthly one, both with time zone
		/// offset 0. The same interval test picks which event to unsubscribe from, so the handler
		/// is always removed from the event it was added to. Returns null when no reply arrives
		/// within 30 seconds.
		/// </summary>
		private List<VALTABEX.Interface.Project.Data.Live.IHistoryDataPerInterval> GetMeterData(
			List<string> datapoints, DateTime timeFrom, DateTime timeTo, int interval)
		{
			var waitHandle = new System.Threading.AutoResetEvent(false);

			List<VALTABEX.Interface.Project.Data.Live.IHistoryDataPerInterval> historyData = null;

			var eventHandler = new LiveDataPointsHistoryEvent((sender, e) =>
			{
				historyData = new List<VALTABEX.Interface.Project.Data.Live.IHistoryDataPerInterval>(e.HistoryData);

				waitHandle.Set();
			});

			//Intervall setzen
			if (interval > 0)
			{
				_HostingProject.Data.DataPoints.History.OnGetHistoryDataPerInterval += eventHandler;
				_HostingProject.Data.DataPoints.History.GetHistoryDataPerInterval(timeFrom.ToString("o"), timeTo.ToString("o"), 0, interval, datapoints.ToArray());
			}
			else
			{
				_HostingProject.Data.DataPoints.History.OnGetHistoryDataPerMonth += eventHandler;

				_HostingProject.Data.DataPoints.History.GetHistoryDataPerMonth(timeFrom.ToString("o"), timeTo.ToString("o"), 0, datapoints.ToArray());
			}

			// The bool from WaitOne is not checked; a timeout shows up only as a null return.
			waitHandle.WaitOne(30000);

			if (interval > 0)
			{
				_HostingProject.Data.DataPoints.History.OnGetHistoryDataPerInterval -= eventHandler;
			}
			else
			{
				_HostingProject.Data.DataPoints.History.OnGetHistoryDataPerMonth -= eventHandler;
			}

			return historyData;
		}
	}
}
