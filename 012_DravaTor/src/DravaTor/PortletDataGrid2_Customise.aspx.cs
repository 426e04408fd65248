/*
 * Popup page where a user sets rows-per-page for one portlet query, and where administrators can
 * apply that value to chosen users and groups. Its view state lives in the session under a
 * page-specific key instead of in the page. On the first request with a nonzero query id it builds
 * the title and buttons and preselects the user's stored value from susers_portlet. Saving inserts
 * or updates one susers_portlet row per user, refreshes the opener and closes the window.
 */
using System;
using System.Collections;
using System.Text;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor
{
    public class PortletDataGrid2_Customise : System.Web.UI.Page
    {
        /// <summary>
        /// Session key for this page's view state; Client.Close receives it too.
        /// </summary>
        const string vsname = "VSPDG2C";
        protected System.Web.UI.HtmlControls.HtmlTable Table1;
        protected System.Web.UI.WebControls.Table HeaderTable;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
        protected System.Web.UI.HtmlControls.HtmlTable Table2;
        protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblRpp;
        protected System.Web.UI.WebControls.DropDownList ddlRpp;
        protected System.Web.UI.WebControls.Literal lTitle;
        protected System.Web.UI.WebControls.Label lblWait;
        protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
        protected System.Web.UI.WebControls.Literal lTitleText;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblUsers;
        protected System.Web.UI.WebControls.Button btSave;
        protected System.Web.UI.WebControls.Button btSave2;
        protected System.Web.UI.HtmlControls.HtmlTable TableButtons;
        protected System.Web.UI.HtmlControls.HtmlTable Table3;
        protected System.Web.UI.WebControls.Literal lJavaScript;
        protected MultiListBox mlbu;
        private User user;

        /// <summary>
        /// Two windows of this page in one session share this key, so the later save overwrites the
        /// earlier state.
        /// </summary>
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
				// The assignment inside the condition shows Table1 only when a query id is given.
				// With no id, nothing is loaded.
				if(Table1.Visible = QS.QID != 0)
				{
					DbConnection conn = new DbConnection(Conn.ConnectionString);
					conn.Open();
					C.QueryBuilder qb = new C.QueryBuilder(QS.QID, user, conn);
					lTitleText.Text = C.Portlets.Name(QS.ID, user, conn);
					// The dictionary entry is used as a format string, with the portlet name as
					// its one argument.
					lTitleText.Text = string.Format(user.Dictionary[220], lTitleText.Text);
					btSave.Text = user.Dictionary[819];
					Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
					// The second save button and the group and user list exist only for
					// administrators or users who act like them.
					if(btSave2.Visible = user.AdministratorRights || user.LikeAdministrator)
					{
						btSave2.Text = user.Dictionary[828];
						Client.SetWaitButton(ToolbarTable, 0, btSave2, lblWait, user);
						Rights.FillGroupsUsers(mlbu, conn);
					}
					// Defaults to 10 rows, then switches to the stored value when the user already
					// has a row.
					C.QueryBuilder.FillRpp(ddlRpp, 10);

					DbCommand cmd = new DbCommand("SELECT * FROM susers_portlet WHERE userid = " + user.ID + " AND query = " + QS.QID, conn);
					DbDataReader dr = cmd.ExecuteReader();
					if(dr.Read())
					{
						DravaTor.C.Controls.ddl_SelectValue(ddlRpp, dr["recordsperpage"].ToString());
					}
					dr.Close();
					cmd.Dispose();
					qb.Dispose(); qb = null;
					conn.Close();
					conn.Dispose();
				}
			}

			// Runs on every request; lTitleText keeps its text across postbacks through view
			// state.
			lTitle.Text = C.ViewFields.Title.Html(lTitleText.Text, user);

			DravaTor.C.Controls.Fill(lblRpp, user.Dictionary[767], ddlRpp);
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

            // Table3 holds the user and group list, so it is shown to administrators only.
            Table3.Visible = user.AdministratorRights || user.LikeAdministrator;

            // Titles and tables pair by position: Table2 gets entry 385 and Table3 gets entry 828.
            DravaTor.C.HeaderTable.Init(
                Table1, HeaderTable, hfHeader, lblHeaderJavaScript,
                new string[] { user.Dictionary[385], user.Dictionary[828] },
                new HtmlTable[] { Table2, Table3 },
                TableButtons);
        }
 
        private void InitializeComponent()
        {    
            this.btSave2.Click += new System.EventHandler(this.btSave2_Click);
            this.btSave.Click += new System.EventHandler(this.btSave_Click);
            this.Load += new System.EventHandler(this.Page_Load);
        }
        /// <summary>
        /// When rebuildRights is true, the chosen items go through Rights.SeparateUsers before
        /// saving. Each remaining id gets its own susers_portlet row.
        /// </summary>
        void Save(ArrayList items, bool rebuildRights)
        {
            DbConnection conn = new DbConnection(Conn.ConnectionString);
            conn.Open();
            if(rebuildRights)
            {
                items = Rights.SeparateUsers(items, conn);
            }
            DbCommand cmd = new DbCommand(conn);

            // The loop unboxes each item to int, so any non-int entry throws InvalidCastException.
            foreach(int id in items)
            {
                if(id == 0) continue;
                cmd.CommandText = "SELECT id FROM susers_portlet WHERE userid = " + id + " AND query = " + QS.QID;
                // A result of 0 means the user has no row yet, so a new row starts at page 0. An
                // existing row keeps its page index and only has its row count overwritten.
                int vid = cmd.ExecuteScalar2();
                DataSaver ds0 = new DataSaver("susers_portlet", vid, cmd);
                ds0.Add("userid", id);
                ds0.Add("query", QS.QID);
                if(vid == 0)
                {
                    ds0.Add("currentpageindex", 0);
                }
                ds0.Add("recordsperpage", Parser.ToInt32(ddlRpp.SelectedValue));

                ds0.Execute();
            }
            cmd.Dispose();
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
