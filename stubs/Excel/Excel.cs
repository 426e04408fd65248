// Stand-in for the Excel automation interop (namespace Excel). Excel is a host program that is
// not installed here: creating ApplicationClass fails the way COM fails for a class that is not
// registered, so C/Excel_COM.cs runs up to that point and takes its own error path. The
// interfaces carry only the members the code calls.
using System;
using System.Runtime.InteropServices;

namespace Excel
{
	public enum XlCellType { xlCellTypeLastCell = 11 }
	public enum XlLookAt { xlPart = 2, xlWhole = 1 }
	public enum XlSearchOrder { xlByRows = 1, xlByColumns = 2 }
	public enum XlSearchDirection { xlNext = 1, xlPrevious = 2 }
	public enum XlPattern { xlPatternAutomatic = -4105, xlPatternSolid = 1, xlPatternNone = -4142 }
	public enum XlBordersIndex { xlEdgeLeft = 7, xlEdgeTop = 8, xlEdgeBottom = 9, xlEdgeRight = 10, xlInsideVertical = 11, xlInsideHorizontal = 12 }
	public enum XlLineStyle { xlContinuous = 1, xlLineStyleNone = -4142 }
	public enum XlBorderWeight { xlHairline = 1, xlThin = 2, xlMedium = -4138, xlThick = 4 }
	public enum XlColorIndex { xlColorIndexAutomatic = -4105, xlColorIndexNone = -4142 }
	public enum XlHAlign { xlHAlignCenter = -4108, xlHAlignLeft = -4131, xlHAlignRight = -4152, xlHAlignGeneral = 1 }

	public interface Application
	{
		bool Visible { get; set; }
		Workbooks Workbooks { get; }
		void Quit();
	}

	/// <summary>Excel itself: not installed here.</summary>
	public class ApplicationClass : Application
	{
		public ApplicationClass()
		{
			throw new COMException("Excel is not installed here: class not registered", unchecked((int)0x80040154));
		}
		public bool Visible { get; set; }
		/// <summary>
		/// Unlike Excel, Workbooks gives null and Quit does nothing, though the constructor throws
		/// before either can be reached.
		/// </summary>
		public Workbooks Workbooks { get { return null; } }
		public void Quit() { }
	}

	public interface Workbooks
	{
		_Workbook Add(object template);
		_Workbook Open(object filename, object updateLinks, object readOnly, object format, object password, object writeResPassword, object ignoreReadOnlyRecommended, object origin, object delimiter, object editable, object notify, object converter, object addToMru);
		void Close();
	}

	public interface _Workbook
	{
		object ActiveSheet { get; }
		Sheets Sheets { get; }
		void Save();
		void SaveCopyAs(object filename);
		void Close(object saveChanges, object filename, object routeWorkbook);
		void set_Colors(object index, object value);
	}

	public interface Sheets
	{
		int Count { get; }
		object this[object index] { get; }
	}

	public interface _Worksheet
	{
		string Name { get; set; }
		int Index { get; }
		Range Cells { get; }
		Shapes Shapes { get; }
		Range get_Range(object cell1, object cell2);
		void Activate();
		void Calculate();
		void Copy(object before, object after);
		void Delete();
	}

	public interface Shapes
	{
		object AddPicture(string filename, Office.MsoTriState linkToFile, Office.MsoTriState saveWithDocument, float left, float top, float width, float height);
	}

	public interface Range
	{
		object this[object rowIndex, object columnIndex] { get; set; }
		object Value2 { get; set; }
		object Formula { get; set; }
		object NumberFormat { get; set; }
		object Hidden { get; set; }
		object MergeCells { get; set; }
		object WrapText { get; set; }
		object ColumnWidth { get; set; }
		object RowHeight { get; set; }
		object HorizontalAlignment { get; set; }
		int Row { get; }
		int Column { get; }
		int Count { get; }
		object Top { get; }
		object Left { get; }
		object Width { get; }
		object Height { get; }
		string Text { get; }
		Range Rows { get; }
		Range Columns { get; }
		Range Cells { get; }
		Range EntireRow { get; }
		Range EntireColumn { get; }
		Range MergeArea { get; }
		Interior Interior { get; }
		Borders Borders { get; }
		Font Font { get; }
		Characters get_Characters(object start, object length);
		object AutoFit();
		object Select();
		object Insert(object shift);
		object Delete(object shift);
		object Copy(object destination);
		Range SpecialCells(XlCellType type, object value);
		Range Find(object what, object after, object lookIn, object lookAt, object searchOrder, XlSearchDirection searchDirection, object matchCase, object matchByte);
		bool Replace(object what, object replacement, object lookAt, object searchOrder, object matchCase, object matchByte);
	}

	public interface Interior
	{
		object Pattern { get; set; }
		object PatternColorIndex { get; set; }
		object ColorIndex { get; set; }
		object Color { get; set; }
	}

	public interface Border
	{
		object LineStyle { get; set; }
		object Weight { get; set; }
		object ColorIndex { get; set; }
	}

	public interface Borders
	{
		Border this[XlBordersIndex index] { get; }
	}

	public interface Font
	{
		object Bold { get; set; }
		object Italic { get; set; }
		object Underline { get; set; }
		object Subscript { get; set; }
		object Superscript { get; set; }
		object Name { get; set; }
		object Size { get; set; }
	}

	public interface Characters
	{
		Font Font { get; }
	}
}
