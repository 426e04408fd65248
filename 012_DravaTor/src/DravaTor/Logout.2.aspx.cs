/*
 * Serves a page where the signed-in user can log out, log in under another name, change their
 * password, or get a link that carries encrypted credentials. OnInit loads the current user and
 * builds the tabbed header before Page_Load runs. Page_Load wires client-side behaviour once and
 * refills the localized labels on every request. Each button handler then works through C.User and
 * a database connection. On success it writes a script back, points the opener's "header" frame at
 * Header.aspx and closes the window.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DravaTor;
using DravaTor.C;
using DravaTor.Web;

namespace DravaTor
{
    public class Logout_ : System.Web.UI.Page
    {
        protected Literal lJavaScript;
        protected Literal lTitle;
        protected Table HeaderTable;
        protected Label lblWait;
        protected Button btSave;
        protected HtmlTable ToolbarTable;
        protected Label lblHeaderJavaScript;
        protected HtmlInputHidden hfHeader;
        protected Button btLogout;
        protected Button btLogin;
        protected TextBox tbPassword;
        protected HtmlTable Table2;
        protected HtmlTable Table3;
        protected TextBox tbLoginName2;
        protected HtmlTable Table1;
        protected HtmlGenericControl lblOptions;
        protected CheckBox chbClearList;
        protected Literal l;
        protected HtmlTable ButtonTable;
        protected HtmlTable Table4;
        protected Literal lCipher;
        protected Label lblMessage;
        protected TextBox tbActual;
        protected TextBox tbNew;
        protected TextBox tbNew2;
        protected HtmlGenericControl lblLoginName;
        protected HtmlGenericControl lblPassword;
        protected HtmlGenericControl lblLoginName2;
        protected HtmlGenericControl lblActual;
        protected HtmlGenericControl lblNew;
        protected HtmlGenericControl lblNew2;
        protected Literal lNew2;
        protected Button btCipher;
        protected ComboBox cb;

        /// <summary>
        /// View state goes through the shared Compress/Decompress helpers rather than the default
        /// hidden field, so both overrides must stay paired.
        /// </summary>
        protected override object LoadPageStateFromPersistenceMedium() { return DravaTor.Web.ViewState.Decompress(Page); }
        protected override void SavePageStateToPersistenceMedium(object viewState) { DravaTor.Web.ViewState.Compress(Page, viewState); }
        void Page_Load(object sender, System.EventArgs e)
        {
			// Client-side wiring and button captions are set only on the first request; they are
			// expected to survive postbacks through view state.
			if (!Page.IsPostBack) {
				cb.Width = 210;
				C.User.FillCookie(cb, Context);
				// The combo box and the second login-name box both start with the current user's
				// login name.
				cb.Value = tbLoginName2.Text = user.LoginName;
				C.Client.ActivateClick(C.Client.Event.Set, cb.TextBox, null, btLogin);

				// i is incremented before the cast, so the call receives Event value 1.
				int i = 0;
				C.Client.NextTab((C.Client.Event)(++i), cb.TextBox, tbPassword);
				C.Client.ActivateClick(C.Client.Event.Set, tbPassword, null, btLogin);
				chbClearList.Text = user.Dictionary[261];
				btLogout.Text = " " + user.Dictionary[546] + " "; btLogin.Text = " " + user.Dictionary[545] + " "; btSave.Text = user.Dictionary[819];

                // The client-side check compares the two new-password boxes and returns false to
                // cancel the postback when they differ.
                C.Controls.bt_OnClick(btSave, "if (" + C.Client.ID(tbNew) + ".value != " + C.Client.ID(tbNew2) + ".value) { " + C.Client.Alert(user.Dictionary[425]) + " return false; }");
                C.Client.SetWaitButton(ToolbarTable, 0, btLogout, lblWait, user);
                C.Client.SetWaitButton(ToolbarTable, 0, btLogin, lblWait, user);
                C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
			}

			// These labels are refilled on every request, postbacks included.
			C.Controls.Fill(lblLoginName, user.Dictionary[1015], cb);
			C.Controls.Fill(lblPassword, user.Dictionary[725], tbPassword);
			C.Controls.Fill(lblLoginName2, user.Dictionary[1015], tbLoginName2);
			C.Controls.Fill(lblActual, Html.InNobr(user.Dictionary[29]), tbActual);
			C.Controls.Fill(lblNew, user.Dictionary[631], tbNew);
			C.Controls.Fill(lblNew2, user.Dictionary[801], tbNew2);
			lTitle.Text = C.ViewFields.Title.Html(user.Dictionary[548], user);
			lCipher.Text = ToolTip.HelpIcon(user.Dictionary[137],  DomLib.Hand, C.Client.ClickButton(btCipher));
			lNew2.Text = user.Dictionary[802];

			C.Controls.Fill(lblOptions, string.Format(user.Dictionary[156], user.Dictionary[1015]), null);
			l.Text = string.Format(user.Dictionary[157], user.Dictionary[1015]);

			StringBuilder sb = new StringBuilder();

			Client.JavaScript1(sb);
			sb.Append(Client.Focus(btLogout));
			// The emitted lo() function sets docready and resizes Table1 when it is called.
			sb.Append("function lo() { docready = true; ");
			sb.Append(C.Client.Resize(Table1, false));
			sb.Append(" }");
			Client.JavaScript2(sb);

			lJavaScript.Text = sb.ToString();
			DomLib.Setup(Page);
        }

        protected override void OnInit(EventArgs e)
        {
			// CODEGEN: This call is required by the ASP.NET Web Forms Designer.
			InitializeComponent();
			base.OnInit(e);
			// user must be set here because Page_Load and every click handler read it.
			user = C.User.Current;
			// Three captions and three tables are passed in the same order to build the tabbed
			// header.
			C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { user.Dictionary[385], user.Dictionary[424], user.Dictionary[705] }, new HtmlTable[] { Table2, Table3, Table4 }, ButtonTable);
        }

		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
        private void InitializeComponent()
        {
			btLogout.Click += new EventHandler(btLogout_Click);
			btLogin.Click += new EventHandler(btLogin_Click);
			btSave.Click += new EventHandler(btSave_Click);
			btCipher.Click += new EventHandler(btCipher_Click);
			Load += new EventHandler(Page_Load);
        }

        private C.User user;

        void btLogout_Click(object sender, EventArgs e)
        {
			DbConnection DbCon = new DbConnection(C.Conn.ConnectionString);
			DbCon.Open();
			// The connection is registered with the page and user before the external logout
			// function uses it.
			DbCon.Register(null, null, Page, null, user);

			string rF = ExternalFunctions.ngef("DravaTor.Logout", new String[0], false, null, DbCon);

			// A reply starting with "OK\r\n" carries script after that prefix, and Substring(4)
			// drops it. For example, "OK\r\nx()" yields "x()".
			if (rF.StartsWith("OK\r\n")) {
				StringBuilder sb = new StringBuilder();
				C.Client.Scripts(sb);
				Client.JavaScript1(sb);
				sb.Append(rF.Substring(4));
				Client.JavaScript2(sb);
				Response.Write(sb.ToString());
			}

			// After logout the current user is replaced by a new User built with id 0 from the
			// saved settings.
			if (chbClearList.Checked) C.User.ClearCookie();
			C.User.Logout(Session.SessionID, DbCon);
			C.User.Current = new C.User(0, Settings.Get(), true, DbCon);

			DbCon.Close();
			DbCon.Dispose();
			// The opener's header frame is reloaded so it reflects the change, and then this
			// window is closed.
			C.Client.RedirectOpener(Response, "header", "Header.aspx");
			C.Client.Close(Response);
        }

        void btLogin_Click(object sender, EventArgs e)
        {
			// The combo items are cleared as well, so the stored names disappear from the list
			// right away.
			if (chbClearList.Checked) { C.User.ClearCookie(); cb.Items.Clear(); }
			DbConnection DbCon = new DbConnection(C.Conn.ConnectionString);
			DbCon.Open();
			string r = C.User.Login(cb.Value, tbPassword.Text, true, true, user, DbCon);
			if (r.StartsWith("OK\r\n")) {
				StringBuilder sb = new StringBuilder();
				C.Client.Scripts(sb);
				Client.JavaScript1(sb);
				sb.Append(r.Substring(4));
				Client.JavaScript2(sb);
				Response.Write(sb.ToString());
				// Blanking r marks success for the check below.
				r = "";
			}
			DbCon.Close();
			DbCon.Dispose();
			lblMessage.Text = r;
			// An empty message means the login succeeded.
			if (lblMessage.Text.Length == 0) {
				C.Client.RedirectOpener(Response, "header", "Header.aspx");
				C.Client.Close(Response);
			}
			else if (lblMessage.Text == user.Dictionary[677]) {
				C.Client.Error(Page, lblMessage.Text, null);
				lblMessage.Text = "";
			}

        }

        void btSave_Click(object sender, EventArgs e)
        {
			// In demo mode the window is told to close before the password change is attempted.
			if (DravaTor.C.Sys.Demo) C.Client.Close(Response);
			lblMessage.Text = C.User.ChangePassword(tbActual.Text, tbNew.Text, tbNew2.Text);
			// ChangePassword returns an empty string on success. The user then sees an info alert
			// and the window closes.
			if (lblMessage.Text == "") {
				StringBuilder sb = new StringBuilder();
				C.Client.Scripts(sb);
				Client.JavaScript1(sb);
				sb.Append(C.Client.Alert(user.Dictionary[1067], C.Client.Icon.Info));
				Client.JavaScript2(sb);
				Response.Write(sb.ToString());
				C.Client.Close(Response);
			}
			else C.Client.Error(Page, lblMessage.Text, null);
		}

        void btCipher_Click(object sender, EventArgs e)
        {
			string s = Request.Url.ToString();
			// The URL is cut at its last '/', and "/Default.aspx?" is appended with the login name
			// and password joined by a tab and encrypted. For example, ".../app/Logout.aspx"
			// becomes ".../app/Default.aspx?" followed by the cipher text.
			lblMessage.Text = s.Substring(0, s.LastIndexOf('/')) + "/Default.aspx?" + Security.Encrypt(cb.Value + "\t" + tbPassword.Text, C.Security.key_Credentials, C.Security.IV);
		}
    }
}
