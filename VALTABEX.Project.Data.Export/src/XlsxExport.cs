/*
 * Fills Excel workbook templates with data sections through one shared Excel instance reached via
 * NetOffice, and saves the result as a workbook. CreateFile opens the template as a new workbook,
 * clears the data-type markers and replaces markup with values. It then picks one writer by data
 * type and template type; each writer fills a list object named DataTable or DataTable1,
 * DataTable2 and so on, and adjusts the chart through getSeriesCollection. Every read of
 * NetOfficeExcel counts one use and must be balanced by CloseNetOfficeExcel; once the count
 * reaches zero, a three-second timer quits Excel unless a new use arrives first.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Timers;

using NetOffice.ExcelApi;
using NetOffice.ExcelApi.Enums;
using NetOffice.OfficeApi.Enums;

namespace VALTABEX.Project.Data.Export
{
  public class XlsxExport : ExportBase
  {
    /// <summary>
    /// More value columns than this switch the page to landscape and select the landscape chart
    /// scale; at most this many keep portrait.
    /// </summary>
    public static int MaximumPortraitLayoutColumnCount = 3;
    /// <summary>
    /// Width factors for ScaleWidth, applied to the chart's current size because the original-size
    /// flag is msoFalse.
    /// </summary>
    public static float InlineChartScaleForPortrait = 0.72f;
    public static float InlineChartScaleForLandscape = 1.1f;

    /// <summary>
    /// Idle timer that shuts Excel down 3000 ms after it is armed; the getter disables it on every
    /// access.
    /// </summary>
    static System.Timers.Timer _NetOfficeExcelCloseTimer = new System.Timers.Timer(3000);
    static NumberFormatInfo _NumberFormat;
    /// <summary>
    /// Guards the application field, the use count and the timer switches together.
    /// </summary>
    static readonly object _ApplicationLock = new object();
    static Application _NetOfficeExcel;
    /// <summary>
    /// Number of NetOfficeExcel reads not yet balanced by CloseNetOfficeExcel.
    /// </summary>
    static int _NetOfficeExcelUseCount;

    static XlsxExport()
    {
      _NetOfficeExcelCloseTimer.Elapsed += _NetOfficeExcelCloseTimer_Elapsed;
    }

    public XlsxExport()
    {
      ExportType = ExportType.Xlsx;
    }

    /// <summary>
    /// Lazily built format with a period as decimal separator, handed to ReplaceMarkupWithValues in
    /// CreateFile.
    /// </summary>
    private static NumberFormatInfo NumberFormat
    {
      get
      {
        if (_NumberFormat == null)
        {
          _NumberFormat = new NumberFormatInfo();
          _NumberFormat.NumberDecimalSeparator = ".";
        }
        return _NumberFormat;
      }
    }

    /// <summary>
    /// Creates Excel on first use with alerts and screen updating off, then counts one more use and
    /// stops a pending shutdown. Each read counts, not each instance, so read it once per operation
    /// and pair that read with one CloseNetOfficeExcel in a finally block.
    /// </summary>
    internal static Application NetOfficeExcel
    {
      get
      {
        lock (_ApplicationLock)
        {
          if (_NetOfficeExcel == null)
          {
            _NetOfficeExcel = new Application();
            _NetOfficeExcel.DisplayAlerts = false;
            _NetOfficeExcel.ScreenUpdating = false;
          }
          _NetOfficeExcelUseCount++;
          _NetOfficeExcelCloseTimer.Enabled = false;
          return _NetOfficeExcel;
        }
      }
    }

    /// <summary>
    /// Looks for the chart object named DataChart on the sheet, then for the first chart sheet of
    /// the book; if both exist, the chart sheet's series collection is returned because it is
    /// assigned last. With applyDescription set and a non-empty Description, each chart found gets
    /// it as title. A nonzero column count rescales the inline chart's width, while zero leaves it
    /// alone. Errors are logged and return null or whatever collection was found before the error.
    /// </summary>
    private SeriesCollection getSeriesCollection(Workbook exportBook, Worksheet exportSheet, bool applyDescription, int columnCountForChartScaling)
    {
      var methodName = string.Format("[{0}.{1}] ", MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
      AppendToLogFileAsync(string.Format("Start method {0}", methodName), EventLogEntryType.Information);
      SeriesCollection seriesCollection = null;

      // Prepare the chart component of the spreadsheet

      // Is the chart object on this worksheet?
      // See https://docs.microsoft.com/en-us/previous-versions/office/developer/office-2007/bb214114(v=office.12)

      try
      {
        var chartObjects = exportSheet.ChartObjects() as ChartObjects;
        if (chartObjects != null && chartObjects.Count > 0)
        {
          // select our chart object
          ChartObject chartObject = chartObjects["DataChart"] as ChartObject;
          if (chartObject != null)
          {
            // get the series from the chart
            seriesCollection = chartObject.Chart.SeriesCollection() as SeriesCollection;

            // set the title of the chart
            if (!String.IsNullOrEmpty(Description) && applyDescription)
            {
              chartObject.Chart.ChartTitle.Text = Description;
            }
            if (columnCountForChartScaling != 0)
            {
              // Example: 5 value columns exceed 3 and widen the chart by 1.1; 2 columns narrow it
              // to 0.72.
              if (columnCountForChartScaling > MaximumPortraitLayoutColumnCount)
              {
                exportSheet.Shapes["DataChart"].ScaleWidth(InlineChartScaleForLandscape, MsoTriState.msoFalse);
              }
              else
              {
                exportSheet.Shapes["DataChart"].ScaleWidth(InlineChartScaleForPortrait, MsoTriState.msoFalse);
              }
            }
          }
        }

        // Do we have a chart sheet in our workbook?
        var charts = exportBook.Charts;
        if (charts != null && charts.Count > 0)
        {
          Chart chart = charts[1] as Chart;
          if (chart != null)
          {
            seriesCollection = chart.SeriesCollection() as SeriesCollection;
            if (!String.IsNullOrEmpty(Description) && applyDescription)
            {
              chart.ChartTitle.Text = Description;
            }
          }
        }
      }
      catch (Exception exc)
      {
        Console.WriteLine(exc.Message);
        if (exc.InnerException != null)
        {
          Console.WriteLine(exc.InnerException.Message);
        }
        AppendToLogFileAsync(string.Format("Exception: {0}", exc.Message), EventLogEntryType.Error);
        if (exc.InnerException != null)
          AppendToLogFileAsync(string.Format("Inner exception: {0}", exc.InnerException.Message), EventLogEntryType.Information);
        AppendToLogFileAsync(string.Format("Exception call stack: {0}", exc.StackTrace), EventLogEntryType.Information);
      }

      AppendToLogFileAsync(string.Format("Finished method {0}", methodName), EventLogEntryType.Information);
      return seriesCollection;
    }

    /// <summary>
    /// Writes each section as one value column, starting at column 3 for the first section. Only
    /// the first section fills column 1 with the running row number and column 2 with the
    /// timestamp, so the other sections are placed on the first section's rows. Records that are
    /// not HistoryRecord are skipped and take no row. Value columns past the sections, up to the
    /// eighth, are hidden; with 2 sections, table columns 5 to 10 go.
    /// </summary>
    private void writeHistoryData(Workbook exportBook, Worksheet exportSheet)
    {
      var methodName = string.Format("[{0}.{1}] ", MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
      AppendToLogFileAsync(string.Format("Start method {0}", methodName), EventLogEntryType.Information);
      var listObject = exportSheet.ListObjects["DataTable"];
      var headers = listObject.HeaderRowRange;
      var bodyRange = listObject.DataBodyRange;

      // Counts sections; after the loop it equals the number of value columns used.
      byte sectionIndex = 0;
      foreach (DataSection section in Sections)
      {
        sectionIndex++;

        // Add value descriptions as table headers in row 3
        headers[sectionIndex + 2].Value = section.DescriptionWithUnit();

        var recordIndex = 0;
        foreach (DataRecord dataRecord in section.Records)
        {
          var record = dataRecord as HistoryRecord;
          if (record == null)
            continue;

          recordIndex++; // note that we are counting rows below the headers
          if (sectionIndex == 1)
          {
            bodyRange[recordIndex, 1].Value = recordIndex;
            bodyRange[recordIndex, 2].Value = record.Timestamp;
          }

          // add history values in table
          bodyRange[recordIndex, sectionIndex + 2].Value = record.Value;
        }
      }

      // Passes the value column count so that the chart width follows the same portrait or
      // landscape choice as the page.
      getSeriesCollection(exportBook, exportSheet, true, sectionIndex);
      // Example: four sections exceed 3 and turn the page to landscape.
      if (sectionIndex > MaximumPortraitLayoutColumnCount)
      {
        exportSheet.PageSetup.Orientation = XlPageOrientation.xlLandscape;
      }

      // Please note that we hide unused columns for design purposes.
      for (int count = sectionIndex + 1; count <= 8; count++)
      {
        // hide empty columns as we have finished adding data to them
        bodyRange[1, count + 2].EntireColumn.Hidden = true;
      }

      AppendToLogFileAsync(string.Format("Finished method {0}", methodName), EventLogEntryType.Information);
    }

    /// <summary>
    /// Fills DataTable from meter sections in one of three layouts: one section with comparison
    /// values, two sections on the same OpcTag with the second section's timestamps inline, or one
    /// value column per section. Columns 1 and 2 hold row number and timestamp from the first
    /// section, and each section otherwise takes column section index + 2. Afterwards sectionIndex
    /// is reset to the number of used value columns, so scaling, orientation and column hiding
    /// match the layout.
    /// </summary>
    private void writeMeterData(Workbook exportBook, Worksheet exportSheet)
    {
      var methodName = string.Format("[{0}.{1}] ", MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
      AppendToLogFileAsync(string.Format("Start method {0}", methodName), EventLogEntryType.Information);
      var listObject = exportSheet.ListObjects["DataTable"];
      var headers = listObject.HeaderRowRange;
      var bodyRange = listObject.DataBodyRange;

      bool addComparisonValues = false;
      // Two sections sharing an OpcTag get a side-by-side layout: the second section's timestamp
      // and value go to columns 4 and 5 instead of a value in column 4.
      bool timestampInline = Sections.Count == 2 && Sections[0].OpcTag == Sections[1].OpcTag;

      // check for month date format
      bool applyMonthNumberFormat = false;
      // The month format depends on the gap between the first two timestamps of the first section.
      // From 1 Jan to 1 Feb is 31 days, above 25, so it applies; daily data gives 1 and keeps the
      // default. With fewer than two records it stays off.
      if (Sections.Count > 0)
      {
        if (Sections[0].Records.Count > 1)
        {
          var first = Sections[0].Records[0].Timestamp;
          var second = Sections[0].Records[1].Timestamp;
          applyMonthNumberFormat = (second - first).Days > 25;
        }
      }

      byte sectionIndex = 0;
      foreach (DataSection section in Sections)
      {
        sectionIndex++;

        // Add value descriptions as table headers in row 3
        headers[sectionIndex + 2].Value = section.DescriptionWithUnit();

        var recordIndex = 0;
        foreach (DataRecord dataRecord in section.Records)
        {
          var record = dataRecord as MeterRecord;
          if (record == null)
            continue;

          recordIndex++; // note that we are counting rows below the headers
          if (sectionIndex == 1) // section index like in the def. this is the first section!
          {
            bodyRange[recordIndex, 1].Value = recordIndex;
            bodyRange[recordIndex, 2].Value = record.Timestamp;
            if (applyMonthNumberFormat)
            {
              // mm/yyy does has no effect with this culture info but use def. setting anyway
              bodyRange[recordIndex, 2].NumberFormat = "mm/yyyy";
            }
          }
          if (timestampInline && sectionIndex == 2)
          {
            // write time for second section here _IF_ we are 
            // adding the timestamp inline - i.e. all sections contain the timestamp
            bodyRange[recordIndex, sectionIndex + 2].Value = record.Timestamp;
            if (applyMonthNumberFormat)
            {
              // mm/yyy does has no effect with this culture info but use def. setting anyway
              bodyRange[recordIndex, sectionIndex + 2].NumberFormat = "mm/yyyy";
            }
            // The value moves one column right to leave room for the timestamp written above.
            bodyRange[recordIndex, sectionIndex + 3].Value = record.IntervalValueDiff.ReplaceNaN(string.Empty);
          }
          else
          {
            bodyRange[recordIndex, sectionIndex + 2].Value = record.IntervalValueDiff.ReplaceNaN(string.Empty);
          }

          // Only a lone section carries comparison values, next to its value in column 4. A NaN
          // reference value is not written and does not by itself turn on the comparison layout.
          if (Sections.Count == 1 && !double.IsNaN(record.IntervalRefValue))
          {
            addComparisonValues = true;
            bodyRange[recordIndex, sectionIndex + 3].Value = record.IntervalRefValue;
          }
        }
      }

      SeriesCollection seriesCollection;
      Series series;
      // Comparison layout: two used value columns, a header for column 4, and the second series
      // drawn as a line on the secondary axis. Zero is passed so the width is not scaled yet.
      if (addComparisonValues)
      {
        sectionIndex = 2;
        headers[4].Value = "Vergleichswert";

        seriesCollection = getSeriesCollection(exportBook, exportSheet, true, 0);
        if (seriesCollection != null)
        {
          series = seriesCollection[2] as Series;
          if (series != null)
          {
            series.ChartType = XlChartType.xlLine;
            series.AxisGroup = XlAxisGroup.xlSecondary;
          }
        }
      }
      // Inline-timestamp layout: three used columns and headers for columns 4 and 5. The first
      // series takes its X values from column A over the first section's rows, and the second
      // series is deleted.
      if (timestampInline)
      {
        sectionIndex = 3;
        headers[4].Value = "Zeitstempel";
        headers[5].Value = "Vergleichswert";

        seriesCollection = getSeriesCollection(exportBook, exportSheet, true, 0);
        if (seriesCollection != null)
        {
          series = seriesCollection[1] as Series;
          if (series != null)
          {
            // Example: a first body row of 4 with 12 records gives $A$4:$A$15 on this sheet.
            var row = bodyRange.Cells[1].Row;
            var last = row + Sections[0].Records.Count - 1;
            var xValues = String.Format(CultureInfo.InvariantCulture, "={0}!$A${1}:$A${2}", exportSheet.Name, row, last);
            series.XValues = xValues;
          }
          series = seriesCollection[2] as Series;
          if (series != null)
          {
            series.Delete();
          }
        }
      }

      // This last call, with the used column count, applies the width scaling once, after any
      // series changes above.
      getSeriesCollection(exportBook, exportSheet, true, sectionIndex);
      // Orientation and the hiding that follows both use the reset count; with 3 used columns,
      // table columns 6 to 10 are hidden.
      if (sectionIndex > MaximumPortraitLayoutColumnCount)
      {
        exportSheet.PageSetup.Orientation = XlPageOrientation.xlLandscape;
      }

      // Please note that we hide unused columns for design purposes.
      for (int count = sectionIndex + 1; count <= 8; count++)
      {
        // hide empty columns as we have finished adding data to them
        // we hide them in row 1 as this holds values - not labels or other design stuff
        bodyRange[1, count + 2].EntireColumn.Hidden = true;
      }

      AppendToLogFileAsync(string.Format("Finished method {0}", methodName), EventLogEntryType.Information);
    }

    /// <summary>
    /// Writes one table row per section rather than per record. Row n gets n, the section's
    /// description and the interval difference of its first record only. A section without records
    /// leaves its row empty but still moves the index on, so rows stay tied to section positions.
    /// The chart is titled without width scaling, and no columns are hidden.
    /// </summary>
    private void writePieData(Workbook exportBook, Worksheet exportSheet)
    {
      var methodName = string.Format("[{0}.{1}] ", MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
      AppendToLogFileAsync(string.Format("Start method {0}", methodName), EventLogEntryType.Information);
      var listObject = exportSheet.ListObjects["DataTable"];
      var headers = listObject.HeaderRowRange;
      var bodyRange = listObject.DataBodyRange;

      byte sectionIndex = 0;
      foreach (DataSection section in Sections)
      {
        sectionIndex++;

        // add one row per section - chart shows these rows
        if (section.Records.Count > 0)
        {
          bodyRange[sectionIndex, 1].Value = sectionIndex;

          // add value description in column 2
          bodyRange[sectionIndex, 2].Value = section.DescriptionWithUnit();

          // A first record that is not a MeterRecord leaves column 3 empty.
          var record = section.Records.First() as MeterRecord;
          if (record != null)
          {
            // add interval values in table
            bodyRange[sectionIndex, 3].Value = record.IntervalValueDiff.ReplaceNaN(string.Empty);
          }
        }
      }
      // adjust chart
      getSeriesCollection(exportBook, exportSheet, true, 0);

      // Please note that we hide unused columns for design purposes.
      // no column usage - just rows

      AppendToLogFileAsync(string.Format("Finished method {0}", methodName), EventLogEntryType.Information);
    }

    /// <summary>
    /// Spreads the sections over separate sheets: section n fills table DataTable{n} on worksheet n
    /// + 1 with row number, timestamp and interval difference, and its description heads column 3.
    /// Sheet 1 holds the charts DataChart1 to DataChart8, and those past the section count are
    /// hidden; for example, 3 sections hide DataChart4 to DataChart8. The template must provide a
    /// sheet and a table for each section.
    /// </summary>
    private void writeMeterDataPerCounter(Workbook exportBook)
    {
      var methodName = string.Format("[{0}.{1}] ", MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
      AppendToLogFileAsync(string.Format("Start method {0}", methodName), EventLogEntryType.Information);
      byte sectionIndex = 0;
      foreach (DataSection section in Sections)
      {
        sectionIndex++;

        Worksheet exportSheet = exportBook.Worksheets[sectionIndex + 1] as Worksheet; // first sheet is template
        var listObject = exportSheet.ListObjects[String.Format("DataTable{0}", sectionIndex)];
        var headers = listObject.HeaderRowRange;
        var bodyRange = listObject.DataBodyRange;

        headers[3].Value = section.DescriptionWithUnit();

        var recordIndex = 0;
        foreach (DataRecord dataRecord in section.Records)
        {
          var record = dataRecord as MeterRecord;
          if (record == null)
            continue;

          recordIndex++; // note that we are counting rows below the headers
          bodyRange[recordIndex, 1].Value = recordIndex;
          bodyRange[recordIndex, 2].Value = record.Timestamp;
          bodyRange[recordIndex, 3].Value = record.IntervalValueDiff.ReplaceNaN(string.Empty);
        }
      }
      // Charts are looked up on the first sheet, which the per-section loop never writes to.
      Worksheet summaryExportSheet = exportBook.Worksheets[1] as Worksheet; // first sheet is template
      // Hide unused charts
      for (int chartIndex = sectionIndex + 1; chartIndex <= 8; chartIndex++)
      {
        // Do we have a chart object on the worksheet?
        var chartObjects = summaryExportSheet.ChartObjects() as ChartObjects;
        if (chartObjects != null && chartObjects.Count > 0)
        {
          // Try to find an inline chart
          var chartObject = chartObjects[String.Format("DataChart{0}",chartIndex)] as ChartObject;
          if (chartObject != null)
          {
            chartObject.Visible = false;
          }
        }
      }
      AppendToLogFileAsync(string.Format("Finished method {0}", methodName), EventLogEntryType.Information);
    }

    /// <summary>
    /// Only arms the idle timer once the last use is released. The application stays open so that calls following within three
    /// seconds reuse it.
    /// </summary>
    internal static void CloseNetOfficeExcel()
    {
      lock (_ApplicationLock)
      {
        // The count never drops below zero, so an extra release, as when creating Excel failed
        // before counting, leaves it at zero.
        if (_NetOfficeExcelUseCount > 0)
          _NetOfficeExcelUseCount--;
        if (_NetOfficeExcelUseCount == 0)
          _NetOfficeExcelCloseTimer.Enabled = true;
      }
    }

    /// <summary>
    /// Runs on a timer thread. Under the lock it shuts Excel down only if no use was taken since
    /// the timer was armed. Every workbook still open, including one left behind by a failed
    /// export, is closed unsaved; then Excel quits and the field is cleared, so the next access
    /// starts a new instance. The timer is switched off in every case, so it fires once per arming.
    /// </summary>
    static void _NetOfficeExcelCloseTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
      try
      {
        lock (_ApplicationLock)
        {
          if (_NetOfficeExcel != null && _NetOfficeExcelUseCount == 0)
          {
            foreach (var book in _NetOfficeExcel.Workbooks)
            {
              book.Close(false);
            }
            _NetOfficeExcel.Quit();
            _NetOfficeExcel.Dispose();
            _NetOfficeExcel = null;
          }
        }
      }
      finally
      {
        _NetOfficeExcelCloseTimer.Enabled = false;
      }
    }

    /// <summary>
    /// Opens the template as a new workbook and searches its first sheet for the history marker,
    /// then for the meter marker; history wins when both occur. It returns Unknown when neither is
    /// found or on any error, and closes the book unsaved.
    /// </summary>
    internal static DataType GetDataType(string templateFile)
    {
      var methodName = string.Format("[{0}.{1}] ", MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
      AppendToLogFileAsync(string.Format("Start method {0}", methodName), EventLogEntryType.Information);
      DataType result = DataType.Unknown;
      // Open an existing template
      try
      {
        Workbook exportBook = NetOfficeExcel.Workbooks.Add(templateFile);

        // search for the table in a new sheet
        var exportSheet = exportBook.Worksheets[1] as Worksheet;

        if (result == DataType.Unknown)
        {

          // Serch for magic marker of Historie templates
          Range cellRange = exportSheet.Cells.Find(ExportBase.DATA_TYPE_MARKUP_HISTORY);
          if (cellRange != null)
          {
            result = DataType.History;
          }
        }

        if (result == DataType.Unknown)
        {
          // Serch for magic marker of meter templates
          Range cellRange = exportSheet.Cells.Find(ExportBase.DATA_TYPE_MARKUP_METER);
          if (cellRange != null)
          {
            result = DataType.Meter;
          }
        }

        exportBook.Close(false);
      }
      catch (Exception exc)
      {
        Console.WriteLine(exc.Message);
        if (exc.InnerException != null)
        {
          Console.WriteLine(exc.InnerException.Message);
        }
        AppendToLogFileAsync(string.Format("Exception: {0}", exc.Message), EventLogEntryType.Error);
        if (exc.InnerException != null)
          AppendToLogFileAsync(string.Format("Inner exception: {0}", exc.InnerException.Message), EventLogEntryType.Information);
        AppendToLogFileAsync(string.Format("Exception call stack: {0}", exc.StackTrace), EventLogEntryType.Information);
      }
      finally
      {
        CloseNetOfficeExcel();
      }
      AppendToLogFileAsync(string.Format("Finished method {0}", methodName), EventLogEntryType.Information);
      return result;
    }

    /// <summary>
    /// Builds the output from TemplateFile: removes both data-type markers from the first sheet so
    /// they do not show in the result, and replaces markup with values using the period decimal
    /// format. It then runs the writer chosen by DataType and, for meter data, by TemplateType, and
    /// saves to outputFile. It returns true only when saving and closing succeeded; errors are
    /// logged and give false, and the Excel use is released in every case.
    /// </summary>
    public override bool CreateFile(string outputFile)
    {
      var methodName = string.Format("[{0}.{1}] ", MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
      AppendToLogFileAsync(string.Format("Start method {0}", methodName), EventLogEntryType.Information);
      bool result = false;
      // Open an existing template
      try
      {
        Workbook exportBook = NetOfficeExcel.Workbooks.Add(TemplateFile);

        // search for the table in a new sheet
        var exportSheet = exportBook.Worksheets[1] as Worksheet;

        // Serch for magic marker - some templates have this one
        Range cellRange = exportSheet.Cells;

        cellRange.Replace(DATA_TYPE_MARKUP_HISTORY, "");
        cellRange.Replace(DATA_TYPE_MARKUP_METER, "");

        // Replacement covers the first sheet before any data is written, so values written
        // afterwards are not scanned for markup.
        ReplaceMarkupWithValues(cellRange, NumberFormat);

        switch (DataType)
        {
          case DataType.History:
            writeHistoryData(exportBook, exportSheet);
            break;
          case DataType.Meter:
            // Aliases such as PieChartOnly and ColBarChartAndPieChart share these values and land
            // here too; every other meter template uses writeMeterData.
            switch (TemplateType)
            {
              case TemplateType.MeterPieChart:
                writePieData(exportBook, exportSheet);
                break;
              case TemplateType.MeterBarChartPerCounter:
                writeMeterDataPerCounter(exportBook);
                break;
              default: 
                writeMeterData(exportBook, exportSheet);
                break;
            }
            break;
          // Unknown data gets only the markup replacement and is still saved.
          case DataType.Unknown:
          default:
            break;
        }

        // SaveAs writes the new workbook to outputFile; the template file is left as it was.
        exportBook.SaveAs(outputFile);
        exportBook.Close(false);

        result = true;
      }
      catch (Exception exc)
      {
        Console.WriteLine(exc.Message);
        if (exc.InnerException != null)
        {
          Console.WriteLine(exc.InnerException.Message);
        }
        AppendToLogFileAsync(string.Format("Exception: {0}", exc.Message), EventLogEntryType.Error);
        if (exc.InnerException != null)
          AppendToLogFileAsync(string.Format("Inner exception: {0}", exc.InnerException.Message), EventLogEntryType.Information);
        AppendToLogFileAsync(string.Format("Exception call stack: {0}", exc.StackTrace), EventLogEntryType.Information);
      }
      finally
      {
        CloseNetOfficeExcel();
      }
      AppendToLogFileAsync(string.Format("Finished method {0}", methodName), EventLogEntryType.Information);
      return result;
    }

  }
}
