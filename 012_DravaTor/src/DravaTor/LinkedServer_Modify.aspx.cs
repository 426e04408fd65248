/*
 * An administrator-only popup page for creating, editing or deleting one linked server record in
 * the slinkedservers table, which holds a name, URL, intranet URL, encrypted password and
 * language. On the first request it fills the language list and, when the query string carries a
 * server id, loads that row into the boxes. On every request it sets the labels, validators and
 * client script. Saving first checks the entered URL and password against the remote web service
 * and only writes the row if that check does not throw. After a save or delete it refreshes the
 * opener and closes the window.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using DravaTor;
using System.Web.SessionState;
using DravaTor.C;

#endregion

namespace DravaTor
{
    public class LinkedServer_Modify : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlTable Table1;
        protected System.Web.UI.WebControls.TextBox tbPassword;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblPassword;
        protected System.Web.UI.WebControls.Label lblMessage;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblName;
        protected System.Web.UI.WebControls.TextBox tbName;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvName;
        protected System.Web.UI.WebControls.Label lblSystemMessage;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblURL;
        protected System.Web.UI.WebControls.TextBox tbURL;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvURL;
        protected System.Web.UI.WebControls.Label lblWait;
        protected System.Web.UI.HtmlControls.HtmlTable Table2;
        protected System.Web.UI.WebControls.Literal lTitle;
        protected System.Web.UI.WebControls.Table HeaderTable;
        protected System.Web.UI.WebControls.Button btSave;
        protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
        protected System.Web.UI.WebControls.Button btDelete;
        protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
      
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblIntranetURL;
        protected System.Web.UI.WebControls.TextBox tbIntranetURL;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvIntranetURL;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblLanguage;
        protected System.Web.UI.WebControls.DropDownList ddlLanguage;
        protected System.Web.UI.WebControls.Literal lTitleText;
        protected System.Web.UI.WebControls.Literal lName;
        protected System.Web.UI.WebControls.Literal lUrl;
        protected System.Web.UI.WebControls.Literal lIntranetUrl;
        protected System.Web.UI.WebControls.Literal lLanguage;
        protected System.Web.UI.WebControls.Literal vsjs;
        protected System.Web.UI.WebControls.ValidationSummary vs;
        protected System.Web.UI.WebControls.Literal lJavaScript;

        /// <summary>
        /// Assigned in OnInit, so it is set before Page_Load and the click handlers read its rights
        /// and Dictionary.
        /// </summary>
        private DravaTor.C.User user;

        /// <summary>
        /// View state is read through ViewState.Decompress, which must stay paired with the
        /// Compress call in SavePageStateToPersistenceMedium so that saved state can be read back.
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
            // Rights are checked before any data is read or any control is filled.
            if (!user.AdministratorRights) { C.Client.Close(Response); }
         
            if (!Page.IsPostBack)
            {
                 // The language list is filled only on the first request; on postbacks its items
                 // come back from view state.
                 foreach (string s in  DravaTor.C.Language.Get(System.Config.RootPath)) ddlLanguage.Items.Add(s);
                 btSave.Text = user.Dictionary[819]; C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
                 btDelete.Text = user.Dictionary[250]; C.Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);
               
                 {
                     // QS.LServer of 0 means a new server. Links opens this page without lserver
                     // for "new" and with ?lserver= from a row's menu. A new server gets the
                     // Dictionary[634] title and the system language preselected.
                     if (C.QS.LServer == 0)
                     {
                         lTitleText.Text = user.Dictionary[634];
                         DravaTor.C.Controls.ddl_SelectValue(ddlLanguage, C.Sys.Language);
                     }
                     else
                     {
                         lTitleText.Text = user.Dictionary[587];
                         
                         // Rows[0] is read directly below, so the id must match an existing row.
                         System.Data.DataTable t = Data.Get("SELECT * FROM slinkedservers WHERE id = " + C.QS.LServer, C.Conn.ConnectionString);
                         // The delete button is activated only when an existing server is being
                         // edited.
                         C.Client.ActivateDelete(btDelete, user.Dictionary[870], user);
                         tbName.Text = t.Rows[0]["name"].ToString();
                         tbURL.Text = t.Rows[0]["url"].ToString();
                         tbIntranetURL.Text = t.Rows[0]["intraneturl"].ToString();
                         // The stored password is decrypted with the same key and IV that
                         // btSave_Click uses to encrypt it. If decryption fails, the exception is
                         // swallowed and the box keeps its current text.
                         try { tbPassword.Text = C.Security.Decrypt(t.Rows[0]["password"].ToString(), C.Security.key_Password, C.Security.IV); }
                         catch { }
                         DravaTor.C.Controls.ddl_SelectValue(ddlLanguage, t.Rows[0]["language"].ToString());
                         t.Dispose(); t = null;
                     }
               }
            }
            // The title is rebuilt on every request from lTitleText, whose text was set on the
            // first request and is kept on postbacks.
            lTitle.Text = DravaTor.C.ViewFields.Title.Html(lTitleText.Text, user);
          
            // Labels and validator texts are refilled on every request, including postbacks.
            DravaTor.C.Controls.Fill(lblName, C.Html.RequiredField(user.Dictionary[602]), tbName);
            DravaTor.C.Controls.Fill(rfvName, user.Dictionary[602]);
            lName.Text = user.Dictionary[871];

            DravaTor.C.Controls.Fill(lblURL, C.Html.RequiredField("URL"), tbURL);
            DravaTor.C.Controls.Fill(rfvURL, "URL");
            lUrl.Text = user.Dictionary[1013];

            DravaTor.C.Controls.Fill(lblIntranetURL, C.Html.RequiredField("Intranet URL"), tbIntranetURL);
            DravaTor.C.Controls.Fill(rfvIntranetURL, "Intranet URL");
            lIntranetUrl.Text = user.Dictionary[475];

            // The password has no required validator, so an empty password can be tested and
            // saved.
            DravaTor.C.Controls.Fill(lblPassword, user.Dictionary[950], tbPassword);

            DravaTor.C.Controls.Fill(lblLanguage, user.Dictionary[501], ddlLanguage);
            lLanguage.Text = user.Dictionary[502];

            // The same validation summary vs is checked again by C.Validation.Validate in
            // btSave_Click.
            DravaTor.C.Validation.Setup(vs, user);

            {
                // The script focuses the name box and defines lo(), which sets docready and
                // resizes Table1. It is wrapped by JavaScript1 and JavaScript2.
                System.Text.StringBuilder jsb = new System.Text.StringBuilder();

                C.Client.JavaScript1(jsb);
                jsb.Append(DravaTor.C.Client.Focus(tbName));
                jsb.Append("function lo() { docready = true; "); jsb.Append(DravaTor.C.Client.Resize(Table1, false)); jsb.Append(" }");
                C.Client.JavaScript2(jsb);
                lJavaScript.Text = jsb.ToString();
                DomLib.Setup(Page);
            }
        }

        protected override void OnInit(EventArgs e)
        {
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            InitializeComponent();
            base.OnInit(e);
            // user is set before HeaderTable.Init because that call reads user.Dictionary.
            user = DravaTor.C.User.Current;
            DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[]{user.Dictionary[385]}, new System.Web.UI.HtmlControls.HtmlTable[]{Table2}, null);
        }

        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btSave.Click += new System.EventHandler(this.btSave_Click);
            this.btDelete.Click += new EventHandler(btDelete_Click);
            
            this.Load += new System.EventHandler(this.Page_Load);
        }

        private void btSave_Click(object sender, System.EventArgs e)
        {
            // Server-side validation runs first; on failure the page is simply redisplayed with
            // the summary.
            if (!C.Validation.Validate(Page, vs, vsjs)) { return; }
            // Rights are checked again on postback, and demo mode also blocks saving.
            if (!user.AdministratorRights || C.Sys.Demo) { C.Client.Close(Response); }
            bool ok = true;

            try
            {
                // This is a connection test. The password is encrypted exactly as it will be
                // stored, sent in the authentication header to the service at tbURL, and
                // AuthenticateRequest is called. Any exception sets ok to false, shows messages
                // and skips the save.
                C.WebServiceAuthentication wsa = new C.WebServiceAuthentication();
                wsa.Password = C.Security.Encrypt(tbPassword.Text, C.Security.key_Password, C.Security.IV);
                C.WebService ws = new C.WebService(tbURL.Text);
                ws.WebServiceAuthenticationValue = wsa;
                ws.AuthenticateRequest();
            }
            catch(Exception ex)
            {
                ok = false;
                lblMessage.Text = user.Dictionary[536];
                lblSystemMessage.Text = ex.Message;
            }

            if (ok)
            {
                DbConnection conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
                conn.Open();
                DbCommand cmd = new DbCommand(conn);
                // The saver is keyed by the same QS.LServer value used when loading: 0 for a new
                // server, otherwise the edited id.
                DataSaver saver = new DataSaver("slinkedservers", C.QS.LServer, cmd);
                saver.Add("name", tbName.Text);
                saver.Add("url", tbURL.Text);
                saver.Add("intraneturl", tbIntranetURL.Text);
                // The password is stored encrypted with key_Password and IV, so Page_Load can
                // decrypt it on the next edit.
                saver.Add("password", C.Security.Encrypt(tbPassword.Text, C.Security.key_Password, C.Security.IV));
                saver.Add("language", ddlLanguage.SelectedValue);
                saver.Execute();
                cmd.Dispose();
                conn.Close();
                conn.Dispose();
                // The opener is refreshed so that its server list shows the change, and then this
                // window is closed.
                C.Client.RefreshOpener(Response, null);
                C.Client.Close(Response);
            }
        }
        private void btDelete_Click(object sender, System.EventArgs e)
        {
            // Without rights, or in demo mode, nothing is deleted and the window is only closed.
            if (user.AdministratorRights && !C.Sys.Demo)

            {
                DbConnection conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
                conn.Open();
                MultipleDataSaver ms = new MultipleDataSaver();
                // Servers.Delete queues its statements in ms, and they are executed together on
                // conn.
                C.Servers.Delete(C.QS.LServer, ms);
                ms.Execute(conn);
                // The expression cache is cleared after the delete, using the same open
                // connection.
                C.ExpressionBuilder.ClearCache(true, conn);
                conn.Close();
                conn.Dispose();
                C.Client.RefreshOpener(Response, null);
            }
            C.Client.Close(Response);
        }
    }
}
