/*
 * Edits one calendar view field, chosen by the query-string ID, in a pop-up administration window.
 * OnInit resolves the current user, builds the tabbed header and hooks the query builder's button.
 * On the first request only, Page_Load loads the Calendar record into the controls and calls
 * LoadColumns; labels, validators and client script are rebuilt on every request. LoadColumns
 * reads the chosen query's columns to fill the date and column pickers and preselects the stored
 * defaults. Saving writes the record and replaces its default column rows in one transaction, then
 * clears caches and closes the window.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using DravaTor.C.ViewFields;
using Button = System.Web.UI.WebControls.Button;
using TextBox = System.Web.UI.WebControls.TextBox;
using DravaTor.Web;
using DravaTor.C;

namespace DravaTor.ViewFields
{
    public class Calendar_Control : System.Web.UI.Page
    {
        protected RequiredFieldValidator rfvName;
        protected HtmlTable Table1;
        protected TextBox tbName;
        protected HtmlGenericControl lblName;
        protected HtmlTable Table2;
        protected Label lblHeaderJavaScript;
        protected Table HeaderTable;
        protected HtmlInputHidden hfHeader;
        protected Literal lJavaScript;
        protected HtmlGenericControl lblQuery;
        protected RequiredFieldValidator rfvQuery;
        protected RangeValidator rvQuery;
        protected QueryBuilder QueryBuilder1;
        protected HtmlGenericControl lblFrom;
        protected DropDownList ddlFrom;
        protected HtmlGenericControl lblTo;
        protected DropDownList ddlTo;
        protected RequiredFieldValidator rfvTo;
        protected RequiredFieldValidator rfvFrom;
        protected MultiListBox mlb1;
        protected MultiListBox mlb2;
        protected HtmlGenericControl lblColor;
        protected TextBox tbColor;
        protected HtmlGenericControl lblOptions;
        protected CheckBox chbMultiCalendar;
        protected Literal lTitle;
        protected HtmlTable Table3;
        protected HtmlGenericControl lblRights;
        protected Label lblWait;
        protected Button btDelete;
        protected Button btSave;
        protected HtmlTable ToolbarTable;
        protected HtmlTable Table6;
        protected HtmlGenericControl lblColumns1;
        protected HtmlTable Table4;
        protected HtmlGenericControl lblColumns2;
        protected HtmlTable Table5;
        protected Literal l;
        protected CheckBox chbDenyOpen;
        protected HtmlImage imcp;
        protected MultiListBox Rights1;
        protected CheckBox chbHideHolidays;
        protected Literal vsjs;
        protected ValidationSummary vs;
        protected HtmlTable Table7;
        protected DropDownList ddlLocation;
        protected HtmlGenericControl lblLocation;
        protected CheckBox chbNew;
        protected DropDownList ddlFromTo;
        protected HtmlGenericControl lblFromTo;
        protected HtmlAnchor cp;
        /// <summary>
        /// Assigned in OnInit before any handler runs; Page_Load, Save and the click handlers all
        /// read rights and localized text from it.
        /// </summary>
        private DravaTor.C.User user;

        /// <summary>
        /// View state goes through the ViewState helper's Decompress and Compress instead of the
        /// page's default persistence, so these two overrides must stay paired.
        /// </summary>
        protected override object LoadPageStateFromPersistenceMedium() { return DravaTor.Web.ViewState.Decompress(this.Page); }
        protected override void SavePageStateToPersistenceMedium(object viewState) { DravaTor.Web.ViewState.Compress(this.Page, viewState); }


        private void Page_Load(object sender, System.EventArgs e)
        {

            // Non-administrators get the window closed before anything is loaded; Save and the
            // button handlers check the same right again.
            if (!user.AdministratorRights) DravaTor.C.Client.Close(Response);

            // Controls are filled from the database only on the first request; on postback they
            // keep the posted values, which refilling here would overwrite.
            if (!this.Page.IsPostBack)
            {
                DbConnection conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
                conn.Open();

                chbNew.Text = user.Dictionary[57];
                chbDenyOpen.Text = user.Dictionary[278];
                chbHideHolidays.Text = user.Dictionary[414];

                btSave.Text = user.Dictionary[819];
                C.Client.SetWaitButton(this.ToolbarTable, 0, btSave, this.lblWait, user);
                btDelete.Text = user.Dictionary[250];
                C.Client.SetWaitButton(this.ToolbarTable, 0, btDelete, this.lblWait, user);

                this.mlb1.EnableValidator(user.Dictionary[971]);

                // An ID of 0 means a new calendar; the form is still filled from the object built
                // for it.
                DravaTor.C.ViewFields.Calendar c = new C.ViewFields.Calendar(C.QS.ID, conn);
                // Delete is enabled only for an existing record that is not marked as system.
                if (c.ID != 0 && !c.System) DravaTor.C.Client.ActivateDelete(this.btDelete, user.Dictionary[177], user);

                tbName.Text = c.Name;
                QueryBuilder1.Query = c.Query;
                tbColor.Text = c.Color;
                chbMultiCalendar.Checked = c.MultiCalendar;
                chbNew.Checked = c.NewRecord;
                chbDenyOpen.Checked = c.DenyOpen;
                chbHideHolidays.Checked = c.HideHolidays;

                // A new calendar starts with the rights stored for the view page it is created on;
                // an existing one shows its own rights.
                this.Rights1.Selected = c.ID == 0 ? C.ViewPageInfo.LoadRights(C.QS.ViewPage, conn) : c.Rights;

                QueryBuilder1.DefaultViewPage = C.QS.ViewPage;
                QueryBuilder1.FillControl_ViewPage("Calendar", conn);

                // Passes the already open connection so LoadColumns does not open a second one.
                LoadColumns(conn);

                C.ColorPicker.SetupTextBox(this.tbColor, this.cp, this.imcp, this.l, this.Page.IsPostBack, user);

                C.ViewFieldInfo.FillRightsControl(Rights1, conn);
                C.ViewFieldInfo.FillAdministration(c.ID, ddlLocation, user, conn);

                conn.Close();
                conn.Dispose();
            }

            // Runs on every request, postbacks included.
            this.lTitle.Text = C.ViewFields.Title.Html("Calendar", user);
            C.Controls.Fill(this.lblName, C.Html.RequiredField(user.Dictionary[602]), this.tbName);
            C.Controls.Fill(this.rfvName, user.Dictionary[602]);
            C.Controls.Fill(this.lblQuery, C.Html.RequiredField(user.Dictionary[232]), this.QueryBuilder1);
            C.Controls.Fill(this.rfvQuery, user.Dictionary[232]);
            C.Controls.Fill(this.rvQuery, user.Dictionary[232]);
            // Both validators point at the query builder's inner text box by UniqueID, so an empty
            // or out-of-range query fails validation and blocks saving.
            this.rfvQuery.ControlToValidate = this.rvQuery.ControlToValidate = this.QueryBuilder1.Query_TextBox.UniqueID;
            C.Controls.Fill(this.lblFromTo, user.Dictionary[373] + "-" + user.Dictionary[985], this.ddlFromTo);
            C.Controls.Fill(this.lblFrom, C.Html.RequiredField(user.Dictionary[373]), this.ddlFrom);
            C.Controls.Fill(this.rfvFrom, user.Dictionary[373]);
            C.Controls.Fill(this.lblTo, C.Html.RequiredField(user.Dictionary[985]), this.ddlTo);
            C.Controls.Fill(this.rfvTo, user.Dictionary[985]);
            C.Controls.Fill(this.lblColor, user.Dictionary[143], this.tbColor);
            C.Controls.Fill(this.lblOptions, user.Dictionary[705], null);

            C.Controls.Fill(this.lblColumns1, user.Dictionary[155], null);
            C.Controls.Fill(this.lblColumns2, user.Dictionary[155], null);
            C.Controls.Fill(this.lblRights, user.Dictionary[807], null);

            C.Controls.Fill(this.lblLocation, user.Dictionary[1131], this.ddlLocation);

            C.Validation.Setup(this.vs, user);

            // Script is rebuilt per request: shared header script, image setup, focus on the name
            // box, and an lo function that sets docready and resizes Table1.
            StringBuilder sb = new StringBuilder();
            Client.JavaScript1(sb);
            C.Client.Images(sb, true, false, null, false, user);
            sb.Append(Client.Focus(tbName));
            sb.Append("function lo() { docready = true; ");
            sb.Append(C.Client.Resize(this.Table1, false));
            sb.Append(" }");
            Client.JavaScript2(sb);
            lJavaScript.Text = sb.ToString();

            DomLib.Setup(this.Page);
        }

        /// <summary>
        /// Fills the date and column pickers from the current query's columns and selects the
        /// stored defaults; runs on first load and again whenever the query builder's button is
        /// clicked.
        /// </summary>
        internal void LoadColumns(DbConnection conn)
        {

            // opened records whether this method owns the connection, so only a connection it
            // created is closed at the end; passing null makes it open one.
            bool opened = conn == null;
            if (opened)
            {
                conn = new DbConnection(C.Conn.ConnectionString);
                conn.Open();
            }


            // dt_tcc holds the query's columns; dt_tcd holds the stored default column rows, each
            // read for its ctype code and columnid.
            C.QueryBuilder qb = new C.QueryBuilder(QueryBuilder1.Query, user, conn);
            DataTable dt_tcc = C.ColumnInfo.Get(qb, true, false, user, conn);
            DataTable dt_tcd = C.DefaultColumns.Get(qb, user, conn);

            C.Controls.ddl_Fill(this.ddlFromTo, "", dt_tcc);
            // The blank item with value "0" means no combined from-to column; Save writes no row
            // for it.
            this.ddlFromTo.Items.Insert(0, new ListItem("", "0"));

            C.Controls.ddl_Fill(this.ddlFrom, "", dt_tcc);
            C.Controls.ddl_Fill(this.ddlTo, "", dt_tcc);
            mlb1.SetAvailable(dt_tcc);
            mlb2.SetAvailable(dt_tcc);
            // From and To accept only Date columns, so any other column is removed from both after
            // they were filled with every column; ddlFromTo and the two multi-list boxes keep all
            // columns.
            foreach (DataRow dr in dt_tcc.Rows)
            {
                if (DbType.GetType(dr["type"].ToString(), dr["validation"].ToString()) != "Date")
                {
                    ddlFrom.Items.Remove(this.ddlFrom.Items.FindByValue(dr["id"].ToString()));
                    ddlTo.Items.Remove(this.ddlTo.Items.FindByValue(dr["id"].ToString()));
                }
            }

            ArrayList selected = new ArrayList();
            ArrayList selected2 = new ArrayList();
            // Each default row's ctype picks its target: 7 the from-to list, 0 From, 1 To, 2 and 3
            // collect ids for mlb1 and mlb2; other codes are ignored. For example rows (0, 12),
            // (2, 5) and (2, 8) select 12 in From and preselect 5 and 8 in mlb1.
            foreach (DataRow dr in dt_tcd.Rows)
            {
                switch (Parser.ToInt32(dr["ctype"]))
                {

                    case 7:
                        C.Controls.ddl_SelectValue(this.ddlFromTo, dr["columnid"].ToString());
                        break;

                    case 0:
                        C.Controls.ddl_SelectValue(this.ddlFrom, dr["columnid"].ToString());
                        break;
                    case 1:
                        C.Controls.ddl_SelectValue(this.ddlTo, dr["columnid"].ToString());
                        break;
                    case 2:
                        selected.Add(dr["columnid"].ToString());
                        break;
                    case 3:
                        selected2.Add(dr["columnid"].ToString());
                        break;

                }
            }
            mlb1.Selected = selected;
            mlb2.Selected = selected2;



            qb.Dispose();
            qb = null;
            dt_tcc.Dispose();
            dt_tcc = null;
            dt_tcd.Dispose();
            dt_tcd = null;


            if (opened)
            {
                conn.Close();
                conn.Dispose();
            }

        }

        #region Web Form Designer generated code
        /// <summary>
        /// Runs before Page_Load, which reads user on its first line, so user must be assigned
        /// here.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
            user = C.User.Current;

            // Table7, the fifth tab, is shown only when editing an existing calendar.
            Table7.Visible = !(C.QS.ID == 0);

            // The five captions pair by position with the five tables, so a new tab needs an entry
            // at the same place in both arrays.
            C.HeaderTable.Init(Table1, this.HeaderTable, this.hfHeader, this.lblHeaderJavaScript, new string[] { user.Dictionary[385], user.Dictionary[971], user.Dictionary[993], user.Dictionary[807], user.Dictionary[45] }, new HtmlTable[] { Table2, Table4, Table5, Table6, Table7 }, null);

            // Clicking the query builder's button reloads the column pickers for the edited query.
            QueryBuilder1.Button.Click += new EventHandler(Button_Click);

        }

        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btSave.Click += new System.EventHandler(this.btSave_Click);
            this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
            this.Load += new System.EventHandler(this.Page_Load);

        }
        #endregion


        /// <summary>
        /// Returns the saved record id, or the unchanged query-string id when the user lacks
        /// administrator rights or demo mode is on.
        /// </summary>
        private int Save()
        {

            int id = C.QS.ID;

            if (!user.AdministratorRights || C.Sys.Demo) return id;

            DbConnection conn = new DbConnection(C.Conn.ConnectionString);
            conn.Open();

            DravaTor.C.ViewFields.Calendar c = new DravaTor.C.ViewFields.Calendar(id, conn);

            c.ViewPage = Parser.ToInt32(this.ddlLocation.SelectedValue);
            c.Name = this.tbName.Text;
            c.Query = QueryBuilder1.Query;
            c.Color = this.tbColor.Text;
            c.MultiCalendar = this.chbMultiCalendar.Checked;
            c.NewRecord = this.chbNew.Checked;
            c.DenyOpen = this.chbDenyOpen.Checked;
            c.HideHolidays = this.chbHideHolidays.Checked;
            c.Rights = Rights1.Selected;



            // Default column rows are keyed by the query id parsed from the builder's text, not by
            // the calendar id.
            int query = Parser.ToInt32(QueryBuilder1.Query);

            DbCommand comm = new DbCommand(conn);
            comm.Transaction = conn.BeginTransaction();

            try
            {

                id = c.Save(comm);

                // Deleting every row for the query before reinserting makes the save a full
                // replacement: a column dropped from a list loses its row, and saving twice adds
                // no duplicates.
                comm.CommandText = "DELETE FROM sdefaultcolumns WHERE query = " + query;
                comm.ExecuteNonQuery();

                // "0" is the blank item added in LoadColumns, so nothing is stored when no from-to
                // column is chosen.
                if (this.ddlFromTo.SelectedValue != "0")
                {
                    comm.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + query + ", 1, " + (int)ColumnInfoType.CalendarFromTo + ", " + Parser.ToInt32(this.ddlFromTo.SelectedValue) + ")";
                    comm.ExecuteNonQuery();

                }

                // From gets sortid 1 and To sortid 2; both are inserted without a check, as their
                // required validators demand a value.
                comm.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + query + ", 1, " + (int)ColumnInfoType.CalendarFrom + ", " + Parser.ToInt32(this.ddlFrom.SelectedValue) + ")";
                comm.ExecuteNonQuery();

                comm.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + query + ", 2, " + (int)ColumnInfoType.CalendarTo + ", " + Parser.ToInt32(this.ddlTo.SelectedValue) + ")";
                comm.ExecuteNonQuery();


                ArrayList al = mlb1.Selected;
                // sortid follows list order from 1, so three selected columns get 1, 2 and 3; mlb2
                // numbers its rows again from 1.
                for (int i = 0; i < al.Count; i++)
                {
                    comm.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + query + ", " + (i + 1) + ", " + (int)ColumnInfoType.TableColumn + ", " + Parser.ToInt32(al[i]) + ")";
                    comm.ExecuteNonQuery();
                }

                al = mlb2.Selected;
                for (int i = 0; i < al.Count; i++)
                {
                    comm.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + query + ", " + (i + 1) + ", " + (int)ColumnInfoType.ListColumn + ", " + Parser.ToInt32(al[i]) + ")";
                    comm.ExecuteNonQuery();
                }

                comm.Transaction.Commit();


                // Caches are cleared only after the commit, so a failed save leaves them as they
                // were.
                C.ViewFieldInfo.ClearCache(true, conn);
                C.DefaultColumns.ClearCache(true, conn);

            }
            catch (Exception ex)
            {
                // Rolls back the calendar row and any default column rows written so far in this
                // transaction.
                comm.Transaction.Rollback();
                comm.ThrowException(ex, conn);
            }

            comm.Dispose();



            // Tests the original query-string id, not the returned one, so this runs only after a
            // new calendar was created, and gets its new id.
            if (C.QS.ID == 0)
            {
                C.DragDrop.SaveNewViewField(id, user, conn);
            }

            conn.Close();
            conn.Dispose();

            return id;

        }


        /// <summary>
        /// Server-side validation runs first; on failure the method returns before anything is
        /// written or the window is closed.
        /// </summary>
        private void btSave_Click(object sender, System.EventArgs e)
        {
            if (!C.Validation.Validate(this.Page, this.vs, this.vsjs)) return;

            if (user.AdministratorRights && !C.Sys.Demo)
            {
                this.Save();

                C.Client.RefreshOpener(Response, "main");
            }
            // Closes the window whether or not anything was saved.
            C.Client.Close(Response);
        }



        private void btDelete_Click(object sender, System.EventArgs e)
        {

            if (user.AdministratorRights && !C.Sys.Demo)
            {
                DbConnection conn = new DbConnection(C.Conn.ConnectionString);
                conn.Open();

                // ViewFieldInfo.Delete receives mds, and mds.Execute then runs on the open
                // connection before the caches are cleared.
                MultipleDataSaver mds = new MultipleDataSaver();
                C.ViewFieldInfo.Delete(C.QS.ID, null, false, mds, conn);
                mds.Execute(conn);
                C.ViewFieldInfo.ClearCache(true, conn);
                C.Script.ClearCache(true, conn);

                conn.Close();
                conn.Dispose();

                C.Client.RefreshOpener(Response, "main");
            }
            C.Client.Close(Response);
        }



        /// <summary>
        /// Passes null so LoadColumns opens its own connection for this postback.
        /// </summary>
        private void Button_Click(object sender, System.EventArgs e)
        {
            LoadColumns(null);
        }

    }
}
