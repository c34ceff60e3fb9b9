/*
 * Collects the inputs for producing a report, from time range and data points to layout and export
 * type. The constructor starts with no comparison period and an empty comment, and DatapointIds
 * stays null until assigned.
 */
using System;
using System.Collections.Generic;
using VALTABEX.Project.Data.Export;

namespace VALTABEX.Project.Extensions.Portal._40_HistoryAnalyses.WebHelper {

	public class ReportParameters {
		public ReportParameters () {
			HasComparisonPeriod = false;
			Comment = "";
		}

		public DateTime From { get; set; }
		public DateTime To { get; set; }
		public bool HasComparisonPeriod { get; set; }
		/// <summary>
		/// Holds DateTime.MinValue unless set; HasComparisonPeriod tells whether it applies.
		/// </summary>
		public DateTime ComparisonPeriodFrom { get; set; }
		public List<string> DatapointIds { get; set; }
		public string ReferenceDataPoint { get; set; }
		public string Comment { get; set; }
		public int TimezoneOffset { get; set; }
		public int Interval { get; set; }
		public Presentation Presentation { get; set; }
		public ExportType ExportType { get; set; }
	}

	/// <summary>
	/// Unknown is the first member, value zero, so a Presentation property left unset reads as
	/// Unknown.
	/// </summary>
	public enum Presentation {
		Unknown,
		GridOnly,
		ColumnBarChartOnly,
		ColumnBarChartAndGrid,
		MultibleColumnBarCharts,
		StackedBarChartOnly,
		StackedBarChartAndGrid,
		PieChartOnly
	}
}
