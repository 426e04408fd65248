/*
 * An ASP.NET Web Forms page for editing one multi-select list box column of a form. OnInit runs
 * first: it loads the current user, which every later handler needs, and builds the tabbed header
 * over the option tables. On the first request, Page_Load reads the column given by QS.ID into the
 * controls. On every request it sets labels and writes the client script. The Save, Go and Delete
 * handlers check administrator rights and demo mode, then write or remove the column in the
 * database, clear shared caches, refresh the opener's "main" window and close this one.
 */
using System;
using System.Collections;
using System.Text;
using System.Web;
using System.Web.SessionState;

using DravaTor.C;
using DravaTor.C.Columns;
using DravaTor.Web;

namespace DravaTor.Columns {
    public class MultiListBox_Control : System.Web.UI.Page {
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvName;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblRows;
        protected System.Web.UI.WebControls.TextBox tbRows;
        protected System.Web.UI.WebControls.RangeValidator rvRows;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvRows;
        protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
        protected System.Web.UI.WebControls.TextBox tbName;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblName;
        protected System.Web.UI.WebControls.Table HeaderTable;
        protected System.Web.UI.HtmlControls.HtmlTable Table1;
        protected System.Web.UI.HtmlControls.HtmlTable Table2;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
        protected System.Web.UI.WebControls.CheckBox chbRequiredField;
        protected System.Web.UI.WebControls.Literal lJavaScript;
        protected _Values Values1;
        protected Help Help1;
        protected System.Web.UI.WebControls.Button btGoType;
        protected System.Web.UI.WebControls.DropDownList ddlNewType;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblNewType;
        protected System.Web.UI.HtmlControls.HtmlTable Table3;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblWidth;
        protected System.Web.UI.WebControls.TextBox tbWidth;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvWidth;
        protected System.Web.UI.WebControls.RangeValidator rvWidth;
        protected System.Web.UI.WebControls.Literal lTitle;
        protected System.Web.UI.WebControls.Label lblWait;
        protected System.Web.UI.WebControls.Button btDelete;
        protected System.Web.UI.WebControls.Button btSave;
        protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions;
        protected System.Web.UI.WebControls.Label lblMessage;
        protected System.Web.UI.WebControls.CheckBox chbSystemControl;
        protected System.Web.UI.WebControls.Label lblIdentifier;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblIdentifier2;
        protected System.Web.UI.WebControls.TextBox tbIdentifier;
        protected System.Web.UI.WebControls.Button btIdentifier;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblFullIdentifier;
        protected System.Web.UI.WebControls.TextBox tbIdentifier2;
        protected System.Web.UI.WebControls.Label lblOther;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hf;
        protected System.Web.UI.WebControls.Literal vsjs;
        protected System.Web.UI.WebControls.ValidationSummary vs;
        protected System.Web.UI.WebControls.TextBox tbName2;
        protected System.Web.UI.WebControls.Literal lName;
        protected System.Web.UI.WebControls.TextBox tbWidth2;
        protected System.Web.UI.WebControls.CheckBox chbSnapToPrevious;
        protected _Rights Rights1;
        protected Events Events1;
        protected Filter Filter1;

        /// <summary>
        /// Page state is read through DravaTor.Web.ViewState.Decompress rather than the default
        /// mechanism, so it must stay paired with the Compress call in
        /// SavePageStateToPersistenceMedium.
        /// </summary>
        protected override object LoadPageStateFromPersistenceMedium() {
            return DravaTor.Web.ViewState.Decompress(Page);
        }
        protected override void SavePageStateToPersistenceMedium(object viewState) {
            DravaTor.Web.ViewState.Compress(Page, viewState);
        }



        /// <summary>
        /// Set in OnInit before the Load event fires, so Page_Load and the click handlers can rely
        /// on it being assigned.
        /// </summary>
        private DravaTor.C.User user;

        private void Page_Load(object sender, EventArgs e) {
            // Users without administrator rights are sent the close response; the Save, Go and
            // Delete handlers check the same rights again before writing anything.
            if(!user.AdministratorRights) {
                DravaTor.C.Client.Close(Response);
            }

            // Fill controls from the database only on the first request, because on a postback the
            // posted values and view state hold the user's edits, which this would overwrite.
            if(!this.Page.IsPostBack) {
                DbConnection conn = new DbConnection(Conn.ConnectionString);
                conn.Open();

                // The form is needed for its ID, which scopes the query builder lists, and its
                // DbName, which builds the full identifier below.
                FormInfo f = new FormInfo(QS.Form, conn);

                tbWidth2.ToolTip = user.Dictionary[716];

                chbRequiredField.Text = user.Dictionary[790];

                ColumnInfo.FillSnap("MultiListBox", chbSnapToPrevious, tbWidth, tbWidth2, user);

                // save
                btSave.Text = user.Dictionary[819];
                DravaTor.C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);

                // delete
                btDelete.Text = user.Dictionary[250];
                DravaTor.C.Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);

                // When QS.ID is 0 the object describes a new column and its ID stays 0, which the
                // checks below use to tell new from existing.
                DravaTor.C.Columns.MultiListBox c = new DravaTor.C.Columns.MultiListBox(QS.ID, conn);

                // Delete is armed only for an existing column that is not a system column; hf is
                // passed along and is read again by btDelete_Click.
                if(c.ID != 0 && !c.System) {
                    DravaTor.C.Client.ActivateDelete_Ctrl(btDelete, user.Dictionary[177], hf, user);
                }

                tbName.Text = c.Name;
                tbName2.Text = c.Name2;

                tbWidth.Text = c.Width;
                tbWidth2.Text = c.Width2;

                tbRows.Text = c.Rows.ToString();

                chbRequiredField.Checked = c.RequiredField;

                chbSnapToPrevious.Checked = c.SnapToPrevious;



                // Values1 holds two query builders: QueryBuilder1 carries ValuesQuery and
                // QueryBuilder carries Query, and Save reads them back in the same pairing.
                Values1.ValuesType = c.ValuesType;
                Values1.Values = c.Values;
                Values1.QueryBuilder1.Query = c.ValuesQuery;
                Values1.DefaultType = c.DefaultType;
                Values1.Default = c.Default;
                Values1.QueryBuilder.Query = c.Query;
                Values1.UseEver = c.UseEver;


                Events1.OnChange = c.OnChange;


                Help1.Type = c.HelpType;
                Help1.Text = c.HelpText;
                Help1.QueryBuilder.Query = c.HelpQuery;


                Filter1.Show = c.ShowFilter;


                // A new column starts with the rights loaded for its form, while an existing
                // column shows its own stored rights.
                Rights1.Selected = c.ID == 0 ? FormInfo.LoadRights(QS.Form, conn) : c.Rights;
                Rights1.VisibleValue = c.Visible;


                // The identifier is shown wrapped in '#', and Save strips every '#' again; for
                // example, DbName Colors on form Orders shows "#Colors#" and "#Orders#.#Colors#".
                tbIdentifier.Text = "#" + c.DbName + "#";
                tbIdentifier2.Text = "#" + f.DbName + "#." + tbIdentifier.Text;


                // These lists are filled after the stored queries are assigned above, using the
                // form ID, so each builder's choices come from this form.
                Values1.QueryBuilder1.FillControl_Form("MultiListBox", f.ID, conn);
                Values1.QueryBuilder.FillControl_Form("MultiListBox", f.ID, conn);

                Events1.Fill("MultiListBox", conn);


                Help1.QueryBuilder.FillControl_Form("HelpQuery", f.ID, conn);


                Rights1.FillControl("MultiListBox", conn);


                ColumnInfo.FillAdministration(chbSystemControl, btIdentifier, user, conn);
                // Sets up the type conversion controls (ddlNewType, btGoType) for this column,
                // with "MultiListBox" as the current type.
                ColumnInfo.FillAdministration(c.ID, c.System, "MultiListBox", null, lblNewType, ddlNewType, btGoType, ToolbarTable, 0, lblWait, user);

                conn.Close();
                conn.Dispose();
            }

            // design
            lTitle.Text = C.ViewFields.Title.Html("MultiListBox", user);
            DravaTor.C.Controls.Fill(lblName, Html.RequiredField(user.Dictionary[602]), tbName);
            DravaTor.C.Controls.Fill(rfvName, user.Dictionary[602]);
            ColumnInfo.FillName(user, tbName, tbName2, lName, tbWidth2, tbWidth);
            DravaTor.C.Controls.Fill(lblWidth, Html.RequiredField(user.Dictionary[1056]), tbWidth);
            DravaTor.C.Controls.Fill(rfvWidth, user.Dictionary[1056]);
            DravaTor.C.Controls.Fill(rvWidth, user.Dictionary[1056]);
            DravaTor.C.Controls.Fill(lblRows, Html.RequiredField(user.Dictionary[811]), tbRows);
            DravaTor.C.Controls.Fill(rfvRows, user.Dictionary[811]);
            DravaTor.C.Controls.Fill(rvRows, user.Dictionary[811]);
            DravaTor.C.Controls.Fill(lblOptions, user.Dictionary[705], (System.Web.UI.Control)null);
            DravaTor.C.Controls.Fill(lblIdentifier2, lblIdentifier.Text = user.Dictionary[435], tbIdentifier);
            DravaTor.C.Controls.Fill(lblFullIdentifier, user.Dictionary[376], tbIdentifier2);
            lblOther.Text = user.Dictionary[711];
            Validation.Setup(vs, user);


            // javascripts
            StringBuilder js = new StringBuilder();


            // Client-JavaScript

            DravaTor.C.Client.JavaScript1(js);

            DravaTor.C.Client.Images(js, true, false, null, false, user);

            // focus
            js.Append(Client.Focus(tbName));

            // load
            js.Append("function lo() { docready = true; ");

            js.Append(DravaTor.C.Client.ID(tbWidth2));
            js.Append(".style.display = jsDisplay(");
            js.Append(DravaTor.C.Client.ID(chbSnapToPrevious));
            js.Append(".checked); ");

            js.Append(Values1.lo());

            js.Append(Help1.lo());

            js.Append(DravaTor.C.Client.Resize(Table1, false));

            js.Append(" }");

            // HeaderTable
            DravaTor.C.Client.JavaScript2(js);


            // The script text is emitted through a literal, so its pieces must stay valid
            // JavaScript when joined in this order.
            lJavaScript.Text = js.ToString();


            // The server applies the same show or hide rule to tbWidth2 as the client load
            // function, so the first render already matches the checkbox.
            DravaTor.C.Controls.SetDisplay(tbWidth2.Style, chbSnapToPrevious.Checked);

            DomLib.Setup(Page);
        }

        protected override void OnInit(EventArgs e) {
            // Handlers are wired before base.OnInit so that the Load and button events are
            // attached before the page raises them.
            InitializeComponent();
            base.OnInit(e);
            user = DravaTor.C.User.Current;

            // Table3 is hidden for a new column. It is also the last table passed to
            // HeaderTable.Init below, where the seven titles pair with the seven tables by
            // position, so both arrays must keep the same order and length.
            if(QS.ID == 0) {
                Table3.Visible = false;
            }


            // HeaderTable
            DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] {
                user.Dictionary[385],
                user.Dictionary[1029],
                user.Dictionary[322],
                user.Dictionary[409],
                user.Dictionary[351],
                user.Dictionary[807],
                user.Dictionary[45]
            }, new System.Web.UI.HtmlControls.HtmlTable[] {
                Table2,
                Values1.Table,
                Events1.Table,
                Help1.Table,
                Filter1.Table,
                Rights1.Table,
                Table3
            }, null);
        }

        private void InitializeComponent() { 
            btIdentifier.Click += new EventHandler(btIdentifier_Click);
            btGoType.Click += new EventHandler(btGoType_Click);
            btSave.Click += new System.EventHandler(btSave_Click);
            btDelete.Click += new System.EventHandler(btDelete_Click);
            Load += new EventHandler(Page_Load);
        }




        /// <summary>
        /// Returns the column ID after saving; without administrator rights or in demo mode it
        /// returns QS.ID without touching the database.
        /// </summary>
        private int Save() {
            int c = QS.ID;

            if(!user.AdministratorRights || Sys.Demo)
                return c;

            DbConnection conn = new DbConnection(Conn.ConnectionString);
            conn.Open();

            DravaTor.C.Columns.MultiListBox col = new DravaTor.C.Columns.MultiListBox(c, conn);

            // Only a new column is attached to the form from the query string; an existing one
            // keeps its form.
            if(c == 0)
                col.Form = QS.Form;

            col.Name = tbName.Text;
            col.Name2 = tbName2.Text;

            col.Width = tbWidth.Text;
            col.Width2 = tbWidth2.Text;

            col.Rows = Parser.ToInt32(tbRows.Text);

            col.RequiredField = chbRequiredField.Checked;

            col.SnapToPrevious = chbSnapToPrevious.Checked;


            col.ValuesType = Values1.ValuesType;
            col.Values = Values1.Values;
            col.ValuesQuery = Values1.QueryBuilder1.Query;
            col.DefaultType = Values1.DefaultType;
            col.Default = Values1.Default;
            col.Query = Values1.QueryBuilder.Query;
            col.UseEver = Values1.UseEver;


            col.OnChange = Events1.OnChange;


            col.HelpType = Help1.Type;
            col.HelpText = Help1.Text;
            col.HelpQuery = Help1.QueryBuilder.Query;


            col.ShowFilter = Filter1.Show;
            

            col.SystemName = chbSystemControl.Checked;
            // The new database name is the identifier text with all '#' signs removed.
            col.NewDbName = tbIdentifier.Text.Replace("#", "");


            // previous rigths for rebuild rights

            ArrayList previousRights = col.Rights;


            // previousRights was read before this assignment, so the check after saving can tell
            // whether the rights changed.
            col.Rights = Rights1.Selected;
            col.Visible = Rights1.VisibleValue;


            // DbCommand s použitím transakcí
            DbCommand dbc = new DbCommand(conn);
            // The column is written inside one transaction; on failure it is rolled back and the
            // error goes to dbc.ThrowException, and caches are cleared only after a commit.
            dbc.Transaction = conn.BeginTransaction();
            try {
                c = col.Save(user.Language, dbc);
                dbc.Transaction.Commit();

                DravaTor.C.ColumnInfo.ClearCache(true, conn);
                C.QueryBuilder.ClearCache(true, conn);
                C.Script.ClearCache(true, conn);
            }
            catch(Exception ex) {
                dbc.Transaction.Rollback();
                dbc.ThrowException(ex, conn);
            }

            dbc.Dispose();


            // drag&drop

            if(QS.ID == 0) {
                // Uses the ID returned by col.Save, since QS.ID is still 0 for a new column.
                C.DragDrop.SaveNewColumn(c, user, conn);
            }


            // rights
            else if(Rights.Ids(previousRights) != Rights.Ids(col.Rights)) {
                // For an existing column, rights are rebuilt only when Rights.Ids gives a
                // different result for the old and the new selection.
                new ColumnInfo2().RebuildRights();
            }

            conn.Close();
            conn.Dispose();

            return c;
        }

        /// <summary>
        /// Validates, saves, then converts the column given by QS.ID to the type picked in
        /// ddlNewType; any failure shows its message in lblMessage and leaves the window open.
        /// </summary>
        private void btGoType_Click(object sender, EventArgs e) {
            if(!Validation.Validate(this.Page, vs, vsjs))
                return;


            if(user.AdministratorRights && !Sys.Demo) {
                try {
                    Save();

                    ColumnInfo.Convert(QS.ID, ddlNewType.SelectedValue, user);

                    DravaTor.C.Client.RefreshOpener(Response, "main");
                }
                catch(Exception ex) {
                    DravaTor.C.Client.Error(this.Page, ex.Message, lblMessage);
                    return;
                }
            }

            DravaTor.C.Client.Close(Response);
        }

        /// <summary>
        /// Unlike btGoType_Click, exceptions from Save are not caught here; after a successful
        /// save, or when the user may not save, the window closes.
        /// </summary>
        private void btSave_Click(object sender, EventArgs e) {
            if(!Validation.Validate(this.Page, vs, vsjs))
                return;


            if(user.AdministratorRights && !Sys.Demo) {
                Save();

                DravaTor.C.Client.RefreshOpener(Response, "main");
            }

            DravaTor.C.Client.Close(Response);
        }

        /// <summary>
        /// Builds the delete statements in a MultipleDataSaver and runs them; errors are shown in
        /// lblMessage and keep the window open, otherwise the opener is refreshed and the window
        /// closes.
        /// </summary>
        private void btDelete_Click(object sender, EventArgs e) {
            if(user.AdministratorRights && !Sys.Demo) {
                try {
                    DbConnection conn = new DbConnection(Conn.ConnectionString);
                    conn.Open();

                    MultipleDataSaver msql = new MultipleDataSaver();
                    ColumnInfo.Delete(QS.ID, null, msql, false, true, user, conn);
                    // hf, handed to ActivateDelete_Ctrl on the first request, decides the mode:
                    // true runs the statements while ignoring errors and logs any ErrorLog, false
                    // runs them strictly.
                    if(Parser.ToBool(hf.Value)) {
                        msql.Execute_IgnoreErrors(conn);

                        if(msql.ErrorLog != null) {
                            Log.WriteToLogsDirectory("System", "MultipleDataSaver ERROR\r\n" + msql.ErrorLog);
                        }
                    }
                    else {
                        try {
                            msql.Execute(conn);
                        }
                        catch(Exception ex) {
                            // The error log is written before the exception is rethrown to the
                            // outer handler, which shows the message.
                            Log.WriteToLogsDirectory("System", "MultipleDataSaver ERROR\r\n" + msql.ErrorLog);
                            throw ex;
                        }
                    }


                    // After deletion the assignment cache is cleared as well, in addition to the
                    // three caches that Save clears.
                    DravaTor.C.ColumnInfo.ClearCache(true, conn);
                    Assignments.ClearCache(true, conn);
                    C.QueryBuilder.ClearCache(true, conn);
                    C.Script.ClearCache(true, conn);


                    conn.Close();
                    conn.Dispose();

                    DravaTor.C.Client.RefreshOpener(Response, "main");
                }
                catch(Exception ex) {
                    DravaTor.C.Client.Error(this.Page, ex.Message, lblMessage);
                    return;
                }
            }

            DravaTor.C.Client.Close(Response);
        }


        /// <summary>
        /// Passes the system control checkbox and both identifier boxes to ColumnInfo.CorrectName.
        /// </summary>
        private void btIdentifier_Click(object sender, EventArgs e) {
            DravaTor.C.ColumnInfo.CorrectName(chbSystemControl, tbIdentifier, tbIdentifier2);
        }
    }
}
