/*
 * Lets an administrator configure the picker of the column whose ID comes from the query string:
 * the source query, how the form's columns map to that query's columns, the tooltip, rows per
 * page, option flags and the default help columns. On first load Page_Load reads the stored
 * settings and assignments and calls LoadColumns to build the mapping grid. Clicking the query
 * builder's button rebuilds the grid against the newly chosen query. btSave_Click rewrites the
 * assignments, default columns and picker settings in one transaction, clears caches and closes
 * the window.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor
{
	public class Picker_Config : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblColumns;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblQuery;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblToolTip;
		protected System.Web.UI.WebControls.TextBox tbToolTip;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblHelpColumns;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblRpp;
		protected System.Web.UI.WebControls.DropDownList ddlRpp;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions;
		protected System.Web.UI.WebControls.CheckBox chbDeactivateSearch;
		protected System.Web.UI.WebControls.CheckBox chbNew;
		protected System.Web.UI.WebControls.Literal lTitleText;
		protected System.Web.UI.WebControls.CheckBox chbAddValue;
		protected System.Web.UI.WebControls.DataGrid dg;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions2;
		protected MultiListBox mlb;
		protected System.Web.UI.WebControls.CheckBox chbEdit;
		protected System.Web.UI.WebControls.Label lblAssignmentTable;
		protected System.Web.UI.HtmlControls.HtmlTable Table3;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.WebControls.Button btCancel;
		protected QueryBuilder qb1;

		DravaTor.C.User user;

		/// <summary>
		/// View state is kept in Session under the full request URL instead of in the page, so each
		/// distinct URL (query string included) has one slot, and a later request for the same URL
		/// overwrites it.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium()
		{
			return Session[Request.Url.ToString()];
		}

		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			Session[Request.Url.ToString()] = viewState;
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Non-administrators are closed out before any data is read.
			if (!user.AdministratorRights) C.Client.Close(Response);

			if (!IsPostBack)
			{
				DbConnection conn = new DbConnection(C.Conn.ConnectionString);
				conn.Open();
				C.ColumnInfo ci = new C.ColumnInfo(C.QS.ID, false, conn);


				lTitleText.Text = user.Join(" ", "Picker", "(" + user.Translate(ci.Name) + ")");


				chbDeactivateSearch.Text = user.Dictionary[243];
				chbAddValue.Text = user.Dictionary[785];
				chbNew.Text = user.Dictionary[56];
				chbEdit.Text = user.Dictionary[1077];
				btSave.Text = user.Dictionary[819];
				C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
				btCancel.Text = user.Dictionary[1146];

				C.QueryBuilder.FillRpp(ddlRpp, 20);

				C.Assignments ans = new C.Assignments(C.QS.ID, null, user, conn);
				// When the column already has assignments, the query builder starts on their
				// query, so the grid built by LoadColumns maps against it; otherwise qb1.Query
				// keeps its default.
				if (ans.Count > 0) qb1.Query = ans.QueryBuilder.ID;
				qb1.FillControl_Picker(ci.ID, ci.FormInfo.ID, conn);

				LoadColumns(conn);

				tbToolTip.Text = ci.PickerToolTip;

				C.Controls.ddl_SelectValue(ddlRpp, ci.PickerRpp.ToString());
				// These two boxes show the negation of the stored flags, and btSave_Click negates
				// them again on write, so an unchanged form saves the same values back.
				chbDeactivateSearch.Checked = !ci.DeactivateSearch;
				chbAddValue.Checked = !ci.PickerAddValue;
				chbNew.Checked = ci.PickerNewRecord;
				chbEdit.Checked = ci.PickerEditRecords;
				// Rows 3 and 4 of Table2 stay visible only for a TextBox or an editable ComboBox;
				// for example a ComboBox with EditMode false hides them.
				if (ci.Type != "TextBox")
				{
					if (ci.Type != "ComboBox" || !ci.EditMode)
					{
						Table2.Rows[3].Visible = Table2.Rows[4].Visible = false;
						((HtmlContainerControl)lblOptions2).InnerHtml = user.Dictionary[705];
					}
				}
				ans.Dispose();
				ans = null;
				conn.Close();
				conn.Dispose();
			}

			// Runs on every request, postbacks included. lTitleText is set only on first load and
			// survives through view state.
			lTitle.Text = DravaTor.C.ViewFields.Title.Html(lTitleText.Text, user);
			C.Controls.Fill(lblQuery, user.Dictionary[232], qb1);
			C.Controls.Fill(lblToolTip, user.Dictionary[993], tbToolTip);
			C.Controls.Fill(lblRpp, user.Dictionary[767], ddlRpp);
			C.Controls.Fill(lblOptions, user.Dictionary[705], null);
			C.Controls.Fill(lblColumns, user.Dictionary[155], null);
			C.Controls.Fill(lblHelpColumns, user.Dictionary[155], null);
			lblAssignmentTable.Text = user.Dictionary[1078];

			// Builds the client script whose lo function marks the document ready, focuses the
			// tooltip box and resizes Table1.
			StringBuilder sb = new StringBuilder();
			Client.JavaScript1(sb);
			C.Client.Images(sb, true, false, null, false, user);
			sb.Append("function lo() { docready = true; ");
			sb.Append(Client.Focus(tbToolTip));
			sb.Append(C.Client.Resize(Table1, false));
			sb.Append(" }");
			Client.JavaScript2(sb);
			lJavaScript.Text = sb.ToString();
			DomLib.Setup(Page);
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);

			user = DravaTor.C.User.Current;
			C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript,
				new string[] { user.Dictionary[385], user.Dictionary[409] },
				new HtmlTable[] { Table2, Table3 }, null);


			// Choosing a query in the builder posts back to Button_Click, which rebuilds the
			// mapping grid.
			qb1.Button.Click += new EventHandler(Button_Click);
		}

		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion


		/// <summary>
		/// Builds the mapping grid with one item per form column. "tb" holds the column name and
		/// its id, "ddl" picks the query column (0 for none, 1 for ID, otherwise a query column
		/// id), and "ddl2" picks 0 for neither, 1 for hide or 2 for search. A null connection makes
		/// the method open and close its own.
		/// </summary>
		internal void LoadColumns(DbConnection conn)
		{
			bool mustClose = conn == null;
			if (mustClose)
			{
				conn = new DbConnection(C.Conn.ConnectionString);
				conn.Open();
			}
			C.ColumnInfo ci = new C.ColumnInfo(C.QS.ID, false, conn);


			C.Assignments ans = new C.Assignments(ci.ID, null, user, conn);
			C.QueryBuilder qb = new C.QueryBuilder(qb1.Query, user, conn);
			DataTable dt = C.ColumnInfo.Get(ci.FormInfo.ID, true, true, false, user, conn);
			DataTable dt3 = C.ColumnInfo.Get(qb, true, false, user, conn);
			bool search = true;
			// Current choices are captured before DataBind recreates the items. On postback this
			// reads the existing items by index, so dg.Items must still line up with the rows of
			// dt.
			int[] ids = new int[dt.Rows.Count];
			int[] ids2 = new int[dt.Rows.Count];
			for (int i = 0; i < ids.Length; i++)
			{
				int columnID = (int)dt.Rows[i]["id"];
				int a = !IsPostBack ? ans.GetC2(columnID) : Parser.ToInt32(((DropDownList)dg.Items[i].FindControl("ddl")).SelectedValue);
				// search stays true only if every row maps to 0. In that case the loop below
				// matches columns by name instead of restoring stored values.
				if (a != 0) search = false;
				ids[i] = a;
				// Stored flags encode with hide taking precedence: hide gives 1, otherwise search
				// gives 2, otherwise 0.
				ids2[i] = !IsPostBack ? ans.GetHide(columnID) ? 1 : ans.GetSearch(columnID) ? 2 : 0 : Parser.ToInt32(((DropDownList)dg.Items[i].FindControl("ddl2")).SelectedValue);
			}

			ArrayList selectedIDs = new ArrayList();

			dg.DataSource = dt;
			dg.DataBind();

			// The assignment both shows or hides rows 7 and 8 and tests whether the grid has any
			// items.
			if (Table2.Rows[7].Visible = Table2.Rows[8].Visible = dg.Items.Count != 0)
			{
				C.DataGrid_Control.FindLiteral(0, true, dg).Text = user.Dictionary[919];
				C.DataGrid_Control.FindLiteral(1, true, dg).Text = user.Dictionary[282];
				C.DataGrid_Control.FindLiteral(2, true, dg).Text = user.Dictionary[705];
			}

			StringBuilder sb = new StringBuilder();

			for (int i = 0; i < dt.Rows.Count; i++)
			{
				// Columns that cannot be assigned are hidden, and btSave_Click skips invisible
				// items.
				if (DravaTor.C.ColumnInfo.AllowAssigning(dt.Rows[i]))
				{
					TextBox tb = (TextBox)dg.Items[i].FindControl("tb");
					tb.Attributes["cid"] = dt.Rows[i]["id"].ToString();
					tb.Text = dt.Rows[i]["name"].ToString();
					DropDownList ddl = (DropDownList)dg.Items[i].FindControl("ddl");
					C.Controls.ddl_Init(ddl);
					// Without a selected query (qb.ID 0) the mapping cannot be changed.
					ddl.Enabled = qb.ID != 0;


					ddl.Items.Add(new ListItem("(" + user.Dictionary[668] + ")", "0"));
					ddl.Items.Add(new ListItem("(ID)", "1"));
					foreach (DataRow dr in dt3.Rows)
					{
						ddl.Items.Add(new ListItem(dr["name"].ToString(), dr["id"].ToString()));
					}

					// Collects script for the cancel button that resets each mapping dropdown to
					// its first entry, value 0.
					sb.Append(DravaTor.C.Client.ID(ddl) + ".selectedIndex = 0;");
					// Name matching picks the first entry whose text equals the column name and
					// whose value no earlier row took. For example, with two form columns named
					// "Name", only the first is matched and the second keeps its default
					// selection.
					if (search)
						foreach (ListItem li in ddl.Items)
							if (li.Text == tb.Text && !selectedIDs.Contains(li.Value))
							{
								selectedIDs.Add(li.Value);
								ddl.ClearSelection();
								li.Selected = true;
								break;
							}
					if (!search) C.Controls.ddl_SelectValue(ddl, ids[i].ToString());

					ddl = (DropDownList)dg.Items[i].FindControl("ddl2");
					ddl.Items.Add(new ListItem("", "0"));

					ddl.Items.Add(new ListItem(user.Dictionary[1098].ToString(), "1"));
					ddl.Items.Add(new ListItem(user.Dictionary[23].ToString(), "2"));
					C.Controls.ddl_SelectValue(ddl, ids2[i].ToString());
				}
				else
					dg.Items[i].Visible = false;
			}

			{
				// Prepends an "(ID)" entry with id 1 to the available help columns, matching the
				// value 1 of the "(ID)" entry in the mapping dropdowns.
				DataRow dr = dt3.NewRow();
				dr["id"] = 1;
				dr["name"] = "(ID)";
				dt3.Rows.InsertAt(dr, 0);
				mlb.SetAvailable(dt3);
				mlb.SelectValue(ans.HelpColumns, "columnid");

				ans.Dispose(); ans = null;
				qb.Dispose(); qb = null;
				dt.Dispose(); dt = null;
				dt3.Dispose(); dt3 = null;
				if (mustClose) 		{
					conn.Close();
					conn.Dispose();
				}
				// The cancel button only runs the reset script; returning false prevents a
				// postback.
				btCancel.Attributes["onclick"] = sb.ToString() + " return false;";
			}
		}

		private void btSave_Click(object sender, System.EventArgs e)
		{
			// Demo systems close the window without saving, as do non-administrators.
			if (!user.AdministratorRights || C.Sys.Demo) C.Client.Close(Response, Request.Url.ToString());

			DbConnection conn = new DbConnection(C.Conn.ConnectionString);
			conn.Open();
			DbCommand cmd = new DbCommand(conn);
			// All writes share one transaction; any exception rolls them back before
			// ThrowException is called.
			cmd.Transaction = conn.BeginTransaction();
			try
			{
				// Existing assignments are deleted and then re-inserted, so with no query
				// (qb1.Query 0) the column ends up with none.
				cmd.CommandText = "DELETE FROM sassignments WHERE columnid = " + C.QS.ID;
				cmd.ExecuteNonQuery();
				if (qb1.Query != 0)
				{
					for (int i = 0; i < dg.Items.Count; i++)
					{
						if (dg.Items[i].Visible)
						{
							TextBox tb = (TextBox)dg.Items[i].FindControl("tb");
							DropDownList ddl = (DropDownList)dg.Items[i].FindControl("ddl");
							if (ddl.SelectedValue != "0")
							{
								DropDownList ddl2 = (DropDownList)dg.Items[i].FindControl("ddl2");

								// One row for each visible item mapped to a nonzero value. ddl2
								// value 2 stores search as "True" and value 1 stores hide as
								// "True"; both are written as text.
								cmd.CommandText = "INSERT INTO sassignments (columnid, query, c1, c2, search, hide) VALUES (" + C.QS.ID + ", " + qb1.Query + ", " + Parser.ToInt32(tb.Attributes["cid"]) + ", " + Parser.ToInt32(ddl.SelectedValue) + ", '" + (ddl2.SelectedValue == "2").ToString() + "', '" + (ddl2.SelectedValue == "1").ToString() + "')";
								cmd.ExecuteNonQuery();
							}
						}
					}
				}
				// The picker settings are updated whether or not a query is chosen.
				cmd.CommandText = "UPDATE scolumns SET pickertooltip = @pickertooltip, pickerrpp = @pickerrpp, pickernr = @pickernr, pickerer = @pickerer, deactivatesearch = @deactivatesearch, pickeraddvalue = @pickeraddvalue WHERE id = " + C.QS.ID;
				cmd.AddParameter("@pickertooltip", tbToolTip.Text);
				cmd.AddParameter("@pickerrpp", ddlRpp.SelectedValue);
				cmd.AddParameter("@pickernr", chbNew.Checked.ToString());
				cmd.AddParameter("@pickerer", chbEdit.Checked.ToString());
				// The checkbox states are negated back to the stored meaning, as in Page_Load.
				cmd.AddParameter("@deactivatesearch", (!chbDeactivateSearch.Checked).ToString());
				cmd.AddParameter("@pickeraddvalue", (!chbAddValue.Checked).ToString());
				cmd.ExecuteNonQuery();

				if (qb1.Query != 0)
				{
					// Default columns are replaced in the order of the multi-list selection, with
					// sortid starting at 1.
					cmd.CommandText = "DELETE FROM sdefaultcolumns WHERE query = " + qb1.Query;
					cmd.ExecuteNonQuery();
					ArrayList selected = mlb.Selected;
					for (int i = 0; i < selected.Count; i++)
					{
						cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, columnid) VALUES (" + qb1.Query + ", " + (i + 1) + ", " + Parser.ToInt32(selected[i]) + ")";
						cmd.ExecuteNonQuery();
					}
				}

				cmd.Transaction.Commit();
				// Caches are cleared only after the commit, so later reads load the saved values.
				DravaTor.C.ColumnInfo.ClearCache(true, conn);
				DravaTor.C.Assignments.ClearCache(true, conn);
			}
			catch (Exception ex)
			{
				cmd.Transaction.Rollback();
				cmd.ThrowException(ex, conn);
			}

			cmd.Dispose();

			conn.Close();
			conn.Dispose();

			C.Client.Close(Response, Request.Url.ToString());
		}

		/// <summary>
		/// Passing null makes LoadColumns open its own connection and rebuild the grid for the
		/// newly chosen query, keeping the current selections by row.
		/// </summary>
		private void Button_Click(object sender, EventArgs e)
		{
			LoadColumns(null);
		}
	}
}
