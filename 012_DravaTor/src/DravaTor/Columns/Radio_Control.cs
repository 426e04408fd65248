/*
 * An ASP.NET page where an administrator creates or edits a radio-type column of a form. OnInit
 * builds a tabbed header over eight property tables, and hides Table3 when the query string
 * carries no column ID. Page_Load fills every control from a Radio object on the first request
 * only, then rebuilds labels, validators and client script on every request. Save copies the
 * controls back into a Radio object, stores it in one transaction, clears caches and returns the
 * column ID; the save and type-change handlers call it before refreshing the opener and closing.
 * Delete hands the column to a MultipleDataSaver and runs it.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DravaTor.C;
using DravaTor.C.Columns;
using System.Text;
using System.Web.Services;
using System.ComponentModel;

namespace DravaTor.Columns
{
	public class Radio_Control : System.Web.UI.Page
	{
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvName;
        protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
        protected System.Web.UI.WebControls.CheckBox chbRequiredField;
        protected System.Web.UI.WebControls.TextBox tbName;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblName;
        protected System.Web.UI.WebControls.Table HeaderTable;
        protected System.Web.UI.HtmlControls.HtmlTable Table1;
        protected System.Web.UI.HtmlControls.HtmlTable Table2;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
        protected System.Web.UI.WebControls.Literal lJavaScript;
        protected _Values Values1;
        protected Events Events1;
        protected Help Help1;
        protected _Button_Control Button1;
        protected Filter Filter1;
        protected System.Web.UI.WebControls.Button btGoType;
        protected System.Web.UI.HtmlControls.HtmlTable Table3;
        protected System.Web.UI.WebControls.DropDownList ddlNewType;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblNewType;
        protected System.Web.UI.WebControls.Literal lTitle;
        protected System.Web.UI.WebControls.Label lblWait;
        protected System.Web.UI.WebControls.Button btDelete;
        protected System.Web.UI.WebControls.Button btSave;
        protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
        protected System.Web.UI.WebControls.Label lblMessage;
        protected System.Web.UI.WebControls.CheckBox chbSystemControl;
        protected System.Web.UI.WebControls.Label lblIdentifier;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblIdentifier2;
        protected System.Web.UI.WebControls.TextBox tbIdentifier;
        protected System.Web.UI.WebControls.Button btIdentifier;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblFullIdentifier;
        protected System.Web.UI.WebControls.TextBox tbIdentifier2;
        protected System.Web.UI.WebControls.Label lblOther;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblMaxLength;
        protected System.Web.UI.WebControls.TextBox tbMaxLength;
        protected System.Web.UI.WebControls.Label lblLetters;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvMaxLength;
        protected System.Web.UI.WebControls.RangeValidator rvMaxLength;
        protected System.Web.UI.WebControls.Literal lMaxLength;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hf;
        protected System.Web.UI.WebControls.CheckBox chbIndex;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions1;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions2;
        protected System.Web.UI.WebControls.Label lblIndex;
        protected System.Web.UI.WebControls.TextBox tbIndex;
        protected System.Web.UI.WebControls.Literal lIndex;
        protected System.Web.UI.WebControls.Literal vsjs;
        protected System.Web.UI.WebControls.ValidationSummary vs;
        protected System.Web.UI.HtmlControls.HtmlImage imp;
        protected System.Web.UI.WebControls.TextBox tbName2;
        protected System.Web.UI.WebControls.Literal lName;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblWidth;
        protected System.Web.UI.WebControls.TextBox tbWidth2;
        protected System.Web.UI.WebControls.TextBox tbWidth;
        protected System.Web.UI.WebControls.CheckBox chbSnapToPrevious;
        protected System.Web.UI.WebControls.RangeValidator rvWidth;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvWidth;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblAlignment;
        protected System.Web.UI.WebControls.DropDownList ddlAlignment;
        protected System.Web.UI.HtmlControls.HtmlAnchor ap;
        protected System.Web.UI.WebControls.CheckBox chbAllowChanges;
        protected _Rights Rights1;

        private C.User user;

        /// <summary>
        /// The two overrides work as a pair: state written through Web.ViewState.Compress on one
        /// request is read back through Web.ViewState.Decompress on the next postback.
        /// </summary>
        protected override object LoadPageStateFromPersistenceMedium() { return Web.ViewState.Decompress(Page); }
        protected override void SavePageStateToPersistenceMedium(object viewState) { Web.ViewState.Compress(Page, viewState); }

        #region Designer generated code

        /// <summary>
        /// InitializeComponent wires the button and Load handlers before base.OnInit runs. The user
        /// is read here because the header needs dictionary strings for its tab titles.
        /// </summary>
        override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);

			user = C.User.Current;

			// A C.QS.ID of 0 means a new column, as the Save and Page_Load checks also treat it;
			// Table3 is hidden then, even though it is still passed to the header as the last tab.
			if (C.QS.ID == 0)
            {
                Table3.Visible = false;
            }

            // Both arrays have eight entries in matching order, from Table2 with the first title
            // through Table3 with the last. The final argument is passed as null.
            C.HeaderTable.Init
            (
                Table1, HeaderTable, hfHeader, lblHeaderJavaScript,
                new string[] { user.Dictionary[385], user.Dictionary[1029], user.Dictionary[322], user.Dictionary[116], user.Dictionary[409], user.Dictionary[351], user.Dictionary[807], user.Dictionary[45] },

                new HtmlTable[] 
                { 
                    Table2,
                    Values1.Table,
                    Events1.Table,
                    Button1.Table,
                    Help1.Table,
                    Filter1.Table,
                    Rights1.Table,
                    Table3 
                },

                null
            );
		}
		
		private void InitializeComponent()
		{    
            this.btSave.Click += new System.EventHandler(this.btSave_Click);
            this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
            this.btIdentifier.Click += new System.EventHandler(this.btIdentifier_Click);
            this.btGoType.Click += new System.EventHandler(this.btGoType_Click);

            this.Load += new System.EventHandler(this.Page_Load);
        }
		
		#endregion
		


		private void Page_Load(object sender, System.EventArgs e)
        {
            // Users without administrator rights are passed to C.Client.Close before any data is
            // loaded.
            if (!user.AdministratorRights)
            {
                C.Client.Close(Response);
            }

            // The database is read only on the first request. On a postback the controls keep what
            // the user typed, and the click handlers read those values.
            if (!Page.IsPostBack)
            {
                // This one connection serves every load in this block and is closed and disposed
                // at its end.
                DbConnection DbConn = new DbConnection(C.Conn.ConnectionString);
                DbConn.Open();

                // The parent form, taken from the query string, supplies fi.ID for the query
                // builders and fi.DbName for the full identifier.
                FormInfo fi = new FormInfo(C.QS.Form, DbConn);

                tbWidth2.ToolTip = user.Dictionary[716];

                // The option values "1" and "0" are what Save parses back with Parser.ToInt32 into
                // c.Alignment.
                ddlAlignment.Items.Add(new ListItem(user.Dictionary[421], "1"));
                ddlAlignment.Items.Add(new ListItem(user.Dictionary[1036], "0"));

                chbRequiredField.Text = user.Dictionary[790];
                chbAllowChanges.Text = user.Dictionary[598];

                C.ColumnInfo.FillSnap("Radio", chbSnapToPrevious, tbWidth, tbWidth2, user);

                btSave.Text = user.Dictionary[819];
                C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);

                btDelete.Text = user.Dictionary[250];
                C.Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);

                // For C.QS.ID 0 this object stands for a new column, and its values fill the
                // controls just as an existing column's do.
                Radio c = new Radio(C.QS.ID, user.Dictionary, DbConn);

                // Deletion is enabled only for a saved column that is not a system column. The
                // hidden field hf is passed along, and btDelete_Click parses its value to pick
                // between ignoring and rethrowing errors.
                if (c.ID != 0 && !c.System)
                {
                    C.Client.ActivateDelete_Ctrl(btDelete, user.Dictionary[177], hf, user);
                }

                tbName.Text = c.Name;
                tbName2.Text = c.Name2;
                tbWidth.Text = c.Width;
                tbWidth2.Text = c.Width2;
                tbMaxLength.Text = c.MaxLength.ToString();
                C.ColumnInfo.FillMaxLength(tbMaxLength, lMaxLength, rvMaxLength, fi, c.DbName, "Radio", null, c.MaxLength, user, DbConn);
                C.Controls.ddl_SelectValue(ddlAlignment, c.Alignment.ToString());
                chbRequiredField.Checked = c.RequiredField;
                chbAllowChanges.Checked = c.AllowChanges;
                chbSnapToPrevious.Checked = c.SnapToPrevious;

                // QueryBuilder1 carries the value-list query (ValuesQuery) and QueryBuilder
                // carries c.Query. Save maps them back the same way, so the two pairings must stay
                // matched.
                Values1.ValuesType = c.ValuesType;
                Values1.Values = c.Values;
                Values1.QueryBuilder1.Query = c.ValuesQuery;
                Values1.DefaultType = c.DefaultType;
                Values1.Default = c.Default;
                Values1.QueryBuilder.Query = c.Query;
                Values1.UseEver = c.UseEver;

                Events1.OnClick = c.OnClick;

                Help1.Type = c.HelpType;
                Help1.Text = c.HelpText;
                Help1.QueryBuilder.Query = c.HelpQuery;

                Button1.FillControl(C.QS.Form, c.ID, DbConn);
                Button1.Title = c.ButtonTitle;
                Button1.OnClick = c.ButtonOnClick;
                Button1.Width = c.ButtonWidth;

                Filter1.Show = c.ShowFilter;
                Filter1.QueryBuilder.Query = c.FilterQuery;
                Filter1.MultipleAssignment = c.MultipleAssignment;
                Filter1.RecordsPerPage = c.FilterRpp;

                // A new column starts with the parent form's rights from FormInfo.LoadRights; an
                // existing one shows its own.
                Rights1.Selected = (c.ID == 0 ? FormInfo.LoadRights(C.QS.Form, DbConn) : c.Rights);
                Rights1.VisibleValue = c.Visible;

                // Identifiers are shown wrapped in '#'. With a column DbName Color on a form
                // Orders, the boxes read #Color# and #Orders#.#Color#. Save strips every '#' to
                // get NewDbName.
                tbIdentifier.Text = "#" + c.DbName + "#";
                tbIdentifier2.Text = "#" + fi.DbName + "#." + tbIdentifier.Text;

                chbIndex.Checked = c.Index;
                tbIndex.Text = c.IndexColumns;

                // The two value builders are filled for "Radio", while the help and filter
                // builders use the "HelpQuery" and "FilterQuery" keys, all scoped to fi.ID.
                Values1.QueryBuilder1.FillControl_Form("Radio", fi.ID, DbConn);
                Values1.QueryBuilder.FillControl_Form("Radio", fi.ID, DbConn);

                Events1.Fill("Radio", DbConn);

                Help1.QueryBuilder.FillControl_Form("HelpQuery", fi.ID, DbConn);

                Filter1.QueryBuilder.FillControl_Form("FilterQuery", fi.ID, DbConn);

                Rights1.FillControl("Radio", DbConn);

                C.ColumnInfo.FillAdministration(chbSystemControl, btIdentifier, user, DbConn);
                C.ColumnInfo.FillAdministration(c.ID, c.System, "Radio", null, lblNewType, ddlNewType, btGoType, ToolbarTable, 0, lblWait, user);

                DbConn.Close();
                DbConn.Dispose();

                // The assignment both sets and tests the picker link's visibility. Only a saved
                // column gets an onclick opening Picker_Config.aspx with its ID, and the trailing
                // "return false;" stops the anchor from following its href. A new column instead
                // gets the "chb" class on the system checkbox.
                if (ap.Visible = (c.ID != 0))
                {
                    ap.Attributes["onclick"] = C.Client.Open("../Picker_Config.aspx?id=" + c.ID, C.Client.OpenParameter_Scrollbars) + " return false;";
                }
                else
                {
                    chbSystemControl.CssClass = "chb";
                }
            }

            // From here the code runs on every request, postbacks included, so labels, validators
            // and script are rebuilt each time.
            lTitle.Text = C.ViewFields.Title.Html("Radio", user);
            C.Controls.Fill(lblName, C.Html.RequiredField(user.Dictionary[602]), tbName);
            C.Controls.Fill(rfvName, user.Dictionary[602]);
            C.ColumnInfo.FillName(user, tbName, tbName2, lName, tbWidth2, tbWidth);
            C.Controls.Fill(lblWidth, C.Html.RequiredField(user.Dictionary[1056]), tbWidth);
            C.Controls.Fill(rfvWidth, user.Dictionary[1056]);
            C.Controls.Fill(rvWidth, user.Dictionary[1056]);
            C.Controls.Fill(lblMaxLength, C.Html.RequiredField(user.Dictionary[559]), tbMaxLength);
            C.Controls.Fill(rfvMaxLength, user.Dictionary[559]);
            C.Controls.Fill(rvMaxLength, user.Dictionary[559]);
            C.Controls.Fill(lblAlignment, user.Dictionary[513], ddlAlignment);
            lblLetters.Text = user.Dictionary[525];
            C.Controls.Fill(lblOptions1, user.Dictionary[705], null);
            C.Controls.Fill(lblOptions2, user.Dictionary[705], null);
            // The assignment inside the call sets lblIdentifier.Text and passes the same
            // dictionary string on as lblIdentifier2's text.
            C.Controls.Fill(lblIdentifier2, lblIdentifier.Text = user.Dictionary[435], tbIdentifier);
            C.Controls.Fill(lblFullIdentifier, user.Dictionary[376], tbIdentifier2);
            lblIndex.Text = user.Dictionary[449];
            // The checkbox text formats dictionary entry 451 with the translated name now in
            // tbName. After a postback, that is the name as the user edited it.
            chbIndex.Text = string.Format(user.Dictionary[451], user.Translate(tbName.Text));
            lIndex.Text = user.Dictionary[452];
            lblOther.Text = user.Dictionary[711];

            C.Validation.Setup(vs, user);

            // The script defines lo, which sets docready and shows tbWidth2 only while
            // chbSnapToPrevious is checked. It then appends the load script of the Values, Help
            // and Filter tabs and a resize of Table1.
            StringBuilder sb = new StringBuilder();
            Client.JavaScript1(sb);
            C.Client.Images(sb, true, false, null, false, user);
            sb.Append(Client.Focus(tbName));
            sb.Append("function lo() { docready = true; ");
            sb.Append(C.Client.ID(tbWidth2) + ".style.display = jsDisplay(" + C.Client.ID(chbSnapToPrevious) + ".checked); ");
            sb.Append(Values1.lo());
            sb.Append(Help1.lo());
            sb.Append(Filter1.lo("false"));
            sb.Append(C.Client.Resize(Table1, false));
            sb.Append(" } ");
            Client.JavaScript2(sb);
            lJavaScript.Text = sb.ToString();
            
            // The server sets the same display rule for tbWidth2, so the box already matches the
            // checkbox before lo runs.
            C.Controls.SetDisplay(tbWidth2.Style, chbSnapToPrevious.Checked);

            DomLib.Setup(Page);
        }

        /// <summary>
        /// Returns C.QS.ID unchanged when the user lacks administrator rights or the system is in
        /// demo mode, with nothing written. Otherwise it returns the ID given back by c.Save, which
        /// is what the new-column step below receives.
        /// </summary>
        private int Save()
        {
            int r = C.QS.ID;

            if (!user.AdministratorRights || C.Sys.Demo)
            {
                return r;
            }

            DbConnection DbConn = new DbConnection(C.Conn.ConnectionString);
            DbConn.Open();

            C.Columns.Radio c = new C.Columns.Radio(r, user.Dictionary, DbConn);

            // Only a new column is given its parent form, taken from the query string.
            if (r == 0)
            {
                c.Form = C.QS.Form;
            }

            c.Name = tbName.Text;
            c.Name2 = tbName2.Text;
            c.Width = tbWidth.Text;
            c.Width2 = tbWidth2.Text;

            c.MaxLength = Parser.ToInt32(tbMaxLength.Text);
            c.Alignment = Parser.ToInt32(ddlAlignment.SelectedValue);

            c.RequiredField = chbRequiredField.Checked;
            c.AllowChanges = chbAllowChanges.Checked;
            c.SnapToPrevious = chbSnapToPrevious.Checked;

            c.ValuesType = Values1.ValuesType;
            c.Values = Values1.Values;
            c.ValuesQuery = Values1.QueryBuilder1.Query;
            c.DefaultType = Values1.DefaultType;
            c.Default = Values1.Default;
            c.Query = Values1.QueryBuilder.Query;
            c.UseEver = Values1.UseEver;

            c.OnClick = Events1.OnClick;

            c.HelpType = Help1.Type;
            c.HelpText = Help1.Text;
            c.HelpQuery = Help1.QueryBuilder.Query;

            c.ButtonTitle = Button1.Title;
            c.ButtonOnClick = Button1.OnClick;
            c.ButtonWidth = Button1.Width;

            c.ShowFilter = Filter1.Show;
            c.FilterQuery = Filter1.QueryBuilder.Query;
            c.MultipleAssignment = Filter1.MultipleAssignment;
            c.FilterRpp = Filter1.RecordsPerPage;

            c.SystemName = chbSystemControl.Checked;
            c.NewDbName = tbIdentifier.Text.Replace("#", "");
            c.Index = chbIndex.Checked;
            c.IndexColumns = tbIndex.Text;

            // The old rights list is kept before replacement so that, after the commit, a change
            // of rights on an existing column can be detected.
            ArrayList oldRights = c.Rights;
            c.Rights = Rights1.Selected;
            c.Visible = Rights1.VisibleValue;

            DbCommand cmd = new DbCommand(DbConn);
            // c.Save runs inside one transaction. On any exception it is rolled back and the error
            // goes to cmd.ThrowException. The three caches are cleared only after a successful
            // commit.
            cmd.Transaction = DbConn.BeginTransaction();

            try
            {
                r = c.Save(user.Language, cmd);
                cmd.Transaction.Commit();

                ColumnInfo.ClearCache(true, DbConn);
                C.QueryBuilder.ClearCache(true, DbConn);
                C.Script.ClearCache(true, DbConn);
            }
            catch (Exception ex) { cmd.Transaction.Rollback(); cmd.ThrowException(ex, DbConn); }

            cmd.Dispose();

            // A new column (query ID 0) is passed with its returned ID to
            // C.DragDrop.SaveNewColumn. An existing column calls RebuildRights only when
            // C.Rights.Ids of the old and new rights differ.
            if (C.QS.ID == 0)
            {
                C.DragDrop.SaveNewColumn(r, user, DbConn);
            }
            else if (C.Rights.Ids(oldRights) != C.Rights.Ids(c.Rights))
            {
                new ColumnInfo2().RebuildRights();
            }

            DbConn.Close();
            DbConn.Dispose();

            return r;
        }

        /// <summary>
        /// Validates the page first and stops there on failure. With rights and outside demo mode,
        /// it saves and then converts the column to ddlNewType's value using C.QS.ID. An exception
        /// is shown in lblMessage and the window stays open; every other path ends in
        /// C.Client.Close.
        /// </summary>
        private void btGoType_Click(object sender, System.EventArgs e)
        {
            if (!C.Validation.Validate(Page, vs, vsjs))
            {
                return;
            }

            if (user.AdministratorRights && !C.Sys.Demo)
            {
                try
                {
                    Save();
                    C.ColumnInfo.Convert(C.QS.ID, ddlNewType.SelectedValue, user);
                    C.Client.RefreshOpener(Response, "main");
                }
                catch (Exception ex) { C.Client.Error(Page, ex.Message, lblMessage); return; }
            }

            C.Client.Close(Response);
        }

        /// <summary>
        /// Same flow as btGoType_Click without the conversion. Without rights or in demo mode, the
        /// window is closed with nothing saved.
        /// </summary>
        private void btSave_Click(object sender, System.EventArgs e)
        {
            if (!C.Validation.Validate(Page, vs, vsjs))
            {
                return;
            }

            if (user.AdministratorRights && !C.Sys.Demo)
            {
                try
                {
                    Save();
                    C.Client.RefreshOpener(Response, "main");
                }
                catch (Exception ex) { C.Client.Error(Page, ex.Message, lblMessage); return; }
            }

            C.Client.Close(Response);
        }

		/// <summary>
		/// C.ColumnInfo.Delete is given mds, which is then executed on the same connection. When hf
		/// parses true, errors are ignored and any ErrorLog is written to the System log. Otherwise
		/// a failure is logged and thrown again, reaching the outer catch, which shows it in
		/// lblMessage and keeps the window open.
		/// </summary>
		private void btDelete_Click(object sender, System.EventArgs e)
		{
			if(user.AdministratorRights && !C.Sys.Demo)
			{
                try
                {                    
                    DbConnection DbConn = new DbConnection(C.Conn.ConnectionString);
                    DbConn.Open();

                    MultipleDataSaver mds = new MultipleDataSaver();
                    C.ColumnInfo.Delete(C.QS.ID, null, mds, false, true, user, DbConn);

                    if (Parser.ToBool(hf.Value))
                    {
                        mds.Execute_IgnoreErrors(DbConn);

                        if (mds.ErrorLog != null)
                        {
                            C.Log.WriteToLogsDirectory("System", "MultipleDataSaver ERROR" + "\r\n" + mds.ErrorLog);
                        }
                    }
                    else
                    {
                        try
                        {
                            mds.Execute(DbConn);
                        }
                        catch (Exception ex) { C.Log.WriteToLogsDirectory("System", "MultipleDataSaver ERROR" + "\r\n" + mds.ErrorLog); throw ex; }
                    }

                    // Assignments is cleared here along with the three caches that Save also
                    // clears.
                    C.ColumnInfo.ClearCache(true, DbConn);
                    C.Assignments.ClearCache(true, DbConn);
                    C.QueryBuilder.ClearCache(true, DbConn);
                    C.Script.ClearCache(true, DbConn);

                    DbConn.Close();
                    DbConn.Dispose();

                    C.Client.RefreshOpener(Response, "main");
                }
                catch (Exception ex) { C.Client.Error(Page, ex.Message, lblMessage); return; }
            }

			C.Client.Close(Response);
		}

        /// <summary>
        /// Passes the system checkbox and both identifier boxes to C.ColumnInfo.CorrectName on the
        /// postback, with their current values.
        /// </summary>
        private void btIdentifier_Click(object sender, System.EventArgs e)
        {
            C.ColumnInfo.CorrectName(chbSystemControl, tbIdentifier, tbIdentifier2);
        }
    }
}
