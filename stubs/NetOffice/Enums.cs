// Stand-in for NetOffice: the Excel and Office enumerations that VALTABEX.Project.Data.Export
// uses, with the values of the Office type libraries.
namespace NetOffice.ExcelApi.Enums
{
	public enum XlFixedFormatType { xlTypePDF = 0, xlTypeXPS = 1 }

	public enum XlFixedFormatQuality { xlQualityStandard = 0, xlQualityMinimum = 1 }

	public enum XlPageOrientation { xlPortrait = 1, xlLandscape = 2 }

	public enum XlChartType { xlLine = 4 }

	public enum XlAxisGroup { xlPrimary = 1, xlSecondary = 2 }
}

namespace NetOffice.OfficeApi.Enums
{
	public enum MsoTriState { msoFalse = 0, msoTrue = -1 }
}
