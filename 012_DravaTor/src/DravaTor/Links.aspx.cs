/*
 * An administrator page for one form that lists the form's links and all linked servers, each with
 * a "new" link and a row context menu opening the editor pages. Page_Load opens a single
 * connection and uses it for the form info, links, servers and menu colour, then closes it at the
 * end. Non-administrators get Table1 hidden and nothing loaded. The synchronize button saves the
 * form through DataSaverSynchro and then starts a SynchroThread.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor;

#endregion

namespace DravaTor
{
    /// <summary>
    ///		Summary description for Links.
    /// </summary>
    public class Links : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlTable Table1;
        protected System.Web.UI.HtmlControls.HtmlTable Table2;
        protected System.Web.UI.WebControls.Literal lJavaScript;
        protected System.Web.UI.WebControls.HyperLink hlNew;
        protected System.Web.UI.WebControls.HyperLink hlNew2;
        protected System.Web.UI.WebControls.DataGrid dg2;
        protected System.Web.UI.WebControls.DataGrid dg;
        protected System.Web.UI.HtmlControls.HtmlTable MainTable;
        protected System.Web.UI.WebControls.Literal lBack;
        protected System.Web.UI.WebControls.Literal lLinks;
        protected System.Web.UI.WebControls.ImageButton btSynchronize;
        protected System.Web.UI.WebControls.Literal lServers;
        protected System.Web.UI.HtmlControls.HtmlGenericControl div0;
        protected System.Web.UI.HtmlControls.HtmlGenericControl div;
        protected System.Web.UI.HtmlControls.HtmlGenericControl div02;
        protected System.Web.UI.HtmlControls.HtmlGenericControl div2;
        protected System.Web.UI.HtmlControls.HtmlTable Table3;
        protected System.Web.UI.WebControls.HyperLink hlSortOrder;
       
        private DravaTor.C.User user;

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
            // Table1 is not kept in view state, so its visibility is recomputed from the user's
            // rights on every request.
            Table1.EnableViewState = false;
            Table1.Visible = user.AdministratorRights;
            // Non-administrators return before the connection is opened.
            if (!user.AdministratorRights) { return; }
            DbConnection conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
            conn.Open();
            // The form is taken from QS.Form, and its ID is put into every editor URL below.
            DravaTor.C.FormInfo formInfo = new DravaTor.C.FormInfo(DravaTor.C.QS.Form, conn);
            string formName = user.Translate(formInfo.Name);
            System.Data.DataTable dtLinks = DravaTor.C.Links.Get(formInfo.ID, conn);

            lLinks.Text = DravaTor.C.ToolTip.Title(user.Dictionary[946], null, DravaTor.C.Client.ID(div0), false);
            hlNew.ToolTip = user.Join("", user.Dictionary[616], "...");
            // The click opens the editor in a new window, and "return false" cancels the
            // hyperlink's own navigation.
            hlNew.Attributes["onclick"] = DravaTor.C.Client.Open("Form_Links.aspx?form=" + formInfo.ID) + " return false;";

            hlSortOrder.ToolTip = user.Join("", user.Dictionary[917], "...");
            hlSortOrder.Attributes["onclick"] = DravaTor.C.Client.Open("SortOrder.aspx?form=" + formInfo.ID) + " return false;";

            btSynchronize.ToolTip = string.Format(user.Dictionary[948], formName);
            // Synchronizing needs at least one link and no demo mode. For example, a form with 0
            // links gets a disabled, dimmed button.
            btSynchronize.Enabled = dtLinks.Rows.Count != 0 && !C.Sys.Demo;
            if (btSynchronize.Enabled)
            {
                DravaTor.C.Client.ConfirmClick(btSynchronize, string.Format(user.Dictionary[952], formName), user);
            }
            else
            {
               // IE uses the filter style for transparency; other browsers use opacity, and both
               // set 20 percent.
               if (DomLib.IsIE) btSynchronize.Style["filter"] = "alpha(opacity=20)";
                else btSynchronize.Style["opacity"] = "0.2";
            }

            lBack.Text = DravaTor.C.Html.Back("Form_ToolBar.aspx?form=" + formInfo.ID,
                user.Join("", user.Join("<br>", user.Dictionary[95], "<b>" + formName + "</b>"), "..."),
                user.Join("", user.Join(" ", user.Dictionary[98], formName), "..."), user);

            dg.DataSource = dtLinks;
            dg.DataBind();
            // The grid gets a 4px top margin only when it has rows; an empty grid gets 0px.
            dg.Style["margin-top"] = dg.Items.Count == 0 ? "0px" : "4px";
            // contextual menu
            DravaTor.C.AppInfo.FormatMenu(dg, 0, "Form_Links.aspx?link=", true, false, null);
            // The table is disposed after binding because the grid already holds its items.
            dtLinks.Dispose(); dtLinks = null;

            // Linked Servers
            lServers.Text = DravaTor.C.ToolTip.Title(user.Dictionary[872], null, DravaTor.C.Client.ID(div02), false);
            // The "new" link omits lserver, which LinkedServer_Modify treats as 0, meaning a new
            // server. Row menus append the row's id to ?lserver=.
            hlNew2.ToolTip = user.Join("", user.Dictionary[634], "...");
            hlNew2.Attributes["onclick"] = DravaTor.C.Client.Open("LinkedServer_Modify.aspx") + " return false;";
            {
                System.Data.DataTable t = DravaTor.C.Servers.Get(conn);

                dg2.DataSource = t;
                dg2.DataBind();
                // Table3 is hidden when no linked servers exist.
                Table3.Visible = dg2.Items.Count != 0;
                // contextual menu
                DravaTor.C.AppInfo.FormatMenu(dg2, 0, "LinkedServer_Modify.aspx?lserver=", true, false, null);
                t.Dispose(); t = null;
            }
            {
                StringBuilder jsb = new StringBuilder();
                DravaTor.C.Client.JavaScript1(jsb);
                // The menu background colour is read on conn here, so this must come before conn
                // is closed.
                DravaTor.C.Client.Images(jsb, false, true, DravaTor.CSS.MenuBodyBackColor_Hex(conn), false, user);
                DravaTor.C.Client.OnMouseWheel(jsb);
                C.Client.JavaScript2(jsb);
                lJavaScript.Text = jsb.ToString();
            }
            conn.Close();
            conn.Dispose();
            DomLib.Setup(Page);
        }

        protected override void OnInit(EventArgs e)
        {
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            InitializeComponent();
            base.OnInit(e);
            user = DravaTor.C.User.Current;
        }

        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btSynchronize.Click += new System.Web.UI.ImageClickEventHandler(this.btSynchronize_Click);
            this.Load += new System.EventHandler(this.Page_Load);
        }

        private void btSynchronize_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            // Rights and demo mode are checked again on postback.
            if (!user.AdministratorRights || C.Sys.Demo) { DravaTor.C.Client.Close(Response); }
            DbConnection conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
            conn.Open();
            DravaTor.C.DataSaverSynchro saver = new DravaTor.C.DataSaverSynchro(DravaTor.C.QS.Form, null, user, conn);
            // Synchronization in the script is on only when Sys.Synchro is set and Sys.DenySynchro
            // is not. The same connection is passed for both connection arguments.
            DravaTor.C.Script script = new DravaTor.C.Script(0, 0, DravaTor.C.Sys.Synchro && !DravaTor.C.Sys.DenySynchro, this.Page, user, conn, conn);
            try
            {
                // The thread is started only if Save does not throw; any error is shown through
                // Client.Error instead.
                saver.Save(true, script, null, conn);
                DravaTor.C.SynchroThread thread = new DravaTor.C.SynchroThread("Form/Synchronize", user, conn);
                thread.Start();
            }
            catch (Exception ex)
            {
                DravaTor.C.Client.Error(Page, ex.Message, null);
            }
            // The saver, script and connection are released whether or not the save succeeded.
            saver.Dispose(); saver = null;
            script.Dispose(); script = null;
            conn.Close();
            conn.Dispose();
        }
    }
}
