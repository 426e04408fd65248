/*
 * Drives a hidden Word instance through COM to build or fill a Word document and send it back in
 * the web response. InitCOM must run before Open, because Open and every later call use the
 * application it creates. Open either opens an existing file or, given null, creates an empty
 * document in a temp file and reopens it, so path ends up naming a file on disk. DataGrid_To_Word
 * appends one table per data row, while InsertImage, Find and Replace fill template placeholders
 * through Word's selection. Save writes the document, Flush or FlushInNewWindow send the file at
 * path, and Dispose closes Word and releases the COM objects.
 */
using Word=Microsoft.Office.Interop.Word;
using System;
using System.IO;
using System.Web;
using System.Data;
using System.Drawing;
using System.Data.SqlClient;
using System.Collections;

namespace DravaTor.C
{
	/// <summary>
	/// This class exports report platform report to Word type document.
	/// </summary>

	public class Word_COM
   {
      /// <summary>
      /// File that Open last opened; Flush and FlushInNewWindow send this file, so they need Open
      /// to have run first.
      /// </summary>
      private object path;
      private DbConnection conn2;
      private User user;

      private Word.Application app;
      private Word.Document document;
      private Word.Paragraph p;
      private Word.Range range;
      private Word.Table table;
      /// <summary>
      /// Passed by ref for each optional COM parameter so that Word uses its own default for it.
      /// </summary>
      private object mv = System.Type.Missing;
      /// <summary>
      /// Word's predefined bookmark for the end of the document; its range is where new content is
      /// appended.
      /// </summary>
      private object endOfDocument = "\\endofdoc";
      private object pageBreak = Word.WdBreakType.wdPageBreak;

      public Word_COM(DbConnection conn2)
      {
         this.conn2 = conn2;
         this.user = User.Current;
      }
      public void InitCOM()
      {
         // Important! Otherwise (when inheriting the Page) process "WINWORD.EXE" 
         // would not exit after Quit() !!!
         System.GC.Collect(); 

         // Word runs hidden, so no window opens.
         app = new Word.ApplicationClass(); 
         app.Visible = false;         
      }

      public void Open(object path)
      {
         // With null, an empty document is saved to a new temp file and this method then calls
         // itself with that name, which is non-null, so the recursion stops after one step.
         if (path == null)
         {
            object temp = System.IO.Path.GetTempFileName();
            // The temp file name is passed to Temp.Add together with the connection.
            Temp.Add(temp.ToString(), conn2);

            document = app.Documents.Add(ref mv, ref mv, ref mv, ref mv);
            document.SaveAs(ref temp, ref mv, ref mv, ref mv, ref mv, ref mv, ref mv, ref mv, ref mv, ref mv, ref mv);
            // The new document is closed so that the second call reopens it from disk and sets
            // path.
            document.Close(ref mv, ref mv, ref mv);

            this.Open(temp);
            return;
         }

         this.path = path;
			document = app.Documents.Open(ref path, ref mv, ref mv, ref mv, ref mv, ref mv, ref mv, ref mv, ref mv, ref mv, ref mv, ref mv);
      }
      public void DataGrid_To_Word(int nQuery, string query, bool allData, bool allColumns)
      {
         QueryBuilder qb = new QueryBuilder(nQuery, user, conn2);
         DataTable columns = Export.GetColumns(qb, allColumns, false, false, user, conn2);
         // allData picks qb.GetQuery(0) and ignores the query passed in.
         DataTable dt = Export.GetData(qb, allData ? qb.GetQuery(0) : query, columns, false, user, conn2);
         for (int row = 0; row < dt.Rows.Count; row++)
         {
            // Every table but the first is preceded by a page break, so each data row gets its own
            // page.
            if (row != 0)
            {
               range = document.Bookmarks.Item(ref endOfDocument).Range;
               range.InsertBreak(ref pageBreak);
            }

            range = document.Bookmarks.Item(ref endOfDocument).Range;
            // One table row per column definition and two table columns for label and value; for
            // example 5 column definitions and 3 data rows give three 5x2 tables.
            table = document.Tables.Add(range, columns.Rows.Count, 2, ref mv, ref mv);
            table.Range.ParagraphFormat.SpaceAfter = 6;

            for (int column = 0; column < columns.Rows.Count; column++)
            {
					// Word cells are 1-based, so column definition i goes in table row i+1.
					table.Cell(column + 1,1).Range.Font.Bold = 1;
               table.Cell(column + 1, 1).Range.Text = columns.Rows[column]["name"].ToString();

               range = table.Cell(column + 1, 2).Range;

               // The raw value is taken from the data column named by the definition's "dbname"
               // field.
               string value = dt.Rows[row][columns.Rows[column]["dbname"].ToString()].ToString();

					switch (columns.Rows[column]["type"].ToString())
               {
                  case "RichTextBox":
							InsertHtml(range, value);
                     break;
                  case "Image":
                     // A value that parses to 0 means no attachment, and the cell stays empty.
                     if (Parser.ToInt32(value) != 0)
                     {
                        string pathToFile = Attachment.FilePath(Parser.ToInt32(value), user.Settings.RootPath, conn2);
                        range.InlineShapes.AddPicture(pathToFile, ref mv, ref mv, ref mv);
                     }  
                     break;
                  case "File":
                     if (Parser.ToInt32(value) != 0)
                     {
                        range.Text = Dictionary.File + " (" + Attachment.FileName(Parser.ToInt32(value), conn2) + ")";
                     }                     
                     break;
                  default:
						// Plain types are written as text formatted by Parser.FormatValue_Detail
						// for this row and column definition.
						range.Text = Parser.FormatValue_Detail(dt.Rows[row], columns.DefaultView[column], qb.FormInfo.AllowModify, false, user, conn2);
                     break;
               }
            }
            // Column widths are set after the table is filled: 3 cm for labels and 13 cm for
            // values.
            table.Columns.Item(1).Width = app.CentimetersToPoints((float)3);
            table.Columns.Item(2).Width = app.CentimetersToPoints((float)13);
         }
         
      }

		public void Save()
      {
			document.Save();
      }

		public void Flush(string filename)
      {
         HttpContext.Current.Response.Clear();
         HttpContext.Current.Response.AppendHeader("Content-Disposition", "filename=" + ASCII.ToString_FileName(filename));
			HttpContext.Current.Response.ContentType = "Application/msword";
         // Sends the file as it is on disk, so Save must run before this call for edits to be
         // included. Response.End stops the rest of the page output.
         HttpContext.Current.Response.WriteFile(path.ToString());
         HttpContext.Current.Response.End();         
      }

      public void FlushInNewWindow(string filename)
      {
         Attachment.Flush((System.Web.UI.Page)HttpContext.Current.Handler, path.ToString(), filename, conn2);
      }

      /// <summary>
      /// Searches forward from the current selection, case-insensitive and wrapping at the end of
      /// the document, and replaces nothing. Word moves the selection onto a match, and the result
      /// says whether one was found.
      /// </summary>
      public bool Find(object FindText)
      {
         //Variables
         object matchCase = false;
			object matchWholeWord = false;
			object matchWildcards = false;
			object matchSoundsLike = false;
			object matchAllWordForms = false;
			object forward = true;
			object format = Word.WdFindWrap.wdFindContinue;
			object matchKashida = false;
			object action = Word.WdReplace.wdReplaceNone;
         object replaceWith = mv;

         object f1 = false;
         object f2 = false;
         object f3 = false;
         object f4 = false; 

			return app.Selection.Find.Execute(ref FindText,
				ref matchCase, ref matchWholeWord,
				ref matchWildcards, ref matchSoundsLike,
				ref matchAllWordForms, ref forward,
				ref format, ref matchKashida,
				ref replaceWith, ref action,
            ref f1, ref f2, ref f3, ref f4);
      }
      /// <summary>
      /// Same options as Find, but wdReplaceAll replaces every occurrence in one call.
      /// </summary>
      public bool Replace(object FindText, object ReplaceWith)
      {
         //Variables
         object matchCase = false;
         object matchWholeWord = false;
         object matchWildcards = false;
         object matchSoundsLike = false;
         object matchAllWordForms = false;
         object forward = true;
         object format = Word.WdFindWrap.wdFindContinue;
         object matchKashida = false;
         object action = Word.WdReplace.wdReplaceAll;

         object f1 = false;
         object f2 = false;
         object f3 = false;
         object f4 = false; 

         return app.Selection.Find.Execute(ref FindText,
				ref matchCase, ref matchWholeWord,
				ref matchWildcards, ref matchSoundsLike,
				ref matchAllWordForms, ref forward,
				ref format, ref matchKashida,
				ref ReplaceWith, ref action, ref f1, ref f2, ref f3, ref f4);
      }

      /// <summary>
      /// This function combines text amd Html and places it in range.
      /// </summary>
      private void InsertHtml(Word.Range range, string html)
      {
         // RemoveUnknownTags fills ranges with int arrays of {tag code, offset, length} that point
         // into the stripped text.
         ArrayList ranges = new ArrayList();
         // Start and end are captured before the text is set, so each loop pass can build a new
         // range from them.
         object start = range.Start;
         object end = range.End;

         range.Text = HTML.RemoveUnknownTags(html, ref ranges);
         for (int i = 0; i < ranges.Count; i++)
         {
            int[] r = (int[])ranges[i];

            Word.Range r2 = document.Range(ref start, ref end);
            // Offsets are 0-based but Characters is 1-based. For example {0, 4, 3} covers
            // characters 5 to 7 and makes them bold.
            r2.SetRange(range.Characters.Item(r[1] + 1).Start, range.Characters.Item(r[1] + r[2]).End);
               
            // Codes other than 0 to 6 leave the span unformatted.
            switch (r[0])
            {
               case 0: // b
               case 1: // strong
                  r2.Font.Bold = 1;
                  break;
               case 2: // i
               case 3: // em
                  r2.Font.Italic = 1;
                  break;
               case 4: // u
                  r2.Font.Underline = Word.WdUnderline.wdUnderlineSingle;
                  break;
               case 5: // sub
                  r2.Font.Subscript = 1;
                  break;
               case 6: // sup
                  r2.Font.Superscript = 1;
                  break;
            }
         }
      }

      public void InsertImage(string dbname, int image)
      {
         if (image == 0)
         {
            return;
         }

         // Placeholders have the form #dbname#; for dbname "Logo" the search text is "#Logo#". A
         // successful Find also selects it.
         if (this.Find("#" + dbname + "#"))
         {
            // Any exception while loading or adding the picture is swallowed, and the placeholder
            // text stays.
            try
            {
               string path = Attachment.FilePath(image, global::System.Config.RootPath, conn2);
               System.Drawing.Image file = System.Drawing.Image.FromFile(path);
               object LinkToFile=Office.MsoTriState.msoTrue;
               object SaveWithDocument=Office.MsoTriState.msoTrue;
               object Anchor=mv;
               object Range=mv;
               // The pixel size is divided by 1.3325, so an image 400 pixels wide gets a width of
               // about 300.2.
               object Width=file.Width / 1.3325;
               object Height=file.Height / 1.3325;
               object Left= mv;
               document.Shapes.AddPicture(path,ref LinkToFile, ref SaveWithDocument, ref Anchor, ref Range, ref Width, ref Height, ref Left);

               // After the shape is added, the placeholder text is removed by replacing it with an
               // empty string.
               this.Replace("#" + dbname + "#", "");
            }
            catch {}
         }
      }

		/// <summary>
		/// The finalizer calls Dispose.
		/// </summary>
		~Word_COM()
		{
			Dispose();
		}
		public void Dispose()
		{
			// The document is closed and Word quits before their references are released, so Word
			// is not left holding an open file.
			if (document != null) document.Close(ref mv, ref mv, ref mv);
			if (app != null) app.Quit(ref mv, ref mv, ref mv);

			if (table != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(table);
			table = null;
			if (range != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(range);
			range = null;
			if (p != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(p);
			p = null;
			if (document != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(document);
			document = null;
			if (app != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(app);
			app = null;
			// Collects after the fields are set to null, so the released wrappers can be
			// reclaimed.
			System.GC.Collect();
		}

      private void Test()
      {
      }		
		
	}
}
