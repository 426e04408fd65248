/*
 * Runs a three-step wizard that imports rows from an uploaded XML, Excel, CSV or Access file into
 * the table of the current form. The wizard's step is not stored on its own: it follows from
 * whether the literals lFile (the server path of the upload) and lTable (the chosen table or
 * sheet) are empty, and LoadPage shows the matching rows of Table2. btUpload_Click saves the file
 * and fills lFile, btNext_Click first sets lTable and then performs the import, and btBack_Click
 * clears one step's value. The import reads the source through Data, maps grid rows to source
 * columns, and writes each record through Save, which may also add a history row.
 */
namespace DravaTor {
  using System;
  using System.Web;
  using System.Web.UI;
  using System.Web.UI.WebControls;
  using System.Web.UI.HtmlControls;
  using System.IO;
  using System.Text;
  using System.Data;
  using System.Data.OleDb;
  using System.Collections;
  using System.Xml;
  using DataSaver = DravaTor.C.DataSaver;
  using DravaTor.C;

  public class DataGrid_Import : Page {
    protected HtmlTable Table1;
    protected Label lblMessage;
    protected HtmlGenericControl lblTable;
    protected CheckBox chbOwner;
    protected HtmlGenericControl lblSelect;
    /// <summary>
    /// lFile and lTable survive postbacks in view state. LoadPage reads them to choose the step, so
    /// any handler that changes them must call LoadPage afterwards.
    /// </summary>
    protected Literal lTable, lFile;
    protected Literal lTitle;
    protected Table HeaderTable;
    protected Label lblHeaderJavaScript;
    protected HtmlInputHidden hfHeader;
    protected HtmlGenericControl lblOptions;
    protected Label lblWait;
    protected Button btBack;
    protected HtmlTable ToolbarTable;
    protected HtmlGenericControl lblColumns;
    protected Label lblWaitFile;
    protected Button btNext;
    protected HtmlTable Table2;
    protected HtmlInputFile file;
    protected DataGrid dg;
    protected Literal lUpload;
    protected Button btUpload;
    protected Literal lJavaScript;
    protected DropDownList ddlTable;

    /// <summary>
    /// These two overrides replace the default view state storage with
    /// DravaTor.Web.ViewState.Decompress and Compress. They must stay paired so that whatever is
    /// saved can be loaded again.
    /// </summary>
    protected override object LoadPageStateFromPersistenceMedium() { return DravaTor.Web.ViewState.Decompress(this.Page); }
    protected override void SavePageStateToPersistenceMedium(object viewState) { DravaTor.Web.ViewState.Compress(this.Page, viewState); }

    /// <summary>
    /// Assigned in OnInit before any handler runs. Page_Load, LoadPage and the click handlers all
    /// read it for dictionary texts and the user ID.
    /// </summary>
    private DravaTor.C.User user;

    /// <summary>
    /// Returns a one-column table named "name" that lists the importable tables, dispatching on the
    /// file extension. Any other extension throws, and btUpload_Click treats that exception as an
    /// unsupported file.
    /// </summary>
    private DataTable Tables(string path) {
      switch (Path.GetExtension(path).ToLower()) {

        case ".xml":
          DataTable a = new DataTable();
          a.Columns.Add("name");
          // DataSet.ReadXml infers the tables. If it throws, the document is walked instead, and
          // every distinct node name becomes a candidate level.
          try {
            DataSet ds = new DataSet();
            ds.ReadXml(path);
            foreach (DataTable t in ds.Tables) a.Rows.Add(new object[] { t.TableName });
            foreach (DataTable t in ds.Tables) t.Dispose();
            ds.Dispose(); ds = null;
          } catch {
            XmlDocument doc = new XmlDocument();
            // With a null resolver, external DTDs and entities are not fetched while the document
            // loads.
            doc.XmlResolver = null;
            doc.Load(path);
            ArrayList levels = new ArrayList();
            // Only the levels list is wanted here; the DataTable passed in is thrown away.
            XmlStructure(doc.DocumentElement, new DataTable(), levels);
            foreach (string level in levels) a.Rows.Add(new object[] { level });
          }
          return a;

        case ".xls":
          C.Moduls.Excel2 wb = new DravaTor.C.Moduls.Excel2(path, System.Config.RootPath);
          DataTable dt = new DataTable(); dt.Columns.Add("name");
          foreach (Aspose.Excel.Worksheet w in wb.Worksheets) dt.Rows.Add(new object[] { w.Name });
          return dt;

        case ".csv":
          DataTable t2 = new DataTable(); t2.Columns.Add("name");
          // A CSV file always offers exactly one table, "Table1". Data ignores this name for CSV.
          t2.Rows.Add(new object[] { "Table1" });
          return t2;

        case ".mdb":
          OleDbConnection c = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path);
          c.Open();
          // The result is bound to ddlTable through its "name" column in LoadPage.
          DataTable ret = DravaTor.C.Conn.Tables(c);
          c.Close();
          c.Dispose();
          return ret;

      }
      // Unsupported extensions end up here.
      throw new Exception();
    }

    /// <summary>
    /// Returns a DataTable for xml, csv and mdb, but an Excel worksheet for xls. Callers test the
    /// runtime type to tell the two apart.
    /// </summary>
    private object Data(string path, string dbname) {
      switch (Path.GetExtension(path).ToLower()) {

        case ".xml":
          try {
            DataSet ds = new DataSet();
            ds.ReadXml(path);
            // The DataTableCollection indexer returns null when no table has this name. Callers
            // then see neither a DataTable nor a worksheet, so no source columns are offered and
            // no rows are imported.
            return ds.Tables[dbname];
          } catch {
            XmlDocument d = new XmlDocument();
            d.XmlResolver = null;
            d.Load(path);
            DataTable dataTable = new DataTable();
            ArrayList levels = new ArrayList();
            // Fallback that produces a flat table. XmlStructure creates one column for each
            // "element.attribute" pair anywhere in the document. XmlData then emits one row for
            // each element named dbname, carrying its own attributes and those of its ancestors.
            XmlStructure(d.DocumentElement, dataTable, levels);
            XmlData(d.DocumentElement, dataTable, new ArrayList(), dbname);
            // levels is in first-seen document order. Columns that belong to levels found after
            // dbname are removed. Example: with levels root, order, item and dbname "order", the
            // "item.*" columns are dropped and "root.*" and "order.*" remain.
            bool need = false;
            foreach (string level in levels)
              if (level == dbname) need = true;
              else if (need) for (int i = 0; i < dataTable.Columns.Count; i++) if (dataTable.Columns[i].ColumnName.StartsWith(level + ".")) { dataTable.Columns.RemoveAt(i); i--; }
            return dataTable;
          }

        case ".xls":
          C.Moduls.Excel2 wb = new DravaTor.C.Moduls.Excel2(path, System.Config.RootPath);
          return wb.Worksheets[dbname];

        case ".csv":
          DataTable t = new DataTable();
          // The first line is the header and fields are split on every ';'. A file with only a
          // header yields an empty table with no columns. A data line whose field count differs
          // from the header is skipped, so with header "a;b" the line "1;2;3" is ignored.
          ArrayList rows = C.Files.ReadLines(path, C.Files.GetEncoding(path));
          if (rows.Count > 1) {
            string[] cols = null;
            foreach (string row in rows)
              if (cols == null) {
                cols = row.Split(';');
                for (int i = 0; i < cols.Length; i++) t.Columns.Add(cols[i]);
              } else {
                string[] items = row.Split(';');
                if (items.Length == cols.Length) {
                  DataRow r = t.NewRow();
                  for (int i = 0; i < cols.Length; i++) r[i] = items[i];
                  t.Rows.Add(r);
                }
              }
          }
          return t;

        case ".mdb":
          OleDbConnection c = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path);
          c.Open();
          // The name is wrapped in brackets with each ']' doubled, so table names containing
          // spaces or brackets still form a valid query.
          DataTable ret = DravaTor.C.Conn.GetData("SELECT * FROM [" + dbname.Replace("]", "]]") + "]", c);
          c.Close();
          c.Dispose();
          return ret;

      }
      throw new Exception();
    }
    /// <summary>
    /// Preorder walk that records each distinct node Name, including "#text" for text nodes, in
    /// first-seen order. It also adds one column per attribute, named "node.attribute".
    /// </summary>
    private static void XmlStructure(XmlNode node, DataTable data, ArrayList levels) {
      if (!levels.Contains(node.Name)) levels.Add(node.Name);
      if (node.Attributes != null) foreach (XmlAttribute a in node.Attributes) {
        string name = node.Name + "." + a.Name;
        if (!data.Columns.Contains(name)) data.Columns.Add(name);
      }
      foreach (XmlNode n in node.ChildNodes) XmlStructure(n, data, levels);
    }
    /// <summary>
    /// Walks down the tree carrying [column, value] pairs. The list is cloned at each node, so
    /// siblings never see each other's attributes. On reaching an element named level, it adds one
    /// row and stops descending, so nested elements with the same name are not emitted separately.
    /// Example: &lt;order id="1"&gt;&lt;item sku="x"/&gt;&lt;/order&gt; with level "item" gives one
    /// row where order.id=1 and item.sku=x.
    /// </summary>
    private static void XmlData(XmlNode node, DataTable data, ArrayList attributes, string level) {
      ArrayList atts = (ArrayList)attributes.Clone();
      if (node.Attributes != null) foreach (XmlAttribute a in node.Attributes) atts.Add(new object[] { node.Name + "." + a.Name, a.Value });
      if (node.Name == level) {
        DataRow row = data.NewRow();
        // Every column name used here exists because XmlStructure already ran over the same
        // document.
        foreach (object[] a in atts) row[a[0].ToString()] = a[1];
        data.Rows.Add(row);
      }
      else foreach (XmlNode n in node.ChildNodes) XmlData(n, data, atts, level);
    }

    /// <summary>
    /// Renders the current step. With both values empty it shows the upload rows 0–1. With only a
    /// file it shows row 2 and binds ddlTable. With both set it shows rows 3–5 and rebuilds the
    /// mapping grid. The source file is read again on each call.
    /// </summary>
    private void LoadPage() {
      if (lFile.Text == "" && lTable.Text == "") {
        Table2.Rows[0].Visible = Table2.Rows[1].Visible = true;
        Table2.Rows[2].Visible = Table2.Rows[3].Visible = Table2.Rows[4].Visible = Table2.Rows[5].Visible = false;
        btBack.Visible = btNext.Visible = false;
      }

      if (lFile.Text != "" && lTable.Text == "") {
        Table2.Rows[2].Visible = true;
        Table2.Rows[0].Visible = Table2.Rows[1].Visible =
          Table2.Rows[3].Visible = Table2.Rows[4].Visible = Table2.Rows[5].Visible = false;
        btBack.Visible = btNext.Visible = true;
        btNext.Text = user.Dictionary[639] + " >>>";

        DataTable t = Tables(lFile.Text);
        ddlTable.DataTextField = ddlTable.DataValueField = "name";
        ddlTable.DataSource = t;
        ddlTable.DataBind();
        t.Dispose(); t = null;
      }

      if (lFile.Text != "" && lTable.Text != "") {
        Table2.Rows[3].Visible = Table2.Rows[4].Visible = Table2.Rows[5].Visible = true;
        Table2.Rows[0].Visible = Table2.Rows[1].Visible = Table2.Rows[2].Visible = false;
        btBack.Visible = btNext.Visible = true;
        btNext.Text = user.Dictionary[440];

        object o = Data(lFile.Text, lTable.Text);
        DataTable dt = o is DataTable ? (DataTable)o : null;
        Aspose.Excel.Worksheet ws = o is Aspose.Excel.Worksheet ? (Aspose.Excel.Worksheet)o : null;

        // The target form comes from QS.QID. ColumnInfo.Get supplies the name, dbname, type and
        // validation columns that the grid uses below.
        DbConnection conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
        conn.Open();
        C.QueryBuilder schema = new DravaTor.C.QueryBuilder(DravaTor.C.QS.QID, user, conn);
        DataTable cols = DravaTor.C.ColumnInfo.Get(schema.FormInfo.ID, true, true, true, user, conn);
        // Five system columns are inserted at position 0 in reverse order, so they end up as id,
        // id2, pid, pid2, pform at rows 0–4. btNext_Click relies on those positions through
        // index[0]..index[4].
        DataRow r = cols.NewRow();
        r["name"] = "(PForm)"; r["dbname"] = "pform"; r["type"] = "Integer"; cols.Rows.InsertAt(r, 0);
        r = cols.NewRow();
        r["name"] = "(PID2)"; r["dbname"] = "pid2"; r["type"] = "Integer"; cols.Rows.InsertAt(r, 0);
        r = cols.NewRow();
        r["name"] = "(PID)"; r["dbname"] = "pid"; r["type"] = "Integer"; cols.Rows.InsertAt(r, 0);
        r = cols.NewRow();
        r["name"] = "(ID2)"; r["dbname"] = "id2"; r["type"] = "Integer"; cols.Rows.InsertAt(r, 0);
        r = cols.NewRow();
        r["name"] = "(ID)"; r["dbname"] = "id"; r["type"] = "Integer"; cols.Rows.InsertAt(r, 0);
        // Holds the source values already auto-selected, so that two form columns are not mapped
        // to the same source column.
        ArrayList al = new ArrayList();
        dg.DataSource = cols;
        dg.DataBind();
        // Each grid row pairs a textbox with a dropdown. The textbox carries the DbName, NgType
        // and Validation attributes that btNext_Click reads back. The dropdown's first added item,
        // value "-1", means the column is not imported.
        for (int i = 0; i < cols.Rows.Count; i++) {
          TextBox tb = (TextBox)dg.Items[i].FindControl("tb");
          tb.Text = cols.Rows[i]["name"].ToString();
          tb.Attributes["DbName"] = cols.Rows[i]["dbname"].ToString();
          tb.Attributes["NgType"] = cols.Rows[i]["type"].ToString();
          tb.Attributes["Validation"] = cols.Rows[i]["validation"].ToString();
          DropDownList ddl = (DropDownList)dg.Items[i].FindControl("ddl");
          DravaTor.C.Controls.ddl_Init(ddl);
          ddl.Items.Add(new ListItem("(" + user.Dictionary[668] + ")", "-1"));
          // For a DataTable, each item's text and value are the column name. For a worksheet, row
          // 0 columns 0–254 are scanned as headers and the value is the column index as text. A
          // sheet whose MaxRow is 0 offers no source columns.
          if (dt != null) foreach (DataColumn col in dt.Columns) ddl.Items.Add(col.ColumnName);
          if (ws != null && ws.Cells.MaxRow != 0) for (int c = 0; c < 255; c++) if (Parser.ToString(ws.Cells[0, c].StringValue) != "") ddl.Items.Add(new ListItem(Parser.ToString(ws.Cells[0, c].StringValue), c.ToString()));
          // Only ordinary columns are auto-mapped. A source header is chosen when it matches the
          // label case-insensitively and is not yet taken. System rows 0–4 are never
          // auto-selected.
          if (i > 4) {
            string text = tb.Text.ToLower();
            foreach (ListItem li in ddl.Items)
              if (li.Text.ToLower() == text && !al.Contains(li.Value)) {
                al.Add(li.Value);
                ddl.ClearSelection(); li.Selected = true;
                break;
              }
          }
        }

        if (dt != null) { dt.Dispose(); dt = null; }
        schema.Dispose(); schema = null;

        cols.Dispose(); cols = null;
        conn.Close();
        conn.Dispose();
      }
    }

    /// <summary>
    /// The first request sets up the wait buttons, labels and form encoding, then shows step 1.
    /// Later steps are driven by the click handlers. The title, section labels and script are
    /// rebuilt on every request.
    /// </summary>
    private void Page_Load(object sender, System.EventArgs e) {
      if (!this.Page.IsPostBack) {
        C.Client.SetWaitButton(Table2, 0, file, lUpload, btUpload, lblWaitFile, user);
        btBack.Text = "<<< " + user.Dictionary[91];
        chbOwner.Text = user.Dictionary[434];
        C.Client.SetWaitButton(ToolbarTable, 0, btNext, lblWait, user);
        foreach (Control c in this.Page.Controls) if (c is HtmlForm) {
          HtmlForm hf = (HtmlForm)c;
          // Without multipart encoding the browser would not post the file's contents, and
          // file.PostedFile would be empty.
          hf.Enctype = "multipart/form-data";
        }
        C.Controls.ddl_Init(ddlTable);
        LoadPage();
      }

      lTitle.Text = C.ViewFields.Title.Html(user.Dictionary[443], user);
      C.Controls.Fill(lblSelect, user.Dictionary[853], file);
      C.Controls.Fill(lblTable, user.Dictionary[855], ddlTable);
      C.Controls.Fill(lblColumns, user.Dictionary[155], null);
      C.Controls.Fill(lblOptions, user.Dictionary[705], null);

      StringBuilder sb = new StringBuilder();
      Client.JavaScript1(sb);
      // Defines lo(), which sets docready and resizes Table1. JavaScript1 and JavaScript2 surround
      // it.
      sb.Append("function lo() { docready = true; ");
      sb.Append(C.Client.Resize(Table1, false));
      sb.Append(" }");
      Client.JavaScript2(sb);
      lJavaScript.Text = sb.ToString();
      DomLib.Setup(this.Page);
    }

    protected override void OnInit(EventArgs e) {
      InitializeComponent();
      base.OnInit(e);
      // user has to be set here, because HeaderTable.Init and Page_Load both read user.Dictionary.
      user = DravaTor.C.User.Current;
      C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { user.Dictionary[385] }, new HtmlTable[] { Table2 }, null);
    }
    private void InitializeComponent() {
      this.btUpload.Click += new System.EventHandler(this.btUpload_Click);
      this.btBack.Click += new System.EventHandler(this.btBack_Click);
      this.btNext.Click += new System.EventHandler(this.btNext_Click);
      this.Load += new System.EventHandler(this.Page_Load);
    }

    /// <summary>
    /// Ignores a missing or empty upload. The posted file is saved to a temp path that keeps its
    /// original extension, because Tables and Data dispatch on that extension. Both the
    /// GetTempFileName result and the renamed path are registered with Temp.
    /// </summary>
    private void btUpload_Click(object sender, EventArgs e) {
      if (file.PostedFile != null && file.PostedFile.ContentLength != 0) {
        string name = Path.GetTempFileName();
        DravaTor.C.Temp.Add(name, null);
        string path = Path.ChangeExtension(name, Path.GetExtension(file.PostedFile.FileName));
        DravaTor.C.Temp.Add(path, null);
        file.PostedFile.SaveAs(path);
        // A zip archive is extracted, every extracted file is registered, and the first one is
        // used. An empty archive makes f[0] throw, which reports the same error as a failed
        // extraction.
        if (Path.GetExtension(path) == ".zip") {
          try {
            ArrayList f = Zip.UnzipFile(path);
            foreach (string n in f) DravaTor.C.Temp.Add(n, null);
            path = f[0].ToString();
          } catch {
            C.Client.Error(this.Page, user.Dictionary[487], lblMessage);
            return;
          }
        }
        try {
          // Tables doubles as a check that the file can be read. Only when it succeeds is lFile
          // set, lTable cleared and step 2 shown.
          DataTable tables = this.Tables(path);
          lFile.Text = path;
          lTable.Text = "";
          LoadPage();
          tables.Dispose(); tables = null;
        } catch {
          C.Client.Error(this.Page, user.Dictionary[479] + "!", path, lblMessage);
        }
      }
    }
    /// <summary>
    /// The order of these checks matters. From step 2 the first check clears both values and the
    /// second then sees nothing to do. If the checks were swapped, step 3 would clear lTable and
    /// then lFile, jumping back two steps.
    /// </summary>
    private void btBack_Click(object sender, EventArgs e) {
      if (lFile.Text != "" && lTable.Text == "") lFile.Text = lTable.Text = "";
      if (lFile.Text != "" && lTable.Text != "") lTable.Text = "";
      LoadPage();
    }
    private void btNext_Click(object sender, EventArgs e) {
      // In step 2 this records the chosen table and moves on. Nothing happens when no table is
      // selected.
      if (lFile.Text != "" && lTable.Text == "") {
        if (ddlTable.SelectedIndex != -1) {
          lTable.Text = ddlTable.SelectedValue;
          LoadPage();
        }
        return;
      }

      if (lFile.Text != "" && lTable.Text != "") {
        if (DravaTor.C.Sys.Demo) C.Client.Close(Response);

        DbConnection conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
        conn.Open();
        DravaTor.C.QueryBuilder schema = new DravaTor.C.QueryBuilder(DravaTor.C.QS.QID, user, conn);
        DravaTor.C.FormInfo fi = schema.FormInfo;

        object o = Data(lFile.Text, lTable.Text);
        DataTable dt = o is DataTable ? (DataTable)o : null;
        Aspose.Excel.Worksheet ws = o is Aspose.Excel.Worksheet ? (Aspose.Excel.Worksheet)o : null;

        // These flags record which system columns were mapped. The arrays are indexed by grid row
        // and stay null for rows left at "-1".
        bool iID = false;
        bool iID2 = false;
        bool iPID = false;
        bool iPID2 = false;
        bool iPForm =false;
        string[] cols = new string[dg.Items.Count];
        string[] index = new string[cols.Length];
        string[] type = new string[cols.Length];
        string[] ngtype = new string[cols.Length];
        for (int i = 0; i < dg.Items.Count; i++) {
          TextBox tb = (TextBox)dg.Items[i].FindControl("tb");
          DropDownList ddl = (DropDownList)dg.Items[i].FindControl("ddl");
          if (ddl.SelectedValue != "-1") {
            // cols[i] is assigned inside the switch expression, so each mapped row gets its DbName
            // whether or not it is a system column.
            switch (cols[i] = ((TextBox)dg.Items[i].FindControl("tb")).Attributes["DbName"]) {
              case "id": iID = true; break;
              case "id2": iID2 = true; break;
              case "pid": iPID = true; break;
              case "pid2": iPID2 = true; break;
              case "pform": iPForm = true; break;
            }
            type[i] = ((TextBox)dg.Items[i].FindControl("tb")).Attributes["NgType"];
            // Combines the control type and its validation into a storage kind, which is later
            // compared with "Integer", "Double" and "Date".
            ngtype[i] = global::DravaTor.DbType.GetType(type[i], tb.Attributes["Validation"]);
            index[i] = ddl.SelectedValue;
          }
        }

        DbCommand cmd = new DbCommand(conn);
        // Default pform and pid, used when those columns are not mapped.
        int pform = DravaTor.C.QS.PForm;
        int pid = DravaTor.C.QS.PID(conn);
        string rootPath = System.Config.RootPath;
        bool end = false;

        try {
          if (dt != null) foreach (DataRow r in dt.Rows) {
            // When id is mapped, the id is read from the source and only the system fields that
            // are mapped are set. When id is not mapped, every system field is set, using the
            // mapped value or the defaults 0, pid and pform. userid is added only when id is not
            // mapped and the owner checkbox is ticked.
            DataSaver saver = new DataSaver(fi.DbName, iID ? Parser.ToInt32(r[index[0]]) : 0, iID, cmd);
            if (!iID || iID2) saver.Add("id2", iID2 ? Parser.ToInt32(r[index[1]]) : 0);
            if (!iID || iPID) saver.Add("pid", iPID ? Parser.ToInt32(r[index[2]]) : pid);
            if (!iID || iPID2) saver.Add("pid2", iPID2 ? Parser.ToInt32(r[index[3]]) : 0);
            if (!iID || iPForm) saver.Add("pform", iPForm ? Parser.ToInt32(r[index[4]]) : pform);
            if (!iID && chbOwner.Checked) saver.Add("userid", user.ID);
            for (int i = 0; i < dg.Items.Count; i++)
              if (cols[i] != null && !DbName.System(cols[i])) {
                string v = r[index[i]].ToString();
                // An attachment value is either "path\tname" or a bare path. The file is added
                // only if it exists under rootPath's Files folder. A tabbed value that fails that
                // check adds nothing. Any other value is stored as an integer.
                if (NgType.IsAttachment(type[i])) {
                  int pos = v.IndexOf('\t');
                  if (pos != -1) {
                    string p = v.Substring(0, pos);
                    if (File.Exists(p) && Attachment.Inside(p, rootPath + @"Files\")) saver.Add(cols[i], Attachment.Add(v.Substring(pos+1), p, rootPath, cmd));
                  }
                  else if (File.Exists(v) && Attachment.Inside(v, rootPath + @"Files\")) saver.Add(cols[i], Attachment.Add(v, rootPath, cmd));
                  else saver.Add(cols[i], Parser.ToInt32(v));
                }
                else if (type[i] == "RichTextBox") saver.Add(cols[i], v.Replace("\r\n", "<br>"));
                else if (ngtype[i] == "Integer") { if (v == "") saver.Add(cols[i], DBNull.Value); else saver.Add(cols[i], Parser.ToInt32(v)); }
                else if (ngtype[i] == "Double") { if (v == "") saver.Add(cols[i], DBNull.Value); else saver.Add(cols[i], Parser.ToDouble(v)); }
                else if (ngtype[i] == "Date") { if (v == "") saver.Add(cols[i], DBNull.Value); else {
                  // DateTime.Parse is tried first, then Parser.ToDateTime2. If both fail, the
                  // exception reaches the outer catch and the import stops.
                  try { saver.Add(cols[i], DateTime.Parse(v)); }
                  catch { saver.Add(cols[i], Parser.ToDateTime2(v)); }
                }
                }
                else saver.Add(cols[i], v);
              }
            // Rows are written one at a time, so rows saved before a failure stay saved.
            Save(fi, saver);
          }

          if (ws != null) {
            // Row 0 is the header, so data starts at row 1. index holds column numbers as text and
            // is parsed for each cell.
            for (int r = 1, n = ws.Cells.MaxRow; r <= n; r++) {
              DataSaver saver = new DataSaver(fi.DbName, iID ? Parser.ToInt32(ws.Cells[r, Parser.ToInt32(index[0])].StringValue) : 0, iID, cmd);
              if (!iID || iID2) saver.Add("id2", iID2 ? Parser.ToInt32(ws.Cells[r, Parser.ToInt32(index[1])].StringValue) : 0);
              if (!iID || iPID) saver.Add("pid", iPID ? Parser.ToInt32(ws.Cells[r, Parser.ToInt32(index[2])].StringValue) : pid);
              if (!iID || iPID2) saver.Add("pid2", iPID2 ? Parser.ToInt32(ws.Cells[r, Parser.ToInt32(index[3])].StringValue) : 0);
              if (!iID || iPForm) saver.Add("pform", iPForm ? Parser.ToInt32(ws.Cells[r, Parser.ToInt32(index[4])].StringValue) : pform);
              if (!iID && chbOwner.Checked) saver.Add("userid", user.ID);
              for (int i = 0; i < dg.Items.Count; i++)
                if (cols[i] != null && !DbName.System(cols[i])) {
                  // The cell is kept so that its native date type can be checked below.
                  Aspose.Excel.Cell cell = ws.Cells[r, Parser.ToInt32(index[i])];
                  string v = Parser.ToString(cell.StringValue);
                  if (NgType.IsAttachment(type[i])) {
                    int pos = v.IndexOf('\t');
                    if (pos != -1) {
                      string p = v.Substring(0, pos);
                      if (File.Exists(p) && Attachment.Inside(p, rootPath + @"Files\")) saver.Add(cols[i], Attachment.Add(v.Substring(pos + 1), p, rootPath, cmd));
                    }
                    else if (File.Exists(v) && Attachment.Inside(v, rootPath + @"Files\")) saver.Add(cols[i], Attachment.Add(v, rootPath, cmd));
                    else saver.Add(cols[i], Parser.ToInt32(v));
                  }
                  else if (type[i] == "TextArea") saver.Add(cols[i], v.Replace("\n", "\r\n"));
                  else if (type[i] == "RichTextBox") saver.Add(cols[i], v.Replace("\r\n", "<br>"));
                  else if (ngtype[i] == "Integer") { if (v == "") saver.Add(cols[i], DBNull.Value); else saver.Add(cols[i], Parser.ToInt32(v)); }
                  else if (ngtype[i] == "Double") { if (v == "") saver.Add(cols[i], DBNull.Value); else saver.Add(cols[i], Parser.ToDouble(v)); }
                  else if (ngtype[i] == "Date") { if (v == "") saver.Add(cols[i], DBNull.Value);
                    else if (cell.Type == Aspose.Excel.CellValueType.IsDateTime) saver.Add(cols[i], cell.DateTimeValue);
                    else {
                      // Native date cells use DateTimeValue. Text that Parser.ToDateTime2 cannot
                      // parse becomes DBNull, so in this loop a bad date does not stop the import.
                      try { saver.Add(cols[i], Parser.ToDateTime2(v)); }
                      catch { saver.Add(cols[i], DBNull.Value); }
                    }
                  }
                  else saver.Add(cols[i], v);
                }
              Save(fi, saver);
            }
          }

          // The window is closed only after the command, data and connection have been released.
          C.Client.RefreshOpener(Response, null);
          end = true;
        } catch(Exception ex) {
          // On error the message is shown and the window stays open, so the mapping can be changed
          // and the import retried.
          C.Client.Error(this.Page, user.Dictionary[179], ex.Message, lblMessage);
        }
        cmd.Dispose();
        if (dt != null) { dt.Dispose(); dt = null; }
        schema.Dispose(); schema = null;
        conn.Close();
        conn.Dispose();
        if (end) C.Client.Close(Response);
      }
    }
    /// <summary>
    /// Executes the saver and takes the returned id. Unless the form denies history, it writes a
    /// row to "&lt;table&gt;_history" on the same command. That row holds the time, login name,
    /// changed id and the marker "i", plus each saved column that History.SystemColumn does not
    /// exclude.
    /// </summary>
    private void Save(DravaTor.C.FormInfo fi, DataSaver saver) {
      int id = saver.Execute();
      if (!fi.DenyHistory) {
        DataSaver h = new DataSaver(fi.DbName + "_history", 0, saver.DbCommand);
        h.Add("date", DateTime.Now);
        h.Add("userid", user.LoginName);
        h.Add("changedid", id);
        h.Add("created", "i");
        for (int i = 0; i < saver.Count; i++) if (!History.SystemColumn(saver.DbName(i))) History.Save(h, saver.DbName(i), saver.Value(i));
        h.Execute();
      }
    }
  }
}
