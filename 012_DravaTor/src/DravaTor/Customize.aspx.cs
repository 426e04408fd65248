/*
 * Lets the current user customize the portlet whose query id comes from the qid query string. On
 * the first request it fills the sort, page-size and tooltip controls and two column pickers from
 * the query's form, then preselects the user's stored susers_portlet values. Page view state lives
 * in the session, not in the page. Saving writes one susers_portlet row and replaces that user's
 * susers_portletcolumns rows inside one transaction per user. The administrator button does this
 * for every user and then calls RebuildRights, and both buttons close the window afterwards.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using DravaTor.C;

namespace DravaTor
{
    public class Portlet_Customize : System.Web.UI.Page
    {
        protected HtmlTable Table1;
        protected DropDownList ddlSortDirection;
        protected DropDownList ddlSortColumn;
        protected Label lblSortColumn;
        protected System.Web.UI.WebControls.Table HeaderTable;
        protected HtmlInputHidden hfHeader;
        protected HtmlTable Table2;
        protected Label lblHeaderJavaScript;
        protected Label lblRpp;
        protected DropDownList ddlRpp;
        protected Literal lTitle;
        protected Label lblWait;
        protected Button btSave;
        protected HtmlTable ToolbarTable;
        protected Label lblColumns1;
        protected HtmlTable Table3;
        protected HtmlTable Table4;
        protected Label lblColumns2;
        protected Button btSaveToAllUsers;
        protected MultiListBox mlb1;
        protected Literal lTitleText;
        protected CheckBox chbShowToolTip;
        protected Label lblOptions;
        protected MultiListBox mlb2;

        /// <summary>
        /// View state goes through one fixed session key, so every copy of this page open in the
        /// same session shares it, and a load returns whatever the last save stored.
        /// </summary>
        protected override object LoadPageStateFromPersistenceMedium()
        {
            return Session["ViewState_Portlet_Customize"];
        }
        protected override void SavePageStateToPersistenceMedium(object viewState)
        {
            Session["ViewState_Portlet_Customize"] = viewState;
            // An empty __VIEWSTATE field still goes into the form, while the real state stays in
            // Session.
            this.RegisterHiddenField("__VIEWSTATE", "");
        }
        /// <summary>
        /// This is parsed again on each access. A value of 0 hides Table1 and skips all loading
        /// below.
        /// </summary>
        private int nQID { get { return DravaTor.C.Parser.ToInt32(Request.QueryString["qid"]); } }

        private void Page_Load(object sender, System.EventArgs e)
        {
            // Controls are filled only on the first request. On a postback their values come back
            // through the session view state, so Save reads the user's edits.
            if (!Page.IsPostBack)
            {
                Table1.Visible = nQID != 0;
                if (Table1.Visible)
                {
                    SqlConnection conn = new SqlConnection(DravaTor.C.Conn.ConnectionString);
                    conn.Open();
                    DravaTor.C.User user = DravaTor.C.User.Current;
                    C.QueryBuilder qb = new C.QueryBuilder(nQID, false, conn);
                    // The name is looked up by Sys.QS_ID rather than nQID, and then wrapped in a
                    // caption with one variant per language.
                    lTitleText.Text = DravaTor.C.Portlets.Name(DravaTor.C.Sys.QS_ID, conn);
                    lTitleText.Text = DravaTor.C.Dictionary.Get("Nastavení portletu \"" + lTitleText.Text + "\"", "Customize Portlet \"" + lTitleText.Text + "\"", "Portlet \"" + lTitleText.Text + "\" anpassen", "R&egrave;glage de Portlet \"" + lTitleText.Text + "\"");
                    chbShowToolTip.Text = DravaTor.C.Dictionary.ShowToolTip;
                    btSave.Text = Dictionary.Save;
                    Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait);
                    btSaveToAllUsers.Visible = user.Administrator;
                    if (btSaveToAllUsers.Visible)
                    {
                        btSaveToAllUsers.Text = Dictionary.SaveToAll;
                        Client.SetWaitButton(ToolbarTable, 0, btSaveToAllUsers, lblWait);
                    }
                    ColumnInfo2.ddl_Fill_Sorting(ddlSortColumn, qb.FormInfo.ID, 0, false, conn);
                    ddlSortDirection.Items.Add(new ListItem(DravaTor.C.Dictionary.Ascending, "ASC"));
                    ddlSortDirection.Items.Add(new ListItem(DravaTor.C.Dictionary.Descending, "DESC"));
                    ddlRpp.Items.Add("1");
                    ddlRpp.Items.Add("5");
                    // The page-size choices become 1, 5, 10, 20, …, 100. The value 10 is
                    // preselected unless a stored row overrides it below.
                    for (int i = 1; i <= 10; i++)
                        ddlRpp.Items.Add((i * 10).ToString());
                    DravaTor.C.Controls.ddl_SelectValue(this.ddlRpp, "10");
                    // Only the first matching row is read. If there is none, the defaults set
                    // above stay.
                    SqlDataReader dr = new SqlCommand("SELECT * FROM [susers_portlet] WHERE [user] = " + user.ID + " AND [query] = " + this.nQID, conn).ExecuteReader();
                    if (dr.Read())
                    {
                        DravaTor.C.Controls.ddl_SelectValue(this.ddlSortColumn, dr["sortcolumn"].ToString());
                        DravaTor.C.Controls.ddl_SelectValue(this.ddlSortDirection, dr["sortdirection"].ToString());
                        DravaTor.C.Controls.ddl_SelectValue(this.ddlRpp, dr["recordsperpage"].ToString());
                        this.chbShowToolTip.Checked = Parser.ToBool(dr["showtooltip"]);
                    }
                    dr.Close();
                    // mlb1 supplies the columns saved with type 1 and allows at most 5 selections.
                    // mlb2 supplies the detail columns saved with type 2.
                    mlb1.Available = ColumnInfo2.Get(qb.FormInfo.ID, qb.FormInfo2.ID, true, false, true, conn);
                    mlb1.InsertInternalIDToAvailable();
                    mlb1.Selected = Parser.ToArray(ColumnInfo2.PortletColumns(qb, user, conn), "columnid");
                    mlb1.SetMax(5, Dictionary.Get("Maximální počet vybraných sloupců je " + 5, "Maximal count of selected columns is " + 5, "Maximale Anzahl den ausgewählten Spalten ist " + 5, "Le nombre maximal de colonnes sélectionnées est " + 5));
                    mlb1.Width = 400;

                    mlb2.Available = ColumnInfo2.Get(qb.FormInfo.ID, true, true, true, conn);
                    mlb2.InsertInternalIDToAvailable();
                    mlb2.InsertSpaceToAvailable();
                    mlb2.Selected = Parser.ToArray(ColumnInfo2.PortletColumns_Detail(this.nQID, user, conn), "columnid");
                    mlb2.Width = 400;

                    conn.Close(); conn.Dispose();
                }
            }

            // This runs on postbacks too, using the title kept in view state. With qid 0 the title
            // is empty.
            this.lTitle.Text = DravaTor.C.ViewFields.Title.Html(this.lTitleText.Text, C.User.Current);

            this.lblSortColumn.Text = Dictionary.SortColumn;
            this.lblRpp.Text = "<nobr>" + Dictionary.RecordsPerPage;
            this.lblOptions.Text = Dictionary.Options;
            this.lblColumns1.Text = this.lblColumns2.Text =Dictionary.Columns;
        }
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);

            // Pairs the three captions, in order, with Table2, Table3 and Table4 inside Table1. It
            // runs after the button handlers are wired, during init, before Page_Load.
            DravaTor.C.HeaderTable.Init(this.Table1, this.HeaderTable, this.hfHeader, this.lblHeaderJavaScript,
                                    new string[] { Dictionary.General, Dictionary.Table, Dictionary.ToolTip }, new HtmlTable[] { this.Table2, this.Table3, this.Table4 }, null
                                );
        }
		private void InitializeComponent()
		{
            this.btSave.Click += new System.EventHandler(this.btSave_Click);
            this.btSaveToAllUsers.Click += new System.EventHandler(this.btSaveToAllUsers_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

        /// <summary>
        /// Writes the form's current settings for the current user, or for every user when allUsers
        /// is true. Connections and commands are closed before any exception is rethrown.
        /// </summary>
        private void Save(bool allUsers)
        {
            SqlConnection conn = new SqlConnection(DravaTor.C.Conn.ConnectionString);
            conn.Open();
            SqlCommand exec = new SqlCommand();
            exec.Connection = conn;
            // Without the WHERE clause every row in susers is selected, so each user receives the
            // same settings.
            DataTable dt = Sys.DT("SELECT [id] FROM [susers]" + (allUsers ? "" : " WHERE [id] = " + DravaTor.C.User.Current.ID), conn);
            for (int u = 0; u < dt.Rows.Count; u++)
            {
                int nUSER = (int)dt.Rows[u]["id"];
                exec.CommandText = "SELECT [id] FROM [susers_portlet] WHERE [user] = " + nUSER + " AND [query] = " + nQID;
                // The result is 0 when the user has no row yet. In that case only the new row gets
                // currentpageindex 0, and an existing row keeps its page index.
                int nSPORTLET = Parser.ToInt32(exec.ExecuteScalar());
                DataSaver dsInfo = new DataSaver("susers_portlet", nSPORTLET, exec);
                dsInfo.Add("user", nUSER);
                dsInfo.Add("query", nQID);
                if (nSPORTLET == 0)
                    dsInfo.Add("currentpageindex", 0);
                dsInfo.Add("sortcolumn", this.ddlSortColumn.SelectedValue);
                dsInfo.Add("sortdirection", this.ddlSortDirection.SelectedValue);
                dsInfo.Add("recordsperpage", Parser.ToInt32(this.ddlRpp.SelectedValue));
                dsInfo.Add("showtooltip", this.chbShowToolTip.Checked.ToString());
                // Each user gets a separate transaction. If a later user fails, earlier users stay
                // committed and the loop ends with the rethrow.
                SqlTransaction tr = conn.BeginTransaction();
                exec.Transaction = tr;
                try
                {
                    dsInfo.Execute();
                    // Columns are replaced, not merged. All of this user's rows for the query are
                    // deleted, then the current selections are inserted in list order.
                    exec.CommandText = "DELETE FROM [susers_portletcolumns] WHERE [user] = " + nUSER + " AND [query] = " + nQID;
                    exec.ExecuteNonQuery();

                    string[] aIDs = this.mlb1.Selected;
                    for (int i = 0; i < aIDs.Length; i++)
                    {
                        exec.Parameters.Clear();
                        // sortid is the 1-based position in the selection. For example, a
                        // selection of ["a","b"] gives (sortid 1, type 1, "a") and (sortid 2, type
                        // 1, "b").
                        exec.Parameters.Add("@column", aIDs[i]);
                        exec.CommandText = "INSERT INTO [susers_portletcolumns] ([user], [query], [sortid], [type], [column]) " +
                                                        "VALUES (" + nUSER + ", " + nQID + ", " + (i + 1) + ", 1, @column)";
                        exec.ExecuteNonQuery();
                    }

                    aIDs = this.mlb2.Selected;
                    for (int i = 0; i < aIDs.Length; i++)
                    {
                        exec.Parameters.Clear();
                        exec.Parameters.Add("@column", aIDs[i]);
                        exec.CommandText = "INSERT INTO [susers_portletcolumns] ([user], [query], [sortid], [type], [column]) " +
                                                        "VALUES (" + nUSER + ", " + nQID + ", " + (i + 1) + ", 2, @column)";
                        exec.ExecuteNonQuery();
                    }
                    // Clearing the parameters keeps the @column value out of the next user's
                    // SELECT, which reuses this command.
                    exec.Parameters.Clear();
                    tr.Commit();
                }
                catch (Exception ex)
                {
                    tr.Rollback();
                    exec.Dispose();
                    conn.Close(); conn.Dispose();
                    throw ex;
                }
            }
            exec.Dispose();
            conn.Close(); conn.Dispose();

            // Rights are rebuilt only after an all-users save, and only once the connection is
            // closed.
            if (allUsers)
                new DravaTor.C.ColumnInfo2().RebuildRights();
        }

        private void btSave_Click(object sender, System.EventArgs e)
        {
            // In WebDemo mode nothing is saved or refreshed, but the window still closes.
            if (!DravaTor.C.Sys.WebDemo)
            {
                this.Save(false);
                Client.RefreshOpener(null);
            }
            Client.CloseWindow();
        }

        private void btSaveToAllUsers_Click(object sender, System.EventArgs e)
        {
            // Administrator rights are checked again here, independent of the button's visibility.
            if (!DravaTor.C.Sys.WebDemo && DravaTor.C.User.Current.Administrator)
            {
                this.Save(true);
                Client.RefreshOpener(null);
            }
            Client.CloseWindow();
        }
    }
}
