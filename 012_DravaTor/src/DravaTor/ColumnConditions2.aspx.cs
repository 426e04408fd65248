/*
 * Runs an administrator-only popup page where a DataGrid holds a list of column conditions. Each
 * row's templates are built from bracket, column, operator and and/or literals, with the first
 * column list taken from the current form and the second from the form named by the "form2" query
 * string. On first load the conditions, and the joins when asked for, are read from the opener
 * window. Each grid action saves the grid to a DataTable, changes that table and reloads the grid
 * from it. Saving test-runs the condition as SQL before sending the table back to the opener.
 */
namespace DravaTor
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using DravaTor.C;
	using DravaTor;
	using System.Collections.Generic;
	using System.Linq;

	public class ColumnConditions2 : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label lblMessage;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.WebControls.Literal ddjs;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.WebControls.Button btCondition;
		protected DragDrop DragDrop1;
		protected System.Web.UI.WebControls.Label lblEmpty;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.HtmlControls.HtmlTable Table3;
		protected System.Web.UI.WebControls.Literal braA;
		protected System.Web.UI.WebControls.Literal ope;
		protected System.Web.UI.WebControls.Literal braB;
		protected System.Web.UI.WebControls.Literal ao;
		protected System.Web.UI.WebControls.Literal c;
		protected System.Web.UI.WebControls.DataGrid dg;
		protected HfTable conditions;
		protected System.Web.UI.WebControls.Literal c2;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected HfTable joins;

		private User user;

		/// <summary>
		/// View state is kept in session under the full request URL, so windows on the same URL
		/// share one entry and a different query string gets its own.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium() { return Session[Request.Url.ToString()]; }
		protected override void SavePageStateToPersistenceMedium(object viewState) { Session[Request.Url.ToString()] = viewState; }

		private void Page_Load(object sender, System.EventArgs e)
		{
			// This check runs on every request, postbacks included.
			if (!this.user.AdministratorRights)
				Client.Close(this.Response);

			DbConnection cn = new DbConnection(Conn.ConnectionString);
			cn.Open();

			// The joins table is used by both FillColumn calls and is disposed at the end of
			// Page_Load.
			DataTable joins = this.joins.Value;

			// The templates are filled on every request because the postback handlers, which run
			// after Page_Load, pass these literals to LoadGrid_ColumnConditions.
			C.QueryBuilder.FillBracketsA(this.braA);
			C.QueryBuilder.FillColumn(this.c, null, QS.Form, 0, joins, true, false, false, false, C.QueryBuilder.ColumnType.All, false, user, cn);
			// The second column list comes from the form given by "form2", with 0 in the slot
			// where the previous call passes QS.Form.
			C.QueryBuilder.FillColumn(this.c2, null, 0, Parser.ToInt32(Request.QueryString["form2"]), joins, true, false, false, false, C.QueryBuilder.ColumnType.All, false, user, cn);
			C.QueryBuilder.FillOperator(this.ope, false, this.user);
			C.QueryBuilder.FillBracketsB(this.braB);
			C.QueryBuilder.FillAndOr(this.ao, this.user);

			if (!this.Page.IsPostBack)
			{
				// Table1 is hidden on first load and shown on every postback.
				this.Table1.Visible = false;

				this.conditions.GetFromOpener(true);

				// Joins are read from the opener only when the hftable2 parameter is present.
				if (Request.QueryString["hftable2"] != null)
					this.joins.GetFromOpener("hftable2", false);

				this.lblEmpty.Text = user.Dictionary[660];

				this.btCondition.Text = user.Dictionary[32];
				Client.SetWaitButton(this.ToolbarTable, 0, this.btCondition, this.lblWait, user);

				this.btSave.Text = user.Dictionary[819];
				Client.SetWaitButton(this.ToolbarTable, 0, this.btSave, this.lblWait, user);

				// Clicking btCondition is the action DragDrop1 treats as inserting a new line.
				DragDrop1.InsertNewLineButton = this.btCondition;

				DravaTor.C.Controls.ddl_ReduceTemplates(this.dg, this.braA, this.c, this.ope, this.c2, this.braB, this.ao);
			}
			else
				this.Table1.Visible = true;

			this.lTitle.Text = C.ViewFields.Title.Html(this.user.Dictionary[167], this.user);

			joins.Dispose();
			joins = null;

			cn.Close();
			cn.Dispose();

			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			// The emitted script defines lo(), which sets docready and resizes Table1.
			Client.JavaScript1(sb);
			sb.Append("function lo() { docready = true; ");
			sb.Append(Client.Resize(this.Table1, false));
			sb.Append(" }");
			Client.JavaScript2(sb);
			this.lJavaScript.Text = sb.ToString();

			DomLib.Setup(Page);
		}

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
			
			// The user is set after the designer wiring, and Page_Load, which reads it, runs
			// later.
			user = DravaTor.C.User.Current;

			DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript,
			                 new string[] {user.Dictionary[385]}, new HtmlTable[] {Table2},
			                 Table3);

			// The drag button replays a drag on the grid, and the conditions button reloads the
			// grid from the hidden table.
			DragDrop1.Button.Click += new System.EventHandler(Button_Click);
			conditions.Button.Click += new System.EventHandler(Button1_Click);
		}
		#region Web Form Designer generated code
		private void InitializeComponent()
		{    
			this.dg.ItemCommand += new DataGridCommandEventHandler(dg_ItemCommand);
			this.btCondition.Click += new System.EventHandler(this.btCondition_Click);
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void dg_ItemCommand(object source, DataGridCommandEventArgs e)
		{
			if (e.CommandName == "Delete")
			{
				// The grid was loaded from this same row order, so the item index equals the row
				// index; deleting the third row gives ItemIndex 2 and RemoveAt(2).
				DataTable ddWhere = QueryBuilder2.SaveGrid_ColumnConditions(dg);

				ddWhere.Rows.RemoveAt(e.Item.ItemIndex);

				QueryBuilder2.LoadGrid_ColumnConditions(dg, ddWhere, lblEmpty, braA, c, ope, c2, braB, ao, ddjs, user);

				// Templates are reduced again after a delete and after a reload from the hidden
				// table, but not after adding a line or dragging.
				DravaTor.C.Controls.ddl_ReduceTemplates(dg, braA, c, ope, c2, braB, ao);
				
				ddWhere.Dispose();
				ddWhere = null;
			}
		}

		private void btCondition_Click(object sender, EventArgs e)
		{
			DataTable ddWhere = QueryBuilder2.SaveGrid_ColumnConditions(dg);

			// DragDrop1 adds the new row to the saved table, and the grid is then rebuilt from it.
			DragDrop1.InsertNewLine(ddWhere, dg);

			QueryBuilder2.LoadGrid_ColumnConditions(dg, ddWhere, lblEmpty, braA, c, ope, c2, braB, ao, ddjs, user);

			ddWhere.Dispose();
			ddWhere = null;
		}
		
		private void btSave_Click(object sender, System.EventArgs e)
		{
			// Saving is also refused in demo mode.
			if (!this.user.AdministratorRights || Sys.Demo)
				Client.Close(this.Response, this.Request.Url.ToString());

			DbConnection cn = new DbConnection(Conn.ConnectionString);
			cn.Open();

			FormInfo fi = new FormInfo(QS.Form, cn);
			
			DataSaverSynchro ds = new DataSaverSynchro(Parser.ToInt32(Request.QueryString["form2"]), 0, this.user, cn);

			DataTable ddWhere = QueryBuilder2.SaveGrid_ColumnConditions(dg);

			// An empty grid passes null instead of an empty condition list.
			C.QueryBuilder query = new C.QueryBuilder(fi.DbName, (ddWhere.Rows.Count == 0 ? null : Data.ArrayList(ddWhere)), Data.ArrayList(joins.Value), (C.Script)null, ds, this.user, cn);

			if (query.DbCondition.Length > 0)
			{
				try
				{
					// Prefixing " AND 0=1" makes the database parse and run the condition while
					// returning no rows, so only a bad condition throws.
					DataTable test = Data.Get("SELECT * FROM " + fi.DbName + query.Join + C.QueryBuilder.WHERE(" AND 0=1" + query.DbCondition.ToString(), false), cn);
					test.Dispose();
					test = null;
				}
				catch (Exception ex) 
				{
					// The error shows the SQL without the 0=1 guard, followed by the database
					// message, and the window stays open.
					Client.Error(Page, user.Dictionary[477], "SELECT * FROM " + fi.DbName + query.Join + C.QueryBuilder.WHERE(query.DbCondition.ToString(), false) + "<br><br>" + ex.Message, this.lblMessage);

					query.Dispose();
					query = null;

					cn.Close();
					cn.Dispose();
				
					return;
				}
			}

			// Only a condition that passed the test, or an empty one, reaches the opener.
			conditions.SendToOpener(this.Response, ddWhere, true, this.user, cn);

			ddWhere.Dispose();
			ddWhere = null;

			ds.Dispose();
			ds = null;

			query.Dispose();
			query = null;

			cn.Close();
			cn.Dispose();

			Client.Close(this.Response, this.Request.Url.ToString());
		}

		private void Button_Click(object sender, EventArgs e)
		{
			// The drag is applied to the saved table, and the grid is rebuilt from the result.
			DataTable dt = QueryBuilder2.SaveGrid_ColumnConditions(dg);
			this.DragDrop1.Drag(dt);
			QueryBuilder2.LoadGrid_ColumnConditions(dg, dt, this.lblEmpty, this.braA, this.c, this.ope, this.c2, this.braB, this.ao, this.ddjs, this.user);
			dt.Dispose();
			dt = null;
		}

		private void Button1_Click(object sender, System.EventArgs e)
		{
			// The hidden table's content replaces whatever the grid held.
			DataTable ddWhere = conditions.Value;
			
			QueryBuilder2.LoadGrid_ColumnConditions(dg, ddWhere, lblEmpty, braA, c, ope, c2, braB, ao, ddjs, user);
			DravaTor.C.Controls.ddl_ReduceTemplates(dg, braA, c, ope, c2, braB, ao);

			ddWhere.Dispose();
			ddWhere = null;
		}
	}
}
