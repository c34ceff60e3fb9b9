using System;

using NetOffice.ExcelApi.Enums;

namespace VALTABEX.Project.Data.Export
{
  public class PdfExport : XlsxExport
  {
    public PdfExport() : base()
    {
      ExportType = ExportType.Pdf;
    }

    /// <summary>
    /// Writes the workbook to outputFile and then exports the PDF to the same path, overwriting it.
    /// The first chart sheet is exported if one exists, otherwise the first worksheet.
    /// </summary>
    public override bool CreateFile(string outputFile)
    {
      bool result = false;
      bool excelTaken = false;
      try
      {
        // First create an Excel file as base
        if (base.CreateFile(outputFile))
        {
          // Open an Excel export
          var excel = XlsxExport.NetOfficeExcel;
          excelTaken = true;
          var exportBook = excel.Workbooks.Add(outputFile);

          // Print chart sheet if it exists - else we print the first worksheet
          var charts = exportBook.Charts;
          if (charts != null && charts.Count > 0)
          {
            var exportChart = charts[1] as NetOffice.ExcelApi.Chart;
            exportChart.ExportAsFixedFormat(XlFixedFormatType.xlTypePDF, outputFile, XlFixedFormatQuality.xlQualityStandard);
          }
          else
          {
            var exportSheet = exportBook.Worksheets[1] as NetOffice.ExcelApi.Worksheet;
            // Save as PDF
            exportSheet.ExportAsFixedFormat(XlFixedFormatType.xlTypePDF, outputFile, XlFixedFormatQuality.xlQualityStandard);
          }

          // Close all
          exportBook.Close(false);

          result = true;
        }
      }
      catch (Exception exc)
      {
        Console.WriteLine(exc.Message);
        if (exc.InnerException != null)
        {
          Console.WriteLine(exc.InnerException.Message);
        }
      }
      finally
      {
        // Balances the NetOfficeExcel access above, if it was reached. The base class has already
        // released its own.
        if (excelTaken)
          XlsxExport.CloseNetOfficeExcel();
      }
      return result;
    }
  }
}
