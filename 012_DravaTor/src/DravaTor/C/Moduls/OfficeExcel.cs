/*
 * Builds Excel workbooks with Aspose.Excel, either by filling '#' placeholders in a template with
 * database values or by writing a plain grid, and can read an edited grid back into the database.
 * A caller creates the object, calls one Open overload, and then calls one of the fill methods.
 * Open wraps worksheets in Sheet objects that record where the placeholder cells are. The caller
 * finishes with Save, which writes to path, and then Flush. Excel_DataGrid reverses
 * DataGrid_To_Excel's import layout and saves each row through DataSaverSynchro and Script.
 * Placeholder matching passes its state through the fields prefixes, cellvalue, equals and format,
 * so Contains, UpdateCellValue, InsertValue and SetValue must run in order on one instance.
 */
namespace DravaTor.C.Moduls {
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Data.Odbc;
    using System.Data.OleDb;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Drawing.Text;
    using System.IO;
    using System.Management;
    using System.Text;
    using System.Web;
    using System.Web.Mail;
    using System.Web.Services;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using Aspose.Excel;

    /// <summary>
    /// Dispose releases only the TextAnalyzer, which SetValue uses to measure wrapped text; the
    /// workbook object is not disposed here.
    /// </summary>
    class OfficeExcel : IDisposable {
        /// <summary>
        /// Set by every Open overload and used as the target of Save and the source for Flush.
        /// </summary>
        internal string path;
        /// <summary>
        /// Licence flag read once in the constructor; when it is false, SetValue puts "demo " in
        /// front of every non-formula text it writes.
        /// </summary>
        bool officeexcel;
        /// <summary>
        /// Chart licence flag; InsertValue inserts chart pictures only when it is true.
        /// </summary>
        bool officechart;
        DbConnection conn2;
        User user;
        TextAnalyzer ta;
        Aspose.Excel.Excel excel;
        /// <summary>
        /// Holds the Sheet wrappers added by Open; DataGrid_To_Excel, Excel_DataGrid and
        /// ViewPageDataGrids_To_Template work only on index 0.
        /// </summary>
        internal ArrayList sheets = new ArrayList();

        /// <summary>
        /// Reads the licence check again on every access, so the value is not cached here.
        /// </summary>
        public static bool Licence { get { return C.Licence.Get("OfficeExcel"); } }
        /// <summary>
        /// Applies the Aspose licence only when Config\Aspose.Excel.lic exists under the root path,
        /// then creates an empty workbook; an Open overload must be called before any fill method.
        /// </summary>
        public OfficeExcel(User user, DbConnection conn2) {
            officeexcel = Licence;
            officechart = Chart.Licence;
            this.conn2 = conn2;
            this.user = user;
            string licenceFile = Config.RootPath + @"Config\Aspose.Excel.lic";
            if (File.Exists(licenceFile)) {
                new Aspose.Excel.License().SetLicense(licenceFile);
            }
            ta = new TextAnalyzer();
            excel = new Aspose.Excel.Excel();
        }
        /// <summary>
        /// Disposes the analyzer and clears the reference, so the instance should not write wrapped
        /// text afterwards.
        /// </summary>
        public void Dispose() {
            ta.Dispose();
            ta = null;
        }
        /// <summary>
        /// Starts from the blank workbook: registers a new temp file name with Temp, using conn2,
        /// so Save has a target. The active sheet is wrapped without scanning, so its CellCount is
        /// 0 and FillCells is empty.
        /// </summary>
        public void Open() {
            Temp.Add(path = Path.GetTempFileName(), conn2);
            sheets.Add(new Sheet(excel.Worksheets[excel.Worksheets.ActiveSheetIndex], false, false));
        }
        public void Open(string path) {
            // Reads the whole file into memory before opening it, so the workbook does not read
            // from the path afterwards; path is kept for Save.
            excel.Open(new MemoryStream(Files.ReadStream(this.path = path)));
            // Scans the active sheet for placeholders but leaves its formulas as they are.
            sheets.Add(new Sheet(excel.Worksheets[excel.Worksheets.ActiveSheetIndex], true, false));
        }
        /// <summary>
        /// sheetindex is 1-based; 0, or a value above the sheet count, selects the active sheet.
        /// Example: 3 sheets and sheetindex 2 give index 1; sheetindex 4 gives the active sheet.
        /// </summary>
        public void Open(string path, int sheetindex, bool removeSheetsButFirst) {
            excel.Open(new MemoryStream(Files.ReadStream(this.path = path)));
            if (removeSheetsButFirst) {
                // With removeSheetsButFirst only the chosen sheet is kept.
                Worksheet worksheet = excel.Worksheets[(sheetindex == 0 || sheetindex > excel.Worksheets.Count ? excel.Worksheets.ActiveSheetIndex : sheetindex - 1)];
                // A chosen sheet with a print area is rejected with a message from the user's
                // dictionary, before any sheet is removed.
                if (worksheet.PageSetup.PrintArea != null) {
                    throw new Exception(user.Dictionary[753]);
                }
                // i is stepped back after RemoveAt because the next sheet moves into the removed
                // index.
                for (int i = 0; i < excel.Worksheets.Count; i++) {
                    if (excel.Worksheets[i] != worksheet) {
                        excel.Worksheets.RemoveAt(i); i--;
                    }
                }
                sheets.Add(new Sheet(worksheet, true, true));
            }
            else {
                // Otherwise every sheet is kept, and each one is scanned and has its formulas
                // rewritten by SetFormula.
                foreach (Worksheet worksheet in excel.Worksheets) {
                    sheets.Add(new Sheet(worksheet, true, true));
                }
            }
        }
        /// <summary>
        /// Rewrites cell A1 of every sheet with its own string value, run through Parser.ToString,
        /// before recalculating.
        /// </summary>
        public void Save(bool protect) {
            foreach (Worksheet worksheet in excel.Worksheets) {
                worksheet.Cells[0, 0].PutValue(Parser.ToString(worksheet.Cells[0, 0].StringValue));
            }
            try {
                // Recalculation errors are swallowed so the file is still saved with whatever
                // values the cells hold.
                excel.CalculateFormula();
            }
            catch {
            }
            if (protect) {
                foreach (Worksheet worksheet in excel.Worksheets) {
                    // Protection covers everything on every sheet and is applied after
                    // recalculation, just before writing.
                    worksheet.Protect(ProtectionType.All, "SHEET_PROTECTION_PASSWORD", "");
                }
            }
            // Writes to whichever path the Open overload set: a temp file or the opened file
            // itself.
            excel.Save(path);
        }
        /// <summary>
        /// Sends the file at path to the response under filename through Attachment.Flush, so Save
        /// must have run first.
        /// </summary>
        public void Flush(Page page, string filename, DbConnection conn) {
            Attachment.Flush(page, path, filename, conn);
        }

        /// <summary>
        /// Position and raw text of one template cell that contains '#'. Row is changed in place
        /// when DataGrid_To_Template_Simple inserts or deletes rows.
        /// </summary>
        public class CellInfo {
            public int Row;
            public int Column;
            public string Value;
            public CellInfo(int row, int column, string value) {
                Row = row;
                Column = column;
                Value = value;
            }
        }
        /// <summary>
        /// Scan result for one worksheet. LineHeight is the row-height unit SetValue rounds wrapped
        /// text to, with -1 meaning it is taken from the first wrapped cell's row. RemoveHeight
        /// adds up the extra height given to rows.
        /// </summary>
        public class Sheet {
            public Worksheet Worksheet;
            public double LineHeight;
            public double RemoveHeight;
            public ArrayList FillCells = new ArrayList();
            public int MaxRow = 0;
            public int CellCount = 0;
            /// <summary>
            /// analyzeCellCount turns on the placeholder scan and the CellCount calculation;
            /// repairFormulas also rewrites the scanned formulas.
            /// </summary>
            public Sheet(Worksheet worksheet, bool analyzeCellCount, bool repairFormulas) {
                Worksheet = worksheet;
                MaxRow = worksheet.Cells.MaxRow;
                // A reported MaxRow of 65535 is cut to 100, so the scan below covers rows 0 to 100
                // only.
                if (MaxRow == 65535) {
                    MaxRow = 100;
                }
                if (analyzeCellCount) {
                    // First guess at CellCount: the rightmost of columns 0–254 in row 0 that has a
                    // right border, plus one. Example: bordered columns 0 to 4 give 5.
                    if (MaxRow >= 0) {
                        for (int i = 0; i < 255; i++) {
                            if (worksheet.Cells[0, i].Style.Borders[BorderType.RightBorder].LineStyle != CellBorderType.None && i + 1 > CellCount) {
                                CellCount = i + 1;
                            }
                        }
                    }
                    // Every row up to MaxRow is checked across columns 0 to 254.
                    for (int j = 0; j <= MaxRow; j++) {
                        for (int i = 0; i < 255; i++) {
                            Cell cell = worksheet.Cells[j, i];
                            if (cell != null) {
                                string cellvalue = "";
                                try {
                                    // For formula cells the formula text is read, so placeholders
                                    // inside formulas are found as well.
                                    cellvalue = Parser.ToString(cell.IsFormula ? cell.Formula : cell.StringValue);
                                    // Any '#' counts, so FillCells can also hold cells whose '#'
                                    // is not a placeholder; later matching filters them.
                                    if (cellvalue.IndexOf('#') != -1) {
                                        FillCells.Add(new CellInfo(j, i, cellvalue));
                                    }
                                    // Only formula cells whose text starts with "=" are rewritten,
                                    // and the rewritten text is not kept.
                                    if (repairFormulas && cell.IsFormula && cellvalue.StartsWith("=")) {
                                        string cell_Value = null;
                                        OfficeExcel.SetFormula(cell, cellvalue, ref cell_Value);
                                    }
                                }
                                catch {
                                }
                                // A merged cell counts with the full width of the first merge area
                                // that contains it. Example: a value at column 3 merged over
                                // columns 3 to 5 gives colSpan 3, so CellCount becomes at least 6.
                                int colSpan = 1;
                                if (cell.IsMerged) {
                                    foreach (CellArea area in worksheet.Cells.MergedCells) {
                                        if (cell.Column >= area.StartColumn && cell.Column <= area.EndColumn && cell.Row >= area.StartRow && cell.Row <= area.EndRow) {
                                            colSpan = area.EndColumn - area.StartColumn + 1;
                                            break;
                                        }
                                    }
                                }
                                // CellCount ends as the larger of the border guess and the right
                                // edge of the rightmost non-empty cell.
                                if (cellvalue.Length != 0 && i + colSpan > CellCount) {
                                    CellCount = i + colSpan;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the grid into the first sheet: a header row with the column names, then one row
        /// a record. With import the sheet gets the layout Excel_DataGrid reads back: row 0 holds
        /// the database column names (hidden), column 0 the record id (hidden), the names are in
        /// row 1 and the data starts at row 2.
        /// </summary>
        public void DataGrid_To_Excel(System.Data.DataTable columns, System.Data.DataView rows, bool import) {
            // Writes only into the first wrapped sheet, starting at cell A1.
            Cells cells = ((Sheet)sheets[0]).Worksheet.Cells;
            // In import mode the header moves down to row 1 and the data columns start at column
            // 1, leaving row 0 and column 0 for the hidden keys.
            int firstRow = import ? 1 : 0;
            int c = import ? 1 : 0;
            if (import) {
                cells[0, 0].PutValue("id");
                cells[1, 0].PutValue("(ID)");
                cells[1, 0].Style.Font.IsBold = true;
            }
            foreach (System.Data.DataRow column in columns.Rows) {
                string dbname = column["dbname"].ToString();
                string type = column["type"].ToString();
                // The id column is skipped in import mode because column 0 already holds the ids.
                if (import && dbname == "id") {
                    continue;
                }
                if (import) {
                    cells[0, c].PutValue(dbname);
                }
                cells[firstRow, c].PutValue(column["name"].ToString());
                cells[firstRow, c].Style.Font.IsBold = true;
                cells[firstRow, c].Style.ForegroundColor = Color.LightGray;
                // A column that is missing from the data view gets a header but no values.
                if (rows.Table.Columns.Contains(dbname)) {
                    string dbtype = DbType.GetType(type, column["validation"].ToString());
                    for (int r = 0; r < rows.Count; r++) {
                        object value = rows[r][dbname];
                        // Null and empty values leave the cell blank; Excel_DataGrid reads a blank
                        // number or date back as DBNull.
                        if (value == DBNull.Value || value.ToString().Length == 0) {
                            continue;
                        }
                        // Record r goes to sheet row firstRow + 1 + r. Example: the first record
                        // is row 2 with import and row 1 without.
                        Cell cell = cells[firstRow + 1 + r, c];
                        switch (dbtype) {
                        case "Integer":
                            cell.PutValue(Parser.ToInt32(value));
                            break;
                        case "Double":
                            cell.PutValue(Parser.ToDouble(value));
                            break;
                        case "Date":
                            // Only real DateTime values are stored as dates; any other value is
                            // stored as its text.
                            cell.PutValue(value is DateTime ? value : value.ToString());
                            break;
                        default:
                            // Excel keeps line breaks in a cell as "\n"; the import turns them back.
                            cell.PutValue(type == "TextArea" ? value.ToString().Replace("\r\n", "\n") : value.ToString());
                            break;
                        }
                    }
                }
                c++;
            }
            if (import) {
                // The ids follow the same row order as the data, so sheet row 2 + r belongs to
                // record r.
                for (int r = 0; r < rows.Count; r++) {
                    cells[2 + r, 0].PutValue(Parser.ToInt32(rows[r]["id"]));
                }
                // A zero height and zero width hide the key row and key column from the user.
                cells.SetRowHeight(0, 0);
                cells.SetColumnWidth(0, 0);
            }
        }

        /// <summary>
        /// Saves the edited rows of the first sheet, starting at row 2. Each row is matched to a
        /// record by the id in column 0, and the cells are copied into fields using the db names in
        /// row 0. The first failing row ends the run and returns an error naming that row, while
        /// earlier rows stay committed. Returns null on success, or a message when no row was
        /// saved.
        /// </summary>
        public string Excel_DataGrid(int query, DbConnection conn) {
            Sheet sheet = (Sheet)sheets[0];
            bool hasRecords = false;
            QueryBuilder qb = new QueryBuilder(query, user, conn2);
            ExtendedColumnInfo info = new ExtendedColumnInfo(qb.FormInfo.ID, true, true, true, false, null, user, conn2);
            // CellCount is recomputed from row 0 (last non-empty name column plus one), because
            // the hidden name row is what maps columns to fields.
            if (sheet.Worksheet.Cells.MaxRow >= 0) {
                for (int i = 0; i < 255; i++) {
                    if (Parser.ToString(sheet.Worksheet.Cells[0, i].StringValue).Length != 0) {
                        sheet.CellCount = i + 1;
                    }
                }
            }
            // Rows 0 and 1 hold the names and the header, so data starts at row 2.
            for (int row = 2; row <= sheet.Worksheet.Cells.MaxRow; row++) {
                DataSaverSynchro ds = new DataSaverSynchro(qb.FormInfo.ID, Parser.ToInt32(sheet.Worksheet.Cells[row, 0].StringValue), user, conn2);
                // Rows whose record gives nID(0) == 0, or which the user does not own, are skipped
                // without any error.
                if (ds.nID(0) == 0 || !ds.IsOwner(0)) {
                    ds.Dispose();
                    ds = null;
                    continue;
                }
                hasRecords = true;
                // Column 0 holds the id, so the field columns start at 1.
                for (int cell = 1; cell < sheet.CellCount; cell++) {
                    string dbname = Parser.ToString(sheet.Worksheet.Cells[0, cell].StringValue);
                    bool found = false;
                    for (int i = 0; i < info.Count; i++) {
                        if (dbname == info.DbName(i)) {
                            found = true;
                            // Ids, passwords, rich text, multi-select lists, attachments and
                            // fields not visible are left as stored, even if the cell was edited.
                            if (dbname == "id" || dbname == "password" || info.Type(i) == "RichTextBox" || info.Type(i) == "MultiListBox" || NgType.IsAttachment(info.Type(i)) || !info.Visible(i)) {
                                break;
                            }
                            Cell cellv = sheet.Worksheet.Cells[row, cell];
                            string value = Parser.ToString(cellv.StringValue);
                            switch (DbType.GetType(info.Type(i), info.Validation(i))) {
                            case "String":
                                // Turns the "\n" line breaks of the export back into "\r\n" for
                                // text areas.
                                ds.Set(dbname, info.Type(i) == "TextArea" ? value.Replace("\n", "\r\n") : value);
                                break;
                            case "Integer":
                                // For numbers and dates a blank cell clears the field to DBNull
                                // instead of storing 0.
                                if (value.Length == 0) {
                                    ds.Set(dbname, DBNull.Value);
                                    break;
                                }
                                ds.Set(dbname, Parser.ToInt32(value));
                                break;
                            case "Double":
                                if (value.Length == 0) {
                                    ds.Set(dbname, DBNull.Value);
                                    break;
                                }
                                ds.Set(dbname, Parser.ToDouble(value));
                                break;
                            case "Date":
                                if (value.Length == 0) {
                                    ds.Set(dbname, DBNull.Value);
                                    break;
                                }
                                // A cell Excel holds as a date is used as it is; text is parsed
                                // with ToDateTime2, and text that fails to parse clears the field.
                                if (cellv.Type == CellValueType.IsDateTime) {
                                    ds.Set(dbname, cellv.DateTimeValue);
                                }
                                else {
                                    try {
                                        ds.Set(dbname, Parser.ToDateTime2(value));
                                    }
                                    catch {
                                        ds.Set(dbname, DBNull.Value);
                                    }
                                }
                                break;
                            }
                            break;
                        }
                    }
                }

                // The first script runs unless DenyOnBeforeSave is set. Its skipsave flag can stop
                // the save while the transaction still commits.
                Script ds_script = new Script(ds.FormInfo.ID, 0, Sys.Synchro && !Sys.DenySynchro, null, user, conn, conn2);
                DbCommand comm = new DbCommand(conn);
                comm.Transaction = conn.BeginTransaction();
                try {
                    if (!ds.FormInfo.DenyOnBeforeSave) {
                        ds_script.Execute(ds, comm, null, null, null);
                    }
                    if (!ds_script.skipsave) {
                        ds.Save(false, ds_script, comm, conn2);
                    }
                    comm.Transaction.Commit();
                }
                catch (Exception e2) {
                    // Rollback errors are ignored so the row's original error is still the one
                    // returned.
                    try {
                        comm.Transaction.Rollback();
                        comm.Dispose();
                    }
                    catch {
                    }
                    ds_script.Dispose();
                    ds_script = null;
                    // The message names the failing row number taken from the loop counter.
                    return "MS Excel (" + user.Join(" ", user.Dictionary[532], row) + "):<br>" + e2.Message;
                }
                comm.Dispose();
                if (!ds.FormInfo.DenyOnAfterSave) {
                    // The record id is carried from the first script to a new instance, so the
                    // after-save script works on the record just saved.
                    int id = ds_script.NID;
                    ds_script = new Script(ds.FormInfo.ID, -1, Sys.Synchro && !Sys.DenySynchro, null, user, conn, conn2);
                    ds_script.NID = id;
                    comm = new DbCommand(conn);
                    comm.Transaction = conn.BeginTransaction();
                    // The after-save step has its own transaction; a failure rolls back only the
                    // script's changes, not the record already committed.
                    try {
                        ds_script.Execute(ds, comm, null, null, null);
                        ds_script.UpdateDatabase(comm);
                        comm.Transaction.Commit();
                    }
                    catch (Exception e2) {
                        comm.Transaction.Rollback();
                        comm.Dispose();
                        ds_script.Dispose();
                        ds_script = null;
                        return "MS Excel (" + user.Join(" ", user.Dictionary[532], row) + "):<br>" + e2.Message;
                    }
                    comm.Dispose();
                }
                // Emails go out only after both transactions have committed.
                ds.SendEmails(user, conn, conn2);
                ds.Dispose();
                ds = null;
                ds_script.Dispose();
                ds_script = null;
            }
            qb.Dispose();
            qb = null;
            info.Dispose();
            info = null;
            if (!hasRecords) {
                // No row was both found and owned, so a dictionary message is returned and no
                // synchronisation starts.
                return string.Format(user.Dictionary[669], user.Dictionary[443]);
            }
            // Synchronisation starts only after at least one row was saved.
            SynchroThread synchro = new SynchroThread("Excel/ImportData", user, conn);
            synchro.Start();
            return null;
        }

        /// <summary>
        /// Shared matching state: prefixes is set by InsertValue and DataGrid_To_Template_Simple,
        /// cellvalue is the text of the current cell, and equals and format are results of the last
        /// Contains call.
        /// </summary>
        string[] prefixes;
        bool equals;
        string cellvalue;
        string format;
        bool Contains(string dbname) {
            this.equals = false;
            this.format = null;
            foreach (string prefix in prefixes) {
                // A match anywhere in the text returns true, but with equals false the caller
                // replaces the placeholder inside the text instead of writing a typed value.
                if (cellvalue.IndexOf(prefix + "#" + dbname + "#") != -1 || cellvalue.IndexOf(prefix + "#" + dbname + "@") != -1) {
                    if (cellvalue == prefix + "#" + dbname + "#") {
                        equals = true;
                    }
                    else if (cellvalue.StartsWith(prefix + "#" + dbname + "@") && cellvalue.EndsWith("#")) {
                        string f = cellvalue.Substring(prefix.Length + 1 + dbname.Length + 1, cellvalue.Length - prefix.Length - 1 - dbname.Length - 2);
                        // A format containing '#' means the text holds more than one placeholder,
                        // so it is treated as embedded text.
                        if (f.IndexOf('#') == -1) {
                            equals = true;
                            format = f;
                        }
                    }
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Replaces the embedded placeholder in cellvalue under every prefix; the result stays in
        /// the field until a SetValue writes it.
        /// </summary>
        void UpdateCellValue(string dbname, string value, string type, int index, System.Data.DataRow variables, User user) {
            foreach (string prefix in prefixes) {
                Html.Replace(ref cellvalue, prefix, dbname, value, type, index, false, variables, user);
            }
        }
        /// <summary>
        /// Fills every cell in rows 0 to MaxRow and columns below CellCount. LineHeight is reset
        /// for each row, so the first wrapped cell's original row height becomes that row's unit.
        /// </summary>
        public void InsertValues(Sheet sheet, FormInfo fi, QueryBuilder qb, System.Data.DataTable columns, System.Data.DataRow data, string date1, string date2, string filters, string type, int index, System.Data.DataRow variables, System.Data.DataRow charts) {
            for (int r = 0; r <= sheet.MaxRow; r++) {
                sheet.LineHeight = -1;
                for (int c = 0; c < sheet.CellCount; c++) {
                    InsertValue(sheet, r, c, fi, qb, columns, data, date1, date2, filters, type, index, variables, charts, false);
                }
            }
        }
        /// <summary>
        /// Fills one cell and returns its new text, or null when the cell was empty, unreadable or
        /// unchanged. DataGrid_To_Template_Simple uses the first non-null result of a block as its
        /// colour-grouping value.
        /// </summary>
        string InsertValue(Sheet sheet, int r, int c, FormInfo fi, QueryBuilder qb, System.Data.DataTable columns, System.Data.DataRow data, string date1, string date2, string filters, string type, int index, System.Data.DataRow variables, System.Data.DataRow charts, bool form) {
            string cell_Value = null;
            string dbname;
            Cell cell = sheet.Worksheet.Cells[r, c];
            if (cell == null) {
                return cell_Value;
            }
            try {
                cellvalue = Parser.ToString(cell.IsFormula ? cell.Formula : cell.StringValue);
                if (cellvalue.Length == 0) {
                    return cell_Value;
                }
            }
            catch {
                return cell_Value;
            }
            string value = cellvalue;
            // Prefix example: type "DataGrid" with index 2 gives "#datagrid2#."; a form also
            // matches "#*#.", otherwise the empty prefix matches bare "#name#".
            prefixes = fi == null ? new string[] { "#" + type.ToLower() + index + "#.", (form ? "#*#." : "") } : new string[] { "#" + fi.DbName + "#.", "#" + type.ToLower() + index + "#.", (form ? "#*#." : "") };
            if (data != null) {
                if (fi != null && columns != null) {
                    foreach (System.Data.DataRow info in columns.Rows) {
                        // When the query has joins, the joined db name is the one placeholders
                        // must use.
                        if (info["dbname"].ToString() != "" && Contains(dbname = info[qb == null || qb.Joins == null || qb.Joins.Count == 0 ? "dbname" : "jdbname"].ToString())) {
                            if (equals) {
                                switch (DbType.GetType(info["type"].ToString(), info["validation"].ToString())) {
                                case "String":
                                    // Passwords are never written; a fixed mask is written
                                    // instead.
                                    if (dbname == "password") {
                                        SetValue(cell, "*****", ref cellvalue);
                                        break;
                                    }
                                    string cellValue = data[dbname].ToString();
                                    if (info["type"].ToString() == "TextBox" || info["type"].ToString() == "TextArea") {
                                        // For read-only hidden text fields, ngef2(...) and
                                        // ngefx2(...) are turned into ngef/ngefx calls with the
                                        // record's alias id appended and then evaluated. Example:
                                        // "ngef2(x)" with id 15 becomes "ngef(x, 15)".
                                        if (Parser.ToBool(info["readonly"]) && Parser.ToBool(info["hidden"])) {
                                            if (cellValue.StartsWith("ngef2(") && cellValue.EndsWith(")")) {
                                                cellValue = "ngef(" + cellValue.Substring(6, cellValue.Length - 7) + ", " + Parser.ToInt32(data[ColumnInfo.GetAlias_ID(info)]) + ")";
                                                StringAnalyzer.Eval(ref cellValue, null, null, null, null, null, false, false, user, conn2);
                                            }
                                            else if (cellValue.StartsWith("ngefx2(") && cellValue.EndsWith(")")) {
                                                cellValue = "ngefx(" + cellValue.Substring(7, cellValue.Length - 8) + ", " + Parser.ToInt32(data[ColumnInfo.GetAlias_ID(info)]) + ")";
                                                StringAnalyzer.Eval(ref cellValue, null, null, null, null, null, false, false, user, conn2);
                                            }
                                        }
                                    }
                                    // List values are translated, text areas get "\n" breaks, rich
                                    // text keeps its formatting tags, and tab-separated multi-list
                                    // values are joined with ", ".
                                    switch (info["type"].ToString()) {
                                    case "ComboBox":
                                    case "ListBox":
                                    case "Radio":
                                    case "CheckBox":
                                        this.SetValue(sheet, cell, user.Translate(cellValue), false);
                                        break;
                                    case "TextArea":
                                        this.SetValue(sheet, cell, cellValue.Replace("\r\n", "\n"), false);
                                        break;
                                    case "RichTextBox":
                                        this.SetValue(sheet, cell, cellValue, true);
                                        break;
                                    case "MultiListBox":
                                        // tabulator
                                        this.SetValue(sheet, cell, cellValue.Replace(Convert.ToChar(9).ToString(), ", "), false);
                                        break;
                                    default:
                                        this.SetValue(sheet, cell, cellValue, false);
                                        break;
                                    }
                                    break;
                                case "Integer":
                                case "Double":
                                    // Numbers are written as the raw data value so the cell stays
                                    // numeric in Excel.
                                    SetValue(cell, data[dbname], ref cellvalue);
                                    break;
                                case "Date":
                                    // Dates become formatted text, with time when the column has
                                    // the time flag, then pass through the placeholder's @format.
                                    this.SetValue(sheet, cell, Html.Format(Parser.ToBool(info["time"]) ? Parser.FormatDateTime(data[dbname], Parser.ToBool(info["pdf"]), user) : Parser2.FormatDate(data[dbname], Parser.ToBool(info["pdf"]), user), this.format, variables, user), false);
                                    break;
                                }
                                // For image columns the cell is cleared and the attachment picture
                                // placed at it; a missing or unreadable file is ignored.
                                if (info["type"].ToString() == "Image") {
                                    SetValue(cell, "", ref cellvalue);
                                    int imageId = Parser.ToInt32(data[dbname]);
                                    if (imageId != 0) {
                                        try {
                                            sheet.Worksheet.Pictures.Add(cell.Row, (int)cell.Column, DravaTor.C.Attachment.FilePath(imageId, user.Settings.RootPath, conn2));
                                        }
                                        catch {
                                        }
                                    }
                                }
                            }
                            else {
                                // An embedded placeholder is replaced with the formatted display
                                // value and written with HTML tags turned into character
                                // formatting.
                                UpdateCellValue(dbname, Parser2.FormatValue(data[dbname].ToString(), Parser2.GetInfo(fi, qb, data, info), info, false, null, user, conn2), type, index, variables, user);
                                this.SetValue(sheet, cell, cellvalue, true);
                            }
                        }
                    }
                }
                // Second pass over every data column by lower-case name, which also covers columns
                // that are not in the column table.
                foreach (System.Data.DataColumn column in data.Table.Columns) {
                    if (Contains(dbname = column.ColumnName.ToLower())) {
                        string val = Parser2.FormatValue(data[dbname], user);
                        if (equals) {
                            // Columns named "c0", or "c" followed by a positive number, are
                            // written as doubles when numeric. Example: "c3" with "12.5" gives
                            // 12.5. A zero counts only when the text is exactly "0".
                            if (dbname.Length > 1 && dbname.StartsWith("c") && (dbname == "c0" || Parser.ToInt32(dbname.Substring(1)) > 0) && (val == "0" || Parser.ToDouble(val) != 0)) {
                                SetValue(cell, Parser.ToDouble(val), ref cellvalue);
                            }
                            else {
                                SetValue(sheet, cell, Html.Format(val, format, variables, user), false);
                            }
                        }
                        else {
                            UpdateCellValue(dbname, val, type, index, variables, user);
                            SetValue(sheet, cell, cellvalue, true);
                        }
                    }
                }
                // "identifiers" is filled from PrintColumn.Identifiers of the data table.
                if (Contains(dbname = "identifiers")) {
                    if (equals) {
                        SetValue(sheet, cell, PrintColumn.Identifiers(data.Table), false);
                    }
                    else {
                        UpdateCellValue(dbname, PrintColumn.Identifiers(data.Table), type, index, variables, user);
                        SetValue(sheet, cell, cellvalue, false);
                    }
                }
            }
            // The date and filter placeholders below do not depend on the record, so they are
            // filled even without data.
            if (Contains(dbname = "date1")) {
                if (equals) {
                    SetValue(sheet, cell, Html.Format(date1, format, variables, user), false);
                }
                else {
                    UpdateCellValue(dbname, date1, type, index, variables, user);
                    SetValue(sheet, cell, cellvalue, false);
                }
            }
            if (Contains(dbname = "date2")) {
                if (equals) {
                    SetValue(sheet, cell, Html.Format(date2, format, variables, user), false);
                }
                else {
                    UpdateCellValue(dbname, date2, type, index, variables, user);
                    SetValue(sheet, cell, cellvalue, false);
                }
            }
            // filters is tab-separated, and part j is addressed as fj. Example: "a\tb" gives f0 =
            // "a", f1 = "b", and "filters" = "a, b".
            string[] f = filters.Split(Convert.ToChar(9));
            for (int j = 0; j < f.Length; j++) {
                if (Contains(dbname = "f" + j)) {
                    if (equals) {
                        SetValue(sheet, cell, Html.Format(f[j], format, variables, user), false);
                    }
                    else {
                        UpdateCellValue(dbname, f[j], type, index, variables, user);
                        SetValue(sheet, cell, cellvalue, false);
                    }
                }
            }
            if (Contains(dbname = "filters")) {
                if (equals) {
                    SetValue(sheet, cell, Html.Format(string.Join(", ", f), format, variables, user), false);
                }
                else {
                    UpdateCellValue(dbname, string.Join(", ", f), type, index, variables, user);
                    SetValue(sheet, cell, cellvalue, false);
                }
            }
            // Variables are matched without any prefix, that is as "#name#" or "#name@format#".
            prefixes = new string[] { "" };
            if (variables != null) {
                for (int i = 0; i < variables.Table.Columns.Count; i++) {
                    if (Contains(dbname = variables.Table.Columns[i].ColumnName)) {
                        string variableType = DbType.GetType(variables.Table.Columns[i].DataType);
                        if (equals) {
                            switch (variableType) {
                            case "Integer":
                                // An integer variable with format "image" or "Image" is taken as
                                // an attachment id and inserted as a picture.
                                if (format == "image" || format == "Image") {
                                    SetValue(cell, "", ref cellvalue);
                                    int imageId = Parser.ToInt32(variables[dbname]);
                                    if (imageId != 0) {
                                        try {
                                            sheet.Worksheet.Pictures.Add(cell.Row, (int)cell.Column, DravaTor.C.Attachment.FilePath(imageId, user.Settings.RootPath, conn2));
                                        }
                                        catch {
                                        }
                                    }
                                }
                                else {
                                    SetValue(cell, variables[dbname], ref cellvalue);
                                }
                                break;
                            case "Date":
                                this.SetValue(sheet, cell, Html.Format(Parser.FormatDateTime(variables[dbname], user), format, variables, user), false);
                                break;
                            default:
                                SetValue(cell, variables[dbname], ref cellvalue);
                                break;
                            }
                        }
                        else {
                            // For embedded use the variable is formatted as read-only detail text
                            // of a TextBox before replacement.
                            UpdateCellValue(dbname, Parser2.FormatValue(Parser2.ValueStyle.Detail, variables[dbname].ToString(), 0, 0, 0, 0, "", dbname, "TextBox", variableType, "", false, false, false, true, false, false, "", true, true, false, false, false, false, false, null, false, user, conn2), type, index, variables, user);
                            SetValue(sheet, cell, cellvalue, false);
                        }
                    }
                }
            }
            if (charts != null && officechart) {
                for (int i = 0; i < charts.Table.Columns.Count; i++) {
                    // Only a cell that is exactly "#column#" gets a chart; the picture path is the
                    // root path plus the stored value with '/' turned into '\'.
                    if (cellvalue == "#" + charts.Table.Columns[i].ColumnName + "#") {
                        SetValue(cell, "", ref cellvalue);
                        try {
                            sheet.Worksheet.Pictures.Add(cell.Row, (int)cell.Column, Config.RootPath + charts[i].ToString().Replace("/", "\\"));
                        }
                        catch {
                        }
                    }
                }
            }
            // The text is compared with the cell's text before filling, so a cell nothing matched
            // returns null.
            if (cellvalue != value) {
                cell_Value = cellvalue;
            }
            return cell_Value;
        }
        /// <summary>
        /// Writes text to a cell. Formula text starting with "=" on a formula cell goes to
        /// SetFormula and skips the demo prefix, tags and row sizing.
        /// </summary>
        void SetValue(Sheet sheet, Cell cell, string value, bool html) {
            if (cell.IsFormula && value.StartsWith("=")) {
                SetFormula(cell, value, ref cellvalue);
                return;
            }
            // Without the Excel licence every value is marked with "demo ", but only once.
            if (!officeexcel && !value.StartsWith("demo ")) {
                value = "demo " + value;
            }

            ArrayList tags = null;

            if (html) {
                tags = new ArrayList();
                // Unknown tags are stripped, and the known tags are collected as ranges applied
                // after writing.
                value = Html.RemoveUnknownTags(value, ref tags);
            }

            SetValue(cell, value, ref cellvalue);
            // Row heights are adjusted only for wrapped, non-empty text with no '#' left and no
            // "fixedheight" format.
            if (cell.Style.IsTextWrapped && value.Trim().Length != 0 && value.IndexOf('#') == -1 && format != "fixedheight") {
                double width = sheet.Worksheet.Cells.GetColumnWidth(cell.Column);
                // combined cells?
                foreach (CellArea area in sheet.Worksheet.Cells.MergedCells) {
                    if (cell.Column >= area.StartColumn && cell.Column <= area.EndColumn && cell.Row >= area.StartRow && cell.Row <= area.EndRow) {
                        width = 0;
                        for (int column = area.StartColumn; column <= area.EndColumn; column++) {
                            width += sheet.Worksheet.Cells.GetColumnWidth((byte)column);
                        }
                        break;
                    }
                }
                double height_old = sheet.Worksheet.Cells.GetRowHeight(cell.Row);
                // Bold takes precedence over italic when measuring; the two are never combined.
                double height = ta.Height(value, new System.Drawing.Font(cell.Style.Font.Name, cell.Style.Font.Size, cell.Style.Font.IsBold ? FontStyle.Bold : cell.Style.Font.IsItalic ? FontStyle.Italic : FontStyle.Regular, GraphicsUnit.Point), width, cell.Style.IndentLevel);
                if (sheet.LineHeight == -1) {
                    sheet.LineHeight = height_old;
                }
                if (sheet.LineHeight > 0) {
                    if (height > sheet.LineHeight) {
                        // Rounds the measured height to whole line units. Example with LineHeight
                        // 15: height 40 leaves 10 (67%) and becomes 30; height 44 leaves 14 (93%)
                        // and grows to 45.
                        double x = height % sheet.LineHeight;
                        double y = x * 100d / sheet.LineHeight;
                        if (y > 90d) {
                            // fill min. height when only one row is left free
                            double h = sheet.LineHeight;
                            while (height > h) {
                                h += sheet.LineHeight;
                            }
                            height = h;
                        }
                        else {
                            height = height - x;
                        }
                    }
                    // Rows only grow. The added height is totalled in RemoveHeight so
                    // DataGrid_To_Template_Simple can take it back from rows further down.
                    if (height > height_old) {
                        try {
                            sheet.Worksheet.Cells.SetRowHeight(cell.Row, height);
                            sheet.RemoveHeight += height - height_old;
                        }
                        catch {
                        }
                    }
                }
            }

            if (html) {
                // Each tag is {kind, start, length} in the written text: kinds 0 and 1 are bold, 2
                // and 3 italic, 4 underline, 5 subscript and 6 superscript.
                foreach (int[] tag in tags) {
                        Aspose.Excel.Characters part = cell.Characters(tag[1], tag[2]);
                        switch (tag[0]) {
                        case 0:
                        case 1: // B
                            part.Font.IsBold = true;
                            break;
                        case 2:
                        case 3: // I
                            part.Font.IsItalic = true;
                            break;
                        case 4: // U
                            part.Font.Underline = FontUnderlineType.Single;
                            break;
                        case 5: // SUB
                            part.Font.IsSubscript = true;
                            break;
                        case 6: // SUP
                            part.Font.IsSuperscript = true;
                            break;
                        }
                }
            }
        }
        /// <summary>
        /// Records the value's text in cellvalue even when the write fails; a failed write leaves a
        /// single space in the cell.
        /// </summary>
        static void SetValue(Cell cell, object value, ref string cellvalue) {
            cellvalue = value.ToString();
            try {
                cell.PutValue(value);
            }
            catch {
                cell.PutValue(" ");
            }
        }
        /// <summary>
        /// Replaces each listed accented letter with a closed string literal, an &amp;CHAR(n)&amp;
        /// call and a reopened literal, so the letters must sit inside quoted strings of the
        /// formula. Ţ and ţ are kept as they are.
        /// </summary>
        static void SetFormula(Cell cell, string value, ref string cellvalue) {
            cellvalue = value.ToString();

            StringBuilder sb = new StringBuilder();
            foreach (char c in value) {
                switch (c) {
                case 'č':
                    sb.Append("\"&CHAR(232)&\"");
                    break;
                case 'ď':
                    sb.Append("\"&CHAR(239)&\"");
                    break;
                case 'ě':
                    sb.Append("\"&CHAR(236)&\"");
                    break;
                case 'ň':
                    sb.Append("\"&CHAR(242)&\"");
                    break;
                case 'ř':
                    sb.Append("\"&CHAR(248)&\"");
                    break;
                case 'š':
                    sb.Append("\"&CHAR(154)&\"");
                    break;
                case 'ť':
                    sb.Append("\"&CHAR(157)&\"");
                    break;

                case 'Č':
                    sb.Append("\"&CHAR(200)&\"");
                    break;
                case 'Ď':
                    sb.Append("\"&CHAR(207)&\"");
                    break;
                case 'Ě':
                    sb.Append("\"&CHAR(204)&\"");
                    break;
                case 'Ň':
                    sb.Append("\"&CHAR(210)&\"");
                    break;
                case 'Ř':
                    sb.Append("\"&CHAR(216)&\"");
                    break;
                case 'Š':
                    sb.Append("\"&CHAR(138)&\"");
                    break;
                case 'Ť':
                    sb.Append("\"&CHAR(141)&\"");
                    break;

                case 'Ţ':
                case 'ţ':
                    sb.Append(c);
                    break;

                case 'ů':
                    sb.Append("\"&CHAR(249)&\"");
                    break;
                case 'ž':
                    sb.Append("\"&CHAR(158)&\"");
                    break;
                case 'Ů':
                    sb.Append("\"&CHAR(217)&\"");
                    break;
                case 'Ž':
                    sb.Append("\"&CHAR(142)&\"");
                    break;
                default:
                    sb.Append(c);
                    break;
                }
            }
            try {
                // Removes the empty literals between adjacent replacements. Example: ="čř" becomes
                // ="" &CHAR(n)&CHAR(m)& "" with no spaces. If the formula is still rejected, the
                // text without diacritics is tried, and if that also fails the old formula stays.
                cell.Formula = sb.ToString().Replace("&\"\"&", "&");
            }
            catch {
                try {
                    cell.Formula = DbName.RemoveDiacritics(value);
                }
                catch {
                }
            }
        }

        /// <summary>
        /// Repeats the template band whose placeholders match the query's columns once per record,
        /// then fills each copy. Optionally it inserts rows for the copies, shades alternate
        /// blocks, takes back added height and removes "remove" rows.
        /// </summary>
        public void DataGrid_To_Template_Simple(Sheet sheet, QueryBuilder qb, string query, string date1, string date2, string filters, string type, int index, System.Data.DataRow variables, string xmlpath, bool form, bool insertRows, bool alternateColor, bool byValues) {
            PrintColumn pc = new PrintColumn(qb, query, type, index, xmlpath, user, conn2);
            if (pc.data == null) {
                return;
            }

            bool contains = false;
            // Shadows the shared prefixes with this grid's form, type and index; a form also gets
            // "#*#.", otherwise the empty prefix.
            prefixes = new string[] { "#" + qb.FormInfo.DbName + "#.", "#" + type.ToLower() + index + "#.", (form ? "#*#." : "") };
            int min_row = Int32.MaxValue;
            int max_row = Int32.MinValue;

            // hledani min a max radku ohraniceni
            foreach (OfficeExcel.CellInfo ci in sheet.FillCells) {
                // A local copy is probed with the dummy value "x", so the stored template text is
                // not changed.
                string cellvalue = ci.Value;
                foreach (string prefix in prefixes) {
                    if (pc.columns != null) {
                    foreach (System.Data.DataRow row in pc.columns.Rows) {
                        if (contains = Html.Replace(ref cellvalue, prefix, row[qb.Joins == null || qb.Joins.Count == 0 ? "dbname" : "jdbname"].ToString(), "x", type, index, true, variables, user)) {
                            if (ci.Row < min_row) {
                                min_row = ci.Row;
                            }
                            // The band grows only over consecutive rows. Example: matches in rows
                            // 5, 6 and 8 give a band of rows 5 to 6, and row 8 is left out.
                            if (ci.Row > max_row && (max_row == Int32.MinValue || ci.Row == max_row + 1)) {
                                max_row = ci.Row;
                            }
                            break;
                        }
                    }
                    if (contains) {
                        break;
                    }
                    }
                    foreach (System.Data.DataColumn column in pc.data.Columns) {
                        if (contains = Html.Replace(ref cellvalue, prefix, column.ColumnName.ToLower(), "x", type, index, true, variables, user)) {
                            if (ci.Row < min_row) {
                                min_row = ci.Row;
                            }
                            if (ci.Row > max_row && (max_row == Int32.MinValue || ci.Row == max_row + 1)) {
                                max_row = ci.Row;
                            }
                            break;
                        }
                    }
                    if (contains) {
                        break;
                    }
                }
            }
            // When nothing matched, the sheet is left untouched.
            if (min_row == Int32.MaxValue) {
                pc.Dispose();
                pc = null;
                return;
            }

            int rows = max_row - min_row + 1;
            // breaks
            ArrayList pageBreaks = new ArrayList();
            Aspose.Excel.Range range = sheet.Worksheet.Cells.CreateRange(min_row, 0, rows, sheet.CellCount);

            // With no records, as many empty records are added as the band has rows, so
            // placeholders are replaced with empty values.
            if (pc.data.Rows.Count == 0) {
                for (int row = 0; row < rows; row++) {
                    pc.data.Rows.Add(pc.data.NewRow());
                }
            } else if (pc.data.Rows.Count > 1) {
                    if (insertRows) {
                        // Example: 4 records and a 2-row band insert 6 rows below the band; MaxRow
                        // and later FillCells rows are shifted by 6.
                        int insertRowCount = (pc.data.Rows.Count - 1) * rows;
                        sheet.Worksheet.Cells.InsertRows(min_row + rows, insertRowCount);
                        sheet.MaxRow += insertRowCount;
                        foreach (OfficeExcel.CellInfo ci in sheet.FillCells) {
                            if (ci.Row > min_row) {
                                ci.Row += insertRowCount;
                            }
                        }
                        if (insertRowCount > 0) {
                            for (int i = 0; i < sheet.Worksheet.HPageBreaks.Count; i++) {
                                // Page breaks at or below the insertion point are removed now and
                                // re-added after filling, moved down by the inserted count.
                                if (sheet.Worksheet.HPageBreaks[i].Row >= min_row + rows) {
                                    pageBreaks.Add(sheet.Worksheet.HPageBreaks[i].Row + insertRowCount);
                                    sheet.Worksheet.HPageBreaks.RemoveAt(i); i--;
                                }
                            }
                        }
                    }
                // Each copy of the band goes below the previous one; without insertRows the copies
                // overwrite the rows below the band.
                for (int row = 1; row < pc.data.Rows.Count; row++) {
                    sheet.Worksheet.Cells.CreateRange(min_row + row * rows, 0, rows, sheet.CellCount).Copy(range);
                }
            }
            Color fillColor = Parser.ToColor("241,241,241");
            if (alternateColor) {
                // Palette entry 55 is replaced by the light grey so it can be used as a fill
                // colour.
                excel.ChangePalette(fillColor, 55);
            }
            string previous = null;
            bool fill = true;
            sheet.RemoveHeight = 0;
            for (int row = 0; row < pc.data.Rows.Count; row++) {
                string value = null;
                for (int rownum = 0; rownum < rows; rownum++) {
                    int r = min_row + row * rows + rownum;
                    // Each sheet row's own height becomes the line unit for the wrapped cells in
                    // it.
                    sheet.LineHeight = sheet.Worksheet.Cells.GetRowHeight(r);
                    for (int cell = 0; cell < sheet.CellCount; cell++) {
                        string v = InsertValue(sheet, r, cell, qb.FormInfo, qb, pc.columns, pc.data.Rows[row], date1, date2, filters, type, index, variables, null, form);
                        if (value == null && v != null) {
                            value = v;
                        }
                    }
                }
                if (alternateColor) {
                    // Without byValues the shading toggles per record; with it, only when the
                    // block's first changed text differs. Example: A, A, B leaves the first two
                    // blocks unshaded and shades the third.
                    if (!byValues || previous == null || previous != value) {
                        fill = !fill;
                        previous = value;
                    }
                    if (fill) {
                        for (int rownum = 0; rownum < rows; rownum++) {
                            int r = min_row + row * rows + rownum;
                            for (int cell = 0; cell < sheet.CellCount; cell++) {
                                sheet.Worksheet.Cells[r, cell].Style.ForegroundColor = fillColor;
                            }
                        }
                    }
                }
            }

            // Without inserted rows, the height added by wrapping is taken from the rows after the
            // last block. Example: 20 added and the next rows 15 and 15 high give heights 0 and
            // 10.
            if (!insertRows && sheet.RemoveHeight > 0) {
                int r = min_row + pc.data.Rows.Count * rows;
                while (sheet.MaxRow >= r && sheet.RemoveHeight > 0) {
                    double height = sheet.Worksheet.Cells.GetRowHeight(r);
                    if (sheet.RemoveHeight >= height) {
                        sheet.Worksheet.Cells.SetRowHeight(r, 0);
                        sheet.RemoveHeight = sheet.RemoveHeight - height;
                        r++;
                    }
                    else {
                        sheet.Worksheet.Cells.SetRowHeight(r, height - sheet.RemoveHeight);
                        sheet.RemoveHeight = 0;
                    }
                }
            }

            foreach (int pb in pageBreaks) {
                try {
                    // A break that cannot be added at its new row is skipped.
                    sheet.Worksheet.HPageBreaks.Add(pb, 0);
                }
                catch {
                }
            }
            for (int row = 0; row <= sheet.MaxRow; row++) {
                Cell cell = sheet.Worksheet.Cells[row, 0];
                // Rows marked "remove" in column 0 are hidden when rows were inserted and deleted
                // otherwise; deletion shifts FillCells and checks the same index again.
                if (cell != null && Parser.ToString(cell.StringValue) == "remove") {
                    if (insertRows) {
                        OfficeExcel.SetValue(cell, "", ref cellvalue);
                        sheet.Worksheet.Cells.SetRowHeight(row, 0);
                    }
                    else {
                        sheet.Worksheet.Cells.DeleteRow(row);
                        sheet.MaxRow--;
                        for (int i = 0; i < sheet.FillCells.Count; i++) {
                            OfficeExcel.CellInfo c = (OfficeExcel.CellInfo)sheet.FillCells[i];
                            if (c.Row == row) {
                                sheet.FillCells.RemoveAt(i);
                                i--;
                            }
                            else if (c.Row > row) {
                                c.Row--;
                            }
                        }
                        row--;
                    }
                }
            }
            pc.Dispose();
            pc = null;
        }

        /// <summary>
        /// When useSheets is set and xmlpath is empty, each record gets its own copy of the
        /// template sheet with its nested grids and fields filled. Otherwise one simple fill is
        /// done and useSheets is set to false for the caller.
        /// </summary>
        public void ViewPageDataGrid_To_Template(Sheet sheet, QueryBuilder qb, string query, string date1, string date2, string filters, string type, int index, System.Data.DataRow variables, System.Data.DataRow charts, string xmlpath, bool insertRows, bool alternateColor, bool byValues, ref bool useSheets) {
            if (sheet.FillCells.Count == 0) {
                return;
            }
            if (!useSheets || xmlpath != "") {
                DataGrid_To_Template_Simple(sheet, qb, query, date1, date2, filters, type, index, variables, xmlpath, false, insertRows, alternateColor, byValues);
                useSheets = false;
                return;
            }

            System.Data.DataTable data = Data.Get_Infinite(query, conn2);
            // An empty result still gets one sheet, filled from a record with id -1.
            if (data.Rows.Count == 0) {
                data.Rows.Add(data.NewRow());
                data.Rows[0]["id"] = -1;
            }
            if (qb.Distinct) {
                DataSaverSynchro.DistinctEntries(data);
            }
            System.Data.DataTable columns = ColumnInfo.Get(qb, true, true, user, conn2);
            ColumnInfo.CalculateJDbName(qb, columns);


            for (int i = 1; i < data.Rows.Count; i++) {
                // Each copy is made from the previous sheet before any filling, so every copy is
                // an unfilled template.
                excel.Worksheets.AddCopy(i - 1);
            }

            ArrayList list = new ArrayList();
            // The placeholder list is copied first, because filling shifts and removes the
            // CellInfo rows of the first sheet.
            foreach (OfficeExcel.CellInfo ci in sheet.FillCells) {
                list.Add(new OfficeExcel.CellInfo(ci.Row, ci.Column, ci.Value));
            }

            ExtendedColumnInfo viewPageControls = new ExtendedColumnInfo(qb.FormInfo.ID, false, true, true, false, null, user, conn2);
            for (int i = 0; i < data.Rows.Count; i++) {
                sheet.Worksheet = excel.Worksheets[i];
                // Sheets are named with a dictionary label and a number starting at 1.
                sheet.Worksheet.Name = user.Join(" ", user.Dictionary[765], 1 + i);
                if (i != 0) {
                    sheet.FillCells = new ArrayList();
                    foreach (OfficeExcel.CellInfo c in list) {
                        sheet.FillCells.Add(new CellInfo(c.Row, c.Column, c.Value));
                    }
                }
                viewPageControls.ds = new DataSaverSynchro(qb.FormInfo, data.Rows[i], user);
                // Nested grids are numbered 1, 2 and so on in control order, matching the
                // "#datagrid1#." style prefixes.
                int datagrid_index = 1;
                for (int c = 0; c < viewPageControls.Count; c++) {
                    if (viewPageControls.Type(c) != "DataGrid" && viewPageControls.Type(c) != "LiteDataGrid") {
                        continue;
                    }
                    QueryBuilder vpc_qb = new QueryBuilder(viewPageControls.Query(c), viewPageControls, user, conn2, false);
                    // A grid of the view page's own form is skipped.
                    if (qb.FormInfo.ID == vpc_qb.FormInfo.ID) {// same form as is ViewPage
                        vpc_qb.Dispose();
                        vpc_qb = null;
                        continue;
                    }
                    // A read-only grid control limits the query to rows nested under the current
                    // record's id.
                    DataGrid_To_Template_Simple(sheet, vpc_qb, QueryBuilder.GetQuery(0, "*", vpc_qb.FormInfo.DbName, vpc_qb.FormInfo.View, vpc_qb.Join, vpc_qb.Joins, (viewPageControls.ReadOnly(c) ? vpc_qb.GetCondition_ShowNestedOnly(qb.FormInfo.ID, (int)data.Rows[i]["id"]) : "") + vpc_qb.DbCondition.ToString(), vpc_qb.SortColumnInfo, vpc_qb.SortDirection, vpc_qb.FulltextWords != null, false, conn2.Driver), "", "", "", "DataGrid", datagrid_index++, variables, "", true, insertRows, alternateColor, byValues);
                    vpc_qb.Dispose();
                    vpc_qb = null;
                }
                // Record fields, dates, filters, variables and charts are filled after the nested
                // grids.
                InsertValues(sheet, qb.FormInfo, qb, columns, data.Rows[i], date1, date2, filters, type, index, variables, charts);
            }
            // Points the shared Sheet back at the first worksheet for callers that use it
            // afterwards.
            sheet.Worksheet = excel.Worksheets[0];
            data.Dispose();
            data = null;
            columns.Dispose();
            columns = null;
            viewPageControls.Dispose();
            viewPageControls = null;
        }
        /// <summary>
        /// Gives every DataGrid view field its own copy of the template sheet and fills it with
        /// that grid's query. Returns false without changes when the template uses #datagrid or
        /// #calendar placeholders, and true otherwise.
        /// </summary>
        public bool ViewPageDataGrids_To_Template(System.Data.DataTable viewfields, int count, System.Data.DataRow variables, System.Data.DataRow charts, bool insertRows, bool alternateColor, bool byValues, System.Data.DataRow config) {
            Sheet sheet = (Sheet)sheets[0];
            if (sheet.FillCells.Count == 0) {
                return true;
            }

            foreach (CellInfo info in sheet.FillCells) {
                if (info.Value.IndexOf("#datagrid") != -1 || info.Value.IndexOf("#calendar") != -1) {
                    return false;
                }
            }

            for (int i = 1; i < count; i++) {
                // count - 1 copies are made from the previous sheet, so count should be at least
                // the number of DataGrid fields.
                excel.Worksheets.AddCopy(i - 1);
            }

            ArrayList list = new ArrayList();
            foreach (CellInfo ci in sheet.FillCells) {
                list.Add(new CellInfo(ci.Row, ci.Column, ci.Value));
            }
            int page = 0;
            for (int i = 0; i < viewfields.Rows.Count; i++) {
                if (viewfields.Rows[i]["type"].ToString() != "DataGrid") {
                    continue;
                }
                string f, h, i2, j, l;
                int m;
                // Reads the stored query, the two dates, the filters, the index and the xml path
                // of this view field from config.
                Template.GetQuery("vf", (int)viewfields.Rows[i]["id"], out f, out h, out i2, out j, out m, out l, config);
                QueryBuilder qb = new QueryBuilder(Parser.ToInt32(viewfields.Rows[i]["query"]), user, conn2);
                System.Data.DataTable columns = ColumnInfo.Get(qb, true, true, user, conn2);
                ColumnInfo.CalculateJDbName(qb, columns);
                // page counts only DataGrid fields, so other field types do not use up a sheet.
                sheet.Worksheet = excel.Worksheets[page];
                sheet.Worksheet.Name = user.Join(" ", user.Dictionary[765], 1 + page);
                if (i != 0) {
                    sheet.FillCells = new ArrayList();
                    foreach (OfficeExcel.CellInfo c in list) {
                        sheet.FillCells.Add(new CellInfo(c.Row, c.Column, c.Value));
                    }
                }
                // Each grid is filled with the field's type as prefix and the index read from
                // config.
                DataGrid_To_Template_Simple(sheet, qb, f, h, i2, j, viewfields.Rows[i]["type"].ToString(), m, variables, l, false, insertRows, alternateColor, byValues);
                page++;
                qb.Dispose();
                qb = null;
                columns.Dispose();
                columns = null;
            }
            sheet.Worksheet = excel.Worksheets[0];
            return true;
        }
    }
}
