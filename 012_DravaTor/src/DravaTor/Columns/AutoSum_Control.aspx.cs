/*
 * An ASP.NET administration page that edits one auto-sum column record, identified by QS.ID, where
 * 0 means a new column for the form QS.Form. OnInit sets the current user and the tab layout. On
 * the first request Page_Load loads a DravaTor.C.Columns.AutoSum object and copies its fields into
 * the controls, then on every request rebuilds the localized labels and the client script. Save
 * copies the controls back into a fresh AutoSum object and saves it in a transaction before
 * clearing shared caches. The save, type-change and delete handlers close the window when they
 * finish, while the form picker only reloads the source-column list and the conditions.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections;
using System.Data;
using DravaTor;
using DravaTor.C;
using DravaTor.Columns;

namespace DravaTor.Columns
{
    /// <summary>
    /// Code-behind for the auto-sum column editor; every handler relies on the user field that
    /// OnInit assigns before the Load event fires.
    /// </summary>
    public class AutoSum_Control : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.TextBox tbName;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblName;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvName;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblWidth;
        protected System.Web.UI.WebControls.TextBox tbWidth;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvWidth;
        protected System.Web.UI.WebControls.RangeValidator rvWidth;
        protected System.Web.UI.HtmlControls.HtmlTable Table1;
        protected System.Web.UI.HtmlControls.HtmlTable Table2;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvColumn;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblSymbol;
        protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblFromTable;
        protected System.Web.UI.WebControls.Table HeaderTable;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
        protected System.Web.UI.WebControls.Literal lJavaScript;
        protected Help Help1;
        protected Filter Filter1;
        protected System.Web.UI.WebControls.TextBox tbSymbol;
        protected System.Web.UI.WebControls.CheckBox chbHidden;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblAlignment;
        protected System.Web.UI.WebControls.DropDownList ddlAlignment;
        protected System.Web.UI.WebControls.Literal lTitle;
        protected System.Web.UI.WebControls.Label lblWait;
        protected System.Web.UI.WebControls.Button btDelete;
        protected System.Web.UI.WebControls.Button btSave;
        protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblConditions;
        protected _Rights Rights1;
        protected ColumnConditions cc;
        protected System.Web.UI.WebControls.CheckBox chbReadOnly;
        protected System.Web.UI.WebControls.CheckBox chbHideFooter;
        /// <summary>
        /// Holds the column conditions as a DataTable across postbacks: Page_Load fills it from
        /// c.Conditions, cc edits it, and Save turns it back into a list with Data.ArrayList.
        /// </summary>
        protected HfTable hftable;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblColumn;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblFunction;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblRnd;
        protected System.Web.UI.WebControls.DropDownList ddlRnd;
        protected System.Web.UI.WebControls.Literal lAlignment;
        protected System.Web.UI.WebControls.CheckBox chbSystemControl;
        protected System.Web.UI.WebControls.TextBox tbIdentifier2;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblFullIdentifier;
        protected System.Web.UI.WebControls.Button btIdentifier;
        protected System.Web.UI.WebControls.TextBox tbIdentifier;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblIdentifier2;
        protected System.Web.UI.WebControls.Label lblIdentifier;
        protected System.Web.UI.HtmlControls.HtmlTable Table3;
        protected System.Web.UI.WebControls.Label lblOther;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblNewType;
        protected System.Web.UI.WebControls.DropDownList ddlNewType;
        protected System.Web.UI.WebControls.Button btGoType;
        protected System.Web.UI.WebControls.Label lblMessage;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hf;
        protected System.Web.UI.WebControls.CheckBox chbIndex;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions1;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions2;
        protected System.Web.UI.WebControls.Label lblIndex;
        protected System.Web.UI.WebControls.TextBox tbIndex;
        protected System.Web.UI.WebControls.Literal lIndex;
        protected System.Web.UI.WebControls.Literal vsjs;
        protected System.Web.UI.WebControls.ValidationSummary vs;
        protected System.Web.UI.WebControls.Literal lName;
        protected System.Web.UI.WebControls.TextBox tbName2;
        protected System.Web.UI.WebControls.TextBox tbWidth2;
        protected System.Web.UI.WebControls.CheckBox chbSnapToPrevious;
        protected System.Web.UI.WebControls.DropDownList ddlColumn;
        protected System.Web.UI.WebControls.DropDownList ddlFunction;
        protected System.Web.UI.WebControls.TextBox tbWidth3;
        /// <summary>
        /// Form picker whose Value is the id of the form listed in ddlColumn; its button is wired
        /// in OnInit to Button_Click.
        /// </summary>
        protected FormPicker f;

        /// <summary>
        /// Assigned from DravaTor.C.User.Current in OnInit, so it is set before Page_Load and all
        /// click handlers that read its rights and dictionary.
        /// </summary>
        private User user;

        //on page load adds compression
        protected override object LoadPageStateFromPersistenceMedium()
        {
            // Pairs with the Compress call in SavePageStateToPersistenceMedium; the two overrides
            // must be changed together or stored page state will not load back.
            return DravaTor.Web.ViewState.Decompress(this.Page);
        }

        //on page save adds compression
        protected override void SavePageStateToPersistenceMedium(Object viewState)
        {
            DravaTor.Web.ViewState.Compress(this.Page, viewState);
        }
        
        private void Page_Load(object sender, EventArgs e)
        {
            // Non-administrators are sent to Client.Close; the save, type-change and delete
            // handlers check AdministratorRights again on their own.
            if (!user.AdministratorRights)
            {
                Client.Close(Response);
            }

            // Values are loaded from the database only on the first request; on postbacks the
            // controls keep the user's edits from view state.
            if (!Page.IsPostBack)
            {
                DbConnection Conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
                Conn.Open();

                // fi is the form that owns this column; it supplies the identifier prefix, the
                // help and filter query forms, the owner id for conditions and the fallback form
                // for the picker.
                FormInfo fi = new FormInfo(QS.Form, Conn);

                tbWidth2.ToolTip = user.Dictionary[716];
                tbWidth3.ToolTip = user.Dictionary[1056];
                tbSymbol.Text = user.Dictionary[319];

                DravaTor.C.Columns.TextBox.ddl_FillAlignment(ddlAlignment, user);
                chbReadOnly.Text = user.Dictionary[44];
                chbHidden.Text = user.Dictionary[411];
                chbHideFooter.Text = user.Dictionary[417];
                ColumnInfo.FillSnap("AutoSum", chbSnapToPrevious, tbWidth, tbWidth2, user);

                btSave.Text = user.Dictionary[819];
                Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);

                btDelete.Text = user.Dictionary[250];
                Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);

                // With QS.ID of 0 this yields a new, unsaved column whose ID stays 0.
                DravaTor.C.Columns.AutoSum c = new DravaTor.C.Columns.AutoSum(QS.ID, user.Dictionary, Conn);

                // Delete is activated only for a saved column that is not a system column; hf is
                // handed over here and btDelete_Click later reads it as a flag.
                if (c.ID != 0 && !c.System)
                {
                    Client.ActivateDelete_Ctrl(btDelete, user.Dictionary[177], hf, user);
                }

                tbName.Text = c.Name;
                tbName2.Text = c.Name2;
                tbSymbol.Text = c.Symbol;
                tbWidth.Text = c.Width;
                tbWidth2.Text = c.Width2;
                tbWidth3.Text = c.Width3;                
                chbSnapToPrevious.Checked = c.SnapToPrevious;

                //--- Function

                C.QueryBuilder.FillType(ddlFunction, "AutoSum", user);
                DravaTor.C.Controls.ddl_SelectValue(ddlFunction, c.Function.ToString());

                //--- Column

                ColumnInfo c2 = new ColumnInfo(c.Default, false, Conn);
                // c.Default is the id of the column chosen in ddlColumn (Save writes it back), so
                // c2 is that source column and the dropdown lists every column of its form as
                // name/id pairs.
                DataTable dt = ColumnInfo.Get(c2.FormInfo.ID, true, true, false, user, Conn);

                foreach (DataRow dr in dt.Rows)
                {
                    ddlColumn.Items.Add(new ListItem(dr["name"].ToString(), dr["id"].ToString()));
                }

                DravaTor.C.Controls.ddl_SelectValue(ddlColumn, c2.ID.ToString());

                // The stored condition list is turned into a DataTable so hftable can carry it
                // between requests.
                using (DataTable dt2 = Data.DataTable(c.Conditions)) hftable.Value = dt2;

                // cc receives the source column's form id, the owning form id and the conditions
                // table; Button_Click repeats this call when another source form is picked.
                cc.FillControl(c2.FormInfo.ID, fi.ID, hftable, null, Conn);

                // Save parses the selected value into c.Rnd, so each option's value is the stored
                // integer: 0, -2, -1 and -3 come first, then 1 to 8, with labels taken from the
                // user's dictionary.
                ddlRnd.Items.Add(new ListItem(user.Dictionary[291], 0.ToString()));
                ddlRnd.Items.Add(new ListItem(user.Dictionary[810], (-2).ToString()));
                ddlRnd.Items.Add(new ListItem(user.Dictionary[808], (-1).ToString()));
                ddlRnd.Items.Add(new ListItem(user.Dictionary[1055], (-3).ToString()));
                ddlRnd.Items.Add(new ListItem(user.Dictionary[2], "1"));
                ddlRnd.Items.Add(new ListItem(user.Dictionary[5], "2"));
                ddlRnd.Items.Add(new ListItem(user.Dictionary[9], "3"));
                ddlRnd.Items.Add(new ListItem(user.Dictionary[11], "4"));
                ddlRnd.Items.Add(new ListItem(user.Dictionary[12], "5"));
                ddlRnd.Items.Add(new ListItem(user.Dictionary[15], "6"));
                ddlRnd.Items.Add(new ListItem(user.Dictionary[16], "7"));
                ddlRnd.Items.Add(new ListItem(user.Dictionary[17], "8"));

                DravaTor.C.Controls.ddl_SelectValue(ddlRnd, c.Rnd.ToString());

                DravaTor.C.Controls.ddl_SelectValue(ddlAlignment, c.Alignment.ToString());
                chbReadOnly.Checked = c.ReadOnly;
                chbHidden.Checked = c.Hidden;
                chbHideFooter.Checked = c.HideFooter;
                Help1.Type = c.HelpType;
                Help1.Text = c.HelpText;
                Help1.QueryBuilder.Query = c.HelpQuery;
                Filter1.Show = c.ShowFilter;
                Filter1.QueryBuilder.Query = c.FilterQuery;
                Filter1.chbMA.Enabled = false;
                Filter1.RecordsPerPage = c.FilterRpp;
                // A new column (ID 0) starts with the rights of its form; an existing column keeps
                // its own rights.
                Rights1.Selected = (c.ID == 0) ? FormInfo.LoadRights(QS.Form, Conn) : c.Rights;
                Rights1.VisibleValue = c.Visible;
                // The identifier is shown wrapped in '#', and the full identifier adds the form's
                // name, for example "#Orders#.#Total#"; Save strips every '#' before storing it.
                tbIdentifier.Text = "#" + c.DbName + "#";
                tbIdentifier2.Text = "#" + fi.DbName + "#." + tbIdentifier.Text;
                chbIndex.Checked = c.Index;
                tbIndex.Text = c.IndexColumns;

                Help1.QueryBuilder.FillControl_Form("HelpQuery", fi.ID, Conn);
                Filter1.QueryBuilder.FillControl_Form("FilterQuery", fi.ID, Conn);
                Rights1.FillControl("AutoSum", Conn);
                ColumnInfo.FillAdministration(chbSystemControl, btIdentifier, user, Conn);
                // The picker opens on the source column's form, or on the owning form when the
                // source column has no form (form id 0), as for a column with no source yet.
                f.FillControl(c2.FormInfo.ID == 0 ? fi : c2.FormInfo, Table1, false, user.Dictionary[538], user, Conn);
                ColumnInfo.FillAdministration(c.ID, c.System, "AutoSum", null,
                        lblNewType, ddlNewType, btGoType, ToolbarTable, 0, lblWait, user);

                // Frees the column table and the connection opened at the start of this
                // first-request block.
                dt.Dispose();
                Conn.Close();
                Conn.Dispose();
            }

            // From here the code runs on every request, postbacks included, so labels, validators
            // and script are rebuilt each time rather than stored.
            lTitle.Text = C.ViewFields.Title.Html("AutoSum", user);

            DravaTor.C.Controls.Fill(lblName, Html.RequiredField(user.Dictionary[602]), tbName);
            DravaTor.C.Controls.Fill(rfvName, user.Dictionary[602]);
            ColumnInfo.FillName(user, tbName, tbName2, lName, tbSymbol);
            DravaTor.C.Controls.Fill(lblSymbol, user.Dictionary[945], tbSymbol);
            DravaTor.C.Controls.Fill(lblWidth, Html.RequiredField(user.Dictionary[1056]), tbWidth);
            DravaTor.C.Controls.Fill(rfvWidth, user.Dictionary[1056]);
            DravaTor.C.Controls.Fill(rvWidth, user.Dictionary[1056]);
            
            DravaTor.C.Controls.Fill(lblFunction, user.Dictionary[119], ddlFunction);
            DravaTor.C.Controls.Fill(lblColumn, user.Dictionary[683], ddlColumn);
            DravaTor.C.Controls.Fill(rfvColumn, user.Dictionary[683]);
            DravaTor.C.Controls.Fill(lblFromTable, user.Dictionary[684], null);
            DravaTor.C.Controls.Fill(lblConditions, user.Dictionary[1057], cc);
            DravaTor.C.Controls.Fill(lblRnd, user.Dictionary[809], ddlRnd);
            DravaTor.C.Controls.Fill(lblAlignment, user.Dictionary[47], ddlAlignment);
            lAlignment.Text = user.Dictionary[48];
            DravaTor.C.Controls.Fill(lblOptions1, user.Dictionary[705], null);
            DravaTor.C.Controls.Fill(lblOptions2, user.Dictionary[705], null);
            DravaTor.C.Controls.Fill(lblIdentifier2, lblIdentifier.Text = user.Dictionary[435], tbIdentifier);
            DravaTor.C.Controls.Fill(lblFullIdentifier, user.Dictionary[376], tbIdentifier2);
            lblIndex.Text = user.Dictionary[449];
            // The index checkbox caption places the translated column name into the dictionary
            // format string.
            chbIndex.Text = string.Format(user.Dictionary[451], user.Translate(tbName.Text));
            lIndex.Text = user.Dictionary[452];
            lblOther.Text = user.Dictionary[711];

            Validation.Setup(vs, user);
            
            //JavaScript

            StringBuilder sb = new StringBuilder();

            // The script is framed by JavaScript1 and JavaScript2, and the full text goes into
            // lJavaScript.
            Client.JavaScript1(sb);
            Client.Images(sb, true, false, null, false, user);
            sb.Append(Client.Focus(tbName));

            // The lo function sets docready and shows tbWidth2 only while chbSnapToPrevious is
            // checked, then runs the help and filter setup and resizes Table1.
            sb.Append("function lo() { docready = true; ");
            sb.Append(Client.ID(tbWidth2));
            sb.Append(".style.display = jsDisplay(");
            sb.Append(Client.ID(chbSnapToPrevious));
            sb.Append(".checked); ");
            sb.Append(Help1.lo());
            sb.Append(Filter1.lo("false"));
            sb.Append(Client.Resize(Table1, false));
            sb.Append(" }");

            Client.JavaScript2(sb);
            lJavaScript.Text = sb.ToString();
            // Sets the same display state on the server, so the first render matches what lo later
            // applies in the browser.
            DravaTor.C.Controls.SetDisplay(tbWidth2.Style, chbSnapToPrevious.Checked);

            DomLib.Setup(Page);
        }


        override protected void OnInit(EventArgs e)
        {
            // Handlers are attached before base.OnInit so they are in place before the Load event
            // fires.
            InitializeComponent();

            base.OnInit(e);

            user = DravaTor.C.User.Current;

            // Table3, the fifth tab, is hidden while a new column is being created.
            if (QS.ID == 0)
            {
                Table3.Visible = false;
            }

            // The five captions are matched to the five tables by position, so both arrays must
            // keep the same order.
            DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript,
                    new string[] { user.Dictionary[385], user.Dictionary[409], user.Dictionary[351], user.Dictionary[807], user.Dictionary[45] },
                    new HtmlTable[] { Table2, Help1.Table, Filter1.Table, Rights1.Table, Table3 }, null);

            f.Button.Click += Button_Click;
        }

        private void InitializeComponent()
        {
            btIdentifier.Click += new System.EventHandler(btIdentifier_Click);
            btGoType.Click += new System.EventHandler(btGoType_Click);
            btSave.Click += new System.EventHandler(btSave_Click);
            btDelete.Click += new System.EventHandler(btDelete_Click);
            this.Load += new System.EventHandler(this.Page_Load);
        }

        /// <summary>
        /// Returns QS.ID unchanged without writing anything for non-administrators or in demo mode;
        /// otherwise it returns the id produced by c.Save, which is the new id when a column is
        /// created.
        /// </summary>
        private int Save()
        {
            int id = QS.ID;

            if (!user.AdministratorRights || Sys.Demo)
            {
                return id;
            }

            DbConnection Conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
            Conn.Open();

            DravaTor.C.Columns.AutoSum c = new DravaTor.C.Columns.AutoSum(id, user.Dictionary, Conn);

            // Only a new column is attached to the form from the query string; an existing column
            // keeps its form.
            if (id == 0)
            {
                c.Form = QS.Form;
            }

            c.Name = tbName.Text;
            c.Name2 = tbName2.Text;
            c.Symbol = tbSymbol.Text;
            c.Width = tbWidth.Text;
            c.Width2 = tbWidth2.Text;
            c.Width3 = tbWidth3.Text;
            c.Function = Parser.ToInt32(ddlFunction.SelectedValue);
            c.Default = Parser.ToInt32(ddlColumn.SelectedValue);
            c.Conditions = Data.ArrayList(hftable.Value);
            c.Rnd = Parser.ToInt32(ddlRnd.SelectedValue);
            c.Alignment = Parser.ToInt32(ddlAlignment.SelectedValue);
            c.ReadOnly = chbReadOnly.Checked;
            c.Hidden = chbHidden.Checked;
            c.HideFooter = chbHideFooter.Checked;
            c.SnapToPrevious = chbSnapToPrevious.Checked;
            c.HelpType = Help1.Type;
            c.HelpText = Help1.Text;
            c.HelpQuery = Help1.QueryBuilder.Query;
            c.ShowFilter = Filter1.Show;
            c.FilterQuery = Filter1.QueryBuilder.Query;
            c.FilterRpp = Filter1.RecordsPerPage;
            c.SystemName = chbSystemControl.Checked;
            // Removes every '#', so "#Total#" is saved as "Total".
            c.NewDbName = tbIdentifier.Text.Replace(("#"), "");
            c.Index = chbIndex.Checked;
            c.IndexColumns = tbIndex.Text;

            // The old rights list is read before Rights1.Selected replaces it, so the two can be
            // compared after saving.
            ArrayList Rights = c.Rights;
            c.Rights = Rights1.Selected;
            c.Visible = Rights1.VisibleValue;

            DbCommand cmd = new DbCommand(Conn);
            // The save runs inside a transaction; the caches are cleared only after a successful
            // commit.
            cmd.Transaction = Conn.BeginTransaction();

            try
            {
                id = c.Save(user.Language, cmd);
                cmd.Transaction.Commit();
                ColumnInfo.ClearCache(true, Conn);
                C.QueryBuilder.ClearCache(true, Conn);
                C.Script.ClearCache(true, Conn);
            }
            catch (Exception err)
            {
                // Rolls back the transaction and passes the error to cmd.ThrowException together
                // with the connection.
                cmd.Transaction.Rollback();
                cmd.ThrowException(err, Conn);
            }

            cmd.Dispose();

            // A new column is passed to DragDrop.SaveNewColumn with its fresh id; for an existing
            // column RebuildRights runs only when the rights ids differ, for example when a group
            // is added or removed.
            if (QS.ID == 0)
            {
                C.DragDrop.SaveNewColumn(id, user, Conn);
            }
            else if (DravaTor.C.Rights.Ids(Rights) != DravaTor.C.Rights.Ids(c.Rights))
            {
                new ColumnInfo2().RebuildRights();
            }

            Conn.Close();
            Conn.Dispose();

            return id;
        }

        /// <summary>
        /// Saves the column and then converts it to the type chosen in ddlNewType; on error the
        /// message goes to lblMessage and the window stays open, otherwise the opener is refreshed
        /// and the window closed.
        /// </summary>
        private void btGoType_Click(object sender, EventArgs e)
        {
            if (!Validation.Validate(Page, vs, vsjs))
            {
                return;
            }
            
            // Non-administrators and demo users skip the work but still reach Client.Close.
            if (user.AdministratorRights && !Sys.Demo)
            {
                try
                {
                    Save();
                    ColumnInfo.Convert(QS.ID, ddlNewType.SelectedValue, user);
                    Client.RefreshOpener(Response, "main");
                }
                catch (Exception err)
                {
                    Client.Error(Page, err.Message, lblMessage);
                    return;
                }
            }

            Client.Close(Response);
        }

        /// <summary>
        /// Validates, saves and refreshes the opener; unlike the type-change and delete handlers,
        /// errors from Save are not caught here.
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
        /// Deletion is first queued in a MultipleDataSaver by ColumnInfo.Delete, then run in one of
        /// two ways depending on the hf flag.
        /// </summary>
        private void btDelete_Click(object sender, EventArgs e)
        {
            if (user.AdministratorRights && !Sys.Demo)
            {
                try
                {
                    DbConnection Conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
                    Conn.Open();
                    MultipleDataSaver MDS = new MultipleDataSaver();
                    ColumnInfo.Delete(QS.ID, null, MDS, false, true, user, Conn);

                    // When hf is true, errors are ignored and any ErrorLog is written to the
                    // System log; when false, a failure is logged and rethrown to the outer catch,
                    // which shows it in lblMessage.
                    if (Parser.ToBool(hf.Value))
                    {
                        MDS.Execute_IgnoreErrors(Conn);
                        if (MDS.ErrorLog != null)
                        {
                            Log.WriteToLogsDirectory("System", "MultipleDataSaver ERROR\r\n" + MDS.ErrorLog);
                        }
                    }
                    else
                    {
                        try
                        {
                            MDS.Execute(Conn);
                        }
                        catch (Exception err)
                        {
                            Log.WriteToLogsDirectory("System", "MultipleDataSaver ERROR\r\n" + MDS.ErrorLog);
                            throw err;
                        }
                    }

                    // Clears the same caches as Save, plus the Assignments cache.
                    ColumnInfo.ClearCache(true, Conn);
                    Assignments.ClearCache(true, Conn);
                    C.QueryBuilder.ClearCache(true, Conn);
                    C.Script.ClearCache(true, Conn);
                    Conn.Close();
                    Conn.Dispose();
                    Client.RefreshOpener(Response, "main");
                }
                catch (Exception err)
                {
                    Client.Error(Page, err.Message, lblMessage);
                    return;
                }
            }
            Client.Close(Response);
        }

        private void btIdentifier_Click(object sender, EventArgs e)
        {
            // Rewrites the identifier fields from their current text and the system-control
            // checkbox.
            ColumnInfo.CorrectName(chbSystemControl, tbIdentifier, tbIdentifier2);
        }

        /// <summary>
        /// Runs when a form is picked in f: the source-column list and the conditions are reloaded
        /// for that form, and the page stays open.
        /// </summary>
        private void Button_Click(object sender, ImageClickEventArgs e)
        {
            // The old items are removed first so that columns of the previous form are not kept in
            // the list.
            ddlColumn.Items.Clear();
            DbConnection Conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
            Conn.Open();

            DataTable dt2 = ColumnInfo.Get(f.Value, true, true, false, user, Conn);

            foreach (DataRow dr in dt2.Rows)
            {
                ddlColumn.Items.Add(new ListItem(dr["name"].ToString(), dr["id"].ToString()));
            }

            // The owner id passed here is QS.Form, the value Page_Load used to load fi.
            cc.FillControl(f.Value, QS.Form, hftable, null, Conn);

            dt2.Dispose();
            Conn.Close();
            Conn.Dispose();
        }
    }
}
