/*
 * Edits one time-table view field for administrators. On the first request, Page_Load reads the
 * stored record, fills every control and calls LoadColumns to fill the column lists. On every
 * request it sets the translated labels and writes the client script. The QueryBuilder1 button
 * calls LoadColumns again, so the column lists follow a newly picked query without saving. Save
 * writes the record and replaces its default-column rows in one transaction. Delete removes the
 * field, and both buttons then close the window.
 */
#region

using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor.C;
using DravaTor.ViewFields;
using DravaTor.Web;
using Page = System.Web.UI.Page;

#endregion

namespace DravaTor.ViewFields
{
    /// <summary>
    ///   Summary description for TimeTable_Control.
    /// </summary>
    public class TimeTable_Control : Page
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
        /// <summary>
        /// Its selected columns are stored as TimeTableColumns rows; the order of the list becomes
        /// their sortid.
        /// </summary>
        protected MultiListBox mlb1;
        /// <summary>
        /// Its selected columns are stored as TimeTableResources rows, in list order.
        /// </summary>
        protected MultiListBox mlb2;
        protected HtmlGenericControl lblColor;
        protected TextBox tbColor;
        protected HtmlGenericControl lblOptions;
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
        protected Literal vsjs;
        protected ValidationSummary vs;
        protected DropDownList ddlType;
        protected HtmlGenericControl lblType;
        protected DropDownList ddlTitle;
        protected HtmlGenericControl lblTitle;
        protected DropDownList ddlDefault;
        protected HtmlGenericControl lblDefault;
        protected HtmlTable Table7;
        protected DropDownList ddlLocation;
        protected HtmlGenericControl lblLocation;
        protected CheckBox chbNew;
        protected DropDownList ddlFromTo;
        protected HtmlGenericControl lblFromTo;
        protected HtmlTable Table8;
        protected HtmlGenericControl lblResources;
        protected HtmlAnchor cp;
        /// <summary>
        /// Holds the second query of the record (Query1), offered from the ComboBox forms filled in
        /// Page_Load.
        /// </summary>
        protected QueryBuilder qb2;

        /// <summary>
        /// Set in OnInit before Page_Load runs; every handler reads rights, the dictionary and Demo
        /// checks through it.
        /// </summary>
        private User user;


        #region Page functions

        /// <summary>
        /// View state is read back through DravaTor.Web.ViewState.Decompress, so it must stay
        /// paired with the Compress call below.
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
            // Users without administrator rights go through Client.Close before any control is
            // filled.
            if (!user.AdministratorRights)
            {
                Client.Close(Response);
            }


            // Controls are filled only on the first request; on postbacks the user's edits come
            // back through view state and must not be overwritten.
            if (!Page.IsPostBack)
            {
                #region Fill controls

                // The stored TextType is applied as a SelectedIndex, so the order of these items
                // is the stored value; the Save method stores the index back the same way.
                ddlType.Items.Add(new ListItem(user.Dictionary[1120], "0"));
                ddlType.Items.Add(new ListItem(user.Dictionary[1109], "1"));
                // DefaultType works like TextType: stored values 0 to 3 match these four items by
                // position.
                ddlDefault.Items.Add(new ListItem(user.Dictionary[1159], "0"));
                ddlDefault.Items.Add(new ListItem(user.Dictionary[1158], "1"));
                ddlDefault.Items.Add(new ListItem(user.Dictionary[1157], "2"));
                ddlDefault.Items.Add(new ListItem(user.Dictionary[1156], "3"));

                // One connection is shared by every loader below and closed at the end of this
                // block.
                DbConnection conn = new DbConnection(Conn.ConnectionString);
                conn.Open();

                chbNew.Text = user.Dictionary[57];
                chbDenyOpen.Text = user.Dictionary[278];
                btSave.Text = user.Dictionary[819];
                Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
                btDelete.Text = user.Dictionary[250];
                Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);

                DravaTor.C.ViewFields.TimeTable info = new DravaTor.C.ViewFields.TimeTable(QS.ID, conn);
                // Delete is offered only for a record that already exists and is not a system
                // record; a new one has ID 0.
                if (info.ID != 0 && !info.System)
                {
                    Client.ActivateDelete(btDelete, user.Dictionary[177], user);
                }

                tbName.Text = info.Name;
                QueryBuilder1.Query = info.Query;
                tbColor.Text = info.Color;
                chbNew.Checked = info.NewRecord;
                chbDenyOpen.Checked = info.DenyOpen;
                // A stored index outside the item range makes the SelectedIndex setter throw
                // ArgumentOutOfRangeException.
                ddlType.SelectedIndex = info.TextType;
                ddlDefault.SelectedIndex = info.DefaultType;

                qb2.Query = info.Query1;

                // A new field takes the rights of its view page (QS.ViewPage); an existing one
                // keeps its own.
                Rights1.Selected = info.ID == 0 ? ViewPageInfo.LoadRights(QS.ViewPage, conn) : info.Rights;

                // DefaultViewPage is assigned before FillControl_ViewPage is called.
                QueryBuilder1.DefaultViewPage = QS.ViewPage;
                QueryBuilder1.FillControl_ViewPage("TimeTable", conn);
                qb2.FillControl_Form("ComboBox", 0, conn);
                // QueryBuilder1.Query must already hold the stored query, because LoadColumns
                // reads its columns from it.
                LoadColumns(conn);

                // Page.IsPostBack is always false inside this block.
                C.ColorPicker.SetupTextBox(tbColor, cp, imcp, l, Page.IsPostBack, user);

                ViewFieldInfo.FillRightsControl(Rights1, conn);
                ViewFieldInfo.FillAdministration(info.ID, ddlLocation, user, conn);

                conn.Close();
                conn.Dispose();

                #endregion
            }

            #region Translation

            // Runs on every request, including postbacks.
            lTitle.Text = DravaTor.C.ViewFields.Title.Html("TimeTable", user);
            DravaTor.C.Controls.Fill(lblName, Html.RequiredField(user.Dictionary[602]), tbName);
            DravaTor.C.Controls.Fill(rfvName, user.Dictionary[602]);
            DravaTor.C.Controls.Fill(lblQuery, Html.RequiredField(user.Dictionary[232]), QueryBuilder1);
            DravaTor.C.Controls.Fill(rfvQuery, user.Dictionary[232]);
            DravaTor.C.Controls.Fill(rvQuery, user.Dictionary[232]);
            // Both validators point at the text box inside QueryBuilder1 by its UniqueID, because
            // the builder itself is not a validatable control.
            rfvQuery.ControlToValidate = rvQuery.ControlToValidate = QueryBuilder1.Query_TextBox.UniqueID;
            DravaTor.C.Controls.Fill(lblType, user.Dictionary[1000], ddlType);
            DravaTor.C.Controls.Fill(lblDefault, user.Dictionary[245], ddlDefault);
            // The label joins the "from" and "to" entries with a hyphen, matching the single
            // combined column picked in ddlFromTo.
            DravaTor.C.Controls.Fill(lblFromTo, user.Dictionary[373] + "-" + user.Dictionary[985], ddlFromTo);
            DravaTor.C.Controls.Fill(lblFrom, Html.RequiredField(user.Dictionary[373]), ddlFrom);
            DravaTor.C.Controls.Fill(rfvFrom, user.Dictionary[373]);
            DravaTor.C.Controls.Fill(lblTo, Html.RequiredField(user.Dictionary[985]), ddlTo);
            DravaTor.C.Controls.Fill(rfvTo, user.Dictionary[985]);
            DravaTor.C.Controls.Fill(lblTitle, user.Dictionary[983], ddlTitle);
            DravaTor.C.Controls.Fill(lblColor, user.Dictionary[143], tbColor);
            DravaTor.C.Controls.Fill(lblOptions, user.Dictionary[705], null);
            DravaTor.C.Controls.Fill(lblResources, user.Dictionary[794], qb2);
            DravaTor.C.Controls.Fill(lblColumns1, user.Dictionary[155], null);
            DravaTor.C.Controls.Fill(lblColumns2, user.Dictionary[155], null);
            DravaTor.C.Controls.Fill(lblRights, user.Dictionary[807], null);
            DravaTor.C.Controls.Fill(lblLocation, user.Dictionary[1131], ddlLocation);
            Validation.Setup(vs, user);

            #endregion

            #region JavaScript

            // The script is built in order: common prefix, images, focus on tbName, the lo
            // function, closing part. The result goes into lJavaScript.
            StringBuilder s = new StringBuilder();
            Client.JavaScript1(s);
            Client.Images(s, true, false, null, false, user);
            s.Append(Client.Focus(tbName));
            // The lo function marks the document ready, shows rows 3 and 7 of Table2 only when the
            // second type is picked (selectedIndex > 0), then resizes Table1.
            s.Append(
                "function lo() { docready = true; var t2 = " + Client.ID(Table2) + "; t2.rows[3].style.display = t2.rows[7].style.display = jsDisplay(" +
                Client.ID(ddlType) + ".selectedIndex > 0); " + Client.Resize(Table1, false) + " }");
            Client.JavaScript2(s);
            lJavaScript.Text = s.ToString();

            #endregion

            // The server sets the same rows the script toggles, so the first render matches before
            // lo runs; these row indexes must match those in the script.
            DravaTor.C.Controls.SetDisplay(Table2.Rows[3].Style, ddlType.SelectedIndex > 0);
            DravaTor.C.Controls.SetDisplay(Table2.Rows[7].Style, ddlType.SelectedIndex > 0);

            DomLib.Setup(Page);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Reads the columns of the query now in QueryBuilder1 and the stored assignments for it,
        /// fills the pickers and reselects saved values. It is called from Page_Load with the
        /// shared connection and from Button_Click with null.
        /// </summary>
        internal void LoadColumns(DbConnection conn)
        {
            // It closes the connection only if it opened it here; a connection passed in stays
            // open for the caller.
            bool openConn = conn == null;
            if (openConn)
            {
                conn = new DbConnection(Conn.ConnectionString);
                conn.Open();
            }

            DravaTor.C.QueryBuilder qb = new DravaTor.C.QueryBuilder(QueryBuilder1.Query, user, conn);

            DataTable tbLoadColumns = ColumnInfo.Get(qb, true, false, user, conn);
            DataTable columns = DefaultColumns.Get(qb, user, conn);
            DravaTor.C.Controls.ddl_Fill(ddlFromTo, "", tbLoadColumns);
            // The blank "0" entry makes the combined from-to column optional; Save writes no row
            // for it when "0" is selected.
            ddlFromTo.Items.Insert(0, new ListItem("", "0"));
            DravaTor.C.Controls.ddl_Fill(ddlFrom, "", tbLoadColumns);
            DravaTor.C.Controls.ddl_Fill(ddlTo, "", tbLoadColumns);
            DravaTor.C.Controls.ddl_Fill(ddlTitle, "", tbLoadColumns);
            mlb1.SetAvailable(tbLoadColumns);
            mlb2.SetAvailable(tbLoadColumns);
            // The title gets the same optional blank entry, added after mlb1 and mlb2 were filled
            // so they do not see it.
            ddlTitle.Items.Insert(0, new ListItem("", "0"));
            // From and To accept only Date columns. Every column is added first and each non-Date
            // one is removed, so a text column stays in ddlTitle but leaves ddlFrom and ddlTo.
            foreach (DataRow r in tbLoadColumns.Rows)
            {
                if (DbType.GetType(r["type"].ToString(), r["validation"].ToString()) != "Date")
                {
                    ddlFrom.Items.Remove(ddlFrom.Items.FindByValue(r["id"].ToString()));
                    ddlTo.Items.Remove(ddlTo.Items.FindByValue(r["id"].ToString()));
                }
            }
            {
                ArrayList active1 = new ArrayList();
                {
                    ArrayList inactive = new ArrayList();
                    // Each stored row is routed by its ctype to the control it belongs to. Types 2
                    // and 3 gather lists for mlb1 and mlb2; other values are ignored.
                    foreach (DataRow r in columns.Rows)
                    {
                        switch (Parser.ToInt32(r["ctype"]))
                        {
                            case 7:
                                DravaTor.C.Controls.ddl_SelectValue(ddlFromTo, r["columnid"].ToString());
                                break;
                            case 0:
                                DravaTor.C.Controls.ddl_SelectValue(ddlFrom, r["columnid"].ToString());
                                break;
                            case 1:
                                DravaTor.C.Controls.ddl_SelectValue(ddlTo, r["columnid"].ToString());
                                break;
                            case 5:
                                DravaTor.C.Controls.ddl_SelectValue(ddlTitle, r["columnid"].ToString());
                                break;
                            case 2:
                                active1.Add(r["columnid"].ToString());
                                break;
                            case 3:
                                inactive.Add(r["columnid"].ToString());
                                break;
                        }
                    }
                    // The whole selection is replaced, so a new query clears earlier picks that it
                    // does not store.
                    mlb1.Selected = active1;
                    mlb2.Selected = inactive;

                    qb.Dispose();
                    qb = null;

                    tbLoadColumns.Dispose();
                    tbLoadColumns = null;
                    columns.Dispose();
                    columns = null;

                    // A connection opened here is closed here; the one from Page_Load is closed by
                    // Page_Load.
                    if (openConn)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }

        #endregion

        #region Web Form Designer generated code

        /// <summary>
        ///   OnInit
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            // Handlers are attached before base.OnInit, so Load already points to Page_Load when
            // the base raises its events.
            InitializeComponent();
            base.OnInit(e);
            user = DravaTor.C.User.Current;
            // Table7 is shown only when QS.ID is not zero.
            Table7.Visible = QS.ID != 0;

            // Six section titles and six tables are given in the same order; adding a section
            // means extending both arrays.
            DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript,
                new[]
                    {
                        user.Dictionary[385], user.Dictionary[794], user.Dictionary[971], user.Dictionary[993], user.Dictionary[807], user.Dictionary[45]
                    }, new[] { Table2, Table8, Table4, Table5, Table6, Table7 }, null);
            // Picking a query refills the column lists at once, without saving.
            QueryBuilder1.Button.Click += Button_Click;
        }

        ///<summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        ///</summary>
        private void InitializeComponent()
        {
            btSave.Click += btSave_Click;
            btDelete.Click += btDelete_Click;
            Load += Page_Load;
        }

        #endregion

        #region Action Happened

        /// <summary>
        /// Returns the id of the saved record, or QS.ID unchanged when the user lacks rights or
        /// Demo mode is on. The record and all of its default-column rows are written in one
        /// transaction.
        /// </summary>
        private int Save()
        {
            int id = QS.ID;
            if (!user.AdministratorRights || Sys.Demo)
            {
                return id;
            }

            DbConnection conn = new DbConnection(Conn.ConnectionString);
            conn.Open();

            DravaTor.C.ViewFields.TimeTable info = new DravaTor.C.ViewFields.TimeTable(id, conn);

            // The location list supplies the view page the field is stored under.
            info.ViewPage = Parser.ToInt32(ddlLocation.SelectedValue);

            info.Name = tbName.Text;
            info.Query = QueryBuilder1.Query;
            info.Color = tbColor.Text;
            info.NewRecord = chbNew.Checked;
            info.DenyOpen = chbDenyOpen.Checked;
            // Both list selections are stored as indexes, matching how Page_Load applies them.
            info.TextType = ddlType.SelectedIndex;
            info.Query1 = qb2.Query;
            // This must be computed before DefaultType is overwritten on the next line. For
            // example, stored 1 and selected 2 gives true, which later resets the users' page
            // index.
            bool updateCurrentPage = info.DefaultType != ddlDefault.SelectedIndex;
            info.DefaultType = ddlDefault.SelectedIndex;
            info.Rights = Rights1.Selected;

            // The numeric query id keys every sdefaultcolumns row below.
            int query = Parser.ToInt32(QueryBuilder1.Query);

            DbCommand cmd = new DbCommand(conn);

            // info.Save and every column write share this transaction, so a failure leaves neither
            // the record nor its columns half written.
            cmd.Transaction = conn.BeginTransaction();
            try
            {
                id = info.Save(cmd);

                // Every time-table default column of this query is deleted and then written again
                // from the form. This happens inside the transaction, so if an insert fails the old
                // set is restored.
                cmd.CommandText = "DELETE FROM sdefaultcolumns WHERE query = " + query + " AND type IN (" +
                                  (int)DefaultColumns.Types.TimeTableFromTo + ", " + (int)DefaultColumns.Types.TimeTableFrom + ", " +
                                  (int)DefaultColumns.Types.TimeTableTo + ", " + (int)DefaultColumns.Types.TimeTableTop + ", " +
                                  (int)DefaultColumns.Types.TimeTableColumns + ", " + (int)DefaultColumns.Types.TimeTableResources + ")";

                cmd.ExecuteNonQuery();

                // The combined column is optional; the blank "0" entry means no row.
                if (ddlFromTo.SelectedValue != "0")
                {
                    cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + query + ", 1, " + (int)DefaultColumns.Types.TimeTableFromTo +
                                      ", " + Parser.ToInt32(ddlFromTo.SelectedValue) + ")";
                    cmd.ExecuteNonQuery();
                }
                // From and To are always written, with sortid 1 and 2; the title uses sortid 3.
                cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + query + ", 1, " + (int)DefaultColumns.Types.TimeTableFrom +
                                  ", " + Parser.ToInt32(ddlFrom.SelectedValue) + ")";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + query + ", 2, " + (int)DefaultColumns.Types.TimeTableTo + ", " +
                                  Parser.ToInt32(ddlTo.SelectedValue) + ")";
                cmd.ExecuteNonQuery();
                if (ddlTitle.SelectedValue != "0")
                {
                    cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + query + ", 3, " + (int)DefaultColumns.Types.TimeTableTop +
                                      ", " + Parser.ToInt32(ddlTitle.SelectedValue) + ")";
                    cmd.ExecuteNonQuery();
                }

                ArrayList selected = mlb1.Selected;
                // The sortid keeps the list order starting at 1. For example, selected columns
                // [12, 7] give rows (sortid 1, column 12) and (sortid 2, column 7).
                for (int i = 0; i < selected.Count; i++)
                {
                    cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + query + ", " + (i + 1) + ", " +
                                      (int)DefaultColumns.Types.TimeTableColumns + ", " + Parser.ToInt32(selected[i]) + ")";
                    cmd.ExecuteNonQuery();
                }

                selected = mlb2.Selected;
                for (int i = 0; i < selected.Count; i++)
                {
                    cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + query + ", " + (i + 1) + ", " +
                                      (int)DefaultColumns.Types.TimeTableResources + ", " + Parser.ToInt32(selected[i]) + ")";
                    cmd.ExecuteNonQuery();
                }

                // Only for an existing field whose default type changed, the stored page index of
                // every user row for this query is set to the new default.
                if (QS.ID != 0)
                {
                    if (updateCurrentPage)
                    {
                        cmd.CommandText = "UPDATE susers_vf SET currentpageindex = " + (int)info.DefaultType + " WHERE query = " + query;
                        cmd.ExecuteNonQuery();
                    }
                }
                // The caches are cleared only after the commit, so later reads load the new rows.
                cmd.Transaction.Commit();
                ViewFieldInfo.ClearCache(true, conn);
                DefaultColumns.ClearCache(true, conn);
            }
            catch (Exception ex)
            {
                // On failure the transaction is rolled back before the error is handed to
                // ThrowException.
                cmd.Transaction.Rollback();
                cmd.ThrowException(ex, conn);
            }
            cmd.Dispose();

            // A new field is registered after the commit, outside the transaction, using the id
            // returned by info.Save.
            if (QS.ID == 0)
                C.DragDrop.SaveNewViewField(id, user, conn);

            conn.Close();
            conn.Dispose();
            return id;
        }

        /// <summary>
        /// If validation fails it returns without closing, so the page renders again with its
        /// messages. Otherwise an administrator outside Demo mode saves and the opener refreshes;
        /// the window is closed in every case.
        /// </summary>
        private void btSave_Click(object sender, EventArgs e)
        {
            if (!Validation.Validate(Page, vs, vsjs))
            {
                return;
            }

            if (user.AdministratorRights && !Sys.Demo)
            {
                Save();

                Client.RefreshOpener(Response, "main");
            }
            Client.Close(Response);
        }

        /// <summary>
        /// The delete steps are collected in a MultipleDataSaver and run together by Execute. The
        /// view-field and script caches are then cleared, so nothing still refers to the removed
        /// field.
        /// </summary>
        private void btDelete_Click(object sender, EventArgs e)
        {
            if (user.AdministratorRights && !Sys.Demo)
            {
                DbConnection conn = new DbConnection(Conn.ConnectionString);
                conn.Open();
                MultipleDataSaver mds = new MultipleDataSaver();

                ViewFieldInfo.Delete(QS.ID, null, false, mds, conn);
                mds.Execute(conn);

                ViewFieldInfo.ClearCache(true, conn);
                C.Script.ClearCache(true, conn);

                conn.Close();
                conn.Dispose();

                Client.RefreshOpener(Response, "main");
            }

            Client.Close(Response);
        }

        /// <summary>
        /// Passing null makes LoadColumns open and close its own connection.
        /// </summary>
        private void Button_Click(object sender, EventArgs e)
        {
            LoadColumns(null);
        }

        #endregion
    }
}
