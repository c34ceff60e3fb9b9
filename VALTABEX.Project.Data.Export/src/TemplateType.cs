/*
 * Report templates, each tagged with the base name of its template file and the kind of data it
 * takes. History entries take History data and meter entries take Meter data. The second group of
 * names reuses the values of the meter entries, so an alias and its meter entry are the same
 * value. CreateFile in XlsxExport chooses its writer by these values.
 */
namespace VALTABEX.Project.Data.Export
{
  public enum TemplateType
  {
    /// <summary>
    /// Value 0 with an empty base name and Unknown data.
    /// </summary>
    [Template(FileNameBase = "", DataType = DataType.Unknown)]
    Unknown = 0,

    // History templates are all with DataType = 1
    [Template(FileNameBase = "Historie Tabelle", DataType = DataType.History)]
    HistoryTable,

    [Template(FileNameBase = "Historie Liniendiagramm", DataType = DataType.History)]
    HistoryLineChart,

    [Template(FileNameBase = "Historie Liniendiagramm mit Tabelle", DataType = DataType.History)]
    HistoryLineChartWithTable,

    // Meter history templates are all with DataType = 2

    [Template(FileNameBase = "Zähler Tabelle", DataType = DataType.Meter)]
    MeterTable,

    [Template(FileNameBase = "Zähler Säulendiagramm", DataType = DataType.Meter)]
    MeterBarChart,

    [Template(FileNameBase = "Zähler Säulendiagramm mit Tabelle", DataType = DataType.Meter)]
    MeterBarChartWithTable,

    /// <summary>
    /// Value 7; CreateFile sends this value to writeMeterDataPerCounter, which spreads the sections
    /// over separate sheets.
    /// </summary>
    [Template(FileNameBase = "Zähler Säulendiagramm je Messstelle", DataType = DataType.Meter)]
    MeterBarChartPerCounter,

    [Template(FileNameBase = "Zähler Säulendiagramm gestapelt", DataType = DataType.Meter)]
    MeterStackedBarChart,
    
    [Template(FileNameBase = "Zähler Säulendiagramm gestapelt mit Tabelle", DataType = DataType.Meter)]
    MeterStackedBarChartWithTable,

    /// <summary>
    /// Value 10; CreateFile sends this value to writePieData, one table row per section.
    /// </summary>
    [Template(FileNameBase = "Zähler Kreisdiagramm", DataType = DataType.Meter)]
    MeterPieChart,

    // Names of the report presentations. A value with two names may print as either, so each
    // alias carries the same template.
    [Template(FileNameBase = "Zähler Tabelle", DataType = DataType.Meter)]
    TableOnly = MeterTable,
    [Template(FileNameBase = "Zähler Säulendiagramm", DataType = DataType.Meter)]
    ColBarChartOnly = MeterBarChart,
    [Template(FileNameBase = "Zähler Säulendiagramm mit Tabelle", DataType = DataType.Meter)]
    ColBarChartAndTableAndPie = MeterBarChartWithTable,
    /// <summary>
    /// Same value as MeterBarChartPerCounter, so this name also takes the per-section-sheet path.
    /// </summary>
    [Template(FileNameBase = "Zähler Säulendiagramm je Messstelle", DataType = DataType.Meter)]
    ColBarChartAndPieChart = MeterBarChartPerCounter,
    [Template(FileNameBase = "Zähler Säulendiagramm gestapelt", DataType = DataType.Meter)]
    StackedBarChartOnly = MeterStackedBarChart,
    [Template(FileNameBase = "Zähler Säulendiagramm gestapelt mit Tabelle", DataType = DataType.Meter)]
    StackedBarChartAndTable = MeterStackedBarChartWithTable,
    /// <summary>
    /// Same value as MeterPieChart, so this name also takes the pie path.
    /// </summary>
    [Template(FileNameBase = "Zähler Kreisdiagramm", DataType = DataType.Meter)]
    PieChartOnly = MeterPieChart
  }
}
