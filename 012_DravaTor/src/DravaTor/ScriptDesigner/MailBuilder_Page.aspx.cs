/*
 * Lets an administrator edit one mail builder record: four variable/column/value rows, header,
 * footer, link flag, priority and an ordered list of record columns. Page_Load fills the controls
 * from the stored record only on the first request, but rebuilds the captions, row visibility and
 * client script on every request. Saving writes the main record and replaces its column list in
 * one transaction. When the query string has a "tb" entry, it then writes script that pushes the
 * saved id back into a field of the opening window. The user resolved in OnInit is shared by all
 * handlers.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor.C;

namespace DravaTor.ScriptDesigner
{
	public class MailBuilder_Page : Page
    {
        protected HtmlTable Table1;
        protected Label lblHeaderJavaScript;
        protected Table HeaderTable;
        protected HtmlInputHidden hfHeader;
        protected HtmlGenericControl lblSubject;
        protected HtmlGenericControl lblFrom;
        protected HtmlGenericControl lblTo;
        protected TextBox tbHeader;
        protected TextBox tbFooter;
        protected HtmlGenericControl lblCc;
        protected HtmlGenericControl lblFooter;
        protected HtmlGenericControl lblHeader;
        protected Literal lTitle;
        protected Label lblWait;
        protected Button btSave;
        protected HtmlTable ToolbarTable;
        protected Button btDelete;
        protected HtmlGenericControl lblColumns;
        protected HtmlTable Table2;
        protected HtmlTable Table3;
        protected Literal c;
        protected VariableXColumnXValue vcv1;
        protected VariableXColumnXValue vcv2;
        protected VariableXColumnXValue vcv3;
        protected VariableXColumnXValue vcv4;
        protected Literal l1;
        protected Literal l2;
        protected Literal l3;
        protected Literal l4;
        protected TextBox tbRfv;
        protected RequiredFieldValidator rfv;
        protected CheckBox chbLink;
        protected HtmlGenericControl lblOptions;
        protected Literal lColor;
        protected Literal lJavaScript;
        protected DropDownList ddlPriority;
        protected HtmlGenericControl lblPriority;
        protected MultiListBox mlb;

        /// <summary>
        /// Set once in OnInit and read by Page_Load and both click handlers, so those depend on
        /// OnInit having run first.
        /// </summary>
        private User user;

		//###Web Form Designer generated code inside this region###
		#region InitializeComponent
		override protected void OnInit(EventArgs e)
		{
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			InitializeComponent();
			base.OnInit(e);
            // base.OnInit runs before this, so the controls passed to HeaderTable.Init already
            // exist. The user is needed here because the two header captions come from its
            // dictionary.
            user = DravaTor.C.User.Current;
            DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { user.Dictionary[385], user.Dictionary[111] }, new HtmlTable[] { Table2, Table3 }, null);
		}
		
        private void InitializeComponent()
        {
            this.btSave.Click += new System.EventHandler(this.btSave_Click);
            this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
            this.Load += new System.EventHandler(this.Page_Load);

        }
		#endregion
		
        //###Web Form Designer generated code inside this region Ending Here###
		
		protected override object LoadPageStateFromPersistenceMedium()
		{
			// Overriding this replaces the default view state medium. It must stay paired with the
			// Compress call below, or postbacks will not get their state back.
			return DravaTor.Web.ViewState.Decompress(this.Page);
		}
		
		protected override void SavePageStateToPersistenceMedium(Object viewState)
		{
			DravaTor.Web.ViewState.Compress(this.Page, viewState);
		}

		private void Page_Load(object sender, EventArgs e)
		{
            // Start time for the processing-time comment registered at the end of this method.
            DateTime d = DateTime.Now;
            if (!user.AdministratorRights) Client.Close(Response);
            DbConnection conn = new DbConnection(Conn.ConnectionString);
            conn.Open();
            int form = QS.Form;
            int variables = Script2.VariableCount(QS.Line, conn);
            // Runs on every request, before the postback test, and c is then passed to each
            // FillControl call below.
            C.ExpressionBuilder.FillVariableXColumn(c, form, true, variables, user, conn);
            if (!Page.IsPostBack)
            {
                // Display order is 1, 0, 2 by value; the stored mb.Priority is matched against
                // these strings further down.
                ddlPriority.Items.Add(new ListItem(user.Dictionary[418], "1"));
                ddlPriority.Items.Add(new ListItem(user.Dictionary[671], "0"));
                ddlPriority.Items.Add(new ListItem(user.Dictionary[551], "2"));
                chbLink.Text = user.Dictionary[1079];
                btSave.Text = user.Dictionary[819];
                Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
                btDelete.Text = user.Dictionary[250];
                C.MailBuilder mb = new C.MailBuilder(QS.ID, conn);
                // A result ID of zero counts as a new record, so the delete button is only
                // activated for an existing one.
                if (mb.ID != 0) Client.ActivateDelete(btDelete, user.Dictionary[310], user);
                vcv1.Width = vcv2.Width = vcv3.Width = vcv4.Width = 210;
                vcv1.MaxLength = vcv2.MaxLength = vcv3.MaxLength = vcv4.MaxLength = 250;
                // Only the first two rows get an extra dictionary text appended after their
                // script.
                vcv1.FillControl(mb.Var1, mb.Col1, 0, mb.Value1, null, c, l1); l1.Text = Client.JavaScript(l1.Text) + user.Dictionary[863];
                vcv2.FillControl(mb.Var2, mb.Col2, 0, mb.Value2, null, c, l2); l2.Text = Client.JavaScript(l2.Text) + user.Dictionary[763];
                vcv3.FillControl(mb.Var3, mb.Col3, 0, mb.Value3, null, c, l3); l3.Text = Client.JavaScript(l3.Text);
                vcv4.FillControl(mb.Var4, mb.Col4, 0, mb.Value4, null, c, l4); l4.Text = Client.JavaScript(l4.Text);
                DravaTor.C.Controls.ddl_SelectValue(ddlPriority, mb.Priority.ToString());
                tbHeader.Text = mb.Header;
                // A zero form id means there are no record fields to offer, so the column picker
                // is not filled.
                if (form != 0)
                {
                    DataTable available = ColumnInfo.Get(form, true, true, true, user, conn);
                    DataTable selected = ColumnInfo.MailColumns(mb.ID, null, user, conn);
                    mlb.SetAvailable(available);
                    // The internal id and a space entry are added to the available list before the
                    // stored selection is applied by its columnid field.
                    mlb.InsertInternalIDToAvailable();
                    mlb.InsertSpaceToAvailable();
                    mlb.SelectValue(selected, "columnid");
                    mlb.TitleAvailable = user.Dictionary[89];
                    mlb.TitleSelected = user.Dictionary[851];
                    available.Dispose(); available = null;
                    selected.Dispose(); selected = null;
                }
                tbFooter.Text = mb.Footer;
                chbLink.Checked = mb.Link;
            }
            // The connection is closed here, so the rest of the method works only on controls and
            // script.
            conn.Close();
            conn.Dispose();
            // These captions are reassigned on every request, postbacks included.
            lTitle.Text = C.ViewFields.Title.Html(user.Dictionary[309], user);
            DravaTor.C.Controls.Fill(lblFrom, user.Dictionary[373], null);
            DravaTor.C.Controls.Fill(lblTo, user.Dictionary[986], null);
            DravaTor.C.Controls.Fill(lblCc, user.Dictionary[133], null);
            DravaTor.C.Controls.Fill(lblSubject, user.Dictionary[936], null);
            DravaTor.C.Controls.Fill(lblPriority, user.Dictionary[757], null);
            // The header label and the visible rows depend on the form id. With no form, the
            // column and footer rows of Table3 (rows 1 to 6) are hidden and the header box gets
            // twice the rows.
            if (form != 0)
            {
                DravaTor.C.Controls.Fill(lblHeader, user.Dictionary[570], tbHeader);
                DravaTor.C.Controls.Fill(lblColumns, user.Dictionary[155], mlb);
                DravaTor.C.Controls.Fill(lblFooter, user.Dictionary[569], tbFooter);
            }
            else
            {
                DravaTor.C.Controls.Fill(lblHeader, user.Dictionary[566], tbHeader);
                tbHeader.Rows *= 2;
                Table3.Rows[1].Visible = Table3.Rows[2].Visible = Table3.Rows[3].Visible = Table3.Rows[4].Visible = Table3.Rows[5].Visible = Table3.Rows[6].Visible = false;
            }
            DravaTor.C.Controls.Fill(lblOptions, user.Dictionary[705], null);
            lColor.Text = user.Dictionary[1137];
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            Client.JavaScript1(sb);
            Client.Images(sb, true, false, null, false, user);
            // The client-side lo function marks the document ready and runs the resize script
            // produced for Table1.
            sb.Append("function lo() { docready = true; "); sb.Append(Client.Resize(Table1, false)); sb.Append(" }");
            Client.JavaScript2(sb);
            lJavaScript.Text = sb.ToString();
            DomLib.Setup(this.Page);
            // Elapsed time since d, emitted as an HTML comment.
            Page.RegisterClientScriptBlock("Page Processing Time", "<!-- Page Processing Time = " + user.FormatTimeSpan(DateTime.Now - d) + " -->");
		}

        private void btSave_Click(object sender, EventArgs e)
        {
            // Without rights, or in demo mode, Client.Close is called before the transaction is
            // opened.
            if (!user.AdministratorRights || Sys.Demo) Client.Close(Response);
            int id = QS.ID;
            DbConnection conn = new DbConnection(Conn.ConnectionString);
            conn.Open();
            DbCommand cmd = new DbCommand(conn);
            // Every write below shares this transaction, so the record and its column rows are
            // committed or rolled back together.
            cmd.Transaction = conn.BeginTransaction();
            try
            {
                DataSaver ds = new DataSaver("semailbuilder", id, cmd);
                ds.Add("var1", vcv1.Variable);
                ds.Add("col1", vcv1.Column);
                ds.Add("value1", vcv1.Value);
                ds.Add("var2", vcv2.Variable);
                ds.Add("col2", vcv2.Column);
                ds.Add("value2", vcv2.Value);
                ds.Add("var3", vcv3.Variable);
                ds.Add("col3", vcv3.Column);
                ds.Add("value3", vcv3.Value);
                ds.Add("var4", vcv4.Variable);
                ds.Add("col4", vcv4.Column);
                ds.Add("value4", vcv4.Value);
                ds.Add("header", tbHeader.Text);
                ds.Add("footer", tbFooter.Text);
                // Stored as Boolean.ToString text, "True" or "False".
                ds.Add("link", chbLink.Checked.ToString());
                ds.Add("priority", Parser.ToInt32(ddlPriority.SelectedValue));
                // id takes Execute's result; that value keys the column rows and is later passed
                // to UpdateOpener.
                id = ds.Execute();
                // Existing column rows are deleted and then rebuilt, so the new selection replaces
                // the old one. With a zero form id, the record is left with no column rows.
                cmd.CommandText = "DELETE FROM semailcolumns WHERE email = " + id;
                cmd.ExecuteNonQuery();
                if (QS.Form != 0)
                {
                    ArrayList columns = mlb.Selected;
                    for (int i = 0; i < columns.Count; i++)
                    {
                        // sortid is the 1-based position in mlb.Selected; for example, a selection
                        // of [12, 7] gives rows (id, 1, 12) and (id, 2, 7).
                        cmd.CommandText = "INSERT INTO semailcolumns (email, sortid, columnid) VALUES (" + id + ", " + (i + 1) + ", " + Parser.ToInt32(columns[i]) + ")";
                        cmd.ExecuteNonQuery();
                    }
                }
                cmd.Transaction.Commit();
                // The cache is cleared only after the commit has succeeded.
                C.MailBuilder.ClearCache(true, conn);
            }
            catch (Exception ex)
            {
                // On any failure, the record and column changes are undone before the error goes
                // to ThrowException.
                cmd.Transaction.Rollback();
                cmd.ThrowException(ex, conn);
            }
            cmd.Dispose();
            // The connection is still open at this point because UpdateOpener reads the record
            // title through it.
            if (Request.QueryString["tb"] != null) UpdateOpener(id, user, conn);
            conn.Close();
            conn.Dispose();
            Client.Close(Response);
        }

        private void btDelete_Click(object sender, EventArgs e)
        {
            // No record is removed here. The opener's field is set to 0, and the title for id 0 is
            // requested with a null connection.
            if (Request.QueryString["tb"] != null) UpdateOpener(0, user, null);
            Client.Close(Response);
        }

        private void UpdateOpener(int id, User user, DbConnection conn)
        {
            System.Text.StringBuilder sb = new StringBuilder();
            Client.JavaScript1(sb);
            Client.Try1(sb);
            // The tb value is JavaScript-encoded because it is placed inside a quoted element id.
            // The numeric id is written as is.
            sb.Append("opener.document.getElementById('"); sb.Append(HttpUtility.JavaScriptStringEncode(Request.QueryString["tb"])); sb.Append("').value = '"); sb.Append(id); sb.Append("';");
            // The hl entry and the title for id go to ToolTip.UpdateOpener, and its script is
            // appended inside the same Try1/Try2 wrapper.
            sb.Append(ToolTip.UpdateOpener(Request.QueryString["hl"], C.MailBuilder.Title(id, user, conn)));
            Client.Try2(sb);
            Client.JavaScript2(sb);
            // The script is written straight into the response; both callers call Client.Close
            // afterwards.
            Response.Write(sb.ToString());
        }
	}
}
