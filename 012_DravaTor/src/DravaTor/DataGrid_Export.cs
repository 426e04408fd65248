/*
 * Offers the current query's results as an Excel, Word, e-mail, XML or C#-initializer file, or a
 * zip of the rows' attachments. The C# option is shown only to administrators, and it and the
 * attachments option are omitted in history mode. btOK_Click loads the column list and data rows
 * once, sharing one QueryBuilder and one connection, then branches on the selected radio value.
 * Each branch disposes the builder and both tables before or while streaming its file through
 * Flush. The final builder check only acts when the selected value matched no branch.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor;
using DravaTor.C;
using DravaTor.C.Moduls;
using DravaTor.Web;

namespace DravaTor
{
	/// <summary>
	/// The two trailing rows of Table2 hold the all-columns option, and they are hidden when
	/// customization is denied.
	/// </summary>
	public class DataGrid_Export : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Label lblMessage;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.Button btOK;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions;
		protected System.Web.UI.WebControls.CheckBox chbAllColumns;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lbl;
		protected System.Web.UI.WebControls.RadioButtonList rbl;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected HfValue HfValue1;

		protected override object LoadPageStateFromPersistenceMedium()
		{
			return DravaTor.Web.ViewState.Decompress(Page);
		}

		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			DravaTor.Web.ViewState.Compress(Page, viewState);
		}

        /// <summary>
        /// Set in OnInit before Load or the click handler run, and shared by every export branch.
        /// </summary>
        C.User user;

        private void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                if (!QS.DenyCustomization)
                {
                    chbAllColumns.Text = user.Dictionary[51];
                }
                else
                {
                    // Both rows are hidden with a single chained assignment.
                    Table2.Rows[1].Visible = Table2.Rows[2].Visible = false;
                }
                // History mode is detected by the key's presence alone, whatever its value. It
                // forces all columns on and locks the checkbox.
                bool history = (Request.QueryString["history"] != null);
                if (history)
                {
                    chbAllColumns.Checked = true;
                    chbAllColumns.Enabled = false;
                }
                Client.SetWaitButton(ToolbarTable, 0, btOK, lblWait, user);
                rbl.Items.Add(new System.Web.UI.WebControls.ListItem(user.Join(" ", user.Dictionary[226], "(MS Excel)"), "xls"));
                rbl.Items.Add(new System.Web.UI.WebControls.ListItem(user.Join(" ", user.Dictionary[226], "(MS Word)"), "doc"));
                rbl.Items.Add(new System.Web.UI.WebControls.ListItem(user.Join(" ", user.Dictionary[226], "(Outlook Express)"), "eml"));
                rbl.Items.Add(new System.Web.UI.WebControls.ListItem(user.Join(" ", user.Dictionary[226], "(XML)"), "xml"));
                if (!history)
                {
                    if (user.AdministratorRights)
                    {
                        rbl.Items.Add(new System.Web.UI.WebControls.ListItem(user.Join(" ", user.Dictionary[226], "(C#)"), "c"));
                    }
                    rbl.Items.Add(new System.Web.UI.WebControls.ListItem(Html.InNobr(user.Join(" ", user.Dictionary[82], user.Dictionary[349])), "attachments"));
                }
                // Excel is always added first, so it is the default choice.
                rbl.Items[0].Selected = true;
            }
            lTitle.Text = C.ViewFields.Title.Html(user.Dictionary[335], user);
            C.Controls.Fill(lbl, user.Dictionary[332], rbl);
            C.Controls.Fill(lblOptions, user.Dictionary[705], null);

            System.Text.StringBuilder scr = new System.Text.StringBuilder();
            Client.JavaScript1(scr);
            // lo() sets docready before resizing; this is the only script the page emits besides
            // the shared blocks.
            scr.Append("function lo() { docready = true; ");
            scr.Append(Client.Resize(Table1, false));
            scr.Append(" }");
            Client.JavaScript2(scr);
            lJavaScript.Text = scr.ToString();

            DomLib.Setup(Page);
        }

        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);

            user = C.User.Current;

            C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { user.Dictionary[385] }, new HtmlTable[] { Table2 }, null);
        }
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.btOK.Click += new System.EventHandler(this.btOK_Click);
            this.Load += new System.EventHandler(this.Page_Load);

		}

		private void btOK_Click(object sender, System.EventArgs e)
		{
			string root = System.Config.RootPath;
			string param = HfValue1.Value;
			// Exits before any connection is opened when Kept rejects the hidden value.
			if (!C.HfValue.Kept(param)) return;

            DbConnection Conn = new DbConnection(C.Conn.ConnectionString);
            Conn.Open();
            C.QueryBuilder builder = new C.QueryBuilder(QS.QID, user, Conn);
			// The history flag and whether Excel is the target both change which columns
			// GetColumns returns.
			DataTable columns = Export.GetColumns(builder, chbAllColumns.Checked, Request.QueryString["history"] != null, rbl.SelectedValue == "xls", user, Conn);
			// The fourth argument is true here, while the Excel page passes false.
			DataTable rows = Export.GetData(builder, param, columns, true, user, Conn);

			if (rbl.SelectedValue == "xls")
			{
				bool sucess = false;
				OfficeExcel Excel = new OfficeExcel(user, Conn);
				try
				{
					Excel.Open();
					// The third argument is false here, while the Excel import page passes true.
					Excel.DataGrid_To_Excel(columns, rows.DefaultView, false);
					Excel.Save(false);
					sucess = true;
				}
				catch (Exception x)
				{
					Client.Error(Page, x.Message, lblMessage);
				}
				Excel.Dispose();
				builder.Dispose();
				builder = null;
				columns.Dispose();
				columns = null;
				rows.Dispose();
				rows = null;
				if (sucess)
				{
					Excel.Flush(Page, DbName.FileName(Request.QueryString["title"], false) + ".xls", Conn);
				}
			}
			else if (rbl.SelectedValue == "doc")
			{
				Word Word = new Word(user, Conn);
				try
				{
					Word.Open(null);
					Word.DataGrid_To_Word(builder, columns, rows);
					Word.Save(false);
					Word.done = true;
				}
				catch (Exception x)
				{
					Client.Error(Page, x.Message, lblMessage);
				}
				builder.Dispose();
				builder = null;
				columns.Dispose();
				columns = null;
				rows.Dispose();
				rows = null;
				// Word.done is set only after save succeeds, so a failed export is not streamed.
				if (Word.done)
				{
					Word.Flush(Page, DbName.FileName(Request.QueryString["title"], false) + ".doc", Conn);
				}
			}
            else if (rbl.SelectedValue == "eml")
            {
                Independentsoft.Email.Mime.Message message = new Independentsoft.Email.Mime.Message();
                message.HtmlBody = "eml";

                // The table collects label/value rows for every record. An argumentless AddRow is
                // inserted between records once the table has content.
                DetailTable table = new DetailTable(user);
                ArrayList paths = new ArrayList();
                foreach (DataRow dr in rows.Rows)
                {
                    // firstRow drops leading and repeated spacers. For columns [Space, Name,
                    // Space, Space], the first Space gets value "" and is skipped. Name is added
                    // and clears firstRow. The next Space gets "&nbsp;" and is added, then sets
                    // firstRow again, so the last Space is skipped.
                    bool firstRow = true;
                    if (!table.Empty)
                    {
                        table.AddRow();
                    }

                    foreach (DataRow dc in columns.Rows)
                    {
                        string dbName = dc["dbname"].ToString();
                        string type = dc["type"].ToString();
                        string name;
                        string value;

                        if (type == "Space")
                        {
                            name = "&nbsp;";
                            value = firstRow ? "" : "&nbsp;";
                        }
                        else
                        {
                            name = dc["name"].ToString();
                            value = Parser2.FormatValue(dr[dbName].ToString(), Parser2.GetInfo(builder.FormInfo, builder, dr, dc), dc, false, null, user, Conn);
                            if (NgType.IsAttachment(type))
                            {
                                // An id of 0 means no attachment and yields an empty value. A
                                // stored file that is missing is shown as NOT FOUND!.
                                int aid = Parser.ToInt32(dr[dbName]);
                                if (aid != 0)
                                {
                                    string file = Attachment.FileName(aid, Conn);
                                    string path = Attachment.FilePath(aid, root, file);
                                    if (File.Exists(path))
                                    {
                                        // The attachment is copied to a unique temp path before it
                                        // is attached. The copies are listed in paths so they can
                                        // be deleted once the message is saved.
                                        string tempPath = Files.UniquePath(Path.GetTempPath() + file);
                                        // Dictionary entry 345 labels File columns and 438 labels
                                        // other attachment types, followed by the file name in
                                        // brackets.
                                        value = user.Join(" ", user.Dictionary[type == "File" ? 345 : 438], "(" + file + ")");
                                        paths.Add(tempPath);
                                        File.Copy(path, paths[paths.Count - 1].ToString(), true);
                                        message.Attachments.Add(paths[paths.Count - 1].ToString());
                                    }
                                    else
                                    {
                                        value = "NOT FOUND!";
                                    }
                                }
                                else
                                {
                                    value = "";
                                }
                            }
                        }
                        // Empty values and the empty span marker are skipped, but CheckBox columns
                        // are always listed.
                        if ((value != "" && value != "<span id=0></span>") || type == "CheckBox")
                        {
                            table.AddRow(name, value, true);
                            firstRow = type == "Space";
                        }
                    }
                }
                message.Subject = DbName.FileName(Request.QueryString["title"], false);
                // Replaces the body assigned at creation with the built table.
                message.HtmlBody = table.Html();
                string filePath = Path.GetTempFileName();
                message.Save(filePath);
                foreach (string path in paths)
                {
                    File.Delete(path);
                }
                builder.Dispose();
                builder = null;
                columns.Dispose();
                columns = null;
                rows.Dispose();
                rows = null;
                Attachment.Flush(Page, filePath, DbName.FileName(Request.QueryString["title"], false) + ".eml", Conn);
            }
            else if (rbl.SelectedValue == "xml")
            {
				foreach (DataRow dc in columns.Rows)
				{
					string name = dc["dbname"].ToString();
					// Columns without a database name have no data column in rows and are skipped.
					if (name.Length == 0)
					{
						continue;
					}
					string attachmentColumn = null;
					if (NgType.IsAttachment(dc["type"].ToString()))
					{
						// Each attachment column gets a companion column holding the full path, a
						// tab and the file name. Rows with id 0 leave it empty.
						rows.Columns.Add(attachmentColumn = name + "_Path");
						foreach (DataRow dr in rows.Rows)
						{
							int aid = Parser.ToInt32(dr[name]);
							if (aid != 0)
							{
								string file = Attachment.FileName(aid, Conn);
								dr[attachmentColumn] = Attachment.FilePath(aid, root, file) + "\t" + file;
							}
						}
					}
					string xmlName = dc["name"].ToString();
					int colonCharacterCount = 0;
					// Picks a unique column name from the display name. If "Name" is already
					// taken, it tries "Name0", then "Name1", and so on.
					while (rows.Columns.Contains(xmlName))
					{
						xmlName = dc["name"].ToString() + colonCharacterCount;
						colonCharacterCount++;
					}
					rows.Columns[name].ColumnName = xmlName;
					if (attachmentColumn != null)
					{
						rows.Columns[attachmentColumn].ColumnName = user.Join(" ", xmlName, "(Path + FileName)");
					}
				}
				DataSet set = new DataSet();
				// WriteSchema stores the column types with the data. The empty file from
				// GetTempFileName is deleted because the output goes to its .xml sibling.
				set.Tables.Add(rows);
				string temp = Path.GetTempFileName();
				string path3 = Path.ChangeExtension(temp, "xml");
				set.WriteXml(path3, XmlWriteMode.WriteSchema);
				File.Delete(temp);
				set.Dispose();
				set = null;
                builder.Dispose();
                builder = null;
                columns.Dispose();
                columns = null;
				rows.Dispose();
				rows = null;
				Attachment.Flush(Page, path3, DbName.FileName(Request.QueryString["title"], false) + ".xml", Conn);
			}
			else if (rbl.SelectedValue == "c")
			{
				StringBuilder text = new StringBuilder();
				text.Append("ArrayList array = new ArrayList();\r\n");
				// Emits one array.Add line per row, with values in column order and columns
				// without a database name left out.
				foreach (DataRow dr in rows.Rows)
				{
					text.Append("array.Add(new object[] {");
					int i = 0;
					foreach (DataRow dc in columns.Rows)
					{
						string dbName = dc["dbname"].ToString();
						if (dbName.Length == 0)
						{
							continue;
						}
						string value = dr[dbName].ToString();
						if (i != 0)
						{
							text.Append(", ");
						}
						i++;
						// Only String, Integer, Double and Date types write a value; any other key
						// writes nothing for that column.
						string key = DbType.GetType(dc["type"].ToString(), dc["validation"].ToString());
						if (key != null)
						{
							switch (key)
							{
								case "String":
									text.Append("\"");
									// Quotes and CRLF are escaped for a C# string literal, so He
									// said "hi" becomes He said \"hi\".
									text.Append(value.Replace("\"", "\\\"").Replace("\r\n", "\\r\\n"));
									text.Append("\"");
									break;
								case "Integer":
									if (value.Length == 0)
									{
										text.Append("DBNull.Value");
									}
									else
									{
										text.Append(value);
									}
									break;
								case "Double":
									if (value.Length == 0)
									{
										text.Append("DBNull.Value");
									}
									else
									{
										// The comma is replaced with a dot so a value such as 3,5
										// becomes the literal 3.5. Empty Integer, Double and Date
										// values become DBNull.Value.
										text.Append(value.Replace(",", "."));
									}
									break;
								case "Date":
									if (value.Length != 0)
									{
										DateTime time = (DateTime)dr[dbName];
										text.Append("new DateTime(");
										text.Append(time.Year);
										text.Append(", ");
										text.Append(time.Month);
										text.Append(", ");
										text.Append(time.Day);
										text.Append(", ");
										text.Append(time.Hour);
										text.Append(", ");
										text.Append(time.Minute);
										text.Append(", ");
										text.Append(time.Second);
										text.Append(", ");
										text.Append(time.Millisecond);
										text.Append(")");
									}
									else
									{
										text.Append("DBNull.Value");
									}
									break;
							}
						}
					}
					text.Append("});\r\n");
				}
				string path4 = Path.GetTempFileName();
				Files.Write(path4, text.ToString());
                builder.Dispose();
                builder = null;
                columns.Dispose();
                columns = null;
				rows.Dispose();
				rows = null;
				Attachment.Flush(Page, path4, DbName.FileName(Request.QueryString["title"], false) + ".txt", Conn);
			}
			else if (rbl.SelectedValue == "attachments")
			{
				ArrayList tempFiles = new ArrayList();
				foreach (DataRow dc in columns.Rows)
				{
					if (!NgType.IsAttachment(dc["type"].ToString()))
					{
						continue;
					}
					foreach (DataRow dr in rows.Rows)
					{
						int aid = Parser.ToInt32(dr[dc["dbname"].ToString()]);
						if (aid != 0)
						{
							string file = Attachment.FileName(aid, Conn);
							string path = Attachment.FilePath(aid, root, file);
							if (System.IO.File.Exists(path))
							{
								// The temp name combines the translated app name, column name,
								// original base name and row id, for example App - Photo - scan
								// (ID 7).png, and is passed through DbName.FileName. A repeated
								// name overwrites the earlier copy.
								string tempPath = Path.GetTempPath() + DbName.FileName(user.Translate(builder.FormInfo.AppInfo.Name) + " - " + dc["name"] + " - " + Path.GetFileNameWithoutExtension(file) + " (ID " + dr["id"] + ")" + Path.GetExtension(file));
								System.IO.File.Copy(path, tempPath, true);
								tempFiles.Add(tempPath);
							}
						}
					}
				}
                builder.Dispose();
                builder = null;
                columns.Dispose();
                columns = null;
				rows.Dispose();
				rows = null;
				// When no attachment files exist, dictionary message 656 is shown and nothing is
				// downloaded.
				if (tempFiles.Count == 0)
				{
					Client.Error(Page, user.Dictionary[656], lblMessage);
				}
				else
				{
					// The temp copies are deleted once the zip is built, and only the archive is
					// streamed.
					string zipPath = Zip.ZipFiles(tempFiles, false, true);
					foreach (string tempFile in tempFiles)
					{
						System.IO.File.Delete(tempFile);
					}
					Attachment.Flush(Page, zipPath, DbName.FileName(Request.QueryString["title"], false) + ".zip", Conn);
				}
			}
			// Every matched branch has already disposed and cleared builder. It is non-null here
			// only when the selected value matched no branch.
			if (builder != null)
			{
				builder.Dispose();
				builder = null;
			}
            Conn.Close();
            Conn.Dispose();
        }
	}
}
