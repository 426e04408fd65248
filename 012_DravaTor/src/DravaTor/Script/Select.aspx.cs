/*
 * An administrator page that edits one script line's select mapping against a chosen query. On the
 * first request it loads the saved rows for line Script2.QS and seeds the query picker from them.
 * UpdateData then lists the query form's columns in a grid, with one row per column. Each row
 * carries a variable, an operator and a value editor, prefilled from the matching saved row.
 * Choosing another query through the QueryBuilder button calls UpdateData again with nulls. Save
 * rewrites the line's query and replaces all of its [sselect] rows inside one transaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor.Script
{
	public class Select : System.Web.UI.Page
	{
		protected HtmlTable Table1;
		protected Label lblWait;
		protected HtmlTable Table2;
		protected Button btSave;
		protected Table HeaderTable;
		protected Literal lTitle;
		protected Label lblHeaderJavaScript;
		protected HtmlInputHidden hfHeader;
		protected Literal s1, s2, s3;
		protected HtmlTable ToolbarTable;
		protected System.Web.UI.WebControls.DataGrid dg;
		protected Label lblQuery, lblVariables;
		protected DropDownList c, v, o;
		protected Literal l;
		protected QueryBuilder QueryBuilder1;
		/// <summary>
		/// View state is kept in the session under one fixed key instead of in the page, so every
		/// instance of this page in a session shares that one slot.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium()
		{
			return Session["ViewState_Select"];
		}
		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			Session["ViewState_Select"] = viewState;
			// The __VIEWSTATE field is still registered but left empty, because the real state
			// lives in the session.
			RegisterHiddenField("__VIEWSTATE", "");
		}
		#region Web Form Designer

		//// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			// The QueryBuilder button handler is attached in OnInit so it is in place before
			// postback events are raised, which happens after Load.
			C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] {Dictionary.General}, new System.Web.UI.HtmlControls.HtmlTable[]{Table2}, null);
			QueryBuilder1.lbt.Click += new EventHandler(lbt_Click);
			InitializeComponent();
			base.OnInit(e);
		}
		private void InitializeComponent()
		{    
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
		private void Page_Load(object sender, System.EventArgs e)
		{
			// The assignment inside the condition sets Table1's visibility to the administrator
			// flag; non-administrators return with the table hidden and nothing loaded.
			if (!(Table1.Visible = C.User.Current.Administrator)) return;
			// The grid is built only on the first request; postbacks rely on the session view
			// state to restore the grid rows and their control values.
			if(!Page.IsPostBack)
			{
				SqlConnection conn = new SqlConnection(Conn.ConnectionString);
				conn.Open();
				btSave.Text= Dictionary.Save;
				Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait);
				// On the first load, one connection is shared by the saved-row read, the query
				// picker fill and UpdateData, so UpdateData does not open its own.
				C.Select s = new C.Select(Script2.QS, null, null, null, conn);
				QueryBuilder1.Query = s.QueryBuilder.ID;
				QueryBuilder1.FillControl("Select", FormInfo.QS);
				UpdateData(s, conn);
				conn.Close();
				conn.Dispose();
			}
			// These labels are reset on every request, postbacks included.
			lTitle.Text = C.ViewFields.Title.Html("A, B, C... = " + Dictionary.Query, C.User.Current);
			lblQuery.Text = Dictionary.Query;
			C.Columns.Space.RegisterHTML(s1, s2, s3);
			lblVariables.Text = Dictionary.Variables;
		}
		/// <summary>
		/// A null conn makes the method open and close its own connection; a null s reloads the
		/// saved rows. The columns come from the query currently chosen in QueryBuilder1, so saved
		/// rows are matched to them only by column id.
		/// </summary>
		private void UpdateData(C.Select s, SqlConnection conn)
		{
			bool localconn = (conn == null);
			if (localconn)
			{
				conn = new SqlConnection(Conn.ConnectionString);
				conn.Open();
			}
			if (s == null) s = new C.Select(Script2.QS, null, null, null, conn);
			C.QueryBuilder qb = new C.QueryBuilder(
				QueryBuilder1.Query,
				false,
				conn);
			DataTable columns = ColumnInfo2.Get(
				qb.FormInfo.ID, true, true, false, 
				conn);

			// Removing rows while iterating forward needs i-- so the row shifted into slot i is
			// checked. For rows [Text, File, Image, Int], File is removed at i=1 and Image then
			// lands at 1 and is removed too, leaving [Text, Int].
			for(int i=0;i<columns.Rows.Count;i++)
			{
				// Remove File and Image data types
				if (columns.Rows[i]["type"].ToString() == "File" ||
					columns.Rows[i]["type"].ToString() == "Image")
				{
					columns.Rows.RemoveAt(i);
					i--;
				}
			}
			// Add extra columns : ID, PID, PForm
			if (columns.Rows.Count > 0)
			{
				DataRow dr;
				dr = columns.NewRow();
				dr["id"] = -2;
				dr["name"] = "(PForm)";
				columns.Rows.InsertAt(dr, 0);
				dr = columns.NewRow();
				dr["id"] = -1;
				dr["name"] = "(PID)";
				columns.Rows.InsertAt(dr, 0);
				dr = columns.NewRow();
				dr["id"] = 1;
				dr["name"] = "(ID)";
				columns.Rows.InsertAt(dr, 0);
			}
			
			// v, o and c act as template lists that the per-row controls copy their options from;
			// o holds operators 0 to 4.
			C.Script2.FillVariable2(v);
			o.Items.Clear();
			for (int i = 0; i < 5; i++)
				o.Items.Add(Operator.li_Operator(i));
			VariableXColumnXValue.FillTemplate2(c, false, FormInfo.QS, qb.FormInfo.ID, conn);

			dg.DataSource = columns;
			dg.DataBind();

			// Grid items line up one-to-one with the columns rows because dg was bound to that
			// table. The ColumnID attribute carries the id on to btSave_Click.
			for(int i=0;i<dg.Items.Count;i++)
			{
				DropDownList yvar = (DropDownList)dg.Items[i].FindControl("ddl");
				TextBox ycol = (TextBox)dg.Items[i].FindControl("tb");
				ycol.Attributes["ColumnID"] = columns.Rows[i]["id"].ToString();
				ycol.Text = columns.Rows[i]["name"].ToString();
				DropDownList yop = (DropDownList)dg.Items[i].FindControl("ddl2");
				VariableXColumnXValue yvcv = (VariableXColumnXValue)dg.Items[i].FindControl("vcv");
				yop.Attributes["onchange"] = yvcv.ClientVisibility + " = jsVisibility(this.selectedIndex != 0);";
				
				bool isOk = false;
				// The first saved row whose Col1 equals this column id is used and any later
				// duplicates are ignored. Columns with no saved row fall back to variable 0,
				// operator 0 and an empty value.
				for (int j = 0; j < s.Data.Rows.Count; j++)
				{
					if (s.Col1(j) == (int)columns.Rows[i]["id"])
					{
						isOk = true;
						C.Controls.ddl_SelectValue(yvar, s.Var(j), v, l);
						C.Controls.ddl_SelectValue(yop, s.Operator(j), o, l);
						yvcv.FillControl2(0, s.Col2(j), s.Col3(j), s.Value(j), c, l);
						break;
					}
				}
				if (!isOk)
				{
					C.Controls.ddl_SelectValue(yvar, 0, v, l);
					C.Controls.ddl_SelectValue(yop, 0, o, l);
					yvcv.FillControl2(0, 0, 0, "", c, l);
				}
				yvcv.ServerVisibility = C.Controls.ddl_SelectedValue(yop) != "0";
			}

			// Rows 1 and 2 of Table2 are hidden when the query has no columns.
			Table2.Rows[1].Visible = Table2.Rows[2].Visible =
				(columns.Rows.Count != 0);
			
			// Saving is disabled while no query form is selected, that is while the form ID is 0.
			btSave.Enabled = (qb.FormInfo.ID != 0);
			
			// l collects script text from the helper calls above and is wrapped only once, at the
			// end.
			l.Text = Client.JavaScript(l.Text);
			if (localconn)
			{
				conn.Close();
				conn.Dispose();
			}
		}

		private void btSave_Click(object sender, System.EventArgs e)
		{
			// The administrator check is repeated here because the click is handled on a postback.
			// In WebDemo mode the window closes without saving anything.
			if (!C.User.Current.Administrator) return;
			if (Sys.WebDemo) { Client.CloseWindow(); return; }
			SqlConnection conn = new SqlConnection(Conn.ConnectionString);
			conn.Open();
			// The query update, the delete and every insert share this transaction, so any failure
			// rolls all of them back, disposes the connection and rethrows.
			SqlTransaction transaction = conn.BeginTransaction();
			SqlCommand cmd = new SqlCommand();
			cmd.Connection = conn;
			cmd.Transaction = transaction;
			try
			{
				DataSaver ds = new DataSaver("sngscript", Script2.QS, cmd);
				ds.Add("query", QueryBuilder1.Query);
				ds.Execute();
				cmd.Parameters.Clear();
				// Rows are replaced by a delete followed by inserts. Every grid row is written,
				// including rows whose operator is 0, so each listed column gets a row.
				cmd.CommandText = "DELETE FROM [sselect] WHERE [line] = @line";
				cmd.Parameters.Add("@line", Script2.QS);
				cmd.ExecuteNonQuery();
				for(int i=0;i<dg.Items.Count;i++)
				{
					DropDownList yvar = (DropDownList)dg.Items[i].FindControl("ddl");
					TextBox ycol = (TextBox)dg.Items[i].FindControl("tb");
					DropDownList yop = (DropDownList)dg.Items[i].FindControl("ddl2");
					VariableXColumnXValue yvcv = (VariableXColumnXValue)dg.Items[i].FindControl("vcv");
					cmd.Parameters.Clear();
					cmd.CommandText =
						"INSERT INTO [sselect] ([line], [table], [var], [col1], [operator], [col2], [col3], [value]) VALUES (" +
						"@line, @table, @var, @col1, @operator, @col2, @col3, " +
						ParserSql.ToString(yvcv.Value, true) + ")";
					cmd.Parameters.Add("@line", Script2.QS);
					cmd.Parameters.Add("@table", FormInfo.QS);
					cmd.Parameters.Add("@var", Parser.ToInt32(C.Controls.ddl_SelectedValue(yvar)));
					// The column id is read back from the attribute set in UpdateData; the
					// pseudo-columns store 1, -1 or -2.
					cmd.Parameters.Add("@col1", ycol.Attributes["ColumnID"]);
					cmd.Parameters.Add("@operator", Parser.ToInt32(C.Controls.ddl_SelectedValue(yop)));
					cmd.Parameters.Add("@col2", yvcv.Column);
					cmd.Parameters.Add("@col3", yvcv.Column2);
					cmd.ExecuteNonQuery();
				}
				transaction.Commit();
			}
			catch (Exception ex)
			{
				transaction.Rollback();
				cmd.Dispose();
				conn.Close();
				conn.Dispose();
				throw ex;
			}
			cmd.Dispose();
			conn.Close();
			conn.Dispose();
			// The window is closed only after a successful commit, because the catch block
			// rethrows before this line.
			Client.CloseWindow();
		}

		private void lbt_Click(object sender, System.EventArgs e)
		{
			// With both arguments null, UpdateData opens its own connection and reloads the saved
			// rows before rebuilding the grid for the newly chosen query.
			UpdateData(null, null);
		}
	}
}
