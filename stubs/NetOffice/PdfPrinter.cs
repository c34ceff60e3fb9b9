// Stand-in for NetOffice: Excel's ExportAsFixedFormat of a worksheet, done with PDFsharp. It
// prints the used cells with the text they show, leaves hidden rows and columns out, frames the
// cells of tables, turns the page as the page setup says, and shrinks wide sheets to the page
// width. Charts are not drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace NetOffice.ExcelApi
{
	static class PdfPrinter
	{
		const double Margin = 36, RowHeight = 14, FontSize = 9, Padding = 2, PointsPerCharacter = 5.25;

		static PdfPrinter()
		{
			if (GlobalFontSettings.FontResolver == null)
				GlobalFontSettings.FontResolver = new SystemFontResolver();
		}

		internal static void Print(IXLWorksheet Sheet, string Filename)
		{
			bool landscape = Sheet.PageSetup.PageOrientation == XLPageOrientation.Landscape;
			IXLRange used = Sheet.RangeUsed();
			var rows = new List<int>();
			var columns = new List<int>();
			if (used != null)
			{
				rows = Enumerable.Range(used.RangeAddress.FirstAddress.RowNumber, used.RowCount()).Where(row => !Sheet.Row(row).IsHidden).ToList();
				columns = Enumerable.Range(used.RangeAddress.FirstAddress.ColumnNumber, used.ColumnCount()).Where(column => !Sheet.Column(column).IsHidden).ToList();
			}
			var tables = Sheet.Tables.Select(table => table.RangeAddress).ToList();
			var widths = columns.Select(column => Sheet.Column(column).Width * PointsPerCharacter + 2 * Padding).ToList();

			var document = new PdfDocument();
			PdfPage page = null;
			XGraphics graphics = null;
			XFont font = null;
			double y = 0, scale = 1;
			foreach (int row in rows)
			{
				if (page == null || y + RowHeight * scale > page.Height.Point - Margin)
				{
					if (graphics != null)
						graphics.Dispose();
					page = document.AddPage();
					page.Size = PageSize.A4;
					page.Orientation = landscape ? PageOrientation.Landscape : PageOrientation.Portrait;
					scale = Math.Min(1, (page.Width.Point - 2 * Margin) / widths.Sum());
					font = new XFont("Arial", FontSize * scale);
					graphics = XGraphics.FromPdfPage(page);
					y = Margin;
				}
				double x = Margin;
				for (int index = 0; index < columns.Count; index++)
				{
					IXLCell cell = Sheet.Cell(row, columns[index]);
					double width = widths[index] * scale, height = RowHeight * scale;
					if (tables.Any(table => row >= table.FirstAddress.RowNumber && row <= table.LastAddress.RowNumber
						&& columns[index] >= table.FirstAddress.ColumnNumber && columns[index] <= table.LastAddress.ColumnNumber))
						graphics.DrawRectangle(XPens.Gray, x, y, width, height);
					string text = cell.GetFormattedString();
					if (text.Length > 0)
					{
						// Text runs on over empty cells to its right and is cut at the next filled one.
						XGraphicsState state = graphics.Save();
						if (index + 1 < columns.Count && !Sheet.Cell(row, columns[index + 1]).IsEmpty())
							graphics.IntersectClip(new XRect(x, y, width, height));
						graphics.DrawString(text, font, XBrushes.Black, new XRect(x + Padding * scale, y, width - 2 * Padding * scale, height), XStringFormats.CenterLeft);
						graphics.Restore(state);
					}
					x += width;
				}
				y += RowHeight * scale;
			}
			if (graphics != null)
				graphics.Dispose();
			if (document.PageCount == 0)
				document.AddPage();
			document.Save(Filename);
		}

		/// <summary>
		/// Gives every family the first sans-serif font found among the fonts of the system.
		/// </summary>
		class SystemFontResolver : IFontResolver
		{
			static readonly string[] FontFiles = { "arial.ttf", "DejaVuSans.ttf", "LiberationSans-Regular.ttf" };
			static readonly string[] FontFolders = { Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "/usr/share/fonts", "/usr/local/share/fonts" };

			public FontResolverInfo ResolveTypeface(string FamilyName, bool IsBold, bool IsItalic)
			{
				return new FontResolverInfo("Regular");
			}

			public byte[] GetFont(string FaceName)
			{
				foreach (string fileName in FontFiles)
					foreach (string folder in FontFolders.Where(folder => !string.IsNullOrEmpty(folder) && Directory.Exists(folder)))
					{
						string file = Directory.EnumerateFiles(folder, fileName, SearchOption.AllDirectories).FirstOrDefault();
						if (file != null)
							return File.ReadAllBytes(file);
					}
				throw new FileNotFoundException("No font found: " + string.Join(", ", FontFiles));
			}
		}
	}
}
