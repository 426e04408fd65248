// Stand-in for the Aspose.Words library (namespace Aspose.Word, as C/Moduls/Word.cs imports it),
// which is not available here: only the members Word.cs calls. Documents are .docx files built,
// filled (merge fields) and saved through NPOI (XWPF).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using NPOI.OpenXmlFormats.Wordprocessing;
using NPOI.XWPF.UserModel;

namespace Aspose.Word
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

	public enum ProtectionType { AllowOnlyRevisions, AllowOnlyComments, AllowOnlyFormFields, ReadOnly, NoProtection }
	public enum Orientation { Portrait, Landscape }
	public enum BreakType { ParagraphBreak, PageBreak, ColumnBreak, SectionBreakContinuous, SectionBreakNewColumn, SectionBreakNewPage, SectionBreakEvenPage, SectionBreakOddPage, LineBreak }

	public class Document
	{
		internal readonly XWPFDocument Doc;
		readonly MailMerge mailMerge;

		public Document()
		{
			Doc = new XWPFDocument();
			mailMerge = new MailMerge(this);
		}

		public Document(Stream stream)
		{
			Doc = new XWPFDocument(stream);
			mailMerge = new MailMerge(this);
		}

		public MailMerge MailMerge { get { return mailMerge; } }

		public void Protect(ProtectionType type)
		{
			switch (type)
			{
				case ProtectionType.AllowOnlyRevisions: Doc.EnforceTrackedChangesProtection(); break;
				case ProtectionType.AllowOnlyComments: Doc.EnforceCommentsProtection(); break;
				case ProtectionType.AllowOnlyFormFields: Doc.EnforceFillingFormsProtection(); break;
				case ProtectionType.ReadOnly: Doc.EnforceReadonlyProtection(); break;
			}
		}

		/// <summary>
		/// This stub always writes a .docx package whatever extension fileName has, whereas
		/// Aspose.Words chooses the output format from the extension.
		/// </summary>
		public void Save(string fileName)
		{
			using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
				Doc.Write(fs);
		}

		/// <summary>Every paragraph of the body, table cells included.</summary>
		internal List<XWPFParagraph> Paragraphs()
		{
			List<XWPFParagraph> list = new List<XWPFParagraph>();
			foreach (IBodyElement e in Doc.BodyElements) Collect(e, list);
			return list;
		}

		static void Collect(IBodyElement e, List<XWPFParagraph> list)
		{
			if (e is XWPFParagraph) list.Add((XWPFParagraph)e);
			else if (e is XWPFTable)
				foreach (XWPFTableRow row in ((XWPFTable)e).Rows)
					foreach (XWPFTableCell cell in row.GetTableCells())
						foreach (IBodyElement inner in cell.BodyElements) Collect(inner, list);
		}

		static readonly Regex mergeField = new Regex(@"^\s*MERGEFIELD\s+(""[^""]*""|\S+)", RegexOptions.IgnoreCase);

		/// <summary>The merge fields in document order: name, paragraph, first and last run index
		/// (a simple field gives the index of its item in the paragraph instead, and last -1).</summary>
		internal List<object[]> Fields()
		{
			List<object[]> fields = new List<object[]>();
			foreach (XWPFParagraph p in Paragraphs())
			{
				int start = -1;
				string instr = "";
				for (int i = 0; i < p.Runs.Count; i++)
				{
					CT_R r = p.Runs[i].GetCTR();
					foreach (CT_FldChar fc in r.GetFldCharList())
					{
						if (fc.fldCharType == ST_FldCharType.begin) { start = i; instr = ""; }
						else if (fc.fldCharType == ST_FldCharType.end && start != -1)
						{
							Match m = mergeField.Match(instr);
							if (m.Success) fields.Add(new object[] { m.Groups[1].Value.Trim('"'), p, start, i });
							start = -1;
						}
					}
					if (start != -1)
						foreach (CT_Text t in r.GetInstrTextList()) instr += t.Value;
				}
				CT_P ctp = p.GetCTP();
				for (int i = 0; i < ctp.Items.Count; i++)
				{
					CT_SimpleField sf = ctp.Items[i] as CT_SimpleField;
					Match m = sf == null ? null : mergeField.Match(sf.instr ?? "");
					if (m != null && m.Success) fields.Add(new object[] { m.Groups[1].Value.Trim('"'), p, i, -1 });
				}
			}
			return fields;
		}
	}

	public class MailMerge
	{
		readonly Document document;
		internal MailMerge(Document document) { this.document = document; }

		public string[] GetFieldNames()
		{
			ArrayList names = new ArrayList();
			foreach (object[] f in document.Fields()) names.Add(f[0]);
			return (string[])names.ToArray(typeof(string));
		}
	}

	public class Font
	{
		internal bool bold;
		internal double size;
		public bool Bold { get { return bold; } set { bold = value; } }
		public double Size { get { return size; } set { size = value; } }
		/// <summary>
		/// The stub font holds only bold and size, so only those two are reset, whereas
		/// Aspose.Words resets every font attribute to its default.
		/// </summary>
		public void ClearFormatting() { bold = false; size = 0; }
	}

	public class PageSetup
	{
		readonly Document document;
		internal PageSetup(Document document) { this.document = document; }

		CT_SectPr Section
		{
			get
			{
				CT_Body body = document.Doc.Document.body;
				return body.IsSetSectPr() ? body.sectPr : body.AddNewSectPr();
			}
		}

		CT_PageMar Margins { get { CT_SectPr s = Section; return s.pgMar ?? (s.pgMar = new CT_PageMar()); } }

		/// <summary>Margins in points.</summary>
		public double LeftMargin { set { Margins.left = (ulong)(value * 20); } }
		public double RightMargin { set { Margins.right = (ulong)(value * 20); } }
		public double TopMargin { set { Margins.top = (ulong)(value * 20); } }
		public double BottomMargin { set { Margins.bottom = (ulong)(value * 20); } }

		public Orientation Orientation
		{
			set
			{
				// This stub always sets an A4 page in the chosen orientation and replaces any page
				// size already in the section, whereas Aspose.Words changes only the orientation.
				CT_SectPr s = Section;
				CT_PageSz size = s.pgSz ?? (s.pgSz = new CT_PageSz());
				ulong a4w = 11906, a4h = 16838;
				size.orient = value == Orientation.Landscape ? ST_PageOrientation.landscape : ST_PageOrientation.portrait;
				size.orientSpecified = true;
				size.w = value == Orientation.Landscape ? a4h : a4w;
				size.h = value == Orientation.Landscape ? a4w : a4h;
				size.hSpecified = true;
			}
		}
	}

	/// <summary>Paragraph spacing and indent in points, for the paragraphs the builder makes.</summary>
	public class ParagraphFormat
	{
		internal double leftIndent, spaceBefore, spaceAfter;
		public double LeftIndent { set { leftIndent = value; } }
		public double SpaceBefore { set { spaceBefore = value; } }
		public double SpaceAfter { set { spaceAfter = value; } }
	}

	/// <summary>Cell width in points, for the cell just inserted and the ones after it.</summary>
	public class CellFormat
	{
		readonly DocumentBuilder builder;
		internal double width;
		internal CellFormat(DocumentBuilder builder) { this.builder = builder; }
		public double Width { set { width = value; builder.SetCellWidth(); } }
	}

	/// <summary>Writes into the document at a cursor: the end of the document, or the place of
	/// the merge field last moved to.</summary>
	public class DocumentBuilder
	{
		readonly Document document;
		readonly Font font = new Font();
		readonly PageSetup pageSetup;
		readonly ParagraphFormat paragraphFormat = new ParagraphFormat();
		readonly CellFormat cellFormat;
		XWPFParagraph paragraph;
		int runPosition = -1;
		XWPFTable table;
		XWPFTableRow row;
		XWPFTableCell cell;
		int cellIndex;

		public DocumentBuilder(Document document)
		{
			this.document = document;
			pageSetup = new PageSetup(document);
			cellFormat = new CellFormat(this);
		}

		public Font Font { get { return font; } }
		public PageSetup PageSetup { get { return pageSetup; } }
		public ParagraphFormat ParagraphFormat { get { return paragraphFormat; } }
		public CellFormat CellFormat { get { return cellFormat; } }

		XWPFParagraph Paragraph
		{
			get
			{
				if (paragraph == null)
				{
					IList<XWPFParagraph> ps = document.Doc.Paragraphs;
					paragraph = ps.Count != 0 && document.Doc.BodyElements[document.Doc.BodyElements.Count - 1] is XWPFParagraph ? ps[ps.Count - 1] : NewParagraph();
					runPosition = -1;
				}
				return paragraph;
			}
		}

		XWPFParagraph NewParagraph()
		{
			XWPFParagraph p = document.Doc.CreateParagraph();
			Format(p);
			return p;
		}

		void Format(XWPFParagraph p)
		{
			if (paragraphFormat.leftIndent != 0) p.IndentationLeft = (int)(paragraphFormat.leftIndent * 20);
			if (paragraphFormat.spaceBefore != 0) p.SpacingBefore = (int)(paragraphFormat.spaceBefore * 20);
			if (paragraphFormat.spaceAfter != 0) p.SpacingAfter = (int)(paragraphFormat.spaceAfter * 20);
		}

		XWPFRun NewRun()
		{
			XWPFParagraph p = Paragraph;
			XWPFRun r = runPosition < 0 ? p.CreateRun() : p.InsertNewRun(runPosition++);
			if (font.bold) r.IsBold = true;
			if (font.size > 0) r.FontSize = font.size;
			return r;
		}

		public void Write(string text)
		{
			string[] lines = text.Replace("\r\n", "\n").Split('\n');
			XWPFRun r = NewRun();
			for (int i = 0; i < lines.Length; i++)
			{
				if (i != 0) r.AddBreak();
				r.AppendText(lines[i]);
			}
		}

		/// <summary>The HTML's text, with line breaks where it breaks lines.</summary>
		public void InsertHtml(string html)
		{
			// This stub keeps only the HTML's text and line breaks and drops its formatting,
			// tables and images, whereas Aspose.Words imports them.
			string text = Regex.Replace(html, @"<\s*(br|/p|/div|/tr|/li)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
			text = Regex.Replace(text, "<[^>]*>", "");
			Write(System.Web.HttpUtility.HtmlDecode(text).TrimEnd('\n'));
		}

		public void InsertImage(string fileName)
		{
			int width, height;
			using (System.Drawing.Image image = System.Drawing.Image.FromFile(fileName))
			{
				width = image.Width;
				height = image.Height;
			}
			string ext = Path.GetExtension(fileName).ToLowerInvariant();
			PictureType type = ext == ".png" ? PictureType.PNG : ext == ".gif" ? PictureType.GIF : ext == ".bmp" ? PictureType.BMP : PictureType.JPEG;
			using (FileStream fs = File.OpenRead(fileName))
				NewRun().AddPicture(fs, (int)type, Path.GetFileName(fileName), width * 9525, height * 9525);
		}

		public void InsertBreak(BreakType type)
		{
			if (type == BreakType.LineBreak)
			{
				NewRun().AddBreak();
				return;
			}
			EndTable();
			XWPFParagraph p = NewParagraph();
			if (type != BreakType.ParagraphBreak && type != BreakType.SectionBreakContinuous) p.IsPageBreak = true;
			paragraph = p;
			runPosition = -1;
		}

		/// <summary>Removes the first merge field of that name and puts the cursor in its place.</summary>
		public void MoveToMergeField(string fieldName)
		{
			foreach (object[] f in document.Fields())
			{
				if ((string)f[0] != fieldName) continue;
				XWPFParagraph p = (XWPFParagraph)f[1];
				int first = (int)f[2], last = (int)f[3];
				if (last == -1)
				{
					CT_P ctp = p.GetCTP();
					int runs = 0;
					for (int i = 0; i < first; i++) if (ctp.Items[i] is CT_R) runs++;
					ctp.Items.RemoveAt(first);
					ctp.ItemsElementName.RemoveAt(first);
					first = runs;
				}
				else
					for (int i = last; i >= first; i--) p.RemoveRun(i);
				paragraph = p;
				runPosition = first;
				return;
			}
		}

		public void StartTable()
		{
			EndTable();
		}

		public void InsertCell()
		{
			if (table == null)
			{
				table = document.Doc.CreateTable();
				row = table.GetRow(0);
				cell = row.GetCell(0);
				cellIndex = 1;
			}
			else if (row == null)
			{
				row = table.CreateRow();
				cell = row.GetCell(0);
				cellIndex = 1;
			}
			else
			{
				cell = cellIndex < row.GetTableCells().Count ? row.GetCell(cellIndex) : row.AddNewTableCell();
				cellIndex++;
			}
			SetCellWidth();
			paragraph = cell.Paragraphs.Count != 0 ? cell.Paragraphs[0] : cell.AddParagraph();
			Format(paragraph);
			runPosition = -1;
		}

		internal void SetCellWidth()
		{
			if (cell == null || cellFormat.width <= 0) return;
			CT_TcPr pr = cell.GetCTTc().IsSetTcPr() ? cell.GetCTTc().tcPr : cell.GetCTTc().AddNewTcPr();
			CT_TblWidth w = pr.tcW ?? pr.AddNewTcW();
			w.w = ((int)(cellFormat.width * 20)).ToString();
			w.type = ST_TblWidth.dxa;
		}

		public void EndRow()
		{
			row = null;
		}

		public void EndTable()
		{
			if (table == null) return;
			table = null;
			row = null;
			cell = null;
			paragraph = NewParagraph();
			runPosition = -1;
		}
	}
}
