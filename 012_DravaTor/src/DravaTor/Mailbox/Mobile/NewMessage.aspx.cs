/*
 * Composes and sends mail from a mobile page. OnInit reads the current user before the Load event,
 * which Page_Load handles. Page_Load sets the localized labels and, on the first request only,
 * fills the contact list from the database. btSend_Click builds a message from the text boxes plus
 * any chosen contact, sends it through Smtp.Send, and then either redirects to the mailbox list or
 * shows the error.
 */
namespace DravaTor.Mailbox.Mobile
{
	using System;
	using System.Web;
	using System.Text;
	using System.Data;
	using System.Web.UI;
	using System.Web.UI.MobileControls;
	using DravaTor;
	using DravaTor.C;
	using DravaTor.Email;

	public class NewMessage : System.Web.UI.MobileControls.MobilePage
	{
		protected System.Web.UI.MobileControls.TextBox tbTo;
		protected System.Web.UI.MobileControls.TextBox tbCc;
		protected System.Web.UI.MobileControls.TextBox tbSubject;
		protected System.Web.UI.MobileControls.TextBox tbBody;
		protected System.Web.UI.MobileControls.Label lblCc;
		protected System.Web.UI.MobileControls.Label lblSubject;
		protected System.Web.UI.MobileControls.Label lblTo;
		protected System.Web.UI.MobileControls.Form form;
		protected System.Web.UI.MobileControls.Command btSend;
		protected System.Web.UI.MobileControls.Link hlBack;
		protected System.Web.UI.MobileControls.SelectionList ddl;
		protected System.Web.UI.MobileControls.TextView lbl;
		protected System.Web.UI.MobileControls.Label lblMessage;

		User user;
		private void Page_Load(object sender, System.EventArgs e)
		{
			form.Title = user.Dictionary[622];
			lblTo.Text = user.Dictionary[986];
			lblCc.Text = user.Dictionary[133];
			lblSubject.Text = user.Dictionary[936];
			lblMessage.Text = user.Dictionary[566];
			btSend.Text = user.Dictionary[859] ;

			hlBack.Text = user.Join("", user.Dictionary[91], "...");
			hlBack.NavigateUrl = "Default.aspx?" + Mobile.Base + "&vp=" + Mobile.ViewPage;

			if (!this.Page.IsPostBack)
			{
				DbConnection conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
				C.Moduls.Mail mail = new C.Moduls.Mail(user, conn);
				mail.LoadContacts(Mobile.ViewPage, user, conn);
				// The assignment sets visibility and serves as the condition, so with no contact
				// rows the list is hidden and stays empty.
				if (ddl.Visible = (mail.Contacts.Rows.Count > 0))
				{
					// The first item is a prompt with an empty value, which is why btSend_Click
					// only uses a SelectedIndex above 0.
					ddl.Items.Add(new MobileListItem(user.Join("", user.Dictionary[40], "..."), ""));

					foreach (DataRow dr in mail.Contacts.Rows)
					{
						ddl.Items.Add(new MobileListItem(dr[mail.ColumnInfo_Name.DbName].ToString() + " <" + dr[mail.ColumnInfo_Email.DbName].ToString() + ">", dr[mail.ColumnInfo_Email.DbName].ToString()));
					}
				}
				mail.Dispose();
				mail = null;
				conn.Close();
				conn.Dispose();
			}
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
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
			btSend.Click += new System.EventHandler(this.btSend_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void btSend_Click(object sender, System.EventArgs e)
		{
			#region Read account from settings
			C.Moduls.Mail mail = new C.Moduls.Mail(user, null);
			Independentsoft.Email.Mime.Message m = new Independentsoft.Email.Mime.Message();
			m.From.EmailAddress = user.Email;
			// Only the first configured account is used, because the loop breaks after one pass;
			// with zero accounts, From keeps the user's own address.
			for (int i = 0; i < mail.Count; i++)
			{
				m.From = new Independentsoft.Email.Mailbox(mail.Email(i), mail.Name(i));
				break;
			}
			mail.Dispose();
			mail = null;
			#endregion

			StringBuilder sbTo = new StringBuilder(tbTo.Text);

			// The chosen contact is appended after the typed recipients, comma-separated, so "a@x"
			// plus a contact "b@y" gives "a@x, b@y".
			if (ddl.SelectedIndex > 0)
			{
				if (sbTo.Length > 0)
				{
					sbTo.Append(", ");
				}

				sbTo.Append(ddl.Selection.Value);
			}

			m.To = Smtp.MailboxCollection(sbTo.ToString());
			m.Cc = Smtp.MailboxCollection(tbCc.Text);
			m.Subject = tbSubject.Text;
			m.Body = tbBody.Text;

			// A null result means success; any other value is error text shown in lbl.
			string error = Smtp.Send(m, null, null, user.Settings, null);
			if (error == null)
			{
				base.RedirectToMobilePage("Default.aspx?" + Mobile.Base + "&vp=" + Mobile.ViewPage);
			}
			else
			{
				lbl.Text = user.Join(" ", user.Dictionary[864], error) + "<br>";
				lbl.Visible = true;
			}
		}
	}
}
