// Stand-in for the Word automation interop (Microsoft.Office.Interop.Word). Word is a host
// program that is not installed here: creating ApplicationClass fails the way COM fails for a
// class that is not registered, so C/Word_COM.cs runs up to that point and takes its own error
// path. The interfaces carry only the members the code calls.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
	/// <summary>
	/// Imitates the Word automation interop types that the code calls. Any attempt to create
	/// ApplicationClass throws a COMException, so no Word object is ever handed out and none of the
	/// other types is ever given an instance here.
	/// </summary>
	public enum WdBreakType { wdPageBreak = 7, wdLineBreak = 6, wdSectionBreakNextPage = 2 }
	public enum WdFindWrap { wdFindStop = 0, wdFindContinue = 1, wdFindAsk = 2 }
	public enum WdReplace { wdReplaceNone = 0, wdReplaceOne = 1, wdReplaceAll = 2 }
	public enum WdUnderline { wdUnderlineNone = 0, wdUnderlineSingle = 1 }

	public interface Application
	{
		bool Visible { get; set; }
		Documents Documents { get; }
		Selection Selection { get; }
		float CentimetersToPoints(float centimeters);
		void Quit(ref object saveChanges, ref object originalFormat, ref object routeDocument);
	}

	/// <summary>Word itself: not installed here.</summary>
	public class ApplicationClass : Application
	{
		public ApplicationClass()
		{
			// Every construction throws here, unlike the real ApplicationClass, which starts Word
			// through COM. Because of this, Documents and Selection giving null and Quit doing
			// nothing are never reached.
			throw new COMException("Word is not installed here: class not registered", unchecked((int)0x80040154));
		}
		public bool Visible { get; set; }
		public Documents Documents { get { return null; } }
		public Selection Selection { get { return null; } }
		public float CentimetersToPoints(float centimeters) { return centimeters * 72f / 2.54f; }
		public void Quit(ref object saveChanges, ref object originalFormat, ref object routeDocument) { }
	}

	public interface Documents
	{
		Document Add(ref object template, ref object newTemplate, ref object documentType, ref object visible);
		Document Open(ref object fileName, ref object confirmConversions, ref object readOnly, ref object addToRecentFiles, ref object passwordDocument, ref object passwordTemplate, ref object revert, ref object writePasswordDocument, ref object writePasswordTemplate, ref object format, ref object encoding, ref object visible);
	}

	public interface Document
	{
		Bookmarks Bookmarks { get; }
		Tables Tables { get; }
		Shapes Shapes { get; }
		Range Range(ref object start, ref object end);
		void Save();
		void SaveAs(ref object fileName, ref object fileFormat, ref object lockComments, ref object password, ref object addToRecentFiles, ref object writePassword, ref object readOnlyRecommended, ref object embedTrueTypeFonts, ref object saveNativePictureFormat, ref object saveFormsData, ref object saveAsAOCELetter);
		void Close(ref object saveChanges, ref object originalFormat, ref object routeDocument);
	}

	public interface Bookmarks
	{
		Bookmark Item(ref object index);
	}

	public interface Bookmark
	{
		Range Range { get; }
	}

	public interface Tables
	{
		Table Add(Range range, int numRows, int numColumns, ref object defaultTableBehavior, ref object autoFitBehavior);
	}

	public interface Table
	{
		Range Range { get; }
		Columns Columns { get; }
		Cell Cell(int row, int column);
	}

	public interface Columns
	{
		Column Item(int index);
	}

	public interface Column
	{
		float Width { get; set; }
	}

	public interface Cell
	{
		Range Range { get; }
	}

	public interface Paragraph
	{
		Range Range { get; }
	}

	public interface ParagraphFormat
	{
		float SpaceAfter { get; set; }
	}

	public interface Font
	{
		int Bold { get; set; }
		int Italic { get; set; }
		WdUnderline Underline { get; set; }
		int Subscript { get; set; }
		int Superscript { get; set; }
	}

	public interface Characters
	{
		Range Item(int index);
	}

	public interface InlineShapes
	{
		object AddPicture(string fileName, ref object linkToFile, ref object saveWithDocument, ref object range);
	}

	public interface Shapes
	{
		object AddPicture(string fileName, ref object linkToFile, ref object saveWithDocument, ref object left, ref object top, ref object width, ref object height, ref object anchor);
	}

	public interface Range
	{
		string Text { get; set; }
		int Start { get; set; }
		int End { get; set; }
		Font Font { get; }
		ParagraphFormat ParagraphFormat { get; }
		Characters Characters { get; }
		InlineShapes InlineShapes { get; }
		void InsertBreak(ref object type);
		void SetRange(int start, int end);
	}

	public interface Find
	{
		bool Execute(ref object findText, ref object matchCase, ref object matchWholeWord, ref object matchWildcards, ref object matchSoundsLike, ref object matchAllWordForms, ref object forward, ref object wrap, ref object format, ref object replaceWith, ref object replace, ref object matchKashida, ref object matchDiacritics, ref object matchAlefHamza, ref object matchControl);
	}

	public interface Selection
	{
		Find Find { get; }
	}
}
