/*
 * Asks the user to confirm deleting one mail message, given by the "a" account and "m"
 * message-number query values. Yes deletes the message from the POP3 server and clears its log,
 * then returns to the mailbox list; No goes back to the message view.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.MobileControls;
using DravaTor;
using DravaTor.C;
using DravaTor.Email;

namespace DravaTor.Mailbox.Mobile
{
	public class DeleteMessage : MobilePage
	{
		protected Command btYes;
		protected System.Web.UI.MobileControls.Form form;
		protected Label lbl;
		protected Command btNo;

		User user;

		private void Page_Load(object sender, System.EventArgs e)
		{
			form.Title = user.Dictionary[566];
			lbl.Text = string.Format(user.Dictionary[266], user.Dictionary[567]);
			btYes.Text = user.Dictionary[1063];
			btNo.Text = user.Dictionary[653];
		}

		private void btYes_Click(object sender, System.EventArgs e)
		{
			// Loads the mail account named by the "a" query value.
			DravaTor.C.Moduls.Mail mail = new DravaTor.C.Moduls.Mail(int.Parse(Request.QueryString["a"]), null);

			if(mail.Count != 0)
			{
				try
				{
					// The account must belong to the current login. Otherwise the exception is
					// caught below and nothing is deleted.
					if(mail.LoginName(0) != user.LoginName)
					{
						throw new Exception(user.Dictionary[568]);
					}

					int messageNumber = int.Parse(Request.QueryString["m"]);
					Pop3 pop3 = new Pop3(mail.ID(0), mail.MailServer(0), mail.Account(0), mail.Password(0));
					pop3.Open();
					// Only the header is read, to check that the message exists before deleting
					// it.
					DravaTor.Email.Message m = pop3.ReadMessage(messageNumber, DravaTor.Email.Content.HeaderOnly);
					if(m != null)
					{
						pop3.DeleteMessage(messageNumber);
						DravaTor.C.Moduls.Mail.ClearLog(m, user, null);
					}
					pop3.Close();
				}
				catch
				{
				}
			}

			mail.Dispose();
			mail = null;

			// Returns to the list whether or not the delete happened.
			RedirectToMobilePage("Default.aspx?" + DravaTor.C.Mobile.Base + "&vp=" + DravaTor.C.Mobile.ViewPage);
		}

		private void btNo_Click(object sender, System.EventArgs e)
		{
			// Passes the same account and message back so the message view can show it again.
			RedirectToMobilePage("Message.aspx?" + DravaTor.C.Mobile.Base + "&vp=" + DravaTor.C.Mobile.ViewPage + "&a=" + Request.QueryString["a"] + "&m=" + Request.QueryString["m"]);
		}

		#region "Web Form Designer generated code"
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
			this.btYes.Click += new System.EventHandler(this.btYes_Click);
			this.btNo.Click += new System.EventHandler(this.btNo_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
