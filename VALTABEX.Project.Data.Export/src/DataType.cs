/*
 * Kinds of export data; each Data-suffixed name aliases the same value.
 */
namespace VALTABEX.Project.Data.Export
{
  public enum DataType
  {
    Unknown,
    History,
    Meter,
    UnknownData = Unknown,
    HistoryData = History,
    MeterData = Meter
  }
}
