/*
 * Edits the settings of one button column on a form. On the first request it loads the button
 * identified by C.QS.ID and copies its stored values into the inputs. On every request it sets the
 * localized labels and writes a client function, lo, that shows or hides rows of Table3. The
 * server applies the same row rules, so the first render already matches the stored choice. Save
 * copies the inputs back onto the button inside a transaction and clears caches, and Delete
 * removes the column. Both buttons then refresh the opener and close the window. OnInit must run
 * first, because it sets the user field that every other method reads.
 */
using System;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor.C.Columns;
using DravaTor.Web;
using DravaTor.C;

namespace DravaTor.Columns
{
    /// <summary>
    /// The page is wired up in OnInit, filled in Page_Load, and acted on by the Save and Delete
    /// click handlers.
    /// </summary>
    public class Button_Control : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.RangeValidator rvWidth;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblWidth;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblName;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvName;
        	
        protected System.Web.UI.HtmlControls.HtmlTable Table1;
        protected System.Web.UI.HtmlControls.HtmlTable Table2;
        protected System.Web.UI.HtmlControls.HtmlTable Table3;
        protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
        protected System.Web.UI.WebControls.Table HeaderTable;
        protected System.Web.UI.WebControls.TextBox tbName;
        protected System.Web.UI.WebControls.TextBox tbWidth;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
        protected System.Web.UI.WebControls.Literal lJavaScript;
        protected System.Web.UI.WebControls.RadioButtonList rblOnClickType;
        protected System.Web.UI.WebControls.Literal lTitle;
        protected System.Web.UI.WebControls.Label lblWait;
        protected System.Web.UI.WebControls.Button btDelete;
        protected System.Web.UI.WebControls.Button btSave;
        protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
        protected System.Web.UI.WebControls.CheckBox chbAlternateColor;
        protected System.Web.UI.WebControls.CheckBox chbByValues;
        protected System.Web.UI.WebControls.HyperLink hlScript;
        protected System.Web.UI.WebControls.Literal lScript;
        protected System.Web.UI.WebControls.RadioButtonList rblCopyRows;
        protected System.Web.UI.WebControls.CheckBox chbRunScript;
        protected System.Web.UI.WebControls.DropDownList ddlAppGroup;
        protected System.Web.UI.WebControls.DropDownList ddlApp;
        protected System.Web.UI.WebControls.DropDownList ddlViewPage;
        protected System.Web.UI.WebControls.Literal lViewPage;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblForm;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblViewPage;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblTemplate;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblRows;
        protected DravaTor.Columns._Rights Rights1;
        protected System.Web.UI.WebControls.CheckBox chbPdf;
        protected System.Web.UI.WebControls.Literal lJs;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblSheet;
        protected System.Web.UI.WebControls.DropDownList ddlSheet;
        protected System.Web.UI.WebControls.Literal vsjs;
        protected System.Web.UI.WebControls.ValidationSummary vs;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions1;
        protected System.Web.UI.WebControls.CheckBox chbSnapToPrevious;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions2;
        protected System.Web.UI.WebControls.Literal lSnapToPrevious;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblJavaScript;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblOnClick;
        protected System.Web.UI.WebControls.DropDownList ddlTemplate;
        protected System.Web.UI.WebControls.CheckBox chbHidden;
        protected System.Web.UI.WebControls.CheckBox chbSheets;
        protected System.Web.UI.WebControls.Literal lSheets;
        protected System.Web.UI.WebControls.CheckBox chbSave;
        protected System.Web.UI.WebControls.CheckBox chbSave2;
        protected DravaTor.FormPicker f;
        protected DravaTor.Columns.Help Help1;
        protected System.Web.UI.WebControls.RadioButtonList rblAction;
        protected ComboBox cbOnClick;

        /// <summary>
        /// Set in OnInit from C.User.Current before Load runs. Its Dictionary supplies every
        /// visible text by number, and its AdministratorRights flag gates loading, saving and
        /// deleting.
        /// </summary>
        private C.User user;

        /// <summary>
        /// View state is read through DravaTor.Web.ViewState.Decompress. It must stay paired with
        /// the Compress call in the save override below, or stored state could not be read back.
        /// </summary>
        protected override object LoadPageStateFromPersistenceMedium()
        {
            return DravaTor.Web.ViewState.Decompress(Page);
        }
        
        protected override void SavePageStateToPersistenceMedium(object viewState)
        {
            DravaTor.Web.ViewState.Compress(Page, viewState);
        }

        private void Page_Load(object sender, System.EventArgs e)
        {
            // Non-administrators are sent to C.Client.Close before any data is loaded.
            if (!user.AdministratorRights)
                C.Client.Close(Response);

            // Stored values are loaded only on the first request. On postbacks the controls keep
            // the user's edits through view state, so reloading here would overwrite them.
            if (!Page.IsPostBack)
            {
                DbConnection cn = new DbConnection(C.Conn.ConnectionString);
                cn.Open();

                C.FormInfo form = new C.FormInfo(C.QS.Form, cn);

                // The on-click box accepts free text up to 250 characters. Its one suggestion is a
                // confirm call whose message is the same dictionary text used as the item label.
                cbOnClick.EditMode = true;
                cbOnClick.TextBox.MaxLength = 250;
                cbOnClick.Width = 210;
                cbOnClick.Items.Add(new System.Web.UI.WebControls.ListItem(user.Dictionary[1113], "return confirm('" + user.Dictionary[1113] + "');"));
                // Types are added in the order Undefined, NewForm, Url, PrintTemplate, Script.
                // SelectedIndex 0 to 4 in both visibility blocks below relies on this order. Each
                // value is the enum's integer, which Save parses back into OnClickType. Item 0 is
                // the default until rbl_SelectValue picks the stored type.
                rblOnClickType.Items.Add(new System.Web.UI.WebControls.ListItem("(" + user.Dictionary[668] + ")", ((int)C.Columns.Button.JavaScriptType.Undefined).ToString()));
                rblOnClickType.Items[0].Selected = true;
                rblOnClickType.Items.Add(new System.Web.UI.WebControls.ListItem(user.Dictionary[699], ((int)C.Columns.Button.JavaScriptType.NewForm).ToString()));
                rblOnClickType.Items.Add(new System.Web.UI.WebControls.ListItem(user.Dictionary[703], ((int)C.Columns.Button.JavaScriptType.Url).ToString()));
                rblOnClickType.Items.Add(new System.Web.UI.WebControls.ListItem(user.Dictionary[755], ((int)C.Columns.Button.JavaScriptType.PrintTemplate).ToString()));
                rblOnClickType.Items.Add(new System.Web.UI.WebControls.ListItem(user.Dictionary[834], ((int)C.Columns.Button.JavaScriptType.Script).ToString()));
                // Inserted at the top with value "0". Save parses the selected value into Sheet,
                // so 0 is stored when this first entry is chosen.
                ddlSheet.Items.Insert(0, new System.Web.UI.WebControls.ListItem(user.Dictionary[25], "0"));

                // Index 0 means CopyRows true and index 1 means false, both here and in Save.
                rblCopyRows.Items.Add(user.Dictionary[468]);
                rblCopyRows.Items.Add(user.Dictionary[714]);

                // Index 0 means neither action, 1 means Email and 2 means OpenForm. Index 2 also
                // decides whether row 3 is shown for print templates.
                rblAction.Items.Add(user.Dictionary[752]);
                rblAction.Items.Add(user.Dictionary[700]);
                rblAction.Items.Add(user.Dictionary[699]);

                chbHidden.Text = user.Dictionary[410];
                // The "1.", "2." and "3." prefixes number the three checkboxes that the client
                // script can force on, depending on the on-click type.
                chbSave.Text = "1. " + user.Dictionary[1094];
                chbRunScript.Text = "2. " + user.Dictionary[815];
                chbSave2.Text = "3. " + user.Dictionary[1094];
                chbAlternateColor.Text = user.Dictionary[60];
                chbByValues.Text = user.Dictionary[118];
                chbSheets.Text = user.Dictionary[1083];
                chbPdf.Text = user.Dictionary[540];

                C.ColumnInfo.FillSnap("Button", chbSnapToPrevious, tbWidth, null, user);
                btSave.Text = user.Dictionary[819];
                C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
                btDelete.Text = user.Dictionary[250];
                C.Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);

                C.Columns.Button c = new C.Columns.Button(C.QS.ID, cn);

                // Delete is activated only for a button that already exists (nonzero ID) and is
                // not a system button.
                if (c.ID != 0 && !c.System)
                    C.Client.ActivateDelete(btDelete, user.Dictionary[177], user);

                tbName.Text = c.Name;

                f.Button.Visible = false;
                // A button with GotoForm 0 makes the picker default to the current form from
                // C.QS.Form.
                f.FillControl(new C.FormInfo(c.GotoForm == 0 ? C.QS.Form : c.GotoForm, cn), Table1, false, "", user, cn);

                C.ViewPagePicker.FillControl(false, ddlAppGroup, ddlApp, ddlViewPage, new C.ViewPageInfo(c.GotoViewPage, cn), lViewPage, Table1, true, user, cn);
                
                // Each template name is added as both text and value, so ddl_SelectValue can match
                // the stored PrintTemplate string directly.
                System.Collections.ArrayList templates = C.Template.Get();

                foreach (string template in templates)
                    ddlTemplate.Items.Add(template);

                C.Controls.ddl_SelectValue(ddlTemplate, c.PrintTemplate);
                C.Controls.ddl_SelectValue(ddlSheet, c.Sheet.ToString());

                C.Controls.rbl_SelectValue(rblOnClickType, c.OnClickType.ToString());
                cbOnClick.Value = c.OnClick;
                tbWidth.Text = c.Width;
                chbHidden.Checked = c.Hidden;
                chbSave.Checked = c.SaveRecord;
                chbRunScript.Checked = c.RunScript;
                chbSave2.Checked = c.SaveRecord2;

                if (c.CopyRows)
                    rblCopyRows.SelectedIndex = 0;
                else
                    rblCopyRows.SelectedIndex = 1;

                chbAlternateColor.Checked = c.AlternateColor;
                chbByValues.Checked = c.ByValues;
                chbSheets.Checked = c.Sheets;
                chbPdf.Checked = c.Pdf;

                // Email is checked before OpenForm, so if both are stored as true, index 1 is
                // selected.
                if (c.Email)
                    rblAction.SelectedIndex = 1;
                else if (c.OpenForm)
                    rblAction.SelectedIndex = 2;
                else
                    rblAction.SelectedIndex = 0;

                chbSnapToPrevious.Checked = c.SnapToPrevious;

                Help1.Type = c.HelpType;
                Help1.Text = c.HelpText;
                Help1.QueryBuilder.Query = c.HelpQuery;
                // A new button (ID 0) starts with the rights loaded for its form. An existing
                // button keeps its own rights.
                Rights1.Selected = c.ID == 0 ? C.FormInfo.LoadRights(C.QS.Form, cn) : c.Rights;
                Help1.QueryBuilder.FillControl_Form("HelpQuery", form.ID, cn);
                Rights1.FillControl("Button", cn);

                C.Script2.FillScript(hlScript, false, C.QS.Form, c.ID, user, cn);
                hlScript.Style["margin-left"] = "16px";

                cn.Close();
                cn.Dispose();
            }

            // Everything from here runs on every request, postbacks included.
            lTitle.Text = C.ViewFields.Title.Html("Button", user);
            C.Controls.Fill(lblName, C.Html.RequiredField(user.Dictionary[602]), tbName);
            C.Controls.Fill(rfvName, user.Dictionary[602]);
            C.Controls.Fill(lblWidth, user.Dictionary[1056], tbWidth);
            C.Controls.Fill(rvWidth, user.Dictionary[1056]);
            lJs.Text = user.Dictionary[497];
            // When FillScript leaves hlScript disabled, a second dictionary sentence is appended
            // to the script hint.
            lScript.Text = user.Dictionary[835] + (hlScript.Enabled ? "" : ". " + user.Dictionary[841] + ".");
            lSheets.Text = user.Join(" - ", new object[] { Html.InNobr("XLS (MS Excel), DOC (MS Word)"), user.Dictionary[1084] });
            C.Controls.Fill(lblJavaScript, user.Dictionary[1095], cbOnClick);
            C.Controls.Fill(lblOnClick, user.Dictionary[1096], rblOnClickType);
            C.Controls.Fill(lblForm, user.Dictionary[303], null);
            C.Controls.Fill(lblViewPage, user.Dictionary[1038], ddlViewPage);
            C.Controls.Fill(lblTemplate, user.Dictionary[967], ddlTemplate);
            C.Controls.Fill(lblSheet, user.Dictionary[876], ddlSheet);
            C.Controls.Fill(lblRows, user.Dictionary[615], rblCopyRows);
            C.Controls.Fill(lblOptions1, user.Dictionary[705], null);
            C.Controls.Fill(lblOptions2, user.Dictionary[705], null);
            lSnapToPrevious.Text = user.Dictionary[914];

            C.Validation.Setup(vs, user);

            // The page's client script is assembled in one builder. JavaScript1 starts it and
            // JavaScript2 finishes it, and everything in between lands inside that wrapper.
            System.Text.StringBuilder s = new System.Text.StringBuilder();
            Client.JavaScript1(s);
            C.Client.Images(s, true, false, null, false, user);
            s.Append(Client.Focus(tbName));

            // lo first sets si to the index of the checked on-click type. While si is 3, chbSave
            // is forced checked and disabled, and its earlier state is kept in checked2 and
            // restored when another type is chosen. chbRunScript does the same for si 4, and
            // chbSave2 for si 1. The template extension is then tested: for "Report.XLS" the
            // lowercase indexOf('.xls') is 6, and the length minus 4 is 10 − 4 = 6, so xls is
            // true. Each row rule must stay identical to the server block below.
            s.Append("function lo() { docready = true; "
                + "var t = ").Append(C.Client.ID(Table3)).
                Append(", chbsr = ").Append(C.Client.ID(chbSave)).
                Append(", chbrs = ").Append(C.Client.ID(chbRunScript)).
                Append(", chbsr2 = ").Append(C.Client.ID(chbSave2)).
                Append(", si = 0; "
                + "if (").Append(C.Client.rbl_Checked(rblOnClickType, 0)).Append(") si = 0; "
                + "else if (").Append(C.Client.rbl_Checked(rblOnClickType, 1)).Append(") si = 1; "
                + "else if (").Append(C.Client.rbl_Checked(rblOnClickType, 2)).Append(") si = 2; "
                + "else if (").Append(C.Client.rbl_Checked(rblOnClickType, 3)).Append(") si = 3; "
                + "else if (").Append(C.Client.rbl_Checked(rblOnClickType, 4)).Append(") si = 4; "
                + "if (si == 3 && !chbsr.disabled) { chbsr.checked2 = chbsr.checked; chbsr.checked = true; chbsr.disabled = true; } else if (si != 3 && chbsr.disabled) { chbsr.checked = chbsr.checked2; chbsr.disabled = false; } "
                + "if (si == 4 && !chbrs.disabled) { chbrs.checked2 = chbrs.checked; chbrs.checked = true; chbrs.disabled = true; } else if (si != 4 && chbrs.disabled) { chbrs.checked = chbrs.checked2; chbrs.disabled = false; } "
                + "if (si == 1 && !chbsr2.disabled) { chbsr2.checked2 = chbsr2.checked; chbsr2.checked = true; chbsr2.disabled = true; } else if (si != 1 && chbsr2.disabled) { chbsr2.checked = chbsr2.checked2; chbsr2.disabled = false; } "
                + "var template = ddl_SelectedItem_Value(").Append(C.Client.ID(ddlTemplate)).Append("); var xls = template.toLowerCase().indexOf('.xls') == template.length - 4; var doc = template.toLowerCase().indexOf('.doc') == template.length - 4; t.rows[2].style.display = jsDisplay(si != 0); "
                + "t.rows[11].style.display = jsDisplay(si == 4 || ((si == 1 || si == 2 || si == 3) && chbrs.checked)); "
                + "t.rows[3].style.display = jsDisplay(si == 1 || (si == 3 && ").Append(C.Client.rbl_Checked(rblAction, 2)).Append(")); "
                + "t.rows[4].style.display = jsDisplay(si == 2); "
                + "t.rows[5].style.display = jsDisplay(si == 3); "
                + "t.rows[6].style.display = jsDisplay(si == 3 && xls && !").Append(C.Client.ID(chbSheets)).Append(".checked); t.rows[7].style.display = t.rows[14].style.display = jsDisplay(si == 3 && xls); "
                + "t.rows[16].style.display = jsDisplay(si == 3 && (xls || doc)); "
                + "t.rows[15].style.display = jsDisplay(si == 3 && xls && ").Append(C.Client.ID(chbAlternateColor)).Append(".checked); "
                + "t.rows[17].style.display = jsDisplay(si == 3 && (xls || doc)); "
                + "t.rows[18].style.display = jsDisplay(si == 3); "
                + "t.rows[8].style.display = jsDisplay(si == 1 || si == 2 || si == 3); "
                + "t.rows[9].style.display = t.rows[10].style.display = t.rows[12].style.display = jsDisplay(si != 0); "
                + "t.rows[13].style.display = jsDisplay(si == 3); ").Append(Help1.lo()).Append(C.Client.Resize(Table1, false)).Append(" }");

            Client.JavaScript2(s);
            lJavaScript.Text = s.ToString();

            // The server-side copy of lo's row rules uses the same indexes. Example: i 3, template
            // "sales.xls", Sheets and AlternateColor unchecked, action index 0. This shows rows 2,
            // 5, 6, 7, 8, 9, 10, 12, 13, 14, 16, 17 and 18, and hides rows 3, 4 and 15. Row 11
            // then depends only on chbRunScript.
            int i = rblOnClickType.SelectedIndex;
            bool xls = ddlTemplate.SelectedValue.ToLower().EndsWith(".xls"), doc = ddlTemplate.SelectedValue.ToLower().EndsWith(".doc");

            C.Controls.SetDisplay(Table3.Rows[2].Style, i != 0);
            C.Controls.SetDisplay(Table3.Rows[11].Style, i == 4 || ((i == 1 || i == 2 || i == 3) && chbRunScript.Checked));
            C.Controls.SetDisplay(Table3.Rows[3].Style, i == 1 || (i == 3 && rblAction.SelectedIndex == 2));
            C.Controls.SetDisplay(Table3.Rows[4].Style, i == 2);
            C.Controls.SetDisplay(Table3.Rows[5].Style, i == 3);
            // Row 6 is hidden once chbSheets is checked. lo uses the same condition, so toggling
            // the checkbox and choosing a different type give the same result.
            C.Controls.SetDisplay(Table3.Rows[6].Style, i == 3 && xls && !chbSheets.Checked);
            C.Controls.SetDisplay(Table3.Rows[7].Style, i == 3 && xls);
            C.Controls.SetDisplay(Table3.Rows[14].Style, i == 3 && xls);
            C.Controls.SetDisplay(Table3.Rows[16].Style, i == 3 && (xls || doc));
            C.Controls.SetDisplay(Table3.Rows[15].Style, i == 3 && xls && chbAlternateColor.Checked);
            C.Controls.SetDisplay(Table3.Rows[17].Style, i == 3 && (xls || doc));
            C.Controls.SetDisplay(Table3.Rows[18].Style, i == 3);
            C.Controls.SetDisplay(Table3.Rows[8].Style, i == 1 || i == 2 || i == 3);
            C.Controls.SetDisplay(Table3.Rows[9].Style, i != 0);
            C.Controls.SetDisplay(Table3.Rows[10].Style, i != 0);
            C.Controls.SetDisplay(Table3.Rows[12].Style, i != 0);
            C.Controls.SetDisplay(Table3.Rows[13].Style, i == 3);

            DomLib.Setup(Page);
        }

        /// <summary>
        /// InitializeComponent subscribes the handlers before base.OnInit. user is set afterwards
        /// but still before Load, so Page_Load and the click handlers can rely on it.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);

            user = C.User.Current;
            // The four dictionary titles pair by position with Table2, Table3, Help1.Table and
            // Rights1.Table, so both arrays must keep the same length and order.
            C.HeaderTable.Init(Table1,
                             HeaderTable,
                             hfHeader,
                             lblHeaderJavaScript,
                             new string[] { user.Dictionary[385], user.Dictionary[320], user.Dictionary[409], user.Dictionary[807] },
                             new HtmlTable[] {
                                Table2,
                                Table3,
                                Help1.Table,
                                Rights1.Table
                            },
                             (HtmlTable)null
                            );
        }

        private void InitializeComponent()
        {
            btSave.Click += new EventHandler(btSave_Click);
            btDelete.Click += new EventHandler(btDelete_Click);
            Load += new EventHandler(Page_Load);
        }

        #region Event Handlers
        /// <summary>
        /// Returns the saved button's ID. For non-administrators or in demo mode it returns C.QS.ID
        /// unchanged without touching the database.
        /// </summary>
        private int Save()
        {
            int value = C.QS.ID;
            // The selected value is the enum integer stored in the radio list at load time.
            int type = Parser.ToInt32(rblOnClickType.SelectedValue);

            if (!user.AdministratorRights || C.Sys.Demo)
                return value;

            DbConnection cn = new DbConnection(C.Conn.ConnectionString);
            cn.Open();

            C.Columns.Button c = new C.Columns.Button(value, cn);

            // Only a new button (ID 0) gets its form assigned. An existing button keeps the form
            // it already belongs to.
            if (value == 0)
                c.Form = C.QS.Form;

            c.Name = tbName.Text;
            c.OnClickType = type;
            c.OnClick = cbOnClick.Value;
            c.GotoForm = f.Value;
            c.GotoViewPage = Parser.ToInt32(ddlViewPage.SelectedValue);
            // The template name is stored only for the PrintTemplate type. Any other type saves an
            // empty string, even if a template is still selected in the list.
            c.PrintTemplate = type == (int)C.Columns.Button.JavaScriptType.PrintTemplate ? ddlTemplate.SelectedValue : "";
            c.Sheet = Parser.ToInt32(ddlSheet.SelectedValue);
            
            c.Width = tbWidth.Text;
            c.Hidden = chbHidden.Checked;
            c.SaveRecord = chbSave.Checked;
            c.RunScript = chbRunScript.Checked;
            c.SaveRecord2 = chbSave2.Checked;
            c.CopyRows = rblCopyRows.SelectedIndex == 0;
            c.AlternateColor = chbAlternateColor.Checked;
            c.ByValues = chbByValues.Checked;
            c.Sheets = chbSheets.Checked;
            c.Pdf = chbPdf.Checked;
            // The action index becomes two flags. Index 1 sets only Email, index 2 only OpenForm,
            // and index 0 sets neither.
            c.Email = rblAction.SelectedIndex == 1;
            c.OpenForm = rblAction.SelectedIndex == 2;
            c.SnapToPrevious = chbSnapToPrevious.Checked;

            c.HelpType = Help1.Type;
            c.HelpText = Help1.Text;
            c.HelpQuery = Help1.QueryBuilder.Query;
            c.Rights = Rights1.Selected;

            // The save runs in a transaction on this command. Caches are cleared only after the
            // commit, so they are rebuilt from committed data.
            DbCommand cmd = new DbCommand(cn);
            cmd.Transaction = cn.BeginTransaction();

            try
            {
                value = c.Save(cmd);
                cmd.Transaction.Commit();

                C.ColumnInfo.ClearCache(true, cn);
                C.QueryBuilder.ClearCache(true, cn);
                C.Script.ClearCache(true, cn);
            }
            catch (Exception ex)
            {
                // On failure the transaction is rolled back before cmd.ThrowException handles the
                // exception with the connection.
                cmd.Transaction.Rollback();
                cmd.ThrowException(ex, cn);
            }

            cmd.Dispose();

            // For a new column, the ID returned by c.Save is passed to DragDrop.SaveNewColumn.
            // This happens after the command is disposed but while the connection is still open.
            if (C.QS.ID == 0)
                C.DragDrop.SaveNewColumn(value, user, cn);

            cn.Close();
            cn.Dispose();
            return value;
        }

        /// <summary>
        /// If validation fails, the handler returns without closing, so the page re-renders with
        /// the summary filled. The ID returned by Save is not used here.
        /// </summary>
        private void btSave_Click(object sender, System.EventArgs e)
        {
            if (!C.Validation.Validate(Page, vs, vsjs))
                return;

            // Without rights, or in demo mode, nothing is saved or refreshed, but the window is
            // still closed below.
            if (user.AdministratorRights && !C.Sys.Demo)
            {
                Save();
                C.Client.RefreshOpener(Response, "main");
            }

            C.Client.Close(Response);
        }

        /// <summary>
        /// Delete skips validation. It queues the removal of column C.QS.ID into a
        /// MultipleDataSaver and runs it with Execute on the open connection.
        /// </summary>
        private void btDelete_Click(object sender, System.EventArgs e)
        {
            if (user.AdministratorRights && !C.Sys.Demo)
            {
                DbConnection cn = new DbConnection(C.Conn.ConnectionString);
                cn.Open();
                MultipleDataSaver s = new MultipleDataSaver();
                C.ColumnInfo.Delete(C.QS.ID, null, s, false, true, user, cn);
                s.Execute(cn);
                // Besides the caches cleared by Save, deleting also clears the Assignments cache.
                C.ColumnInfo.ClearCache(true, cn);
                C.Assignments.ClearCache(true, cn);
                C.QueryBuilder.ClearCache(true, cn);
                C.Script.ClearCache(true, cn);
                cn.Close();
                cn.Dispose();
                C.Client.RefreshOpener(Response, "main");
            }

            // The window closes whether or not the delete ran.
            C.Client.Close(Response);
        }
        #endregion // Event Handlers
    }
}
