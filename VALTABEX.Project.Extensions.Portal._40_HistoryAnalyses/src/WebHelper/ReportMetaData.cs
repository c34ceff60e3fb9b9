/*
 * Plain data holder describing one saved report: its period, interval, data points with their
 * descriptions, author, comment and visibility, with no logic of its own.
 */
using System;
using VALTABEX.Project.Data.Export;

namespace VALTABEX.Project.Extensions.Portal._40_HistoryAnalyses.WebHelper {
	public class ReportMetaData {
		public int id { get; set; }
		public DateTime creationTime { get; set; }
		public DateTime from { get; set; }
		public DateTime to { get; set; }

		/// <summary>
		/// Nullable, so a report can lack a comparison period, unlike ReportParameters, which pairs
		/// a non-nullable date with a separate flag.
		/// </summary>
		public DateTime? comparisonPeriodStart { get; set; }
		public int interval { get; set; } 
		public string datapoint { get; set; }
		public string datapointDesc { get; set; }
		public string refDatapoint { get; set; }
		public string refDatapointDesc { get; set; }
		public string createdBy { get; set; }
		public bool hasComment { get; set; }
		public string comment { get; set; }
		public bool isPublic { get; set; }
		public string name { get; set; }
	}
}
