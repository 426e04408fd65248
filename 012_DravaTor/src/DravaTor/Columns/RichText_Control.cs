/*
 * An ASP.NET page for creating or editing a rich-text column of a form. OnInit builds a three-tab
 * header over the rich text box, the rights control and Table2___, and shows Table2___ only for an
 * existing column. Page_Load hides the page from users without administrator rights; for everyone
 * else it loads the text and rights on the first request and builds validation and script on every
 * request. Save writes the text and rights in one transaction, clears caches and registers a new
 * column. The save and type-change buttons call Save before refreshing the opener and closing, and
 * delete runs the column's removal through a MultipleDataSaver.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DravaTor.C;
using System.Text;
using System.Web.Services;
using DravaTor.C.Columns;
using System.ComponentModel;

namespace DravaTor.Columns
{
	public class RichText_Control : System.Web.UI.Page
	{
        protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
        protected System.Web.UI.WebControls.Table HeaderTable;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvText;
        protected System.Web.UI.WebControls.Literal lTitle;
        protected System.Web.UI.WebControls.Label lblWait;
        protected System.Web.UI.WebControls.Button btDelete;
        protected System.Web.UI.WebControls.Button btSave;
        protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
        protected System.Web.UI.WebControls.Button btGoType;
        protected System.Web.UI.WebControls.DropDownList ddlNewType;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblNewType;
        protected System.Web.UI.WebControls.Label lblMessage;
        protected System.Web.UI.WebControls.Literal vsjs;
        protected System.Web.UI.WebControls.ValidationSummary vs;
        protected System.Web.UI.WebControls.Literal lJavaScript;
        protected System.Web.UI.HtmlControls.HtmlTable Table1___;
        protected System.Web.UI.HtmlControls.HtmlTable Table2___;
        protected _Rights Rights1;
        protected RichTextBox rtb;

        private C.User user;

        protected override object LoadPageStateFromPersistenceMedium() { return Web.ViewState.Decompress(Page); }
        protected override void SavePageStateToPersistenceMedium(object viewState) { Web.ViewState.Compress(Page, viewState); }

        #region Designer generated code

        override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
			
			user = C.User.Current;

            Table2___.Visible = (C.QS.ID != 0);

            // Three titles and three tables, listed in matching order.
            C.HeaderTable.Init
            (
                Table1___, HeaderTable, hfHeader, lblHeaderJavaScript,
                new string[] { user.Dictionary[385], user.Dictionary[807], user.Dictionary[45] },

                new HtmlTable[] 
                {
                    rtb.Table,
                    Rights1.Table,
                    Table2___
                },

                null
            );
		}
		
		private void InitializeComponent()
		{
            this.btGoType.Click += new System.EventHandler(this.btGoType_Click);
            this.btSave.Click += new System.EventHandler(this.btSave_Click);
            this.btDelete.Click += new System.EventHandler(this.btDelete_Click);

            this.Load += new System.EventHandler(this.Page_Load);
        }
		
		#endregion

		private void Page_Load(object sender, System.EventArgs e)
        {
            // The assignment hides Table1___ for users without administrator rights and ends the
            // load for them, so no control is filled and no script is built.
            if (!(Table1___.Visible = user.AdministratorRights))
            {
                return;
            }

            if (!Page.IsPostBack)
            {
                DbConnection DbConn = new DbConnection(C.Conn.ConnectionString);
                DbConn.Open();

                btSave.Text = user.Dictionary[819];
                C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);

                btDelete.Text = user.Dictionary[250];
                C.Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);

                C.Columns.RichText c = new C.Columns.RichText(C.QS.ID, DbConn);

                if (c.ID != 0 && !c.System)
                {
                    // Deletion is enabled only for a saved, non-system column. Unlike the radio
                    // page, no hidden field is passed here, matching btDelete_Click, which has no
                    // ignore-errors path.
                    C.Client.ActivateDelete(btDelete, user.Dictionary[177], user);
                }

                rtb.Value = c.Text;
                // The editor's size is set only on the first load.
                rtb.Width = 750;
                rtb.Height = 364;

                Rights1.Selected = (c.ID == 0 ? FormInfo.LoadRights(C.QS.Form, DbConn) : c.Rights);
                Rights1.FillControl("RichText", DbConn);

                C.ColumnInfo.FillAdministration(c.ID, c.System, "RichText", null, lblNewType, ddlNewType, btGoType, ToolbarTable, 0, lblWait, user);
                
                DbConn.Close();
                DbConn.Dispose();
            }

            lTitle.Text = C.ViewFields.Title.Html("RichText", user);
            // The validator is pointed at the editor's inner TextBox by UniqueID. This is set on
            // every request, postbacks included.
            rfvText.ControlToValidate = rtb.TextBox.UniqueID;
            C.Controls.Fill(rfvText, user.Dictionary[971]);

            C.Validation.Setup(vs, user);

            StringBuilder sb = new StringBuilder();
            Client.JavaScript1(sb);
            sb.Append(rtb.ClientFocus(true));
            C.Client.Images(sb, true, false, null, false, user);
            C.Client.Images_RichTextBox(sb);
            sb.Append("function lo() { docready = true; ");
            sb.Append(C.Client.Resize(Table1___, false));
            sb.Append(" }");
            Client.JavaScript2(sb);
            lJavaScript.Text = sb.ToString();

            DomLib.Setup(Page);
        }

        /// <summary>
        /// Returns C.QS.ID unchanged without administrator rights or in demo mode. Otherwise it
        /// saves the text and rights in one transaction and rolls back on failure. It returns
        /// c.Save's ID, which a new column passes to C.DragDrop.SaveNewColumn. No earlier rights
        /// are kept, so nothing is rebuilt when rights change.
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

            C.Columns.RichText c = new C.Columns.RichText(r, DbConn);

            if (r == 0)
            {
                c.Form = C.QS.Form;
            }

            c.Text = rtb.Value;
            c.Rights = Rights1.Selected;

            DbCommand cmd = new DbCommand(DbConn);
            cmd.Transaction = DbConn.BeginTransaction();

            try
            {
                r = c.Save(cmd);
                cmd.Transaction.Commit();

                ColumnInfo.ClearCache(true, DbConn);
                C.QueryBuilder.ClearCache(true, DbConn);
                C.Script.ClearCache(true, DbConn);
            }
            catch (Exception ex) { cmd.Transaction.Rollback(); cmd.ThrowException(ex, DbConn); }

            cmd.Dispose();

            if (C.QS.ID == 0)
            {
                C.DragDrop.SaveNewColumn(r, user, DbConn);
            }

            DbConn.Close();
            DbConn.Dispose();

            return r;
        }

        /// <summary>
        /// Validates, saves, then converts the column to ddlNewType's value using C.QS.ID. An
        /// exception is shown in lblMessage and the window stays open.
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
        /// Save is called here outside any try/catch, so an exception from it leaves the handler
        /// before the opener is refreshed or the window closed.
        /// </summary>
        private void btSave_Click(object sender, System.EventArgs e)
        {
            if (!C.Validation.Validate(Page, vs, vsjs))
            {
                return;
            }

            if (user.AdministratorRights && !C.Sys.Demo)
            {
                Save();
                C.Client.RefreshOpener(Response, "main");
            }

            C.Client.Close(Response);
        }

		/// <summary>
		/// Builds the deletion into a MultipleDataSaver and runs it with Execute, then clears four
		/// caches. Without rights or in demo mode, the window is simply closed.
		/// </summary>
		private void btDelete_Click(object sender, System.EventArgs e)
        {
			if(user.AdministratorRights && !C.Sys.Demo)
			{
				DbConnection DbConn = new DbConnection(C.Conn.ConnectionString);
                DbConn.Open();

                MultipleDataSaver mds = new MultipleDataSaver();
                C.ColumnInfo.Delete(C.QS.ID, null, mds, false, true, user, DbConn);
                mds.Execute(DbConn);

                C.ColumnInfo.ClearCache(true, DbConn);
                C.Assignments.ClearCache(true, DbConn);
                C.QueryBuilder.ClearCache(true, DbConn);
                C.Script.ClearCache(true, DbConn);

                DbConn.Close();
                DbConn.Dispose();

				C.Client.RefreshOpener(Response, "main");
			}

			C.Client.Close(Response);
		}
	}
}
