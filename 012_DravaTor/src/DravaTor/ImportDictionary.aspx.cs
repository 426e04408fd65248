/*
 * Lets an administrator upload a workbook of translations and writes it back into twelve tables by
 * row id. The upload handler first parses every worksheet into a DataTable, mapping each sheet to
 * a table by its position. For the first seven sheets, Value collapses the per-language columns
 * into one encoded string. Only after all sheets parse does a second pass issue one UPDATE per
 * row, and then the cached metadata is cleared. An exception inside the import shows an error on
 * the page; every other path ends with a redirect to Tools.aspx.
 */
using System;
using System.Data;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.IO;
using DravaTor.C;

namespace DravaTor
{
	public class ImportDictionary : System.Web.UI.Page
	{
		protected HtmlTable Table1;
		protected System.Web.UI.WebControls.DropDownList ddl;
		protected HtmlGenericControl lbl;
		protected System.Web.UI.WebControls.Literal lUpload;
		protected System.Web.UI.WebControls.Button btUpload;
		protected HtmlGenericControl lblSelect;
		protected HtmlTable Table4;
		protected HtmlInputFile file;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.WebControls.Label lblMessage;
		protected _Title title;
		private C.User user;
		/// <summary>
		/// The two overrides work as a pair: state written by Compress must be read back by
		/// Decompress.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium()
		{
			return DravaTor.Web.ViewState.Decompress(Page);
		}
		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			DravaTor.Web.ViewState.Compress(Page, viewState);
		}
		private void Page_Load(object sender, EventArgs e)
		{
			// The assignment sets the visibility of both title and Table1 to the administrator
			// flag. Non-administrators get hidden controls and no further setup.
			if (!(this.title.Visible = this.Table1.Visible = this.user.AdministratorRights))
			{
				return;
			}
			if (!Page.IsPostBack)
			{
				C.Controls.ddl_Init(ddl);
				C.Client.SetWaitButton(Table1, 1, file, lUpload, btUpload, lblWait, user);
				C.Controls.bt_OnClick(this.btUpload, this.btUpload.Attributes["onclick"] + C.Client.Resize(this.Table1, false));
				// Switches the form to multipart encoding so that the HtmlInputFile posts the file
				// content.
				foreach (System.Web.UI.Control c in Page.Controls)
				{
					if (c is HtmlForm)
					{
						HtmlForm f = (HtmlForm)c;
						f.Enctype = "multipart/form-data";
					}
				}
				// The dropdown lists the languages found under the root path and preselects the
				// system language. Its value names the default-language column that the sheets
				// must contain.
				foreach (string s in C.Language.Get(System.Config.RootPath))
				{
					ddl.Items.Add(s);
				}
				C.Controls.ddl_SelectValue(ddl, C.Sys.Language);
			}
			title.FillControl(this.user.Join(" ", new object[] {this.user.Dictionary[285], "(Import)"}), 0, 0);
			title.SetUserMode();
			C.Controls.Fill(lbl, user.Dictionary[1072], ddl);
			C.Controls.Fill(lblSelect, user.Dictionary[853], file);
			DomLib.Setup(Page);
		}
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
			this.user = C.User.Current;
		}
		private void InitializeComponent()
		{
			this.btUpload.Click += btUpload_Click;
			Page.Load += Page_Load;
		}
		private void btUpload_Click(object sender, System.EventArgs e)
		{
			// Non-administrators, demo mode, and a missing or empty upload all skip the import and
			// go straight to the redirect.
			if (this.user.AdministratorRights && !C.Sys.Demo && file.PostedFile != null && file.PostedFile.ContentLength != 0)
			{
				string ft = System.IO.Path.GetTempFileName();
				file.PostedFile.SaveAs(ft);
				
				string s;
				
				// Used only to fill the @ placeholders of the error messages thrown during
				// parsing.
				DravaTor.C.User en_user = new DravaTor.C.User();
				en_user.Language = "en";
				DbConnection conn = new DbConnection(C.Conn.ConnectionString);
				conn.Open();
				DbCommand cmd = new DbCommand(conn);
				try
				{
					C.Moduls.Excel2 excel = new C.Moduls.Excel2(ft, System.Config.RootPath);
					// The sheet order must match the tables array exactly: sheet j updates
					// tables[j].
					if (excel.Worksheets.Count != 12)
					{
						throw new Exception("Invalid count of worksheets.");
					}
					string[] tables = new string[] {"sappgroups", "sapps", "scategories", "sviewpages", "sviewfields", "stables", "scolumns", "squerybuilder_conditions", "squerybuilder_columns", "squerybuilder_headers", "sngscript", "sexpressionbuilder"};
					DataTable[] parsed = new DataTable[tables.Length];
					for (int j = 0; j < excel.Worksheets.Count; j ++)
					{
						DataTable table = new DataTable(tables[j]);
						// Header cells in row 0 become column names. They are read left to right,
						// up to 255 columns, stopping at the first empty cell.
						for (int i = 0; i < 255; i ++)
						{
							s = Parser.ToString(excel.Worksheets[j].Cells[0, i].StringValue);
							if (s.Length == 0)
							{
								break;
							}
							table.Columns.Add(s);
						}
						// Sheets 0 to 6 carry per-language name columns, so each must include the
						// selected default language.
						if (j >= 0 && j <= 6 && !table.Columns.Contains(ddl.SelectedValue))
						{
							throw new Exception(en_user.Format("No translations for default language @ found in the @ worksheet.", new object[] {ddl.SelectedValue, tables[j]}));
						}
						// Data rows run from row 1 through MaxRow inclusive. Cells to the right of
						// the last header column are ignored.
						for (int i = 1; i <= excel.Worksheets[j].Cells.MaxRow; i ++)
						{
							DataRow row = table.NewRow();
							for (int k = 0; k < table.Columns.Count; k ++)
							{
								row[k] = Parser.ToString(excel.Worksheets[j].Cells[i, k].StringValue);
							}
							table.Rows.Add(row);
						}
						// Derived columns are appended after the sheet's own columns. Sheet 6 also
						// gets name2, help_text and pickertooltip, built from the columns with
						// suffixes 2, 3 and 4.
						if (j >= 0 && j <= 6)
						{
							table.Columns.Add("name");
							if (j == 6)
							{
								table.Columns.Add("name2");
								table.Columns.Add("help_text");
								table.Columns.Add("pickertooltip");
							}
							foreach (DataRow row in table.Rows)
							{
								row["name"] = Value(row, ddl.SelectedValue, "", en_user);
								if (j == 6)
								{
									row["name2"] = Value(row, ddl.SelectedValue, "2", en_user);
									row["help_text"] = Value(row, ddl.SelectedValue, "3", en_user);
									row["pickertooltip"] = Value(row, ddl.SelectedValue, "4", en_user);
								}
							}
						}
						parsed[j] = table;
					}
					// Updates start only after every sheet has parsed, so a validation error in
					// any sheet stops the import before anything is written.
					for (int j = 0; j < excel.Worksheets.Count; j ++)
					{
						DataTable table = parsed[j];
						DataRow info = null;
						foreach (DataRow row in table.Rows)
						{
							// For view fields and columns, the cached info row decides which
							// column is written. Ids not found in the cache are skipped.
							if (j == 4)
							{
								info = C.ViewFieldInfo.FromCache(Parser.ToInt32(row["id"]), conn);
								if (info == null)
								{
									continue;
								}
							}
							else if (j == 6)
							{
								info = C.ColumnInfo.FromCache(Parser.ToInt32(row["id"]), conn);
								if (info == null)
								{
									continue;
								}
							}
							cmd.ClearParameters();
							int id = Parser.ToInt32(row["id"]);
							if (j == 0 || j == 1 || j == 2 || j == 3 || j == 5)
							{
								cmd.CommandText = "UPDATE " + tables[j] + " SET name = @name WHERE id = " + id;
								cmd.AddParameter("@name", row["name"]);
							}
							else if (j == 4)
							{
								// Title and Tab fields store their caption in def instead of name.
								cmd.CommandText = "UPDATE " + tables[j] + " SET " + (info["type"].ToString() != "Title" && info["type"].ToString() != "Tab" ? "name" : "def") + " = @name WHERE id = " + id;
								cmd.AddParameter("@name", row["name"]);
							}
							else if (j == 6)
							{
								// def is also written for list types and CheckBox columns when the
								// sheet's value cell is non-empty.
								bool def = row["value"].ToString().Length != 0 && (NgType.IsList(info["type"].ToString()) || info["type"].ToString() == "CheckBox");
								cmd.CommandText = "UPDATE " + tables[j] + " SET " + (info["type"].ToString() != "Title" && info["type"].ToString() != "Tab" ? "name" : "def") + " = @name" + (def ? ", def = @def" : "") + ", name2 = @name2, help_text = @help_text, pickertooltip = @pickertooltip WHERE id = " + id;
								cmd.AddParameter("@name", row["name"]);
								if (def)
								{
									cmd.AddParameter("@def", row["value"]);
								}
								cmd.AddParameter("@name2", row["name2"]);
								cmd.AddParameter("@help_text", row["help_text"]);
								cmd.AddParameter("@pickertooltip", row["pickertooltip"]);
							}
							else if (j == 7)
							{
								cmd.CommandText = "UPDATE " + tables[j] + " SET value = @value WHERE id = " + id;
								cmd.AddParameter("@value", row["value"]);
							}
							else if (j == 8)
							{
								// Sheets 8, 9 and 11 take their text from the value column and
								// store it as name, header and value2 respectively.
								cmd.CommandText = "UPDATE " + tables[j] + " SET name = @name WHERE id = " + id;
								cmd.AddParameter("@name", row["value"]);
							}
							else if (j == 9)
							{
								cmd.CommandText = "UPDATE " + tables[j] + " SET header = @header WHERE id = " + id;
								cmd.AddParameter("@header", row["value"]);
							}
							else if (j == 10)
							{
								cmd.CommandText = "UPDATE " + tables[j] + " SET value1 = @value1, value2 = @value2, value3 = @value3, value4 = @value4, value5 = @value5, exception = @exception, comment = @comment WHERE id = " + id;
								cmd.AddParameter("@value1", row["value1"]);
								cmd.AddParameter("@value2", row["value2"]);
								cmd.AddParameter("@value3", row["value3"]);
								cmd.AddParameter("@value4", row["value4"]);
								cmd.AddParameter("@value5", row["value5"]);
								cmd.AddParameter("@exception", row["exception"]);
								cmd.AddParameter("@comment", row["comment"]);
							}
							else if (j == 11)
							{
								cmd.CommandText = "UPDATE " + tables[j] + " SET value2 = @value2 WHERE id = " + id;
								cmd.AddParameter("@value2", row["value"]);
							}
							cmd.ExecuteNonQuery();
						}
						table.Dispose();
						table = null;
					}
					// Caches are cleared only after all updates succeed, so later reads pick up
					// the new text.
					C.AppGroupInfo.ClearCache(false, conn);
					C.AppInfo.ClearCache(false, conn);
					C.CategoryInfo.ClearCache(false, conn);
					C.ViewPageInfo.ClearCache(false, conn);
					C.ViewFieldInfo.ClearCache(false, conn);
					C.FormInfo.ClearCache(false, conn);
					C.ColumnInfo.ClearCache(false, conn);
					C.QueryBuilder.ClearCache(false, conn);
					C.Script.ClearCache(false, conn);
				}
				catch (Exception exc)
				{
					cmd.Dispose();
					conn.Close();
					conn.Dispose();
					C.Client.Error(Page, this.user.Dictionary[479] + "!", exc.Message, this.lblMessage);
					return;
				}
				cmd.Dispose();
				conn.Close();
				conn.Dispose();
			}
			Response.Redirect("Tools.aspx");
		}
		/// <summary>
		/// Combines one kind of text for a row. The default-language cell comes first, then
		/// "#lang:text" for each other language whose text is non-empty and differs from it.
		/// Postfix "" selects base columns (those not ending in 2, 3 or 4); "2", "3" or "4" selects
		/// columns with that suffix, which is stripped from the tag. Example with default en,
		/// en=Save, de=Speichern, fr=Save: the result is "Save#de:Speichern".
		/// </summary>
		private static string Value(DataRow row, string defaultlanguage, string postfix, DravaTor.C.User en_user)
		{
			// Help text (postfix 3) keeps its whitespace and is exempt from the 250-character
			// limit.
			bool trim = postfix != "3";
			string value = row[defaultlanguage + postfix].ToString();
			if (trim)
			{
				value = value.Trim();
			}
			// Only the base name is mandatory. An empty name2, help text or tooltip returns an
			// empty string without collecting other languages.
			if (value.Length == 0 && postfix.Length == 0)
			{
				throw new Exception(en_user.Format("No translation for default language @ found in the @ worksheet at record @.", new object[] {defaultlanguage, row.Table.TableName, "ID " + row["id"]}));
			}
			StringBuilder sb = new StringBuilder();
			sb.Append(value);
			if (value.Length != 0)
			{
				foreach (DataColumn column in row.Table.Columns)
				{
					// Id, type, value, the derived columns and the default-language column itself
					// are never appended as translations.
					if (column.ColumnName != "id" && column.ColumnName != "type" && column.ColumnName != "value" && column.ColumnName != "name" && column.ColumnName != "name2" && column.ColumnName != "help_text" && column.ColumnName != "pickertooltip" && column.ColumnName != defaultlanguage + postfix)
					{
						if (postfix.Length != 0 || !column.ColumnName.EndsWith("2") && !column.ColumnName.EndsWith("3") && !column.ColumnName.EndsWith("4"))
						{
							if (postfix.Length == 0 || column.ColumnName.EndsWith(postfix))
							{
								string s = row[column].ToString();
								if (trim)
								{
									s = s.Trim();
								}
								if (s.Length != 0 && s != value)
								{
									sb.Append("#" + (postfix.Length == 0 ? column.ColumnName : column.ColumnName.Substring(0, column.ColumnName.Length - postfix.Length)) + ":" + s);
								}
							}
						}
					}
				}
			}
			// The limit applies to the whole combined string, tags included, not just the default
			// text.
			if (postfix != "3" && sb.Length > 250)
			{
				throw new Exception(en_user.Format("Translation in the @ worksheet at record @ cannot contain more than 250 characters.", new object[] {row.Table.TableName, "ID " + row["id"]}));
			}
			return sb.ToString();
		}
	}
}
