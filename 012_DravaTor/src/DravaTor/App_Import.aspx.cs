/*
 * Lets an administrator upload a file and import it into the app group named in the query string.
 * OnInit reads the current user and sets up the header table before Page_Load runs. On the first
 * request, Page_Load sets the option captions, wires the wait button and switches the form to
 * multipart encoding; it rebuilds the title and script on every request. btUpload_Click saves the
 * upload to a temp file and runs Import with the checked options on its own connection. On success
 * it refreshes the opener, may show an alert, and closes the window.
 */
using System;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor.C;

namespace DravaTor
{
	public class App_Import : System.Web.UI.Page
	{
		protected HtmlTable Table1;
		protected CheckBox chbOwner;
		protected HtmlGenericControl lblSelect;
		protected Label lblMessage;
		protected Literal lTitle;
		protected Table HeaderTable;
		protected Label lblHeaderJavaScript;
		protected HtmlTable Table2;
		protected Label lblWait;
		protected HtmlTable Table4;
		protected HtmlGenericControl lblOptions;
		protected CheckBox chbHistory;
		protected HtmlInputFile file;
		protected Literal lUpload;
		protected Button btUpload;
		protected CheckBox chbRights;
		protected CheckBox chbLinks;
		protected Literal lJavaScript;
		protected HtmlInputHidden hfHeader;

		/// <summary>
		/// Set in OnInit, which runs before Load, so Page_Load and btUpload_Click can both read it.
		/// </summary>
		User user;

		private void Page_Load(Object sender, EventArgs e)
		{
			if (!user.AdministratorRights) Client.Close(Response);

			if (!Page.IsPostBack)
			{
				chbOwner.Text = user.Dictionary[434];
				chbHistory.Text = user.Dictionary[444];
				chbRights.Text = user.Dictionary[1101];
				chbLinks.Text = user.Dictionary[1167];

				//---
				Client.SetWaitButton(Table2, 5, file, lUpload, btUpload, lblWait, user);
				// SetWaitButton runs first, so the resize script is appended to the onclick it has
				// just set instead of replacing it.
				C.Controls.bt_OnClick(btUpload, btUpload.Attributes["onclick"] + Client.Resize(Table1));
				//---
				foreach (Control ctrl in Page.Controls)
				{
					if (ctrl is HtmlForm)
					{
						HtmlForm frm = (HtmlForm)ctrl;
						// The browser sends only the file name, not its bytes, unless the form
						// uses multipart encoding, so PostedFile needs this.
						frm.Enctype = "multipart/form-data";
					}
				}
			}
			//---
			lTitle.Text = C.ViewFields.Title.Html(user.Dictionary[441], user);
			C.Controls.Fill(lblOptions, user.Dictionary[705]);
			C.Controls.Fill(lblSelect, user.Dictionary[853], file);
			//---
			StringBuilder jsb = new StringBuilder();
			Client.JavaScript1(jsb);
			jsb.Append("function lo() { docready = true; ");
			jsb.Append(Client.Resize(Table1));
			jsb.Append(" }");
			Client.JavaScript2(jsb);
			lJavaScript.Text = jsb.ToString();
			DomLib.Setup(Page);
		}

		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
			user = C.User.Current;
			// One caption (entry 385) is paired with Table2.
			C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new String[] { user.Dictionary[385] }, new HtmlTable[] { Table2 });
		}

		private void InitializeComponent()
		{
			btUpload.Click += new System.EventHandler(btUpload_Click);
			Load += new System.EventHandler(Page_Load);
		}

		private void btUpload_Click(object sender, System.EventArgs e)
		{
			if (!user.AdministratorRights || Sys.Demo) Client.Close(Response);

			// Import runs only when the query string has a nonzero app group and a non-empty file
			// was posted. Anything else shows error 480 and leaves the window open.
			if (QS.AppGroup != 0 && file.PostedFile != null && file.PostedFile.ContentLength != 0)
			{
				// GetTempFileName creates an empty file with a unique name, and SaveAs then writes
				// the upload over it.
				String fileName = System.IO.Path.GetTempFileName();
				file.PostedFile.SaveAs(fileName);

				try
				{
					// The zip flag is an exact, case-sensitive match on the extension. "data.zip"
					// gives true, but "DATA.ZIP" gives false.
					Import loader = new Import(fileName, System.IO.Path.GetExtension(file.PostedFile.FileName) == ".zip", true, user, user.Dictionary);

					Boolean status = false;
					DbConnection conn = new DbConnection(Conn.ConnectionString);
					conn.Open();
					// A checked owner box passes the user as owner, and an unchecked one passes
					// null. The finally block disposes the loader and closes the connection
					// whether Execute returns or throws.
					try { status = loader.Execute(Sys.ActivePortal, QS.AppGroup, chbOwner.Checked ? user : null, chbHistory.Checked, chbRights.Checked, chbLinks.Checked, false, Config.RootPath, Sys.Developer, conn); }
					catch (Exception ex2) { throw ex2; }
					finally { loader.Dispose(); conn.Close(); conn.Dispose(); }

					//---
					Client.RefreshOpener(Response);
					// The opener is refreshed after any Execute that does not throw, but the alert
					// appears only when it returns true.
					if (status) Response.Write(Client.JavaScript(Client.Alert(user.Dictionary[1010])));
				}
				catch (Exception ex) {
					// Messages starting with "IMPORT" are shown as formatted plain text, and other
					// errors go through Client.Error. The return skips the Client.Close at the
					// end, so the message stays visible.
					if (ex.Message.StartsWith("IMPORT")) lblMessage.Text = user.FormatPlainText(ex.Message);
					else Client.Error(Page, ex.Message, lblMessage);
					return;
				}
			}
			else
			{
				Client.Error(Page, user.Dictionary[480], lblMessage);
				return;
			}

			Client.Close(Response);
		}
	}
}
