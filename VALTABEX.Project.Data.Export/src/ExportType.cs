/*
 * Output formats, each tagged with the file extension its template uses; Unknown carries an empty
 * extension.
 */
namespace VALTABEX.Project.Data.Export
{
  public enum ExportType
  {
    [ExportType(TemplateFileExtension = "")]
    Unknown = 0,

    [ExportType(TemplateFileExtension = "csv")]
    Csv = 1,

    [ExportType(TemplateFileExtension = "pdfx")]
    Pdf = 2,

    [ExportType(TemplateFileExtension = "xlsx")]
    Xlsx = 3
  }
}
