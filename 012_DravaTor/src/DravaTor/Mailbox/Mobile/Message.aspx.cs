/*
 * Shows one mail message on a mobile page. Page_Load fetches the message for the current user,
 * marks it read, and builds an HTML fragment with the headers, attachment links, body and a delete
 * link, then puts it in the text view. Any exception replaces that fragment with the exception
 * text. Render captures the page's mobile output in a buffer and passes it to
 * DomLib.RenderMobilePage for writing.
 */
namespace DravaTor.Mailbox.Mobile
{
	using System;
	using System.IO;
	using System.Web;
	using System.Text;
	using System.Web.UI;
	using System.Web.UI.MobileControls.Adapters;
	using DravaTor;
	using DravaTor.C;
	using DravaTor.Email;

	public class Message : System.Web.UI.MobileControls.MobilePage
	{
		protected System.Web.UI.MobileControls.TextView lbl;
		protected System.Web.UI.MobileControls.Form form;
		private void Page_Load(object sender, System.EventArgs e)
		{
			User user = DravaTor.C.User.Current;
			Email.Message m;
			StringBuilder sbDetail = new StringBuilder();
			int i;
			try
			{
				m = C.Moduls.Mail.Message(user);
				if (m != null)
				{
					// The message is marked read before the details are built, so it stays marked
					// even if a later append throws.
					C.Moduls.Mail.MarkAsRead(m, user);
					sbDetail.Append(user.Join(": ", user.Dictionary[373], HttpUtility.HtmlEncode(m.From.ToString())) + "<br>");
					// An empty subject shows a dictionary placeholder in parentheses; a non-empty
					// one is HTML-encoded like the other header values.
					sbDetail.Append(user.Join(": ", user.Dictionary[936], (m.Subject == "") ? "(" + user.Dictionary[672] + ")" : HttpUtility.HtmlEncode(m.Subject)) + "<br>");
					sbDetail.Append(user.Join(": ", user.Dictionary[235], user.FormatDateTime(m.Date)) + "<br>");
					sbDetail.Append(user.Join(": ", user.Dictionary[986], HttpUtility.HtmlEncode(m.To)) + "<br>");
					if (m.Attachments.Count > 0)
					{
						StringBuilder sbAttachment = new StringBuilder();
						for (i = 0; i < m.Attachments.Count; i++)
						{
							if (i > 0)
							{
								sbAttachment.Append(", ");
							}
							sbAttachment.Append(m.Attachment(i).LinkMobile);
						}
						// Dictionary entry 81 labels a single attachment and 82 several; the links
						// are joined with ", ", so three attachments give "a, b, c".
						sbDetail.Append(user.Join(": ", user.Dictionary[(m.Attachments.Count == 1) ? 81 : 82], sbAttachment.ToString()) + "<br>");
					}
					// The body is encoded first and only then are CRLF pairs turned into <br>, so
					// the inserted tags are not encoded; a lone LF is left as it is.
					sbDetail.Append("<br>" + HttpUtility.HtmlEncode(m.Text).Replace("\r\n", "<br>") + "<br><br>");

					sbDetail.Append("<a href=\"DeleteMessage.aspx?" + Mobile.Base + "&vp=" + Mobile.ViewPage + "&a=" + m.Account + "&m=" + m.ID + "\">" + user.Dictionary[250] + "</a><br>");
				}
			}
			catch (Exception ex)
			{
				// Replacing the builder drops any partial details already appended, while the back
				// link below is still added.
				sbDetail = new StringBuilder(ex.Message + "<br><br>");
			}
			form.Title = user.Dictionary[566];
			sbDetail.Append("<a href=\"Default.aspx?" + Mobile.Base + "&vp=" + Mobile.ViewPage + "\">" + user.Join("", user.Dictionary[91], "...") + "</a>");
			lbl.Text = sbDetail.ToString();
		}

		protected override void Render(HtmlTextWriter output)
		{
			StringBuilder port = new StringBuilder();
			// The adapter's writer targets a string buffer instead of the live response, so the
			// rendered markup can be handed on as text.
			MobileTextWriter htmlOut = (MobileTextWriter)this.Adapter.CreateTextWriter(new StringWriter(port));

			base.Render(htmlOut);
			DomLib.RenderMobilePage(output, port);
		}
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
