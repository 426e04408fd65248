/*
 * Edits one e-mail view field record, chosen by QS.ID where 0 means a new record, for
 * administrators. The record holds two query ids, the columns each query supplies for message
 * roles, a type, options, rights and a location. On the first request Page_Load reads the record
 * and fills both query builders. LoadColumns and LoadColumns2 then build the column dropdowns from
 * each query and preselect its stored default columns, and a query builder's button rebuilds the
 * matching set. btSave_Click rejects duplicate column choices, then Save writes the record and
 * replaces the sdefaultcolumns rows of both queries in one transaction. btDelete_Click removes the
 * record, and both buttons close the window.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor.C;
using DravaTor.C.ViewFields;
using Button = System.Web.UI.WebControls.Button;
using DravaTor.Web;
using Page = System.Web.UI.Page;

namespace DravaTor.ViewFields {
    public class Email_Control : Page {
        protected HtmlTable Table1, Table2, Table3, Table6;
        protected Label lblHeaderJavaScript;
        protected Table HeaderTable;
        protected HtmlInputHidden hfHeader;
        protected HtmlGenericControl lblFrom;
        protected DropDownList ddlFrom;
        protected HtmlGenericControl lblTo;
        protected DropDownList ddlTo;
        protected Literal lTitle;
        protected HtmlGenericControl lblRights;
        protected Label lblWait;
        protected Button btDelete, btSave;
        protected HtmlTable ToolbarTable;
        protected HtmlGenericControl lblSubject, lblDate;
        protected DropDownList ddlSubject, ddlDate;
        protected HtmlGenericControl lblDetails;
        protected DropDownList ddlDetails;
        protected DropDownList ddlLocation;
        protected HtmlGenericControl lblLocation;
        protected HtmlGenericControl lblQuery;
        /// <summary>
        /// Rights chosen for the record; a new record is preselected with the rights of
        /// QS.ViewPage, and Save compares the old and new rights ids to decide whether rights must
        /// be rebuilt.
        /// </summary>
        protected MultiListBox Rights1;
        protected HtmlGenericControl lblText;
        protected DropDownList ddlText;
        protected HtmlGenericControl lblEmail, lblName;
        protected HtmlGenericControl lblQuery2;
        protected RadioButtonList rbl;
        protected DropDownList ddlMobile, ddlEmail, ddlName;
        /// <summary>
        /// Query builder for the e-mail source; its Query id keys the From, Date, To, Subject, Text
        /// and Details defaults in sdefaultcolumns, and its button reloads those dropdowns.
        /// </summary>
        protected QueryBuilder qb;
        protected Literal lJavaScript;
        protected HtmlGenericControl lblType;
        protected CheckBox chbShowToolTip;
        protected HtmlGenericControl lblOptions;
        protected HtmlTable Table4, Table5;
        protected CheckBox chbTimeSpan;
        protected Label lblMessage;
        /// <summary>
        /// Second query builder, filled from the address book list; its Query keys the Name,
        /// E-mail, mobile and help-column defaults.
        /// </summary>
        protected QueryBuilder qb2;
        protected HtmlGenericControl lblHelp;
        protected Literal lSave;
        protected Literal vsjs;
        protected ValidationSummary vs;
        protected HtmlGenericControl lblMobile;
        /// <summary>
        /// Multi-select of extra columns from the second query; Save stores each selected id as
        /// default-column type 2, in selection order.
        /// </summary>
        protected MultiListBox mlb;
        /// <summary>
        /// Current user, assigned in OnInit before Load runs; it supplies the rights check and
        /// every dictionary caption used on the page.
        /// </summary>
        private User user;

        /// <summary>
        /// Page state is read back through the same helper pair that writes it in
        /// SavePageStateToPersistenceMedium, so both overrides must change together or postbacks
        /// cannot restore state.
        /// </summary>
        protected override object LoadPageStateFromPersistenceMedium() {
            return DravaTor.Web.ViewState.Decompress(this.Page);
        }

        protected override void SavePageStateToPersistenceMedium(
            object viewState) {
            DravaTor.Web.ViewState.Compress(this.Page, viewState);
        }

        /// <summary>
        /// Builds the form on the first request; on every request it also sets captions, the client
        /// script and the row visibility that depends on the type radio list.
        /// </summary>
        private void Page_Load(object sender, EventArgs e) {
            // Non-administrators get Close called on the response at once; Save and both button
            // handlers check the same right again.
            if (!user.AdministratorRights) DravaTor.C.Client.Close(this.Response);

            // Record data and dropdown contents load only on the first request; on postbacks the
            // controls keep their values from view state, so the button handlers see what the user
            // chose.
            if (!Page.IsPostBack) {
                // One connection serves every load step in this block and is closed at its end;
                // LoadColumns and LoadColumns2 are given it, so they do not open their own.
                var conn = new DbConnection(Conn.ConnectionString);
                conn.Open();

                chbTimeSpan.Text = user.Dictionary[901];
                chbShowToolTip.Text = user.Dictionary[903];

                btSave.Text = user.Dictionary[819];
                DravaTor.C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
                btDelete.Text = user.Dictionary[250];
                DravaTor.C.Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);

                // The radio list gets two items with values 0 and 1; index 1 is the one that shows
                // Table3 rows 1 to 7, and Save stores SelectedIndex as the record's Type.
                rbl.Items.Add(new ListItem(user.Dictionary[245], 0.ToString()));
                rbl.Items.Add(new ListItem(user.Dictionary[1019], 1.ToString()));

                // QS.ID of 0 loads a new, empty record; Delete is activated only for a stored
                // record that is not a system one.
                var data = new DravaTor.C.ViewFields.Email(QS.ID, conn);
                if (data.ID != 0 && !data.System)
                    DravaTor.C.Client.ActivateDelete(btDelete, "E-Mail", user);

                // The query must be set before LoadColumns, which builds its column list from
                // this.qb.Query.
                qb.Query = data.Query;

                DravaTor.C.Controls.rbl_SelectValue(rbl, data.Type.ToString());

                qb2.Query = data.Query2;
                chbTimeSpan.Checked = data.TimeSpan;
                chbShowToolTip.Checked = data.ShowToolTip;

                // A new record (ID 0) starts with the rights of the current view page; an existing
                // one shows its saved rights.
                Rights1.Selected = data.ID == 0
                                       ? ViewPageInfo.LoadRights(QS.ViewPage, conn)
                                       : data.Rights;

                qb.DefaultViewPage = QS.ViewPage;
                qb.FillControl_ViewPage("eMail", conn);

                // Runs after qb.Query is set and reuses the open connection, which it leaves open
                // for the steps below.
                LoadColumns(conn);

                qb2.DefaultViewPage = QS.ViewPage;
                qb2.FillControl_ViewPage("AddressBook", conn);

                LoadColumns2(conn);

                ViewFieldInfo.FillRightsControl(Rights1, conn);

                //location
                ViewFieldInfo.FillAdministration(data.ID, ddlLocation, user,
                                                 conn);

                // Closed here because this block opened it; the calls after the block do not
                // receive a connection.
                conn.Close();
                conn.Dispose();
            }

            // Everything from here runs on postbacks too, so labels, captions and script are
            // rebuilt on each request.
            lTitle.Text = DravaTor.C.ViewFields.Title.Html("E-Mail", user);
            DravaTor.C.Controls.Fill(lblQuery, user.Dictionary[758], qb);
            DravaTor.C.Controls.Fill(lblQuery2, user.Dictionary[232], qb2);

            lSave.Text = user.Dictionary[825];

            DravaTor.C.Controls.Fill(lblFrom, user.Dictionary[373], ddlFrom);
            DravaTor.C.Controls.Fill(lblDate, user.Dictionary[235], ddlDate);
            DravaTor.C.Controls.Fill(lblTo, user.Dictionary[986], ddlTo);
            DravaTor.C.Controls.Fill(lblSubject, user.Dictionary[936], ddlSubject);
            DravaTor.C.Controls.Fill(lblText, user.Dictionary[971], ddlText);
            DravaTor.C.Controls.Fill(lblDetails, user.Dictionary[283], ddlDetails);
            DravaTor.C.Controls.Fill(lblType, user.Dictionary[1000], rbl);
            DravaTor.C.Controls.Fill(lblName, user.Dictionary[602], ddlName);
            DravaTor.C.Controls.Fill(lblEmail, user.Dictionary[311], ddlEmail);
            DravaTor.C.Controls.Fill(lblMobile, "GSM", ddlMobile);
            DravaTor.C.Controls.Fill(lblHelp, user.Dictionary[409], mlb);
            // Null is passed as the control for section labels that have no single input control.
            DravaTor.C.Controls.Fill(lblOptions, user.Dictionary[705], null);
            DravaTor.C.Controls.Fill(lblRights, user.Dictionary[807], null);

            //location
            DravaTor.C.Controls.Fill(lblLocation, user.Dictionary[1131], ddlLocation);

            Validation.Setup(vs, user);

            // The page script defines lo(), which finds Table3 and sets si to 0 or 1 from
            // whichever radio item is checked, then shows rows 1 to 7 only when si == 1 and
            // resizes Table1. Example: choosing the second item gives si = 1 and jsDisplay(true),
            // so all seven rows appear.
            var sb = new StringBuilder();
            Client.JavaScript1(sb);
            DravaTor.C.Client.Images(sb, true, false, null, false, user);
            sb.Append("function lo() { docready = true; var t = ");
            sb.Append(DravaTor.C.Client.ID(Table3));
            sb.Append(", si = 0; if (" + DravaTor.C.Client.rbl_Checked(rbl, 0)
                      + ") si = 0; else if (" + DravaTor.C.Client.rbl_Checked(rbl, 1)
                      + ") si = 1; t.rows[1].style.display = " +
                      "t.rows[2].style.display = " +
                      "t.rows[3].style.display = " +
                      "t.rows[4].style.display = " +
                      "t.rows[5].style.display = " +
                      "t.rows[6].style.display = " +
                      "t.rows[7].style.display = " +
                      "jsDisplay(si == ");
            sb.Append(1);
            sb.Append("); ");
            sb.Append(DravaTor.C.Client.Resize(Table1, false));
            sb.Append(" }");
            Client.JavaScript2(sb);
            lJavaScript.Text = sb.ToString();

            // Server-side twin of lo(): rows 1 to 7 of Table3 render visible only when the second
            // radio item is selected, and row 0 is never hidden; the row range here and in the
            // script must match.
            bool fld = rbl.SelectedIndex == 1;
            DravaTor.C.Controls.SetDisplay(Table3.Rows[1].Style, fld);
            DravaTor.C.Controls.SetDisplay(Table3.Rows[2].Style, fld);
            DravaTor.C.Controls.SetDisplay(Table3.Rows[3].Style, fld);
            DravaTor.C.Controls.SetDisplay(Table3.Rows[4].Style, fld);
            DravaTor.C.Controls.SetDisplay(Table3.Rows[5].Style, fld);
            DravaTor.C.Controls.SetDisplay(Table3.Rows[6].Style, fld);
            DravaTor.C.Controls.SetDisplay(Table3.Rows[7].Style, fld);

            DomLib.Setup(Page);
        }

        /// <summary>
        /// Fills the six e-mail column dropdowns from the columns of qb's current query and
        /// preselects its stored defaults. A null conn makes the method open and close its own
        /// connection, as the query builder button does; a passed conn is left open for the caller.
        /// </summary>
        internal void LoadColumns(DbConnection conn) {
            bool openConnection = conn == null;

            if (openConnection) {
                conn = new DbConnection(Conn.ConnectionString);
                conn.Open();
            }

            // Local builder made from the control's query id; it shadows the qb field for the rest
            // of the method and is disposed at the end.
            var qb = new DravaTor.C.QueryBuilder(this.qb.Query, user, conn);

            DataTable dt = ColumnInfo.Get(qb, true, false, user, conn);
            DataTable dt2 = DefaultColumns.Get(qb, user, conn);

            // Each list is cleared first so a reload after changing the query drops old columns;
            // the first item has value "0", which Save and btSave_Click treat as no column chosen.
            ddlFrom.Items.Clear();
            ddlFrom.Items.Add(new ListItem(user.Dictionary[668], "0"));
            ddlDate.Items.Clear();
            ddlDate.Items.Add(new ListItem(user.Dictionary[668], "0"));
            ddlTo.Items.Clear();
            ddlTo.Items.Add(new ListItem(user.Dictionary[668], "0"));
            ddlSubject.Items.Clear();
            ddlSubject.Items.Add(new ListItem(user.Dictionary[668], "0"));
            ddlText.Items.Clear();
            ddlText.Items.Add(new ListItem(user.Dictionary[668], "0"));
            ddlDetails.Items.Clear();
            ddlDetails.Items.Add(new ListItem(user.Dictionary[668], "0"));

            // Columns are split by kind: File columns go only to Details, Date columns only to
            // Date, and every other column, including one whose type resolves to null, goes to
            // From, To, Subject and Text.
            foreach (DataRow dr in dt.Rows) {
                if (dr["type"].ToString() == "File") {
                    ddlDetails.Items.Add(new ListItem(dr["name"].ToString(),
                                                      dr["id"].ToString()));
                    continue;
                }

                string type = DbType.GetType(dr["type"].ToString(),
                                             dr["validation"].ToString());
                if (type != null)
                    switch (string.IsInterned(type)) {
                        case "Date":
                            ddlDate.Items.
                            Add(new ListItem(dr["name"].ToString(),
                                             dr["id"].ToString()));
                            // continue skips the general lists, so a Date column is never offered
                            // as From, To, Subject or Text.
                            continue;
                    }

                ddlFrom.Items.Add(new ListItem(dr["name"].ToString(),
                                               dr["id"].ToString()));
                ddlTo.Items.Add(new ListItem(dr["name"].ToString(),
                                             dr["id"].ToString()));
                ddlSubject.Items.Add(new ListItem(dr["name"].ToString(),
                                                  dr["id"].ToString()));
                ddlText.Items.Add(new ListItem(dr["name"].ToString(),
                                               dr["id"].ToString()));
            }

            // Stored default rows carry a ctype code per role: 0 From, 1 Date, 2 To, 3 Subject, 5
            // Text and 4 Details, the same codes Save writes as type, so the two methods must keep
            // this table in step.
            foreach (DataRow dr in dt2.Rows)
                switch (Parser.ToInt32(dr["ctype"])) {
                    case 0:
                        DravaTor.C.Controls.ddl_SelectValue(ddlFrom,
                                                 dr["columnid"].ToString());
                        break;
                    case 1:
                        DravaTor.C.Controls.ddl_SelectValue(ddlDate,
                                                 dr["columnid"].ToString());
                        break;
                    case 2:
                        DravaTor.C.Controls.ddl_SelectValue(ddlTo,
                                                 dr["columnid"].ToString());
                        break;
                    case 3:
                        DravaTor.C.Controls.ddl_SelectValue(ddlSubject,
                                                 dr["columnid"].ToString());
                        break;
                    case 5:
                        DravaTor.C.Controls.ddl_SelectValue(ddlText,
                                                 dr["columnid"].ToString());
                        break;
                    case 4:
                        DravaTor.C.Controls.ddl_SelectValue(ddlDetails,
                                                 dr["columnid"].ToString());
                        break;
                }

            // The local builder and both DataTables are disposed here; the connection is closed
            // below only if this method opened it.
            qb.Dispose();
            qb = null;
            dt.Dispose();
            dt = null;
            dt2.Dispose();
            dt2 = null;

            if (openConnection) {
                conn.Close();
                conn.Dispose();
            }
        }

        /// <summary>
        /// Same pattern as LoadColumns for qb2: String columns fill the Name, E-mail and mobile
        /// dropdowns, the full column table is offered in mlb, and stored defaults are preselected.
        /// </summary>
        internal void LoadColumns2(DbConnection conn) {
            bool openConnection = conn == null;

            if (openConnection) {
                conn = new DbConnection(Conn.ConnectionString);
                conn.Open();
            }

            var qb = new DravaTor.C.QueryBuilder(this.qb2.Query, user, conn);

            DataTable dt = ColumnInfo.Get(qb, true, false, user, conn);
            DataTable dt2 = DefaultColumns.Get(qb, user, conn);

            ddlName.Items.Clear();
            ddlName.Items.Add(new ListItem(user.Dictionary[668], "0"));
            ddlEmail.Items.Clear();
            ddlEmail.Items.Add(new ListItem(user.Dictionary[668], "0"));
            ddlMobile.Items.Clear();
            ddlMobile.Items.Add(new ListItem(user.Dictionary[668], "0"));

            // Only columns whose resolved type is String reach the three dropdowns; other columns
            // are skipped here but still reach mlb through SetAvailable(dt).
            foreach (DataRow dr in dt.Rows)
                switch (DbType.GetType(dr["type"].ToString(),
                                       dr["validation"].ToString())) {
                    case "String":
                        ddlName.Items.Add(new ListItem(dr["name"].ToString(),
                                                       dr["id"].ToString()));
                        ddlEmail.Items.Add(new ListItem(dr["name"].ToString(),
                                                        dr["id"].ToString()));
                        ddlMobile.Items.Add(new ListItem(dr["name"].ToString(),
                                                         dr["id"].ToString()));
                        continue;
                }

            // Codes 0, 1 and 3 select Name, E-mail and mobile; every code-2 row is collected in
            // row order as an mlb selection. Example: default rows (2, 14) and (2, 9) make
            // mlb.Selected hold 14 then 9.
            var sl = new ArrayList();
            foreach (DataRow dr in dt2.Rows)
                switch (Parser.ToInt32(dr["ctype"])) {
                    case 0:
                        DravaTor.C.Controls.ddl_SelectValue(ddlName,
                                                 dr["columnid"].ToString());
                        break;
                    case 1:
                        DravaTor.C.Controls.ddl_SelectValue(ddlEmail,
                                                 dr["columnid"].ToString());
                        break;
                    case 3:
                        DravaTor.C.Controls.ddl_SelectValue(ddlMobile,
                                                 dr["columnid"].ToString());
                        break;
                    case 2:
                        sl.Add(Parser.ToInt32(dr["columnid"]));
                        break;
                }

            mlb.SetAvailable(dt);
            mlb.Selected = sl;

            qb.Dispose();
            qb = null;
            dt.Dispose();
            dt = null;
            dt2.Dispose();
            dt2 = null;

            if (openConnection) {
                conn.Close();
                conn.Dispose();
            }
        }

        #region Web Form Designer generated code

        /// <summary>
        /// Sets up what Load depends on: the button handlers, the current user and the tabbed
        /// header.
        /// </summary>
        protected override void OnInit(EventArgs e) {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);

            // Assigned after base.OnInit and before Page_Load, which reads it on its first line.
            user = DravaTor.C.User.Current;

            // Table6 is shown only for an existing record (QS.ID not 0); it is the fifth table
            // passed to HeaderTable.Init.
            Table6.Visible = QS.ID != 0;

            // The five captions pair by position with the five tables Table2 to Table6.
            DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript,
                             new[]
                                 {
                                     user.Dictionary[385], user.Dictionary[40]
                                     , user.Dictionary[711],
                                     user.Dictionary[807], user.Dictionary[45]
                                 },
                             new[] { Table2, Table3, Table4, Table5, Table6 },
                             null);

            // Each builder's button rebuilds only its own dropdown set.
            qb.Button.Click += Button_Click;
            qb2.Button.Click += Button2_Click;
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.btSave.Click += this.btSave_Click;
            this.btDelete.Click += this.btDelete_Click;
            this.Load += Page_Load;
        }

        #endregion

        /// <summary>
        /// Writes the form into the record and returns its id; for non-administrators or in demo
        /// mode it returns QS.ID without writing. The record save and the replacement of both
        /// queries' default columns share one transaction.
        /// </summary>
        private int Save() {
            int id = QS.ID;
            if (!user.AdministratorRights || Sys.Demo) return id;

            var conn = new DbConnection(Conn.ConnectionString);
            conn.Open();

            var s = new DravaTor.C.ViewFields.Email(id, conn);
            s.ViewPage = Parser.ToInt32(ddlLocation.SelectedValue);
            s.Query = qb.Query;
            s.Type = rbl.SelectedIndex;
            s.Query2 = qb2.Query;
            s.TimeSpan = chbTimeSpan.Checked;
            s.ShowToolTip = chbShowToolTip.Checked;
            // The rights before the change are kept so they can be compared after saving; the new
            // rights come from Rights1.
            ArrayList sl = s.Rights;
            s.Rights = Rights1.Selected;

            // Looks up the user's own row for this record before the transaction starts; when the
            // result is 0, the showfooter and showtooltip update below is skipped.
            var cmd = new DbCommand
                ("SELECT id FROM susers_vf WHERE userid = " + user.ID +
                 " AND dataset = " + id, conn);
            int id2 = cmd.ExecuteScalar2();

            // The transaction sits on cmd, so s.Save, the DataSaver and every DELETE and INSERT
            // below run in it, and a failure in any of them rolls all of them back.
            cmd.Transaction = conn.BeginTransaction();
            try {
                // id takes the value s.Save returns; for a new record that value, not QS.ID, is
                // what SaveNewViewField receives below.
                id = s.Save(cmd);
                // Old defaults for the first query are removed before reinsertion, so a dropdown
                // left on "0" keeps no row.
                cmd.CommandText = "DELETE FROM sdefaultcolumns WHERE query = "
                                  + qb.Query;
                cmd.ExecuteNonQuery();

                if (id2 != 0) {
                    var ds = new DataSaver("susers_vf", id2, cmd);
                    ds.Add("showfooter", chbTimeSpan.Checked.ToString());
                    ds.Add("showtooltip", chbShowToolTip.Checked.ToString());
                    ds.Execute();
                }

                // Rows are inserted only for a nonzero query and only for dropdowns not on "0";
                // sortid follows the dropdown order 1 to 6, while type uses the codes LoadColumns
                // reads back, so Text is type 5 and Details type 4. Example: From on column 12
                // with query 7 inserts (7, 1, 0, 12).
                if (qb.Query != 0) {
                    if (ddlFrom.SelectedValue != "0") {
                        cmd.CommandText =
                            "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" +
                            qb.Query + ", 1, " +
                            0 + ", " +
                            Parser.ToInt32(ddlFrom.SelectedValue) + ")";
                        cmd.ExecuteNonQuery();
                    }
                    if (ddlDate.SelectedValue != "0") {
                        cmd.CommandText =
                            "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" +
                            qb.Query + ", 2, " +
                            1 + ", " +
                            Parser.ToInt32(ddlDate.SelectedValue) + ")";
                        cmd.ExecuteNonQuery();
                    }
                    if (ddlTo.SelectedValue != "0") {
                        cmd.CommandText =
                            "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" +
                            qb.Query + ", 3, " +
                            2 + ", " +
                            Parser.ToInt32(ddlTo.SelectedValue) + ")";
                        cmd.ExecuteNonQuery();
                    }
                    if (ddlSubject.SelectedValue != "0") {
                        cmd.CommandText =
                            "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" +
                            qb.Query + ", 4, " +
                            3 + ", " +
                            Parser.ToInt32(ddlSubject.SelectedValue) + ")";
                        cmd.ExecuteNonQuery();
                    }
                    if (ddlText.SelectedValue != "0") {
                        cmd.CommandText =
                            "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" +
                            qb.Query + ", 5, " +
                            5 + ", " +
                            Parser.ToInt32(ddlText.SelectedValue) + ")";
                        cmd.ExecuteNonQuery();
                    }
                    if (ddlDetails.SelectedValue != "0") {
                        cmd.CommandText =
                            "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" +
                            qb.Query + ", 6, " +
                            4 + ", " +
                            Parser.ToInt32(ddlDetails.SelectedValue) + ")";
                        cmd.ExecuteNonQuery();
                    }
                }

                // The second query's defaults are replaced the same way.
                cmd.CommandText = "DELETE FROM sdefaultcolumns WHERE query = "
                                  + qb2.Query;
                cmd.ExecuteNonQuery();

                // Name, E-mail and mobile take sortid 1 to 3 with types 0, 1 and 3; help columns
                // follow from sortid 4 with type 2. Example: help columns 14 and 9 give (q, 4, 2,
                // 14) and (q, 5, 2, 9).
                if (qb2.Query != 0) {
                    if (ddlName.SelectedValue != "0") {
                        cmd.CommandText =
                            "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" +
                            qb2.Query + ", 1, " +
                            0 + ", " +
                            Parser.ToInt32(ddlName.SelectedValue) + ")";
                        cmd.ExecuteNonQuery();
                    }
                    if (ddlEmail.SelectedValue != "0") {
                        cmd.CommandText =
                            "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" +
                            qb2.Query + ", 2, " +
                            1 + ", " +
                            Parser.ToInt32(ddlEmail.SelectedValue) + ")";
                        cmd.ExecuteNonQuery();
                    }
                    if (ddlMobile.SelectedValue != "0") {
                        cmd.CommandText =
                            "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" +
                            qb2.Query + ", 3, " +
                            3 + ", " +
                            Parser.ToInt32(ddlMobile.SelectedValue) + ")";
                        cmd.ExecuteNonQuery();
                    }

                    ArrayList selected = mlb.Selected;
                    for (int i = 0; i < selected.Count; i++) {
                        cmd.CommandText =
                            "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" +
                            qb2.Query + ", " + (4 + i) + ", " +
                            2 + ", " + selected[i] + ")";
                        cmd.ExecuteNonQuery();
                    }
                }
                // The cache clears after the commit run only when every statement succeeded; on an
                // exception the catch rolls back instead.
                cmd.Transaction.Commit();

                ViewFieldInfo.ClearCache(true, conn);
                DravaTor.C.DefaultColumns.ClearCache(true, conn);
            } catch (Exception ex) {
                cmd.Transaction.Rollback();
                cmd.ThrowException(ex, conn);
            }
            cmd.Dispose();

            // A new record goes to SaveNewViewField with the id from s.Save; an existing one
            // rebuilds rights only when the rights ids differ from the ones taken before the
            // change.
            if (QS.ID == 0)
                C.DragDrop.SaveNewViewField(id, user, conn);
            else if (Rights.Ids(sl) != Rights.Ids(s.Rights))
                new ViewFieldInfo2().RebuildRights();

            conn.Close();
            conn.Dispose();

            return id;
        }

        /// <summary>
        /// Validates, rejects duplicate column choices, saves, refreshes the opener and closes the
        /// window.
        /// </summary>
        private void btSave_Click(object sender, EventArgs e) {
            // On failed validation the handler returns before Close, so the window stays open with
            // the summary.
            if (!Validation.Validate(Page, vs, vsjs)) return;

            // Non-administrators and demo mode skip the checks and Save but still reach Close
            // below.
            if (user.AdministratorRights && !Sys.Demo) {
                var al = new ArrayList();
                // A column may be chosen only once within a group: the list is cleared when
                // ddlName is reached, so the six e-mail dropdowns and the three address dropdowns
                // are checked separately, and "0" never counts. Example: From and To both on 12
                // stop with the message; From on 12 and Name on 12 pass.
                foreach (DropDownList ddl in new[]
                                                 {
                                                     ddlFrom, ddlDate, ddlTo,
                                                     ddlSubject, ddlText,
                                                     ddlDetails, ddlName,
                                                     ddlEmail, ddlMobile
                                                 }) {
                    if (ddl == ddlName) al.Clear();
                    if (ddl.SelectedValue != "0" &&
                        al.Contains(ddl.SelectedValue)) {
                        // Returning here skips Save and Close, leaving the form open with the
                        // message.
                        lblMessage.Text = user.Dictionary[297];
                        return;
                    }
                    al.Add(ddl.SelectedValue);
                }

                Save();
                DravaTor.C.Client.RefreshOpener(Response, "main");
            }

            DravaTor.C.Client.Close(Response);
        }

        /// <summary>
        /// Deletes the record given by QS.ID on its own connection, clears the view field and
        /// script caches and refreshes the opener; Close runs for every user.
        /// </summary>
        private void btDelete_Click(object sender, EventArgs e) {
            if (user.AdministratorRights && !Sys.Demo) {
                var conn = new DbConnection(Conn.ConnectionString);
                conn.Open();

                var cmd = new MultipleDataSaver();
                // Delete is given the saver and the connection; Execute then runs the saver on
                // that connection before the caches are cleared.
                ViewFieldInfo.Delete(QS.ID, null, false, cmd, conn);
                cmd.Execute(conn);

                ViewFieldInfo.ClearCache(true, conn);
                C.Script.ClearCache(true, conn);

                conn.Close();
                conn.Dispose();

                DravaTor.C.Client.RefreshOpener(Response, "main");
            }
            DravaTor.C.Client.Close(Response);
        }

        /// <summary>
        /// Reloads the e-mail column dropdowns after the first query changes; null makes
        /// LoadColumns open its own connection.
        /// </summary>
        private void Button_Click(object sender, EventArgs e) {
            LoadColumns(null);
        }

        /// <summary>
        /// Reloads the name, e-mail, mobile and help columns after the second query changes, again
        /// with LoadColumns2 opening its own connection.
        /// </summary>
        private void Button2_Click(object sender, EventArgs e) {
            LoadColumns2(null);
        }
    }
}
