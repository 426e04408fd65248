/*
 * Drives a hidden Excel instance over COM to turn query results into worksheets, to read an edited
 * export sheet back into database records, and to fill template workbooks whose cells hold #name#
 * placeholders. InitCOM must run before Open, which loads or creates the workbook and records the
 * used area in lastRow and lastColumn. The export, import and template methods then work on the
 * current sheet and a text snapshot of its cells. Save, Flush or FlushInNewWindow write the result
 * out, and Dispose closes Excel and releases the COM references. The fields sheet, range, cells
 * and lastRow are shared and rewritten from call to call, so one instance serves one workbook job
 * at a time.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;

using Excel;

using Application=Excel.ApplicationClass;

namespace DravaTor.C
{
	public class Excel_COM
	{
		/// <summary>
		/// Full path of the workbook file that Open loaded; Flush and FlushInNewWindow send this
		/// file, so call Save first if edits must be included.
		/// </summary>
		private string path;
		
		/// <summary>
		/// Used for temp-file registration, queries and records; the parameterless constructor
		/// leaves it and user unset.
		/// </summary>
		private DbConnection conn2;
		private User user;
		
		/// <summary>
		/// Selects the insert-and-copy strategy in DataGrid_To_Template_Simple instead of
		/// overwriting the rows below the placeholder block.
		/// </summary>
		public bool copyRows;
		/// <summary>
		/// Shades alternate record blocks in template output; byValues makes the shading change
		/// only when a key value changes, and sheets puts each record on its own sheet.
		/// </summary>
		public bool alternateColor;
		public bool byValues;
		public bool sheets;
		
		/// <summary>
		/// These COM references are kept in fields so that Dispose can release them; range and
		/// chars are overwritten by most calls, so only the latest ones are released.
		/// </summary>
		private Application app;
		private _Workbook workbook;
		private _Worksheet sheet;
		private Range range;
		private Characters chars;
		
		/// <summary>
		/// Passed for every optional COM parameter so that Excel applies its own default.
		/// </summary>
		private object mv = System.Type.Missing;
		
		/// <summary>
		/// One-based bounds of the used area, taken by Open; the template code raises and lowers
		/// lastRow as it inserts and deletes rows.
		/// </summary>
		public int lastColumn;
		public int lastRow;
		
		/// <summary>
		/// Text snapshot of the sheet: Excel cell (r, c) sits at Rows[r - 1][c - 1]. Template code
		/// reads placeholders from here rather than from Excel, and blanks an entry once it has
		/// been replaced so that the cell is not processed twice.
		/// </summary>
		private DataTable cells;
		
		public Excel_COM() { }
		
		public Excel_COM(DbConnection conn2)
		{
			this.conn2 = conn2;
			user = User.Current;
		}
		
		/// <summary>
		/// Starts a new, invisible Excel instance; it must be called before Open or any other
		/// method that uses app.
		/// </summary>
		public void InitCOM()
		{
			GC.Collect();
			app = new Application();
			app.Visible = false;
		}
		
		public void Open(string path)
		{
			// With no path, a new empty workbook is saved as a copy into a temp file, which is
			// registered with Temp. The unsaved original is then closed and the copy is opened by
			// recursion, so path always names a real file that Flush can send.
			if(path == null)
			{
				string path2 = System.IO.Path.GetTempFileName();
				Temp.Add(path2, conn2);
				
				workbook = app.Workbooks.Add(mv);
				workbook.SaveCopyAs(path2);
				workbook.Close(false, mv, mv);
				
				Open(path2);
			}
			
			else
			{
				this.path = path;
				workbook = app.Workbooks.Open(path, mv, mv, mv, mv, mv, mv, mv, mv, mv, mv, mv, mv);
				
				// The last cell of the used area gives its bottom-right corner; for data reaching
				// E12, lastColumn is 5 and lastRow is 12.
				sheet = (_Worksheet)workbook.ActiveSheet;
				range = sheet.Cells.SpecialCells(XlCellType.xlCellTypeLastCell, mv);
				
				lastColumn = range.Column;
				lastRow = range.Row;
			}
		}
		
		/// <summary>
		/// Builds the cells snapshot with lastColumn columns named C1, C2 and so on, and lastRow
		/// rows. Every cell is read through its own COM call, so the cost grows with lastRow times
		/// lastColumn.
		/// </summary>
		private void GetCells()
		{
			cells = new DataTable();
			
			for(int i = 1; i <= lastColumn; i++)
				cells.Columns.Add("C" + i);
			
			for(int i = 1; i <= lastRow; i++)
				cells.Rows.Add(cells.NewRow());
			
			for(int c = 1; c <= lastColumn; c++)
				for(int r = 1; r <= lastRow; r++)
					cells.Rows[r - 1][c - 1] = Parser.ToString(((Range)sheet.Cells[r, c]).Value2);
		}
		
		/// <summary>
		/// Selects A1, recalculates the sheet and saves the workbook to path.
		/// </summary>
		public void Save()
		{
			range = (Range)sheet.Cells[1, 1];
			range.Select();
			
			sheet.Calculate();
			workbook.Save();
		}
		
		/// <summary>
		/// Streams the workbook file as the HTTP response, with a sanitized download name.
		/// Response.End ends the request, so code after this call in the same request does not run.
		/// </summary>
		public void Flush(string filename)
		{
			System.Web.HttpContext.Current.Response.Clear();			
			System.Web.HttpContext.Current.Response.AppendHeader("Content-Disposition", "filename=" + ASCII.ToString_FileName(filename));
			System.Web.HttpContext.Current.Response.ContentType = "Application/x-msexcel";
			
			System.Web.HttpContext.Current.Response.WriteFile(path);
			
			System.Web.HttpContext.Current.Response.End();
		}
		
		public void FlushInNewWindow(string filename)
		{
			// The current HTTP handler must be a Page, or the cast throws.
			Attachment.Flush((System.Web.UI.Page)System.Web.HttpContext.Current.Handler, path, filename, conn2);
		}
		
		public void Replace(string oldValue, string newValue)
		{
			// Find runs first so that Replace is called only when oldValue occurs. Both calls
			// match part of a cell's content and ignore case.
			if(sheet.Cells.Find(oldValue, sheet.Cells[1, 1], mv, XlLookAt.xlPart, XlSearchOrder.xlByRows,
				XlSearchDirection.xlNext, false, false) != null)
					sheet.Cells.Replace(oldValue, newValue, XlLookAt.xlPart, XlSearchOrder.xlByRows, false, false);
		}
		
		/// <summary>
		/// Turns a name into one Excel accepts as a sheet name by swapping each forbidden character
		/// and cutting it to Excel's 31-character limit. For example, "Q1/2: [draft]?" becomes
		/// "Q1|2- (draft) ".
		/// </summary>
		public static string FormatSheetName(string name)
		{
			name = name.Replace(":", "-");
			name = name.Replace("\\", "|");
			name = name.Replace("/", "|");
			name = name.Replace("?", " ");
			name = name.Replace("*", "-");
			name = name.Replace("[", "(");
			name = name.Replace("]", ")");
			if(name.Length > 31) name = name.Substring(0, 31);
			return name;
		}
		
		/// <summary>
		/// Takes one-based coordinates and returns the raw Value2, in which numbers come back as
		/// doubles and dates as OLE Automation serial numbers.
		/// </summary>
		public object GetValue(int row, int column)
		{
			return ((Range)sheet.Cells[row, column]).Value2;
		}
		
		/// <summary>
		/// Writes an export sheet in the layout that Excel_DataGrid reads back. Row 1 holds the
		/// database column names and row 2 the headings, column A holds record ids, and data starts
		/// at row 3. Row 1 and column A are hidden at the end.
		/// </summary>
		public void DataGrid_To_Excel(int nQuery, string query, bool allData, bool allColumns)
		{
			QueryBuilder qb = new QueryBuilder(nQuery, user, conn2);			
			DataTable columns = Export.GetColumns(qb, allColumns, false, false, user, conn2);
			
			// Drops the id column, password fields and column types that cannot be written to a
			// cell. The i-- step keeps the loop index on the row that moved into place after
			// RemoveAt.
			for(int i = 0; i < columns.Rows.Count; i++)
			{
				string dbname = columns.Rows[i]["dbname"].ToString();
				string type = columns.Rows[i]["type"].ToString();
				
				if(dbname == "id" || dbname == "password" || type == "RichTextBox"
					|| type == "MultiListBox" || type == "File" || type == "Image")
				{
					columns.Rows.RemoveAt(i);
					i--;
				}
			}
			
			((Range)sheet.Cells[1, 1]).Value2 = "id";
			((Range)sheet.Cells[2, 1]).Value2 = "(ID)";
			
			for(int i = 0; i < columns.Rows.Count; i++)
			{
				// Time text boxes get the text format "@" so that values such as 08:30 stay text
				// and are not converted to numbers.
				if(columns.Rows[i]["type"].ToString() == "TextBox" && columns.Rows[i]["validation"].ToString() == "Time")
					((Range)sheet.Cells[1, i + 2]).EntireColumn.NumberFormat = "@";
				
				((Range)sheet.Cells[1, i + 2]).Value2 = columns.Rows[i]["dbname"].ToString();
				((Range)sheet.Cells[2, i + 2]).Value2 = columns.Rows[i]["name"].ToString();
			}
			
			// The header block spans A1 to row 2 of the last exported column, which is column
			// count + 1 because column A holds ids; it is shaded with palette colour 15.
			range = sheet.get_Range(sheet.Cells[1, 1], sheet.Cells[2, columns.Rows.Count + 1]);
			range.Font.Bold = true;
			
			range.Interior.Pattern = XlPattern.xlPatternSolid;
			range.Interior.PatternColorIndex = XlPattern.xlPatternAutomatic;
			range.Interior.ColorIndex = 15;
			
			range.Borders[XlBordersIndex.xlEdgeLeft].LineStyle =
			range.Borders[XlBordersIndex.xlEdgeTop].LineStyle =
			range.Borders[XlBordersIndex.xlEdgeBottom].LineStyle =
			range.Borders[XlBordersIndex.xlEdgeRight].LineStyle =
			range.Borders[XlBordersIndex.xlInsideVertical].LineStyle = XlLineStyle.xlContinuous;
			
			range.Borders[XlBordersIndex.xlEdgeLeft].Weight =
			range.Borders[XlBordersIndex.xlEdgeTop].Weight =
			range.Borders[XlBordersIndex.xlEdgeBottom].Weight =
			range.Borders[XlBordersIndex.xlEdgeRight].Weight =
			range.Borders[XlBordersIndex.xlInsideVertical].Weight = XlBorderWeight.xlThin;
			
			range.Borders[XlBordersIndex.xlEdgeLeft].ColorIndex =
			range.Borders[XlBordersIndex.xlEdgeTop].ColorIndex =
			range.Borders[XlBordersIndex.xlEdgeBottom].ColorIndex =
			range.Borders[XlBordersIndex.xlEdgeRight].ColorIndex =
			range.Borders[XlBordersIndex.xlInsideVertical].ColorIndex = XlColorIndex.xlColorIndexAutomatic;
			
			// allData swaps the caller's query for qb.GetQuery(0).
			DataTable data = Export.GetData(qb, allData ? qb.GetQuery(0) : query, columns, false, user, conn2);
			
			for(int r = 0; r < data.Rows.Count; r++)
			{
				range = (Range)sheet.Cells[r + 3, 1];
				range.Value2 = data.Rows[r]["id"];
				
				for(int c = 0; c < columns.Rows.Count; c++)
				{
					string column = columns.Rows[c]["dbname"].ToString();
					string value = data.Rows[r][column].ToString();
					
					range = (Range)sheet.Cells[r + 3, c + 2];
					
					// Type.GetType reduces the control type and its validation to String, Integer,
					// Double or Date; any other result leaves the cell blank. TextArea values
					// change CRLF to LF, and Excel_DataGrid turns LF back into CRLF.
					switch(Type.GetType(columns.Rows[c]["type"].ToString(), columns.Rows[c]["validation"].ToString()))
					{
						case "String":
							if(columns.Rows[c]["type"].ToString() == "TextArea")
								range.Value2 = value.Replace("\r\n", "\n");

							else
								range.Value2 = value;

							break;

						case "Integer":
							// An empty number or date is skipped, so the cell stays blank rather
							// than being parsed.
							if(value == "") break;
							range.Value2 = Parser.ToInt32(value);
							break;

						case "Double":
							if(value == "") break;
							range.Value2 = Parser.ToDouble(value);
							break;

						case "Date":
							if(value != "") range.Value2 = Parser.FormatDateTime(value);
							break;
					}
				}
			}
			
			// Numeric columns follow the column's alignment setting: 0 is left, 1 is centre and 2
			// is right, while any other value keeps Excel's default. Time and date columns are
			// always aligned left.
			for(int i = 0; i < columns.Rows.Count; i++)
			{
				range = ((Range)sheet.Cells[1, i + 2]).EntireColumn;
				string type = columns.Rows[i]["type"].ToString();
				string validation = columns.Rows[i]["validation"].ToString();
				
				switch(Type.GetType(type, validation))
				{
					case "String":
						if(validation == "Time")
							range.HorizontalAlignment = XlHAlign.xlHAlignLeft;
						
						break;
						
					case "Integer":
					case "Double":
						switch(Parser.ToInt32(columns.Rows[i]["alignment"]))
						{
							case 0:
								range.HorizontalAlignment = XlHAlign.xlHAlignLeft;
								break;
								
							case 2:
								range.HorizontalAlignment = XlHAlign.xlHAlignRight;
								break;
								
							case 1:
								range.HorizontalAlignment = XlHAlign.xlHAlignCenter;
								break;
						}
						
						break;
					
					case "Date":
						range.HorizontalAlignment = XlHAlign.xlHAlignLeft;
						break;
				}
			}
			
			// Autofits column A through the last exported column. Row 1 and column A are hidden
			// afterwards so that only headings and data show.
			for(int i = 1; i < columns.Rows.Count + 2; i++)
				((Range)sheet.Cells[1, i]).EntireColumn.AutoFit();
			
			((Range)sheet.Cells[1, 1]).EntireColumn.Hidden = true;
			((Range)sheet.Cells[1, 1]).EntireRow.Hidden = true;
		}
		
		/// <summary>
		/// Reads a sheet in the DataGrid_To_Excel layout back into the database, one row at a time
		/// from row 3. Each saved row commits in its own transactions on conn, so a failure returns
		/// at once while earlier rows stay saved. The result is null on success, an error message
		/// naming the row on failure, or a localized notice when no row was accepted.
		/// </summary>
		public string Excel_DataGrid(int nQuery, DbConnection conn)
		{
			QueryBuilder qb = new QueryBuilder(nQuery, user, conn2);
			
			bool data = false;
			
			for(int r = 3; r <= lastRow; r++)
			{
				// The id in column A loads the record. Rows with no matching record, or whose
				// record the user does not own, are skipped.
				DataSaverSynchro ds = new DataSaverSynchro(qb.FormInfo.ID, Parser.ToInt32(GetValue(r, 1)), user, conn2);
				
				if(ds.nID(0) == 0 || !ds.IsOwner(0)) continue;
				

				data = true;
				
				ExtendedColumnInfo eci = new ExtendedColumnInfo(ds.FormInfo.ID, true, true, true, false, null, user, conn2);
				
				for(int c = 2; c <= lastColumn; c++)
				{
					string column = Parser.ToString(GetValue(1, c));
					
					for(int i = 0; i < eci.Count; i++)
					{
						// Row 1 gives the database name of each sheet column. It is matched to the
						// form's column list, and the same excluded types as on export, plus
						// invisible columns, are ignored; the final break stops at the first
						// match.
						if(column != eci.DbName(i)) continue;
						
						if(column == "id" || column == "password" || eci.Type(i) == "RichTextBox"
							|| eci.Type(i) == "MultiListBox" || eci.Type(i) == "File" || eci.Type(i) == "Image"
							|| !eci.Visible(i)) break;
						
						string value = Parser.ToString(GetValue(r, c));
						
						switch(Type.GetType(eci.Type(i), eci.Validation(i)))
						{
							case "String":
								if(eci.Type(i) == "TextArea")
									ds.Set(column, value.Replace("\n", "\r\n"));

								else
									ds.Set(column, value);

								break;

							case "Integer":
								if(value == "")
									ds.Set(column, DBNull.Value);

								else
									ds.Set(column, Parser.ToInt32(value));

								break;

							case "Double":
								if(value == "")
									ds.Set(column, DBNull.Value);

								else
									ds.Set(column, Parser.ToDouble(value));

								break;

							// Excel returns dates as OLE Automation serial numbers, so FromOADate
							// turns them back into DateTime. A value that fails to convert is
							// skipped silently and leaves the field unchanged.
							case "Date":
								if(value == "")
									ds.Set(column, DBNull.Value);

								else
								{
									try
									{
										ds.Set(column, DateTime.FromOADate(Parser.ToDouble(value)));
									}

									catch{}
								}

								break;
						}
						
						break;
					}
				}
				
				// Before saving, the script runs unless the form denies it. MAX1 defaults are then
				// recalculated, and the record is saved, all inside one transaction.
				Script script = new Script(ds.FormInfo.ID, 0, conn, conn2);
				
				System.Data.Common.DbTransaction tr = conn.BeginTransaction();
				DbCommand cmd = new DbCommand(conn);
				cmd.Transaction = tr;
				
				try
				{
					if(!ds.FormInfo.DenyOnBeforeSave)
						script.Execute(ds, cmd, null, null, null);
					
					// Integer text boxes whose default is MAX1 and is applied on every save get a
					// freshly calculated value before Save.
					for(int i = 0; i < eci.Count; i++)
						if(eci.Type(i) == "TextBox" && eci.Validation(i) == "Integer" && eci.DefaultType(i) == DravaTor.C.Columns.TextBox.DefaultType_MAX1 && eci.Default_UseEver(i))
							ds.Set(eci.DbName(i), script.CalculateMax1(ds.FormInfo, ds.newdata, eci.ID(i), eci.DbName(i), eci.MinIndex(i), new ColumnInfo(eci.ExtendedMAX1(i), false, conn2), ds.links, eci.DefaultType(i)));
					
					ds.Save(false, script, cmd, conn2);
					tr.Commit();
				}
				
				catch(Exception e)
				{
					// Only this row's transaction is rolled back; rows handled earlier in the loop
					// remain committed.
					tr.Rollback();
					cmd.Dispose();
					
					return "Microsoft Excel (" + Dictionary.Line + " " + r + "):<br>" + e.Message;
				}
				
				cmd.Dispose();
				
				// Mails are sent only when the record has no links (SendEmails, after the after-save script).
				
				if(!ds.FormInfo.DenyOnAfterSave)
				{
					// The after-save script and its database update run in a second transaction,
					// so a failure here leaves the record itself saved.
					script = new Script(ds.FormInfo.ID, -1, conn, conn2);
					
					tr = conn.BeginTransaction();
					cmd = new DbCommand(conn);
					cmd.Transaction = tr;
					
					try
					{
						script.Execute(ds, cmd, null, null, null);
						script.UpdateDatabase(cmd);
						tr.Commit();
					}

					catch(Exception e)
					{
						tr.Rollback();
						cmd.Dispose();
						
						return  "Microsoft Excel (" + Dictionary.Line + " " + r + "):<br>" + e.Message;
					}

					cmd.Dispose();
				}
				
				ds.SendEmails(user, conn, conn2);
			}
			
			// This point is reached only when no row in the sheet was accepted; the message is
			// returned in the user's language from Czech, English, German or French texts.
			if(!data)
				return Dictionary.Get("Nebyly nalezeny žádné záznamy určené ke zpětnému importu z Excelu do intranetu. Pro import nových záznamů využijte volbu \"" +
										 Dictionary.ImportData + "...\" přímo z DataGridu.",
										 "Selected sheet does not include any records, which could be re-stored into intranet. For import of new records use the icon \"" +
										 Dictionary.ImportData + "...\" located in the header of DataGrid.",
										 "Beim direkten Import der Daten aus Excel ins Intranet wurde keine Übereinstimmung der Datensätze diagnostiziert. Der Importvorgang wird daher abgebrochen.<br><br>" +
										 "Für den Import der Daten mit neuen Datensätzen benutzen Sie bitte die Funktion \"" + 
										 Dictionary.ImportData + "...\", die Sie ebenfalls im Tabellenkopf finden.",
										 "Aucune donnée destinée au reimport de l'Excel vers l'Intranet n'a été trouvée. Pour importer les nouvelles données choisissez \"" +
										 Dictionary.ImportData + "...\" directement de DataGride.");
			
			// The synchronization thread starts once, after the loop, and only when at least one
			// row was saved.
			new SynchroThread("Excel/DataGrid", user, conn2).Start();
			
			return null;
		}
		
		/// <summary>
		/// Finds the block of rows that contains placeholders and repeats it once per record, then
		/// fills each copy. In form mode only "#form#.#" or "#*#.#" markers count; otherwise any
		/// "#" does. For example, placeholders on rows 5 and 6 give a block of two rows, and with 3
		/// records the copies fill rows 5 to 10.
		/// </summary>
		public void DataGrid_To_Template_Simple(FormInfo fi, string query, string date1, string date2, bool form)
		{
			if(cells == null) GetCells();
			
			// The sentinels mark "no placeholder found", and the method then returns without
			// changing anything.
			int firstVariableRow = 1000000;
			int lastVariableRow = -1000000;
			
			for(int c = 1; c <= lastColumn; c++)
			{
				for(int r = 1; r <= lastRow; r++)
				{
					if(form)
					{
						if(cells.Rows[r - 1][c - 1].ToString().IndexOf("#" + fi.DbName + "#.#") != -1 ||
							cells.Rows[r - 1][c - 1].ToString().IndexOf("#*#.#") != -1)
						{
							if(r < firstVariableRow) firstVariableRow = r;
							if(r > lastVariableRow) lastVariableRow = r;
						}
					}
					
					else
					{
						if(cells.Rows[r - 1][c - 1].ToString().IndexOf("#") != -1)
						{
							if(r < firstVariableRow) firstVariableRow = r;
							if(r > lastVariableRow) lastVariableRow = r;
						}
					}
				}
			}
			
			if(firstVariableRow == 1000000) return;
			
			int variableRows = lastVariableRow - firstVariableRow + 1;
			DataTable data = Data.Get(query, conn2);
			
			ExtendedColumnInfo eci = new ExtendedColumnInfo(fi.ID, true, true, true, false, null, user, conn2);
			
			// Each insert at firstVariableRow pushes the block down, and the row that is now
			// variableRows below is copied into the new row, so every two inserts of a 2-row block
			// add one copy in front. With 2 records, 4 inserts leave copies on rows 5 to 8 and the
			// original on 9 to 10. Deleting variableRows rows at the top then leaves exactly one
			// block per record, so with no records the block is removed.
			if(copyRows)
			{
				for(int r = 0; r < data.Rows.Count; r++)
				{
					for(int i = 0; i < variableRows; i++)
					{
						lastRow++;
						
						((Range)sheet.Cells[firstVariableRow, 1]).EntireRow.Insert(mv);
						((Range)sheet.Cells[firstVariableRow + variableRows, 1]).EntireRow.Copy(((Range)sheet.Cells[firstVariableRow, 1]));
						
						cells.Rows.InsertAt(cells.NewRow(), firstVariableRow - 1);						
						cells.Rows[firstVariableRow - 1].ItemArray = cells.Rows[firstVariableRow + variableRows - 1].ItemArray;
					}
				}
				
				workbook.Save();
				
				for(int i = 0; i < variableRows; i++)
				{
					lastRow--;
					
					((Range)sheet.Cells[firstVariableRow, 1]).EntireRow.Delete(mv);
					cells.Rows[firstVariableRow - 1].Delete();
				}
			}
			
			else
			{
				// Nothing is inserted here: copies overwrite whatever rows follow the block. Count
				// is the number of extra cache rows needed. For example, a block at rows 5 and 6
				// in a 10-row cache with 3 records needs 6 - 6 = 0; a negative count adds nothing.
				int count = (data.Rows.Count * variableRows) - (cells.Rows.Count - firstVariableRow + 1);
				
				for(int i = 0; i < count; i++)
					cells.Rows.Add(cells.NewRow());
				
				for(int r = 1; r < data.Rows.Count; r++)
				{
					for(int i = 0; i < variableRows; i++)
					{
						((Range)sheet.Cells[firstVariableRow + i, 1]).EntireRow.Copy(((Range)sheet.Cells[firstVariableRow + r * variableRows + i, 1]));
						cells.Rows[firstVariableRow + r * variableRows + i - 1].ItemArray = cells.Rows[firstVariableRow + i - 1].ItemArray;
					}
				}
				
				// With no data, one blank record is added so the placeholders in the block are
				// still replaced rather than left as text.
				if(data.Rows.Count == 0)
				{
					// Placed at the end of the else branch, so with copyRows and no data the block
					// is still deleted rather than filled with blanks.
					data.Rows.Add(data.NewRow());
				}
			}
			
			bool colored = false;
			
			// Palette entry 53 is set to RGB 241,241,241, and blocks then alternate between no
			// fill and that entry.
			if(alternateColor)
				workbook.set_Colors(53, Parser.ToColor("241,241,241").ToArgb());
			
			for(int r = 0; r < data.Rows.Count; r++)
			{
				if(alternateColor)
				{
					range = sheet.get_Range(sheet.Cells[firstVariableRow + r * variableRows, 1],
                          sheet.Cells[firstVariableRow + (r + 1) * variableRows - 1, lastColumn]);
					
					range.Interior.Pattern = XlPattern.xlPatternSolid;
					range.Interior.PatternColorIndex = XlPattern.xlPatternAutomatic;

					if(colored)
						range.Interior.ColorIndex = 53;

					else
						range.Interior.ColorIndex = XlColorIndex.xlColorIndexNone;

					// Without byValues the shading flips after every record. With byValues it
					// flips only when the first matched column's value differs from the next
					// record's, and the change takes effect for the next block.
					if(!byValues) colored = !colored;
				}
				
				// Holds the first column index that InsertValueToTemplate reports in this record,
				// so that only that column drives value-based shading.
				int alternateColumn = -1;
				
				for(int v = 0; v < variableRows; v++)
				{
					ArrayList merged = new ArrayList();
					int row = firstVariableRow + r * variableRows + v;
					
					for(int c = 1; c <= lastColumn; c++)
					{
						int column = InsertValueToTemplate(c, row, fi, eci, data.Rows[r], date1, date2, form);
						
						if(alternateColor && byValues && column != -1 && alternateColumn == -1)
						{
							if(r != data.Rows.Count - 1 && data.Rows[r][eci.DbName(column)].ToString() != data.Rows[r + 1][eci.DbName(column)].ToString())
								colored = !colored;
							
							alternateColumn = column;
						}
						
						
						range = (Range)sheet.Cells[row, c];
						
						// Excel's AutoFit ignores merged cells. For a wrapping merge in a single
						// row, the merge is undone and the first column is widened to the merge's
						// total width. The row is then autofitted, its height is recorded, and the
						// width and merge are restored before the height is applied. merged keeps
						// each merge area from being handled twice per row.
						if((bool)range.MergeCells && (bool)range.MergeArea.WrapText && range.MergeArea.Rows.Count == 1)
						{
							int mergedColumn = ((Range)range.MergeArea.Cells[1, 1]).Column;

							if(!merged.Contains(mergedColumn))
							{
								int mergedColumns = range.MergeArea.Columns.Count;
								double width = (double)range.ColumnWidth;
								double widthPlus = 0;

								for(int i = 1; i <= mergedColumns; i++)
									widthPlus += (double)((Range)range.MergeArea.Cells[1, i]).ColumnWidth;
								
								range.MergeArea.MergeCells = false;
								range.ColumnWidth = widthPlus;
								range.EntireRow.AutoFit();
								double mergedRows = (double)range.RowHeight;
								range.ColumnWidth = width;
								
								sheet.get_Range(sheet.Cells[row, mergedColumn], sheet.Cells[row, mergedColumn + mergedColumns - 1]).MergeCells = true;
								range.RowHeight = mergedRows;

								merged.Add(mergedColumn);
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Fills a template from query results. Without sheets, all records go into one repeated
		/// block; with sheets, each record gets its own copy of the sheet, its nested DataGrid
		/// columns are expanded into sub-blocks, and then its own placeholders are replaced.
		/// </summary>
		public void DataGrid_To_Template(FormInfo fi, string query, string date1, string date2)
		{
			GetCells();

			ArrayList variables = new ArrayList();
			
			for(int c = 1; c <= lastColumn; c++)
				for(int r = 1; r <= lastRow; r++)
					if(cells.Rows[r - 1][c - 1].ToString().IndexOf("#") != -1) variables.Add(r);
			
			if(variables.Count == 0) return;
			
			if(!sheets)
			{
				DataGrid_To_Template_Simple(fi, query, date1, date2, false);
				return;
			}
			
			DataTable data = Data.Get(query, conn2);
			// An empty result still yields one sheet, with blank values.
			if(data.Rows.Count == 0) data.Rows.Add(data.NewRow());
			
			ExtendedColumnInfo eci = new ExtendedColumnInfo(fi.ID, false, true, true, false, null, user, conn2);
			
			ArrayList qbs = new ArrayList(); // qbs: query builders

			// One QueryBuilder is made per DataGrid column; each is used below to fetch that
			// record's child rows.
			for(int i = 0; i < eci.Count; i++)
				if(eci.Type(i) == "DataGrid")
					qbs.Add(new QueryBuilder(eci.Query(i), user, conn2));
			
			// Every sheet except the current one is deleted; i-- is needed because the sheets
			// renumber after each Delete, and the kept sheet ends up at index 1.
			for(int i = 1; i <= workbook.Sheets.Count; i++)
				if(i != sheet.Index)
				{
					((_Worksheet)workbook.Sheets[i]).Delete();
					i--;
				}
			
			for(int i = 1; i < data.Rows.Count; i++)
				((_Worksheet)workbook.Sheets[1]).Copy(mv, workbook.Sheets[workbook.Sheets.Count]);
			
			// DataGrid_To_Template_Simple changes lastRow and the cache on each sheet, so both are
			// restored from these copies before each record.
			int lastRow2 = lastRow;
			DataTable cells2 = cells.Copy();
			
			for(int i = 0; i < data.Rows.Count; i++)
			{
				sheet = (_Worksheet)workbook.Sheets[1 + i];
				sheet.Name = Dictionary.Record + " " + (1 + i);
				
				lastRow = lastRow2;
				cells = cells2.Copy();
				
				for(int t = 0; t < qbs.Count; t++)
				{
					QueryBuilder qb = (QueryBuilder)qbs[t];
					
					// Child rows are those whose pid is the record's id and whose ptable is this
					// form. They are ordered by id when the sub-grid has no real sort column (ID ≤
					// 1), and by its sort column otherwise.
					query = "SELECT * FROM [" + qb.FormInfo.DbName + "] WHERE [pid] = " + Parser.ToInt32(data.Rows[i]["id"]) +
							 " AND [ptable] = " + fi.ID + qb.DbCondition;

					if(qb.SortColumnInfo.ID <= 1)
						query += " ORDER BY [id] " + qb.SortDirection;
					
					else
						query += " ORDER BY [" + qb.SortColumnInfo.DbName + "] " + qb.SortDirection;
					
					DataGrid_To_Template_Simple(qb.FormInfo, query, "", "", true);
				}
				
				for(int c = 1; c <= lastColumn; c++)
					for(int r = 1; r <= lastRow; r++)
						InsertValueToTemplate(c, r, fi, eci, data.Rows[i], date1, date2, false);
			}
			
			sheet = (_Worksheet)workbook.Sheets[1];
			sheet.Activate();
		}
		
		/// <summary>
		/// Replaces the placeholders in one cell with a record's values and returns the index, in
		/// eci, of the first column found, or -1. A cell that is exactly a placeholder gets a typed
		/// value; otherwise each placeholder is replaced inside the text through Parser.FormatValue
		/// and written with InsertHtml. Later columns and the date placeholders build on the text
		/// already replaced.
		/// </summary>
		public int InsertValueToTemplate(int column, int row, FormInfo fi, ExtendedColumnInfo eci, DataRow data, string date1, string date2, bool form)
		{
			if(cells == null) GetCells();
			
			string value = cells.Rows[row - 1][column - 1].ToString();
			string variable, var;
			
			int result = -1;
			
			if(value == "") return result;
			
			for(int i = 0; i < eci.Count; i++)
			{
				// Columns with an empty database name would match the bare marker "##", so they
				// are skipped.
				if(eci.DbName(i) == "") continue;
				
				variable = "#" + fi.DbName + "#.#" + eci.DbName(i) + "#";
				
				if(form) var = "#*#.#" + eci.DbName(i) + "#";
				else var = "#" + eci.DbName(i) + "#";
				
				if(value.IndexOf(variable) != -1 || value.IndexOf(var) != -1)
				{
					range = (Range)sheet.Cells[row, column];
					// Blanking the cache entry keeps later calls, such as the per-sheet pass after
					// the sub-grids, from handling this cell again.
					cells.Rows[row - 1][column - 1] = "";
					
					string type = Type.GetType(eci.Type(i), eci.Validation(i));
					
					if(value == variable || value == var)
					{
						switch(type)
						{
							case "String":
								string text = data[eci.DbName(i)].ToString();
								
								if(eci.DbName(i) == "password")
								{
									range.Value2 = "*****";
									break;
								}
								
								switch(eci.Type(i))
								{
									case "ComboBox":
									case "ListBox":
									case "Radio":
									case "CheckBox":
										range.Value2 = DravaTorDictionary.Translate(text, user.Language);
										break;
									
									case "TextArea":
										range.Value2 = text.Replace("\r\n", "\n");
										break;
									
									case "RichTextBox":
										InsertHtml(range, text);
										break;
									
									case "MultiListBox":
										// Multi-select values are stored separated by tabs and are
										// shown separated by commas.
										range.Value2 = text.Replace(Convert.ToChar(9).ToString(), ", ");
										break;
									
									default:
										range.Value2 = text;
										break;
								}
								break;
							
							case "Integer":
							case "Double":
								range.Value2 = data[eci.DbName(i)];
								break;
							
							case "Date":
								if(eci.Time(i)) range.Value2 = Parser.FormatDateTime(data[eci.DbName(i)]);
								else range.Value2 = Parser.FormatDate(data[eci.DbName(i)]);
								break;
						}
						
						// An image column clears the cell and places the attached picture at the
						// cell's top-left corner, with its pixel size divided by 1.3325. Any error
						// while loading or placing it is ignored, and the cell is left empty.
						if(eci.Type(i) == "Image")
						{
							range.Value2 = null;
							
							int attachment = Parser.ToInt32(data[eci.DbName(i)]);
							
							if(attachment != 0)
							{
								try
								{
									string path = Attachment.FilePath(attachment, user.Settings.RootPath, conn2);
									Image image = Image.FromFile(path);
									
									sheet.Shapes.AddPicture(path, Office.MsoTriState.msoTrue, Office.MsoTriState.msoTrue,
										(float)Parser.ToDouble(range.Left), (float)Parser.ToDouble(range.Top),
										(float)(image.Width / 1.3325), (float)(image.Height / 1.3325));
									
								}
								
								catch{}
							}
						}
					}
					
					else
					{
						string insert = Parser.FormatValue(1, data, eci.DbName(i), eci.Type(i), eci.Validation(i), eci.Symbol(i), false, eci.Time(i),
							false, "", eci.Visible(i), fi.AllowModify, false, false, user, conn2);
						
						value = value.Replace(variable, insert).Replace(var, insert);
						InsertHtml(range, value);
					}
					
					if(result == -1) result = i;
				}
			}
			
			// date1 and date2 are inserted as given, either as the whole cell or inside its text,
			// in the same way as the column placeholders.
			variable = "#" + fi.DbName + "#.#date1#";
			
			if(form) var = "#*#.#date1#";
			else var = "#date1#";
			
			if(value.IndexOf(variable) != -1 || value.IndexOf(var) != -1)
			{
				range = (Range)sheet.Cells[row, column];
				cells.Rows[row - 1][column - 1] = "";
				
				if(value == variable || value == var)
					range.Value2 = date1;
				
				else
				{
					value = value.Replace(variable, date1).Replace(var, date1);
					InsertHtml(range, value);
				}
			}
			
			variable = "#" + fi.DbName + "#.#date2#";
			
			if(form) var = "#*#.#date2#";
			else var = "#date2#";
			
			if(value.IndexOf(variable) != -1 || value.IndexOf(var) != -1)
			{
				range = (Range)sheet.Cells[row, column];
				cells.Rows[row - 1][column - 1] = "";
				
				if(value == variable || value == var)
					range.Value2 = date2;
				
				else
				{
					value = value.Replace(variable, date2).Replace(var, date2);
					InsertHtml(range, value);
				}
			}

			return result;
		}
		
		/// <summary>
		/// A lighter variant for any DataRow: each column name becomes a "#name#" placeholder, and
		/// its type comes from the column's .NET data type rather than from form metadata.
		/// </summary>
		public void InsertValueToTemplate(int column, int row, DataRow variables)
		{
			if(cells == null) GetCells();
			
			string value = cells.Rows[row - 1][column - 1].ToString();
			
			if(value == "") return;
			
			for(int i = 0; i < variables.Table.Columns.Count; i++)
			{
				string type = Type.GetType(variables.Table.Columns[i].DataType);
				string dbname = variables.Table.Columns[i].ColumnName;
				string variable = "#" + dbname + "#";
				
				if(value.IndexOf(variable) != -1)
				{
					range = (Range)sheet.Cells[row, column];
					cells.Rows[row - 1][column - 1] = "";
					
					if(value == variable)
					{
						switch(type)
						{
							case "String":
								InsertHtml(range, variables[dbname].ToString());
								break;
							
							case "Integer":
							case "Double":
								range.Value2 = variables[dbname];
								break;
							
							case "Date":
								range.Value2 = Parser.FormatDateTime(variables[dbname]);
								break;
						}
					}
					
					else
					{
						string insert = Parser.FormatValue(1, variables[dbname].ToString(), dbname, "TextBox", type, "", false, true,
							false, "", false, false, user, conn2);

						value = value.Replace(variable, insert);
						InsertHtml(range, value);
					}
				}
			}
		}
		
		/// <summary>
		/// RemoveUnknownTags writes the plain text into the cell and collects style runs as {kind,
		/// start, length}. Start is treated as zero-based, hence the + 1 for Excel's one-based
		/// Characters; for example {0, 4, 3} bolds characters 5 to 7. Kinds 0 and 1 are bold, 2 and
		/// 3 italic, 4 underline, 5 subscript and 6 superscript, and any other kind is ignored.
		/// </summary>
		private void InsertHtml(Range range, string html)
		{
			ArrayList styles = new ArrayList();
			range.Value2 = HTML.RemoveUnknownTags(html, ref styles);
			
			for(int i = 0; i < styles.Count; i++)
			{
				int[] style = (int[])styles[i];
				chars = range.get_Characters(style[1] + 1, style[2]);
				
				switch(style[0])
				{
					case 0:
					case 1:
						chars.Font.Bold = true;
						break;
					
					case 2:
					case 3:
						chars.Font.Italic = true;
						break;
					
					case 4:
						chars.Font.Underline = true;
						break;
					
					case 5:
						chars.Font.Subscript = true;
						break;
					
					case 6:
						chars.Font.Superscript = true;
						break;
				}
			}
		}

		~Excel_COM() // COM object must be disposed
		{
			Dispose();
		}

		/// <summary>
		/// Closes the workbooks and quits Excel, then releases each COM reference from the
		/// innermost outward. Every field is set to null, so a second call, such as the one from
		/// the finalizer, skips all closing and releasing.
		/// </summary>
		public void Dispose()
		{
			if(workbook != null) workbook.Close(null, null, null);
			if(app != null) app.Workbooks.Close();
			if(app != null) app.Quit();

			if(chars != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(chars);
			chars = null;
			
			if(range != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(range);
			range = null;
			
			if(sheet != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(sheet);
			sheet = null;
			
			if(workbook != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(workbook);
			workbook = null;
			
			if(app != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(app);
			app = null;
			
			GC.Collect();
		}
	}
}
