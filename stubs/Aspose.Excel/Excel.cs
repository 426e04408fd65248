// Stand-in for the Aspose.Excel library, which is not available here: only the members the web
// app calls (C/Moduls/OfficeExcel.cs, C/Moduls/Excel2.cs, DataGrid_Import, ExportDictionary).
// The workbook is an .xls file read and written through NPOI (HSSF).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NpoiUnderline = NPOI.SS.UserModel.FontUnderlineType;

namespace Aspose.Excel
{
	/// <summary>The licence: SetLicense reads the licence file it is given (an XML document).
	/// Nothing here unlocks or checks anything; the product's own licence checks are untouched.</summary>
	public class License
	{
		public void SetLicense(string licenseFile)
		{
			new XmlDocument().Load(licenseFile);
		}
	}

	/// <summary>A workbook.</summary>
	public class Excel
	{
		internal HSSFWorkbook Book;
		Worksheets worksheets;
		readonly Dictionary<string, short> styles = new Dictionary<string, short>();
		readonly Dictionary<string, short> fonts = new Dictionary<string, short>();

		public Excel()
		{
			Book = new HSSFWorkbook();
			Book.CreateSheet("Sheet1");
			worksheets = new Worksheets(this);
		}

		public Worksheets Worksheets { get { return worksheets; } }

		public void Open(Stream stream)
		{
			Book = new HSSFWorkbook(stream);
			styles.Clear();
			fonts.Clear();
			worksheets = new Worksheets(this);
		}

		public void Save(string fileName)
		{
			using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
				Book.Write(fs);
		}

		public void CalculateFormula()
		{
			HSSFFormulaEvaluator.EvaluateAllFormulaCells(Book);
		}

		/// <summary>Puts a colour into the palette at index (0..55).</summary>
		public void ChangePalette(Color color, int index)
		{
			Book.GetCustomPalette().SetColorAtIndex((short)(index + 8), color.R, color.G, color.B);
		}

		/// <summary>A cell style like the given one with one change, shared between cells with the
		/// same change (an .xls file holds a limited number of styles).</summary>
		internal ICellStyle DerivedStyle(ICellStyle from, string change, Action<ICellStyle> apply)
		{
			string key = from.Index + "|" + change;
			short index;
			if (!styles.TryGetValue(key, out index))
			{
				ICellStyle style = Book.CreateCellStyle();
				style.CloneStyleFrom(from);
				apply(style);
				styles[key] = index = style.Index;
			}
			return Book.GetCellStyleAt(index);
		}

		internal IFont DerivedFont(IFont from, string change, Action<IFont> apply)
		{
			string key = from.Index + "|" + change;
			short index;
			if (!fonts.TryGetValue(key, out index))
			{
				IFont font = Book.CreateFont();
				font.FontName = from.FontName;
				font.FontHeight = from.FontHeight;
				font.IsBold = from.IsBold;
				font.IsItalic = from.IsItalic;
				font.Underline = from.Underline;
				font.TypeOffset = from.TypeOffset;
				font.Color = from.Color;
				font.IsStrikeout = from.IsStrikeout;
				apply(font);
				fonts[key] = index = font.Index;
			}
			return Book.GetFontAt(index);
		}
	}

	public class Worksheets : IEnumerable
	{
		readonly Excel excel;
		readonly Dictionary<ISheet, Worksheet> wrappers = new Dictionary<ISheet, Worksheet>();

		internal Worksheets(Excel excel) { this.excel = excel; }

		Worksheet Wrap(ISheet sheet)
		{
			Worksheet w;
			if (!wrappers.TryGetValue(sheet, out w))
				wrappers[sheet] = w = new Worksheet(excel, sheet);
			return w;
		}

		public Worksheet this[int index] { get { return Wrap(excel.Book.GetSheetAt(index)); } }

		/// <summary>The sheet of that name, or null.</summary>
		public Worksheet this[string name]
		{
			get
			{
				ISheet sheet = excel.Book.GetSheet(name);
				return sheet == null ? null : Wrap(sheet);
			}
		}

		public int Count { get { return excel.Book.NumberOfSheets; } }

		public int ActiveSheetIndex
		{
			get { return excel.Book.ActiveSheetIndex; }
			set { excel.Book.SetActiveSheet(value); }
		}

		public int Add()
		{
			int n = Count + 1;
			while (excel.Book.GetSheet("Sheet" + n) != null) n++;
			excel.Book.CreateSheet("Sheet" + n);
			return Count - 1;
		}

		public int AddCopy(int sheetIndex)
		{
			excel.Book.CloneSheet(sheetIndex);
			return Count - 1;
		}

		public void RemoveAt(int index)
		{
			wrappers.Remove(excel.Book.GetSheetAt(index));
			excel.Book.RemoveSheetAt(index);
		}

		public IEnumerator GetEnumerator()
		{
			ArrayList list = new ArrayList();
			for (int i = 0; i < Count; i++) list.Add(this[i]);
			return list.GetEnumerator();
		}
	}

	public enum ProtectionType { All, Contents, Objects, Scenarios, Structure, Windows, None }

	public class Worksheet
	{
		internal readonly Excel Excel;
		internal readonly ISheet Sheet;
		readonly Cells cells;

		internal Worksheet(Excel excel, ISheet sheet)
		{
			Excel = excel;
			Sheet = sheet;
			cells = new Cells(this);
		}

		/// <summary>The workbook format holds at most 31 characters of a sheet's name: longer names are cut.</summary>
		public string Name
		{
			get { return Sheet.SheetName; }
			set { Excel.Book.SetSheetName(Excel.Book.GetSheetIndex(Sheet), value.Length > 31 ? value.Substring(0, 31) : value); }
		}

		public Cells Cells { get { return cells; } }
		public PageSetup PageSetup { get { return new PageSetup(this); } }
		public HPageBreaks HPageBreaks { get { return new HPageBreaks(Sheet); } }
		public Pictures Pictures { get { return new Pictures(this); } }

		/// <summary>
		/// This stub ignores the type and oldPassword arguments and always protects the whole sheet
		/// with password, whereas Aspose.Excel applies the protection type it is given.
		/// </summary>
		public void Protect(ProtectionType type, string password, string oldPassword)
		{
			Sheet.ProtectSheet(password);
		}
	}

	public class PageSetup
	{
		readonly Worksheet sheet;
		internal PageSetup(Worksheet sheet) { this.sheet = sheet; }

		public string PrintArea
		{
			get { return sheet.Excel.Book.GetPrintArea(sheet.Excel.Book.GetSheetIndex(sheet.Sheet)); }
		}
	}

	public class HPageBreak
	{
		readonly int row;
		internal HPageBreak(int row) { this.row = row; }
		public int Row { get { return row; } }
	}

	public class HPageBreaks
	{
		readonly ISheet sheet;
		internal HPageBreaks(ISheet sheet) { this.sheet = sheet; }

		public int Count { get { return sheet.RowBreaks.Length; } }
		public HPageBreak this[int index] { get { return new HPageBreak(sheet.RowBreaks[index]); } }
		/// <summary>
		/// The column argument is ignored in this stub, which sets only a row break before the
		/// given row, whereas Aspose.Excel places the break at the given cell.
		/// </summary>
		public void Add(int row, int column) { sheet.SetRowBreak(row); }
		public void RemoveAt(int index) { sheet.RemoveRowBreak(sheet.RowBreaks[index]); }
	}

	public class Pictures
	{
		readonly Worksheet sheet;
		internal Pictures(Worksheet sheet) { this.sheet = sheet; }

		/// <summary>Places the picture file at its own size with its top left corner in the cell.</summary>
		public int Add(int upperLeftRow, int upperLeftColumn, string fileName)
		{
			byte[] data = File.ReadAllBytes(fileName);
			string ext = Path.GetExtension(fileName).ToLowerInvariant();
			PictureType type = ext == ".png" ? PictureType.PNG : ext == ".bmp" || ext == ".dib" ? PictureType.DIB : PictureType.JPEG;
			int index = sheet.Excel.Book.AddPicture(data, type);
			IDrawing drawing = sheet.Sheet.DrawingPatriarch ?? sheet.Sheet.CreateDrawingPatriarch();
			HSSFClientAnchor anchor = new HSSFClientAnchor(0, 0, 0, 0, upperLeftColumn, upperLeftRow, upperLeftColumn + 1, upperLeftRow + 1);
			drawing.CreatePicture(anchor, index).Resize();
			return index;
		}
	}

	/// <summary>A block of cells; Copy puts another block's values, styles, row heights and
	/// merged areas into this one.</summary>
	public class Range
	{
		readonly Worksheet sheet;
		readonly int firstRow, firstColumn, rows, columns;

		internal Range(Worksheet sheet, int firstRow, int firstColumn, int rows, int columns)
		{
			this.sheet = sheet;
			this.firstRow = firstRow;
			this.firstColumn = firstColumn;
			this.rows = rows;
			this.columns = columns;
		}

		public void Copy(Range source)
		{
			ISheet from = source.sheet.Sheet, to = sheet.Sheet;
			for (int r = 0; r < source.rows; r++)
			{
				IRow srow = from.GetRow(source.firstRow + r);
				IRow drow = to.GetRow(firstRow + r) ?? to.CreateRow(firstRow + r);
				if (srow == null) continue;
				drow.Height = srow.Height;
				for (int c = 0; c < source.columns; c++)
				{
					ICell scell = srow.GetCell(source.firstColumn + c);
					ICell dcell = drow.GetCell(firstColumn + c);
					if (scell == null)
					{
						if (dcell != null) drow.RemoveCell(dcell);
						continue;
					}
					if (dcell == null) dcell = drow.CreateCell(firstColumn + c);
					dcell.CellStyle = scell.CellStyle;
					switch (scell.CellType)
					{
						case CellType.Numeric: dcell.SetCellValue(scell.NumericCellValue); break;
						case CellType.String: dcell.SetCellValue(scell.RichStringCellValue); break;
						case CellType.Boolean: dcell.SetCellValue(scell.BooleanCellValue); break;
						case CellType.Formula: dcell.SetCellFormula(scell.CellFormula); break;
						case CellType.Error: dcell.SetCellErrorValue(scell.ErrorCellValue); break;
						default: dcell.SetBlank(); break;
					}
				}
			}
			for (int i = 0; i < from.NumMergedRegions; i++)
			{
				CellRangeAddress a = from.GetMergedRegion(i);
				if (a.FirstRow >= source.firstRow && a.LastRow < source.firstRow + source.rows && a.FirstColumn >= source.firstColumn && a.LastColumn < source.firstColumn + source.columns)
					to.AddMergedRegion(new CellRangeAddress(a.FirstRow - source.firstRow + firstRow, a.LastRow - source.firstRow + firstRow, a.FirstColumn - source.firstColumn + firstColumn, a.LastColumn - source.firstColumn + firstColumn));
			}
		}
	}

	/// <summary>A merged area.</summary>
	public struct CellArea
	{
		public int StartRow;
		public int EndRow;
		public int StartColumn;
		public int EndColumn;
	}

	public class Cells
	{
		readonly Worksheet sheet;
		internal Cells(Worksheet sheet) { this.sheet = sheet; }

		/// <summary>The cell at row, column (0-based); it is made when something is written to it.</summary>
		public Cell this[int row, int column] { get { return new Cell(sheet, row, column); } }

		/// <summary>The last row holding anything, -1 for an empty sheet.</summary>
		public int MaxRow { get { return sheet.Sheet.PhysicalNumberOfRows == 0 ? -1 : sheet.Sheet.LastRowNum; } }

		public ArrayList MergedCells
		{
			get
			{
				ArrayList list = new ArrayList();
				for (int i = 0; i < sheet.Sheet.NumMergedRegions; i++)
				{
					CellRangeAddress a = sheet.Sheet.GetMergedRegion(i);
					CellArea area = new CellArea();
					area.StartRow = a.FirstRow;
					area.EndRow = a.LastRow;
					area.StartColumn = a.FirstColumn;
					area.EndColumn = a.LastColumn;
					list.Add(area);
				}
				return list;
			}
		}

		/// <summary>Width in characters.</summary>
		public double GetColumnWidth(byte column) { return sheet.Sheet.GetColumnWidth(column) / 256d; }
		public void SetColumnWidth(byte column, double width) { sheet.Sheet.SetColumnWidth(column, (int)(width * 256)); }

		/// <summary>Height in points.</summary>
		public double GetRowHeight(int row)
		{
			IRow r = sheet.Sheet.GetRow(row);
			return r == null ? sheet.Sheet.DefaultRowHeightInPoints : r.HeightInPoints;
		}

		public void SetRowHeight(int row, double height)
		{
			IRow r = sheet.Sheet.GetRow(row) ?? sheet.Sheet.CreateRow(row);
			r.HeightInPoints = (float)height;
		}

		public Range CreateRange(int firstRow, int firstColumn, int totalRows, int totalColumns)
		{
			return new Range(sheet, firstRow, firstColumn, totalRows, totalColumns);
		}

		public void InsertRows(int rowIndex, int totalRows)
		{
			if (totalRows > 0 && rowIndex <= sheet.Sheet.LastRowNum)
				sheet.Sheet.ShiftRows(rowIndex, sheet.Sheet.LastRowNum, totalRows, true, false);
		}

		public void DeleteRow(int rowIndex)
		{
			IRow r = sheet.Sheet.GetRow(rowIndex);
			if (r != null) sheet.Sheet.RemoveRow(r);
			if (rowIndex < sheet.Sheet.LastRowNum)
				sheet.Sheet.ShiftRows(rowIndex + 1, sheet.Sheet.LastRowNum, -1, true, false);
		}
	}

	public enum CellValueType { IsBool, IsDateTime, IsError, IsNull, IsNumeric, IsString, IsUnknown }

	public class Cell
	{
		internal readonly Worksheet Sheet;
		readonly int row, column;

		internal Cell(Worksheet sheet, int row, int column)
		{
			Sheet = sheet;
			this.row = row;
			this.column = column;
		}

		public int Row { get { return row; } }
		public byte Column { get { return (byte)column; } }

		internal ICell Find()
		{
			IRow r = Sheet.Sheet.GetRow(row);
			return r == null ? null : r.GetCell(column);
		}

		internal ICell Make()
		{
			IRow r = Sheet.Sheet.GetRow(row) ?? Sheet.Sheet.CreateRow(row);
			return r.GetCell(column) ?? r.CreateCell(column);
		}

		/// <summary>The value as shown, "" for an empty cell.</summary>
		public string StringValue
		{
			get
			{
				ICell c = Find();
				if (c == null) return "";
				IFormulaEvaluator evaluator = c.CellType == CellType.Formula ? Sheet.Excel.Book.GetCreationHelper().CreateFormulaEvaluator() : null;
				return new DataFormatter().FormatCellValue(c, evaluator);
			}
		}

		public DateTime DateTimeValue { get { return Find().DateCellValue ?? DateTime.MinValue; } }

		public CellValueType Type
		{
			get
			{
				ICell c = Find();
				if (c == null) return CellValueType.IsNull;
				CellType t = c.CellType == CellType.Formula ? c.CachedFormulaResultType : c.CellType;
				switch (t)
				{
					case CellType.Numeric: return DateUtil.IsCellDateFormatted(c) ? CellValueType.IsDateTime : CellValueType.IsNumeric;
					case CellType.String: return CellValueType.IsString;
					case CellType.Boolean: return CellValueType.IsBool;
					case CellType.Error: return CellValueType.IsError;
					case CellType.Blank: return CellValueType.IsNull;
					default: return CellValueType.IsUnknown;
				}
			}
		}

		public bool IsFormula
		{
			get { ICell c = Find(); return c != null && c.CellType == CellType.Formula; }
		}

		/// <summary>The formula with its leading '='.</summary>
		public string Formula
		{
			get { ICell c = Find(); return c != null && c.CellType == CellType.Formula ? "=" + c.CellFormula : null; }
			set { Make().SetCellFormula(value.StartsWith("=") ? value.Substring(1) : value); }
		}

		public bool IsMerged
		{
			get
			{
				ISheet s = Sheet.Sheet;
				for (int i = 0; i < s.NumMergedRegions; i++)
					if (s.GetMergedRegion(i).IsInRange(row, column)) return true;
				return false;
			}
		}

		public void PutValue(object value)
		{
			ICell c = Make();
			if (value == null || value is DBNull) c.SetBlank();
			else if (value is string) c.SetCellValue((string)value);
			else if (value is bool) c.SetCellValue((bool)value);
			else if (value is DateTime)
			{
				c.SetCellValue((DateTime)value);
				if (!DateUtil.IsCellDateFormatted(c))
				{
					short format = Sheet.Excel.Book.CreateDataFormat().GetFormat("d.m.yyyy h:mm");
					c.CellStyle = Sheet.Excel.DerivedStyle(c.CellStyle, "format=date", s => s.DataFormat = format);
				}
			}
			else if (value is IConvertible && !(value is char)) c.SetCellValue(Convert.ToDouble(value));
			else c.SetCellValue(value.ToString());
		}

		public Style Style { get { return new Style(this); } }

		/// <summary>A run of the cell's text, for giving it its own font.</summary>
		public Characters Characters(int startIndex, int length)
		{
			return new Characters(this, startIndex, length);
		}

		internal ICellStyle CurrentStyle
		{
			get
			{
				ICell c = Find();
				if (c != null) return c.CellStyle;
				IRow r = Sheet.Sheet.GetRow(row);
				if (r != null && r.RowStyle != null) return r.RowStyle;
				return Sheet.Sheet.GetColumnStyle(column) ?? Sheet.Excel.Book.GetCellStyleAt(0);
			}
		}

		internal void ChangeStyle(string change, Action<ICellStyle> apply)
		{
			ICell c = Make();
			c.CellStyle = Sheet.Excel.DerivedStyle(c.CellStyle, change, apply);
		}
	}

	public class Characters
	{
		readonly Cell cell;
		readonly int start, length;

		internal Characters(Cell cell, int start, int length)
		{
			this.cell = cell;
			this.start = start;
			this.length = length;
		}

		public Font Font { get { return new Font(cell, this); } }

		internal void ChangeFont(string change, Action<IFont> apply)
		{
			ICell c = cell.Make();
			HSSFWorkbook book = cell.Sheet.Excel.Book;
			IFont font = cell.Sheet.Excel.DerivedFont(c.CellStyle.GetFont(book), change, apply);
			IRichTextString text = c.RichStringCellValue;
			text.ApplyFont(start, start + length, font);
			c.SetCellValue(text);
		}
	}

	public enum FontUnderlineType { None, Single, Double, Accounting, DoubleAccounting }

	/// <summary>The font of a cell's style, or of a run of its text.</summary>
	public class Font
	{
		readonly Cell cell;
		readonly Characters part;

		internal Font(Cell cell, Characters part)
		{
			this.cell = cell;
			this.part = part;
		}

		IFont Current { get { return cell.CurrentStyle.GetFont(cell.Sheet.Excel.Book); } }

		void Change(string change, Action<IFont> apply)
		{
			if (part != null)
			{
				part.ChangeFont(change, apply);
				return;
			}
			Excel excel = cell.Sheet.Excel;
			IFont font = excel.DerivedFont(Current, change, apply);
			cell.ChangeStyle("font=" + font.Index, s => s.SetFont(font));
		}

		public string Name { get { return Current.FontName; } }
		public int Size { get { return (int)Current.FontHeightInPoints; } }

		public bool IsBold
		{
			get { return Current.IsBold; }
			set { Change("bold=" + value, f => f.IsBold = value); }
		}

		public bool IsItalic
		{
			get { return Current.IsItalic; }
			set { Change("italic=" + value, f => f.IsItalic = value); }
		}

		public FontUnderlineType Underline
		{
			set
			{
				FontUnderlineType v = value;
				Change("underline=" + v, f => f.Underline = v == FontUnderlineType.Single ? NpoiUnderline.Single : v == FontUnderlineType.Double ? NpoiUnderline.Double : v == FontUnderlineType.None ? NpoiUnderline.None : v == FontUnderlineType.Accounting ? NpoiUnderline.SingleAccounting : NpoiUnderline.DoubleAccounting);
			}
		}

		public bool IsSubscript
		{
			set { Change("sub=" + value, f => f.TypeOffset = value ? FontSuperScript.Sub : FontSuperScript.None); }
		}

		public bool IsSuperscript
		{
			set { Change("super=" + value, f => f.TypeOffset = value ? FontSuperScript.Super : FontSuperScript.None); }
		}
	}

	public enum BorderType { TopBorder, BottomBorder, LeftBorder, RightBorder, DiagonalDown, DiagonalUp }

	/// <summary>Same numbering as the .xls format's line styles.</summary>
	public enum CellBorderType { None, Thin, Medium, Dashed, Dotted, Thick, Double, Hair, MediumDashed, DashDot, MediumDashDot, DashDotDot, MediumDashDotDot, SlantedDashDot }

	public class Border
	{
		readonly CellBorderType lineStyle;
		internal Border(CellBorderType lineStyle) { this.lineStyle = lineStyle; }
		public CellBorderType LineStyle { get { return lineStyle; } }
	}

	public class Borders
	{
		readonly ICellStyle style;
		internal Borders(ICellStyle style) { this.style = style; }

		public Border this[BorderType type]
		{
			get
			{
				BorderStyle b;
				switch (type)
				{
					case BorderType.TopBorder: b = style.BorderTop; break;
					case BorderType.BottomBorder: b = style.BorderBottom; break;
					case BorderType.LeftBorder: b = style.BorderLeft; break;
					case BorderType.RightBorder: b = style.BorderRight; break;
					default: b = style.BorderDiagonalLineStyle; break;
				}
				return new Border((CellBorderType)(int)b);
			}
		}
	}

	/// <summary>The style of one cell; a change gives that cell its own (shared) style.</summary>
	public class Style
	{
		readonly Cell cell;
		internal Style(Cell cell) { this.cell = cell; }

		public Font Font { get { return new Font(cell, null); } }
		public Borders Borders { get { return new Borders(cell.CurrentStyle); } }
		public bool IsTextWrapped { get { return cell.CurrentStyle.WrapText; } }
		public int IndentLevel { get { return cell.CurrentStyle.Indention; } }

		/// <summary>Fills the cell with the palette colour nearest to the given one.</summary>
		public Color ForegroundColor
		{
			set
			{
				short index = cell.Sheet.Excel.Book.GetCustomPalette().FindSimilarColor(value.R, value.G, value.B).Indexed;
				cell.ChangeStyle("fill=" + index, s =>
				{
					s.FillForegroundColor = index;
					s.FillPattern = FillPattern.SolidForeground;
				});
			}
		}
	}
}
