/*
 * Popup page where a user customises a portlet query: sort column and direction, rows per page, a
 * tooltip flag, and two ordered column lists. Administrators can apply the same settings to chosen
 * users and groups. View state lives in the session under a page-specific key. The first request
 * with a nonzero query id fills the lists from the query's columns and the user's stored settings.
 * Save writes susers_portlet and, unless customisation is denied, rewrites the user's column lists
 * in susers_portletcolumns.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor
{
    public class Portlet_Customise : System.Web.UI.Page
    {
        /// <summary>
        /// Session key for this page's view state; Client.Close receives it too.
        /// </summary>
        const string vsname = "VSPDGC";
        protected System.Web.UI.HtmlControls.HtmlTable Table1;
        protected System.Web.UI.WebControls.DropDownList ddlSortDirection;
        protected System.Web.UI.WebControls.DropDownList ddlSortColumn;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblSortColumn;
        protected System.Web.UI.WebControls.Table HeaderTable;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
        protected System.Web.UI.HtmlControls.HtmlTable Table2;
        protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblRpp;
        protected System.Web.UI.WebControls.DropDownList ddlRpp;
        protected System.Web.UI.WebControls.Literal lTitle;
        protected System.Web.UI.WebControls.Label lblWait;
        protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblColumns1;
        protected System.Web.UI.HtmlControls.HtmlTable Table3;
        protected System.Web.UI.HtmlControls.HtmlTable Table4;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblColumns2;
        protected MultiListBox mlb1;
        protected System.Web.UI.WebControls.Literal lTitleText;
        protected System.Web.UI.WebControls.CheckBox chbShowToolTip;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblUsers;
        protected System.Web.UI.WebControls.Button btSave;
        protected System.Web.UI.WebControls.Button btSave2;
        protected System.Web.UI.HtmlControls.HtmlTable TableButtons;
        protected MultiListBox mlb2;
        protected System.Web.UI.HtmlControls.HtmlTable Table5;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvSortDirection;
        protected System.Web.UI.WebControls.Literal lJavaScript;
        protected MultiListBox mlbu;
        private User user;

        protected override object LoadPageStateFromPersistenceMedium()
        {
            return Session[vsname];
        }
        protected override void SavePageStateToPersistenceMedium(object viewState)
        {
            Session[vsname] = viewState;
        }
		private void Page_Load(object sender, System.EventArgs e)
		{
			if(!this.Page.IsPostBack)
			{
				// The assignment inside the condition shows Table1 only for a nonzero query id;
				// otherwise nothing below is loaded.
				if(Table1.Visible = QS.QID != 0)
				{
					DbConnection conn = new DbConnection(Conn.ConnectionString);
					conn.Open();
					C.QueryBuilder qb = new C.QueryBuilder(QS.QID, user, conn);
					lTitleText.Text = C.Portlets.Name(QS.ID, user, conn);
					lTitleText.Text = string.Format(user.Dictionary[220], lTitleText.Text);
					chbShowToolTip.Text = user.Dictionary[903];
					btSave.Text = user.Dictionary[819];
					Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
					// The second save button and the user list are set up only for administrators
					// or users who act like them.
					if(btSave2.Visible = user.AdministratorRights || user.LikeAdministrator)
					{
						btSave2.Text = user.Dictionary[828];
						Client.SetWaitButton(ToolbarTable, 0, btSave2, lblWait, user);
						Rights.FillGroupsUsers(mlbu, conn);
					}
					// The sort list is built from the sort-type columns of the query's form and
					// joins.
					C.QueryBuilder.FillColumn(ddlSortColumn, null, qb.FormInfo.ID, 0, qb.Joins, false, true, false, false, C.QueryBuilder.ColumnType.Sort, false, user, conn);
					C.QueryBuilder.FillDirection(ddlSortDirection, user);
					C.QueryBuilder.FillRpp(ddlRpp, 10);

					DbCommand cmd = new DbCommand("SELECT * FROM susers_portlet WHERE userid = " + user.ID + " AND query = " + QS.QID, conn);
					DbDataReader dr = cmd.ExecuteReader();
					if(dr.Read())
					{
						DravaTor.C.Controls.ddl_SelectValue(ddlSortColumn, dr["sortcolumn"].ToString());
						DravaTor.C.Controls.ddl_SelectValue(ddlSortDirection, dr["sortdirection"].ToString());
						DravaTor.C.Controls.ddl_SelectValue(ddlRpp, dr["recordsperpage"].ToString());
						chbShowToolTip.Checked = Parser.ToBool(dr["showtooltip"]);
					}
					dr.Close();
					cmd.Dispose();
					DataTable dtpc = ColumnInfo.PortletColumns(qb.ID, 0, user, conn);
					Hashtable htpc = Data.Hashtable(dtpc, "query", "ctype");

					DataTable availables = ColumnInfo.Get(qb, false, true, user, conn);
					DataTable availables2 = ColumnInfo.Get(qb, true, true, user, conn);
					// Each list gets its own set of available columns (the second call differs
					// only in its boolean flag), plus an internal-id entry. Only mlb2 also gets a
					// space entry. The stored selections then come back from the type 1 and type 2
					// portlet columns.
					mlb1.SetAvailable(availables);
					mlb1.InsertInternalIDToAvailable();
					mlb1.SelectValue(ColumnInfo.PortletColumns(htpc, qb, 1, true, user, conn), "columnid");
					mlb2.SetAvailable(availables2);
					mlb2.InsertInternalIDToAvailable();
					mlb2.InsertSpaceToAvailable();
					mlb2.SelectValue(ColumnInfo.PortletColumns(htpc, qb, 2, chbShowToolTip.Checked, user, conn), "columnid");
					qb.Dispose(); qb = null;
					availables.Dispose(); availables = null;
					availables2.Dispose(); availables2 = null;
					dtpc.Dispose(); dtpc = null;
					conn.Close();
					conn.Dispose();
				}
			}

			lTitle.Text = C.ViewFields.Title.Html(lTitleText.Text, user);

			// The labels are rebuilt on every request. The list values from the first load come
			// back through view state.
			DravaTor.C.Controls.Fill(lblSortColumn, user.Dictionary[708], ddlSortColumn);
			DravaTor.C.Controls.Fill(lblRpp, user.Dictionary[767], ddlRpp);
			DravaTor.C.Controls.Fill(lblOptions, user.Dictionary[705]);
			DravaTor.C.Controls.Fill(lblColumns1, user.Dictionary[155], mlb1);
			DravaTor.C.Controls.Fill(lblColumns2, user.Dictionary[155], mlb2);
			DravaTor.C.Controls.Fill(lblUsers, user.Dictionary[828], mlbu);

			StringBuilder sb = new StringBuilder();
			Client.JavaScript1(sb);
			Client.Images(sb, true, false, null, false, user);
			sb.Append("function lo() { docready = true; ");
			sb.Append(Client.Resize(Table1, false));
			sb.Append(" }");
			Client.JavaScript2(sb);
			lJavaScript.Text = sb.ToString();

			DomLib.Setup(Page);
		}

        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
            user = DravaTor.C.User.Current;

            // With DenyCustomization set, both column sections are hidden, and Save leaves the
            // stored column lists untouched.
            Table3.Visible = Table4.Visible = !QS.DenyCustomization;
            Table5.Visible = user.AdministratorRights || user.LikeAdministrator;

            // The four titles pair by position with Table2, Table3, Table4 and Table5.
            DravaTor.C.HeaderTable.Init(
                Table1, HeaderTable, hfHeader, lblHeaderJavaScript,
                new string[] { user.Dictionary[385], user.Dictionary[1042], user.Dictionary[993], user.Dictionary[828] },
                new HtmlTable[] { Table2, Table3, Table4, Table5 },
                TableButtons);
        }
 
        private void InitializeComponent()
        {    
            this.btSave2.Click += new System.EventHandler(this.btSave2_Click);
            this.btSave.Click += new System.EventHandler(this.btSave_Click);
            this.Load += new System.EventHandler(this.Page_Load);
        }
        void Save(ArrayList items, bool rebuildRights)
        {
            // Read once, so every user in the loop is handled the same way.
            bool denyCustomization = QS.DenyCustomization;
            DbConnection conn = new DbConnection(Conn.ConnectionString);
            conn.Open();
            if(rebuildRights)
            {
                items = Rights.SeparateUsers(items, conn);
            }
            DbCommand cmd = new DbCommand(conn);

            foreach(int id in items)
            {
                // Ids of 0 are skipped. A looked-up row id of 0 means a new row, which starts at
                // page 0; an existing row keeps its page index.
                if(id == 0) continue;
                cmd.CommandText = "SELECT id FROM susers_portlet WHERE userid = " + id + " AND query = " + QS.QID;
                int vid = cmd.ExecuteScalar2();
                DataSaver ds0 = new DataSaver("susers_portlet", vid, cmd);
                ds0.Add("userid", id);
                ds0.Add("query", QS.QID);
                if(vid == 0)
                {
                    ds0.Add("currentpageindex", 0);
                }
                ds0.Add("sortcolumn", ddlSortColumn.SelectedValue);
                ds0.Add("sortdirection", ddlSortDirection.SelectedValue);
                ds0.Add("recordsperpage", Parser.ToInt32(ddlRpp.SelectedValue));
                // bool.ToString stores "True" or "False"; Page_Load reads it back with
                // Parser.ToBool.
                ds0.Add("showtooltip", chbShowToolTip.Checked.ToString());

                // Only the settings row is written here: no transaction, and no column rows
                // change.
                if(denyCustomization)
                {
                    ds0.Execute();
                }
                else
                {
                    // ds0 was built on cmd, so setting cmd.Transaction first puts the row save,
                    // the delete and the inserts in one transaction per user. On a failure only
                    // that user's changes roll back; users already handled stay committed.
                    cmd.Transaction = conn.BeginTransaction();
                    try
                    {
                        ds0.Execute();

                        // Delete-then-insert replaces the whole list, and sortid is the 1-based
                        // position. If mlb1 has 12 and 7 selected, the inserts are (sortid 1, type
                        // 1, column 12) and (sortid 2, type 1, column 7).
                        cmd.CommandText = "DELETE FROM susers_portletcolumns WHERE userid = " + id + " AND query = " + QS.QID;
                        cmd.ExecuteNonQuery();
                        ArrayList l = mlb1.Selected;
                        for(int i = 0; i < l.Count; i++)
                        {
                            cmd.CommandText = "INSERT INTO susers_portletcolumns (userid, query, sortid, type, columnid) VALUES (" + id + ", " + QS.QID + ", " + (i + 1) + ", 1, " + Parser.ToInt32(l[i]) + ")";
                            cmd.ExecuteNonQuery();
                        }
                        l = mlb2.Selected;
                        for(int i = 0; i < l.Count; i++)
                        {
                            // Same as above, with type 2 for mlb2's selection and its own sortid
                            // count starting at 1.
                            cmd.CommandText = "INSERT INTO susers_portletcolumns (userid, query, sortid, type, columnid) VALUES (" + id + ", " + QS.QID + ", " + (i + 1) + ", 2, " + Parser.ToInt32(l[i]) + ")";
                            cmd.ExecuteNonQuery();
                        }

                        cmd.Transaction.Commit();
                    }
                    catch(Exception ex)
                    {
                        cmd.Transaction.Rollback();
                        // The rollback runs first; then the exception goes to cmd.ThrowException,
                        // leaving every later user unsaved.
                        cmd.ThrowException(ex, conn);
                    }
                }
            }
            cmd.Dispose();

            // Runs once after every user is saved, and only on the administrator path.
            if(rebuildRights) new ColumnInfo2().RebuildRights();
            conn.Close();
            conn.Dispose();
        }
		private void btSave_Click(object sender, System.EventArgs e)
		{
			// In demo mode nothing is saved, but the window still closes.
			if(!Sys.Demo)
			{
                ArrayList items = new ArrayList();
                items.Add(user.ID);
				Save(items, false);
				Client.RefreshOpener(Response, null);
			}
			Client.Close(Response, vsname);
		}
		private void btSave2_Click(object sender, System.EventArgs e)
		{
			// The rights check is repeated on the server, so this button from a non-administrator
			// saves nothing and only closes the window.
			if(!Sys.Demo && (user.AdministratorRights || user.LikeAdministrator))
			{
				Save(mlbu.Selected, true);
				Client.RefreshOpener(Response, null);
			}
			Client.Close(Response, vsname);
		}
	}
}
