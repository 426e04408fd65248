/*
 * Lets an administrator export translatable texts from the application's configuration tables into
 * an Excel workbook, with one column per chosen language. Page_Load hides the page from
 * non-administrators and, on first load, fills the language list (all selected) and the
 * reference-language drop-down. The click handler loads twelve tables in a fixed order and drops
 * rows that Empty finds have nothing to translate. It writes each table to its own worksheet,
 * where the table's position selects its header columns, how Set fills the language columns, and
 * the column widths. The workbook is saved to a temp file, and a registered client script opens
 * it.
 */
using System;
using System.Collections;
using System.Data;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor.C;

namespace DravaTor
{
	public class ExportDictionary : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.DropDownList ddl;
		protected System.Web.UI.WebControls.ImageButton bt;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lbl;
		protected System.Web.UI.WebControls.ListBox lb;
		protected _Title title;


		private DravaTor.C.User user;

		protected override object LoadPageStateFromPersistenceMedium()
		{
			return DravaTor.Web.ViewState.Decompress(Page);
		}

		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			DravaTor.Web.ViewState.Compress(Page, viewState);
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// The assignment sets both controls' visibility from the rights flag, so
			// non-administrators get neither the title nor the form, and the rest of the load is
			// skipped.
			if(!(title.Visible = Table1.Visible = user.AdministratorRights)) {return;}



			if(!Page.IsPostBack) {
				C.Controls.ddl_Init(ddl);
				bt.ToolTip = user.Dictionary[697];
				bt.Attributes["onclick"] = "jsWait();";
				
				foreach(string s in C.Language.Get(Config.RootPath)) {
					lb.Items.Add(s);
					// Every language starts selected, so an export made without touching the list
					// covers all languages.
					lb.Items[lb.Items.Count-1].Selected = true;
					ddl.Items.Add(s);
				}

				// Sizing the list to its item count shows every language without scrolling.
				lb.Rows = lb.Items.Count;

				C.Controls.ddl_SelectValue(ddl, C.Sys.Language);
			}



			title.FillControl(user.Join(" ", user.Dictionary[285], "(Export)"), 0, 0);
			title.SetUserMode();
			
			C.Controls.Fill(lbl, user.Dictionary[1072], ddl);



			DomLib.Setup(Page);
		}

		protected override void OnInit(System.EventArgs e)
		{
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			InitializeComponent();
			base.OnInit(e);

			user = C.User.Current;
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			bt.Click += new System.Web.UI.ImageClickEventHandler(bt_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}


		private static bool Empty(string value)
		{
			if(value.Length > 0 &&
				 value != "x" &&
				 value != "..." &&
				 value != "0" &&
				 Parser.ToDouble(value) == 0)
			{
				if((value.StartsWith("#") || value.StartsWith("(mlb)#")) && value.EndsWith("#"))
				{
					return value.IndexOf(' ') == -1;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return true;
			}
		}

		private void bt_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			// The click event is raised even when Page_Load returned early, so the rights check is
			// repeated before any data is read.
			if(!user.AdministratorRights) {return;}



			DbConnection conn = new DbConnection(C.Conn.ConnectionString);
			conn.Open();
			
			DataSet ds = new DataSet();

			// The order of these twelve tables is fixed: filtering, sheet names, header columns,
			// row filling and widths all refer to a table by its index, so adding or reordering a
			// query means updating every one of those index checks.
			ds.Tables.Add(Data.Get("SELECT id, name FROM sappgroups WHERE id > 2 ORDER BY id", conn));
			ds.Tables.Add(Data.Get("SELECT id, name FROM sapps WHERE id > 1 AND type = 0 ORDER BY id", conn));
			ds.Tables.Add(Data.Get("SELECT id, name FROM scategories ORDER BY id", conn));
			ds.Tables.Add(Data.Get("SELECT id, name FROM sviewpages WHERE id > 7 ORDER BY id", conn));
			ds.Tables.Add(Data.Get("SELECT id, name, def, type FROM sviewfields WHERE id > 19 AND (type = 'Title' OR type = 'Tab' OR (name IS NOT NULL AND NOT name = '' AND NOT name = 'RichText')) AND NOT type = 'HTML' AND NOT type = 'JavaScript' ORDER BY id", conn));
			ds.Tables.Add(Data.Get("SELECT id, name FROM stables WHERE id > 9 ORDER BY id", conn));
			ds.Tables.Add(Data.Get("SELECT id, name, name2, help_text, pickertooltip, def, type FROM scolumns WHERE id > 88 AND (type = 'Title' OR type = 'Tab' OR (name IS NOT NULL AND NOT name = '' AND NOT name = 'RichText')) AND NOT type = 'HTML' AND NOT type = 'JavaScript' ORDER BY id", conn));
			ds.Tables.Add(Data.Get("SELECT id, value, operator AS ope FROM squerybuilder_conditions WHERE value IS NOT NULL AND NOT value = '' AND NOT value = '0' ORDER BY id", conn));
			ds.Tables.Add(Data.Get("SELECT id, name AS value FROM squerybuilder_columns ORDER BY id", conn));
			ds.Tables.Add(Data.Get("SELECT id, header AS value FROM squerybuilder_headers ORDER BY id", conn));
			ds.Tables.Add(Data.Get("SELECT id, value1, value2, value3, value4, value5, exception, comment FROM sngscript ORDER BY id", conn));
			ds.Tables.Add(Data.Get("SELECT sexpressionbuilder.id, sexpressionbuilder.value2 AS value, sexpressionbuilder.operator AS ope, sngscript.form, sngscript.action FROM sexpressionbuilder INNER JOIN sngscript ON sngscript.id = sexpressionbuilder.line WHERE sexpressionbuilder.value2 IS NOT NULL AND NOT sexpressionbuilder.value2 = '' AND NOT sexpressionbuilder.value2 = '0' ORDER BY sexpressionbuilder.id", conn));

			// Removes query-builder conditions whose value Empty rejects; after RemoveAt the next
			// row shifts into index i, so i is stepped back to test that row too.
			for(int i = 0; i < ds.Tables[7].Rows.Count; i ++)
			{
				if(Empty(ds.Tables[7].Rows[i]["value"].ToString()))
				{
					ds.Tables[7].Rows.RemoveAt(i);
					i --;
				}
			}

			// A script line is dropped only when all seven text columns are empty; one
			// translatable column keeps the whole row.
			for(int i = 0; i < ds.Tables[10].Rows.Count; i ++)
			{
				if(Empty(ds.Tables[10].Rows[i]["value1"].ToString()) &&
					Empty(ds.Tables[10].Rows[i]["value2"].ToString()) &&
					Empty(ds.Tables[10].Rows[i]["value3"].ToString()) &&
					Empty(ds.Tables[10].Rows[i]["value4"].ToString()) &&
					Empty(ds.Tables[10].Rows[i]["value5"].ToString()) &&
					Empty(ds.Tables[10].Rows[i]["exception"].ToString()) &&
					Empty(ds.Tables[10].Rows[i]["comment"].ToString()))
				{
					ds.Tables[10].Rows.RemoveAt(i);
					i --;
				}
			}
			
			// Same filter for expression-builder values, which carry their script line's form and
			// action from the join.
			for(int i = 0; i < ds.Tables[11].Rows.Count; i ++)
			{
				if(Empty(ds.Tables[11].Rows[i]["value"].ToString()))
				{
					ds.Tables[11].Rows.RemoveAt(i);
					i --;
				}
			}



			string root = Config.RootPath;
			string lic = root + "Config\\Aspose.Excel.lic";

			// The license is applied only when the file is present; without it the export still
			// runs.
			if(System.IO.File.Exists(lic))
			{
				Aspose.Excel.License license = new Aspose.Excel.License();
				license.SetLicense(lic);
			}
			


			ArrayList languages = new ArrayList();

			foreach(ListItem li in lb.Items)
			{
				if(li.Selected)
				{
					languages.Add(li.Value);
				}
			}

			// The reference language from the drop-down is always exported, because Set writes its
			// column unconditionally and compares every other language against it; with none
			// selected it becomes the only language.
			if(languages.Count == 0 ||
				!languages.Contains(ddl.SelectedValue))
			{
				languages.Add(ddl.SelectedValue);
			}



			Aspose.Excel.Excel excel = new Aspose.Excel.Excel();

			// One sheet fewer than the tables is added, because sheet 0 is addressed below without
			// being added here; sheets 0 to 11 must each line up with a table.
			for(int i = 0; i < ds.Tables.Count-1; i ++) {excel.Worksheets.Add();}

			excel.Worksheets[0].Name = user.Dictionary[68];
			excel.Worksheets[1].Name = user.Dictionary[69];
			excel.Worksheets[2].Name = user.Dictionary[126];
			excel.Worksheets[3].Name = user.Dictionary[1041];
			excel.Worksheets[4].Name = user.Join(" ", user.Dictionary[178], "A");
			excel.Worksheets[5].Name = user.Dictionary[305];
			excel.Worksheets[6].Name = user.Join(" ", user.Dictionary[178], "B");
			excel.Worksheets[7].Name = user.Join(" ", user.Dictionary[167], "(QueryBuilder)");
			excel.Worksheets[8].Name = user.Join(" ", user.Join(" + ", user.Dictionary[155], user.Dictionary[355]), "(QueryBuilder)");
			excel.Worksheets[9].Name = user.Join(" ", user.Dictionary[407], "(QueryBuilder)");
			excel.Worksheets[10].Name = user.Dictionary[834];
			excel.Worksheets[11].Name = user.Join(" ", user.Dictionary[167], "(" + user.Dictionary[834] + ")");



			for(int i = 0; i < ds.Tables.Count; i ++)
			{
				DataTable dt = ds.Tables[i];
				Aspose.Excel.Worksheet ws = excel.Worksheets[i];
				// headerTags lists, in output order, the DataTable columns copied to the sheet; it
				// drives both the bold header row and the cells of every data row.
				ArrayList headerTags = new ArrayList();

				
				
				headerTags.Add("id");

				// Tables 0 to 5 get one column per language after id, with the field type inserted
				// first for the view-fields table (4).
				if(i >= 0 && i <= 5)
				{	
					if(i == 4)
					{
						headerTags.Add("type");
					}

					foreach(string s in languages)
					{
						dt.Columns.Add(s);
						headerTags.Add(s);
					}
				}
				else if(i == 6)
				{						
					// Table 6 gets a value column and four language groups with suffixes "", "2",
					// "3" and "4", matching name, name2, help_text and pickertooltip in the row
					// loop; with two languages that is eight language columns.
					dt.Columns.Add("value");

					headerTags.Add("type");
					headerTags.Add("value");

					foreach(string s in languages) {dt.Columns.Add(s); headerTags.Add(s);}
					foreach(string s in languages) {dt.Columns.Add(s + "2"); headerTags.Add(s + "2");}
					foreach(string s in languages) {dt.Columns.Add(s + "3"); headerTags.Add(s + "3");}
					foreach(string s in languages) {dt.Columns.Add(s + "4"); headerTags.Add(s + "4");}
				}
				else if(i == 7)
				{
					// The numeric operator in ope is turned into display text in this new column
					// during the row loop.
					dt.Columns.Add("operator");
					
					headerTags.Add("operator");
					headerTags.Add("value");
				}
				else if(i == 8 || i == 9)
				{
					headerTags.Add("value");
				}
				else if(i == 10)
				{	
					headerTags.Add("value1");
					headerTags.Add("value2");
					headerTags.Add("value3");
					headerTags.Add("value4");
					headerTags.Add("value5");
					headerTags.Add("exception");
					headerTags.Add("comment");
				}
				else if(i == 11)
				{
					dt.Columns.Add("script");
					dt.Columns.Add("operator");

					headerTags.Add("script");
					headerTags.Add("operator");
					headerTags.Add("value");
				}

				foreach(DataRow dr in dt.Rows)
				{
					if(i == 0 || i == 1 || i == 2 || i == 3 || i == 5)
					{
						Set(dr, "name", "", languages);
					}
					else if(i == 4)
					{
						// Title and Tab fields carry their text in def, so that column is
						// translated instead of name.
						Set(dr, dr["type"].ToString() == "Title" || dr["type"].ToString() == "Tab" ? "def" : "name", "", languages);
					}
					else if(i == 6)
					{
						// List and CheckBox columns show their def value in the value column;
						// other types leave it empty.
						if(NgType.IsList(dr["type"].ToString()) || dr["type"].ToString() == "CheckBox") {dr["value"] = dr["def"];}
						Set(dr, dr["type"].ToString() == "Title" || dr["type"].ToString() == "Tab" ? "def" : "name", "", languages);
						Set(dr, "name2", "2", languages);
						Set(dr, "help_text", "3", languages);
						Set(dr, "pickertooltip", "4", languages);
					}
					else if(i == 7)
					{
						dr["operator"] = C.Script2.li_EqualTo(Parser.ToInt32(dr["ope"]), user).Text;
					}
					else if(i == 11)
					{
						// The script column shows the action name for the line's form and action,
						// looked up through the open connection, which must therefore stay open
						// until the sheets are built.
						dr["script"] = C.Script2.ActionName(Parser.ToInt32(dr["form"]), Parser.ToInt32(dr["action"]), true, user, conn);
						dr["operator"] = C.Script2.li_EqualTo(Parser.ToInt32(dr["ope"]), user).Text;
					}
				}

				for(int j = 0; j < headerTags.Count; j ++)
				{
					ws.Cells[0, j].PutValue(headerTags[j].ToString());
					ws.Cells[0, j].Style.Font.IsBold = true;
				}
				
				for(int j = 0; j < dt.Rows.Count; j ++)
				{
					for(int k = 0; k < headerTags.Count; k ++)
					{
						// Data rows start at sheet row 1 under the header, and cell k takes the
						// column named by headerTags[k].
						ws.Cells[j+1, k].PutValue(dt.Rows[j][headerTags[k].ToString()]);
					}
				}

				ws.Cells.SetColumnWidth(0, 5);

				if(i == 0 || i == 1 || i == 2 || i == 3 || i == 5)
				{
					for(int j = 0; j < languages.Count; j ++)
					{
						// Each language column is 30 wide and starts right after id.
						ws.Cells.SetColumnWidth((byte)(j + 1), 30);
					}
				}
				else if(i == 4)
				{
					ws.Cells.SetColumnWidth(1, 15);

					for(int j = 0; j < languages.Count; j ++)
					{
						ws.Cells.SetColumnWidth((byte)(j + 2), 30);
					}
				}
				else if(i == 6)
				{
					ws.Cells.SetColumnWidth(1, 15);
					ws.Cells.SetColumnWidth(2, 30);

					// Four language groups follow type and value, so languages.Count * 4 columns
					// start at index 3.
					for(int j = 0; j < languages.Count * 4; j ++)
					{
						ws.Cells.SetColumnWidth((byte)(j + 3), 30);
					}
				}
				else if(i == 7)
				{
					ws.Cells.SetColumnWidth(1, 30);
					ws.Cells.SetColumnWidth(2, 30);
				}
				else if(i == 8 || i == 9)
				{
					ws.Cells.SetColumnWidth(1, 30);
				}
				else if(i == 10)
				{
					ws.Cells.SetColumnWidth(1, 30);
					ws.Cells.SetColumnWidth(2, 30);
					ws.Cells.SetColumnWidth(3, 30);
					ws.Cells.SetColumnWidth(4, 30);
					ws.Cells.SetColumnWidth(5, 30);
					ws.Cells.SetColumnWidth(6, 30);
					ws.Cells.SetColumnWidth(7, 30);
				}
				else if(i == 11)
				{
					ws.Cells.SetColumnWidth(1, 60);
					ws.Cells.SetColumnWidth(2, 30);
					ws.Cells.SetColumnWidth(3, 30);
				}
			}



			string tempFileName = System.IO.Path.GetTempFileName();
			// The temp file is registered through C.Temp.Add while the connection is still open;
			// the connection is closed only at the end of the handler.
			C.Temp.Add(tempFileName, conn);

			excel.Save(tempFileName);
			
			// The client opens the saved file on load under the name taken from dictionary entry
			// 285 plus ".xls".
			Page.RegisterClientScriptBlock("OpenFile", C.Client.JavaScript_OnLoad(C.Client.Open(C.Attachment.FileUrl(tempFileName, user.Dictionary[285] + ".xls", ""))));



			foreach(DataTable dt in ds.Tables) {dt.Dispose();}
			ds.Dispose(); ds = null;
			conn.Close(); conn.Dispose();
		}

		/// <summary>
		/// Writes the translations of row[field] into the columns named language plus postfix. The
		/// reference language from the drop-down is always written; any other language only when
		/// its translation differs, so a cell equal to the reference stays blank. For example, with
		/// en as reference and en, de selected, a text whose de translation equals its en one fills
		/// only the en column.
		/// </summary>
		private void Set(DataRow row, string field, string postfix, ArrayList languages)
		{
			string text = DravaTorDictionary.Translate(row[field].ToString(), ddl.SelectedValue);

			foreach(string s in languages)
			{
				string text2 = DravaTorDictionary.Translate(row[field].ToString(), s);

				if(s == ddl.SelectedValue || text2 != text)
				{
					row[s + postfix] = text2;
				}
			}
		}
	}
}
