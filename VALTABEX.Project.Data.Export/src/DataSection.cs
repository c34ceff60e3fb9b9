/*
 * Holds an OPC tag, unit, description and comment, each marked with an export template
 * placeholder, plus a list of records.
 */
using System.Collections.Generic;

namespace VALTABEX.Project.Data.Export
{
	public class DataSection : ExportAttributed
	{
		public DataSection()
		{
			// Starting with an empty list lets callers add records without a null check, though
			// the setter can still assign null.
			this.Records = new List<DataRecord>();
		}

		private string opcTag;
		[Export(TemplateMarkup = "{DP_OPC_TAG}")]
		public string OpcTag
		{
			get { return this.opcTag; }
			set { opcTag = value; }
		}

		private string unit;
		[Export(TemplateMarkup = "{DP_UNIT}")]
		public string Unit
		{
			get { return this.unit; }
			set { unit = value; }
		}

		private string description;
		[Export(TemplateMarkup = "{DP_DESCRIPTION}")]
		public string Description
		{
			get { return this.description; }
			set { description = value; }
		}

		private string comment;
		[Export(TemplateMarkup = "{DP_COMMENT}")]
		public string Comment
		{
			get { return this.comment; }
			set { comment = value; }
		}


		private List<DataRecord> records;
		/// <summary>
		/// Unlike the four strings, the records carry no Export attribute.
		/// </summary>
		public List<DataRecord> Records
		{
			get { return this.records; }
			set { records = value; }
		}
	}
}
