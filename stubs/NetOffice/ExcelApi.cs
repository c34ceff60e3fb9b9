// Stand-in for NetOffice.ExcelApi (Excel automation), limited to the members that
// VALTABEX.Project.Data.Export calls. Workbooks are opened, filled and saved with ClosedXML;
// a worksheet is exported to PDF with PDFsharp (PdfPrinter.cs). Chart objects are read by name
// and series count from the template and take what the caller sets, but nothing draws them and
// ClosedXML does not write them back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using NetOffice.ExcelApi.Enums;
using NetOffice.OfficeApi.Enums;
using Xdr = DocumentFormat.OpenXml.Drawing.Spreadsheet;
using C = DocumentFormat.OpenXml.Drawing.Charts;

namespace NetOffice.ExcelApi
{
	public class Application : IDisposable
	{
		public Application() { Workbooks = new Workbooks(); }

		public bool DisplayAlerts { get; set; }
		public bool ScreenUpdating { get; set; }
		public Workbooks Workbooks { get; private set; }

		/// <summary>Discards the open workbooks unsaved.</summary>
		public void Quit()
		{
			foreach (Workbook book in Workbooks)
				book.Close(false);
		}

		public void Dispose() { Quit(); }
	}

	public class Workbooks : IEnumerable<Workbook>
	{
		readonly List<Workbook> _Books = new List<Workbook>();

		/// <summary>
		/// A new workbook with the contents of the template file; the file itself stays untouched.
		/// </summary>
		public Workbook Add(string Template)
		{
			var book = new Workbook(this, File.ReadAllBytes(Template));
			lock (_Books) _Books.Add(book);
			return book;
		}

		internal void Remove(Workbook Book) { lock (_Books) _Books.Remove(Book); }

		public int Count { get { lock (_Books) return _Books.Count; } }

		/// <summary>Enumerates a copy, so that a workbook can be closed while enumerating.</summary>
		public IEnumerator<Workbook> GetEnumerator() { lock (_Books) return _Books.ToList().GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	/// <summary>1-based collection of worksheets or chart sheets.</summary>
	public class Sheets
	{
		readonly List<object> _Items;
		internal Sheets(IEnumerable<object> Items) { _Items = Items.ToList(); }
		public int Count { get { return _Items.Count; } }
		public object this[object Index] { get { return _Items[Convert.ToInt32(Index) - 1]; } }
	}

	public class Workbook
	{
		readonly Workbooks _Owner;
		readonly XLWorkbook _Book;
		string _FileName;

		internal Workbook(Workbooks Owner, byte[] Content)
		{
			_Owner = Owner;
			_Book = new XLWorkbook(new MemoryStream(Content));
			var charts = new List<object>();
			var chartObjects = new Dictionary<string, List<ChartObject>>();
			ReadCharts(Content, chartObjects, charts);
			Worksheets = new Sheets(_Book.Worksheets.Select(sheet => (object)new Worksheet(sheet,
				chartObjects.TryGetValue(sheet.Name, out var list) ? list : new List<ChartObject>())));
			Charts = new Sheets(charts);
		}

		public Sheets Worksheets { get; private set; }

		/// <summary>Chart sheets of the template.</summary>
		public Sheets Charts { get; private set; }

		public void SaveAs(string Filename)
		{
			_Book.SaveAs(Filename);
			_FileName = Filename;
		}

		public void Close(bool SaveChanges)
		{
			if (SaveChanges && _FileName != null)
				_Book.SaveAs(_FileName);
			_Book.Dispose();
			_Owner.Remove(this);
		}

		/// <summary>
		/// Lists the charts of the template: chart objects by sheet name, and chart sheets.
		/// </summary>
		static void ReadCharts(byte[] Content, Dictionary<string, List<ChartObject>> ChartObjects, List<object> ChartSheets)
		{
			using (var document = SpreadsheetDocument.Open(new MemoryStream(Content), false))
			{
				WorkbookPart workbookPart = document.WorkbookPart;
				foreach (Sheet sheet in workbookPart.Workbook.Sheets.Elements<Sheet>())
				{
					OpenXmlPart part = workbookPart.GetPartById(sheet.Id.Value);
					DrawingsPart drawings = (part as WorksheetPart)?.DrawingsPart ?? (part as ChartsheetPart)?.DrawingsPart;
					if (drawings == null || drawings.WorksheetDrawing == null)
						continue;
					var list = new List<ChartObject>();
					foreach (Xdr.GraphicFrame frame in drawings.WorksheetDrawing.Descendants<Xdr.GraphicFrame>())
					{
						C.ChartReference reference = frame.Descendants<C.ChartReference>().FirstOrDefault();
						if (reference == null)
							continue;
						var chartPart = (ChartPart)drawings.GetPartById(reference.Id.Value);
						var chart = new Chart(chartPart.ChartSpace.Descendants().Count(element => element.LocalName == "ser"));
						Xdr.Extent extent = frame.Parent.GetFirstChild<Xdr.Extent>();
						float width = extent != null && extent.Cx != null ? extent.Cx.Value / 12700f : 0f;
						list.Add(new ChartObject(frame.NonVisualGraphicFrameProperties.NonVisualDrawingProperties.Name.Value, width, chart));
					}
					if (part is ChartsheetPart)
						ChartSheets.AddRange(list.Select(chartObject => chartObject.Chart));
					else
						ChartObjects[sheet.Name.Value] = list;
				}
			}
		}
	}

	public class Worksheet
	{
		readonly List<ChartObject> _ChartObjects;

		internal Worksheet(IXLWorksheet Sheet, List<ChartObject> ChartObjectList)
		{
			this.Sheet = Sheet;
			_ChartObjects = ChartObjectList;
			PageSetup = new PageSetup(Sheet.PageSetup);
		}

		internal IXLWorksheet Sheet { get; private set; }

		public string Name { get { return Sheet.Name; } }

		public Range Cells { get { return new Range(this, 1, 1, XLHelper.MaxRowNumber, XLHelper.MaxColumnNumber); } }

		public PageSetup PageSetup { get; private set; }

		public object ChartObjects() { return new ChartObjects(_ChartObjects); }

		public Shapes Shapes { get { return new Shapes(_ChartObjects); } }

		public ListObjects ListObjects { get { return new ListObjects(this); } }

		public void ExportAsFixedFormat(XlFixedFormatType Type, string Filename, XlFixedFormatQuality Quality)
		{
			if (Type != XlFixedFormatType.xlTypePDF)
				throw new NotSupportedException("Only PDF is written.");
			PdfPrinter.Print(Sheet, Filename);
		}
	}

	public class PageSetup
	{
		readonly IXLPageSetup _PageSetup;
		internal PageSetup(IXLPageSetup Setup) { _PageSetup = Setup; }

		public XlPageOrientation Orientation
		{
			get { return _PageSetup.PageOrientation == XLPageOrientation.Landscape ? XlPageOrientation.xlLandscape : XlPageOrientation.xlPortrait; }
			set { _PageSetup.PageOrientation = value == XlPageOrientation.xlLandscape ? XLPageOrientation.Landscape : XLPageOrientation.Portrait; }
		}
	}

	public class ListObjects
	{
		readonly Worksheet _Sheet;
		internal ListObjects(Worksheet Sheet) { _Sheet = Sheet; }

		/// <summary>The table of that name; a missing table throws.</summary>
		public ListObject this[object Index] { get { return new ListObject(_Sheet, _Sheet.Sheet.Table(Convert.ToString(Index))); } }
	}

	public class ListObject
	{
		readonly Worksheet _Sheet;
		readonly IXLTable _Table;
		internal ListObject(Worksheet Sheet, IXLTable Table) { _Sheet = Sheet; _Table = Table; }

		public Range HeaderRowRange { get { return new Range(_Sheet, _Table.HeadersRow().RangeAddress); } }

		public Range DataBodyRange { get { return new Range(_Sheet, _Table.DataRange.RangeAddress); } }
	}

	/// <summary>
	/// A rectangle of cells. Indexes are relative to its top left cell and may reach past it, as in
	/// Excel.
	/// </summary>
	public class Range
	{
		readonly Worksheet _Sheet;
		readonly int _FirstRow, _FirstColumn, _LastRow, _LastColumn;

		internal Range(Worksheet Sheet, int FirstRow, int FirstColumn, int LastRow, int LastColumn)
		{
			_Sheet = Sheet;
			_FirstRow = FirstRow; _FirstColumn = FirstColumn; _LastRow = LastRow; _LastColumn = LastColumn;
		}

		internal Range(Worksheet Sheet, IXLRangeAddress Address)
			: this(Sheet, Address.FirstAddress.RowNumber, Address.FirstAddress.ColumnNumber, Address.LastAddress.RowNumber, Address.LastAddress.ColumnNumber) { }

		IXLRange XLRange { get { return _Sheet.Sheet.Range(_FirstRow, _FirstColumn, _LastRow, _LastColumn); } }

		/// <summary>The Index-th cell, counted along the rows of the range.</summary>
		public Range this[object Index]
		{
			get
			{
				int index = Convert.ToInt32(Index) - 1, columns = _LastColumn - _FirstColumn + 1;
				return this[index / columns + 1, index % columns + 1];
			}
		}

		public Range this[object RowIndex, object ColumnIndex]
		{
			get
			{
				int row = _FirstRow + Convert.ToInt32(RowIndex) - 1, column = _FirstColumn + Convert.ToInt32(ColumnIndex) - 1;
				return new Range(_Sheet, row, column, row, column);
			}
		}

		public Range Cells { get { return this; } }

		public int Row { get { return _FirstRow; } }

		public Range EntireColumn { get { return new Range(_Sheet, 1, _FirstColumn, XLHelper.MaxRowNumber, _LastColumn); } }

		/// <summary>
		/// Value of the top left cell (null when blank). Setting fills every cell; an empty text
		/// clears it and a text that reads as a number becomes a number, as in Excel.
		/// </summary>
		public object Value
		{
			get
			{
				XLCellValue value = _Sheet.Sheet.Cell(_FirstRow, _FirstColumn).Value;
				switch (value.Type)
				{
					case XLDataType.Blank: return null;
					case XLDataType.Boolean: return value.GetBoolean();
					case XLDataType.Number: return value.GetNumber();
					case XLDataType.DateTime: return value.GetDateTime();
					case XLDataType.TimeSpan: return value.GetTimeSpan();
					case XLDataType.Text: return value.GetText();
					default: return value.ToString();
				}
			}
			set
			{
				double number;
				var text = value as string;
				ExtendTableDownwards();
				if (text == null)
					XLRange.SetValue(XLCellValue.FromObject(value, CultureInfo.CurrentCulture));
				else if (text.Length == 0)
					XLRange.SetValue(Blank.Value);
				else if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out number))
					XLRange.SetValue(number);
				else
					XLRange.SetValue(UniqueColumnName(text));
			}
		}

		/// <summary>
		/// A table that ends on the row above a single cell written within its columns takes in that
		/// row, as Excel extends a table.
		/// </summary>
		void ExtendTableDownwards()
		{
			IXLTable table = _Sheet.Sheet.Tables.FirstOrDefault(candidate => !candidate.ShowTotalsRow
				&& candidate.RangeAddress.LastAddress.RowNumber == _FirstRow - 1 && _FirstRow == _LastRow && _FirstColumn == _LastColumn
				&& _FirstColumn >= candidate.RangeAddress.FirstAddress.ColumnNumber && _FirstColumn <= candidate.RangeAddress.LastAddress.ColumnNumber);
			if (table != null)
				table.Resize(table.RangeAddress.FirstAddress.RowNumber, table.RangeAddress.FirstAddress.ColumnNumber, _FirstRow, table.RangeAddress.LastAddress.ColumnNumber);
		}

		/// <summary>
		/// Excel keeps the column names of a table unique: a name that another column of the table
		/// has already gets a number appended.
		/// </summary>
		string UniqueColumnName(string Text)
		{
			IXLTable table = _Sheet.Sheet.Tables.FirstOrDefault(candidate => candidate.ShowHeaderRow
				&& candidate.RangeAddress.FirstAddress.RowNumber == _FirstRow && _FirstRow == _LastRow && _FirstColumn == _LastColumn
				&& _FirstColumn >= candidate.RangeAddress.FirstAddress.ColumnNumber && _FirstColumn <= candidate.RangeAddress.LastAddress.ColumnNumber);
			if (table == null)
				return Text;
			var others = table.Fields.Where(field => field.Index != _FirstColumn - table.RangeAddress.FirstAddress.ColumnNumber).Select(field => field.Name).ToList();
			string name = Text;
			for (int number = 2; others.Contains(name, StringComparer.OrdinalIgnoreCase); number++)
				name = Text + number;
			return name;
		}

		public string NumberFormat
		{
			get { return _Sheet.Sheet.Cell(_FirstRow, _FirstColumn).Style.NumberFormat.Format; }
			set { XLRange.Style.NumberFormat.Format = value; }
		}

		/// <summary>Hides or shows whole columns; other ranges refuse, as in Excel.</summary>
		public bool Hidden
		{
			get { return _Sheet.Sheet.Column(_FirstColumn).IsHidden; }
			set
			{
				if (_FirstRow != 1 || _LastRow != XLHelper.MaxRowNumber)
					throw new InvalidOperationException("Only entire columns can be hidden.");
				for (int column = _FirstColumn; column <= _LastColumn; column++)
				{
					if (value) _Sheet.Sheet.Column(column).Hide(); else _Sheet.Sheet.Column(column).Unhide();
				}
			}
		}

		/// <summary>Cells of the range that hold a value, row by row.</summary>
		IEnumerable<IXLCell> UsedCells()
		{
			return _Sheet.Sheet.CellsUsed(cell => cell.Address.RowNumber >= _FirstRow && cell.Address.RowNumber <= _LastRow
				&& cell.Address.ColumnNumber >= _FirstColumn && cell.Address.ColumnNumber <= _LastColumn)
				.OrderBy(cell => cell.Address.RowNumber).ThenBy(cell => cell.Address.ColumnNumber);
		}

		/// <summary>Absolute A1 address, such as $B$3 or $A$1:$C$4.</summary>
		public string Address
		{
			get
			{
				string first = _Sheet.Sheet.Cell(_FirstRow, _FirstColumn).Address.ToStringFixed();
				return _FirstRow == _LastRow && _FirstColumn == _LastColumn ? first : first + ":" + _Sheet.Sheet.Cell(_LastRow, _LastColumn).Address.ToStringFixed();
			}
		}

		string _FindWhat;

		/// <summary>First cell whose text holds What, ignoring case; null when there is none.</summary>
		public Range Find(object What)
		{
			_FindWhat = Convert.ToString(What);
			return FindNext(null);
		}

		/// <summary>
		/// Next cell after After (row by row) whose text holds the last Find's text, going round to
		/// the first one; null when there is none.
		/// </summary>
		public Range FindNext(object After)
		{
			var after = After as Range;
			var found = UsedCells().Where(cell => cell.Value.ToString(CultureInfo.CurrentCulture).IndexOf(_FindWhat, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
			IXLCell next = found.FirstOrDefault(cell => after == null || cell.Address.RowNumber > after._FirstRow
				|| (cell.Address.RowNumber == after._FirstRow && cell.Address.ColumnNumber > after._FirstColumn)) ?? found.FirstOrDefault();
			return next == null ? null : new Range(_Sheet, next.Address.RowNumber, next.Address.ColumnNumber, next.Address.RowNumber, next.Address.ColumnNumber);
		}

		/// <summary>Replaces What, ignoring case, in every text cell of the range.</summary>
		public bool Replace(object What, object Replacement)
		{
			var pattern = new Regex(Regex.Escape(Convert.ToString(What)), RegexOptions.IgnoreCase);
			string replacement = Convert.ToString(Replacement);
			foreach (IXLCell cell in UsedCells().Where(cell => cell.Value.IsText && pattern.IsMatch(cell.Value.GetText())).ToList())
			{
				this[cell.Address.RowNumber - _FirstRow + 1, cell.Address.ColumnNumber - _FirstColumn + 1].Value = pattern.Replace(cell.Value.GetText(), match => replacement);
			}
			return true;
		}

		/// <summary>The rectangle that spans both ranges.</summary>
		internal static Range Span(Range First, Range Second)
		{
			return new Range(First._Sheet, Math.Min(First._FirstRow, Second._FirstRow), Math.Min(First._FirstColumn, Second._FirstColumn),
				Math.Max(First._LastRow, Second._LastRow), Math.Max(First._LastColumn, Second._LastColumn));
		}
	}

	/// <summary>Range.Range(Cell1, Cell2), which a C# class cannot declare under its own name.</summary>
	public static class RangeExtensions
	{
		public static Range Range(this Range Instance, object Cell1, object Cell2)
		{
			return ExcelApi.Range.Span((Range)Cell1, (Range)Cell2);
		}
	}

	public class Shapes
	{
		readonly List<ChartObject> _Shapes;
		internal Shapes(List<ChartObject> ShapeList) { _Shapes = ShapeList; }

		public Shape this[object Index] { get { return ChartObjects.Find(_Shapes, Index); } }
	}

	public class Shape
	{
		internal Shape(string Name, float Width) { this.Name = Name; this.Width = Width; _OriginalWidth = Width; }
		readonly float _OriginalWidth;

		public string Name { get; private set; }
		public float Width { get; set; }

		public void ScaleWidth(float Factor, MsoTriState RelativeToOriginalSize)
		{
			Width = (RelativeToOriginalSize == MsoTriState.msoTrue ? _OriginalWidth : Width) * Factor;
		}
	}

	public class ChartObjects
	{
		readonly List<ChartObject> _ChartObjects;
		internal ChartObjects(List<ChartObject> ChartObjectList) { _ChartObjects = ChartObjectList; }

		public int Count { get { return _ChartObjects.Count; } }

		/// <summary>The chart object of that name or 1-based number; a missing one throws.</summary>
		public object this[object Index] { get { return Find(_ChartObjects, Index); } }

		internal static ChartObject Find(List<ChartObject> ChartObjectList, object Index)
		{
			ChartObject result = Index is string name ? ChartObjectList.FirstOrDefault(chartObject => chartObject.Name == name) : ChartObjectList.ElementAtOrDefault(Convert.ToInt32(Index) - 1);
			if (result == null)
				throw new ArgumentException(string.Format("No chart object '{0}'.", Index));
			return result;
		}
	}

	public class ChartObject : Shape
	{
		internal ChartObject(string Name, float Width, Chart Chart) : base(Name, Width) { this.Chart = Chart; Visible = true; }

		public Chart Chart { get; private set; }
		public bool Visible { get; set; }
	}

	public class Chart
	{
		readonly SeriesCollection _Series;

		internal Chart(int SeriesCount)
		{
			_Series = new SeriesCollection(SeriesCount);
			ChartTitle = new ChartTitle();
		}

		public ChartTitle ChartTitle { get; private set; }

		public object SeriesCollection() { return _Series; }

		public void ExportAsFixedFormat(XlFixedFormatType Type, string Filename, XlFixedFormatQuality Quality)
		{
			throw new NotSupportedException("Charts are not drawn.");
		}
	}

	public class ChartTitle
	{
		public string Text { get; set; }
	}

	public class SeriesCollection
	{
		readonly List<Series> _Series = new List<Series>();

		internal SeriesCollection(int Count)
		{
			for (int index = 0; index < Count; index++)
				_Series.Add(new Series(this));
		}

		internal void Remove(Series Item) { _Series.Remove(Item); }

		public int Count { get { return _Series.Count; } }

		public object this[object Index] { get { return _Series[Convert.ToInt32(Index) - 1]; } }
	}

	public class Series
	{
		readonly SeriesCollection _Owner;
		internal Series(SeriesCollection Owner) { _Owner = Owner; }

		public XlChartType ChartType { get; set; }
		public XlAxisGroup AxisGroup { get; set; }
		public object XValues { get; set; }

		public void Delete() { _Owner.Remove(this); }
	}
}
