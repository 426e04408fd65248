/*
 * Loads the user's current message, marks it read and writes its displayable fields into session
 * keys prefixed "m", which Header copies on its first request. It can first save a scroll position
 * given in the query string. When no message is found every key is set to an empty string, so
 * values from an earlier message are not shown. Any exception replaces the whole response with an
 * error container.
 */
namespace DravaTor.Mailbox
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Text;
	using DravaTor.C;
	using Email;
	
	public class Message : System.Web.UI.Page
	{
		protected Literal title;
		C.User user;

		void Page_Load(object sender, EventArgs e)
		{
			//Title
			title.Text = user.Dictionary[566];

			//Save scroll position
			if (Request.QueryString["vfsx"] != null && Request.QueryString["vfsy"] != null)
			{
				// A connection is opened only when both scroll coordinates are present.
				DbConnection cn = new DbConnection(C.Conn.ConnectionString);
				cn.Open();

				C.Scroll.Save_ViewPage(Parser.ToInt32(Request.QueryString["vfsx"]), Parser.ToInt32(Request.QueryString["vfsy"]), Parser.ToInt32(Request.QueryString["vftab"]), C.QS.ViewPage, user, cn);

				cn.Close();
				cn.Dispose();
			}

            try
            {
                Email.Message msg = C.Moduls.Mail.Message(user);

                if (msg != null)
                {
                    C.Moduls.Mail.MarkAsRead(msg, user);

                    // These three ids are kept for Header's Back, save and reply actions.
                    Session["mappgroup"] = C.QS.AppGroup;
                    Session["mviewpage"] = C.QS.ViewPage;
                    Session["mquery"] = C.QS.Query;
                    Session["maccount"] = msg.Account;
                    Session["mmessage"] = msg.ID;


                    Session["mfrom"] = msg.From.ToString();
                    Session["mdate"] = user.FormatDateTime(msg.Date);
                    Session["mto"] = msg.To;
                    Session["mcc"] = msg.Cc;
                    Session["mnotification"] = msg.Notification;
                    // An empty subject is replaced by a localized placeholder in parentheses.
                    Session["msubject"] = (msg.Subject == "" ? "(" + user.Dictionary[672] + ")" : msg.Subject);

                    if (msg.Attachments.Count == 0)
                    {
                        Session["mattachment"] = Session["mattachment2"] = Session["mattachments"] = "";
                    }
                    else
                    {
                        // The label is singular or plural by count, and the zip link is built only
                        // for two or more attachments; one attachment gives its link but an empty
                        // mattachments.
                        Session["mattachment"] = (msg.Attachments.Count == 1 ? user.Dictionary[81] : user.Dictionary[82]);

                        StringBuilder sb = new StringBuilder();
                        for (int i = 0; i < msg.Attachments.Count; i++)
                        {
                            if (i != 0) sb.Append(", ");
                            sb.Append(msg.Attachment(i).Link);
                        }

                        Session["mattachment2"] = sb.ToString();
                        Session["mattachments"] = (msg.Attachments.Count > 1 ? msg.AttachmentsLink(user.Dictionary[82] + ".zip") : "");
                    }

                    //Body
                    Session["mbody"] = msg.Html;
                }
                else
                {
                    // All keys, mbody included, are reset, so a missing message shows blank fields
                    // and Header's add-contact link stays disabled.
                    Session["mappgroup"] = Session["mviewpage"] = Session["mquery"] = Session["maccount"] = Session["mmessage"] = Session["mfrom"] = Session["mdate"] = Session["mto"] = Session["mcc"] = Session["mnotification"] = Session["msubject"] = Session["mattachment"] = Session["mattachment2"] = Session["mattachments"] = Session["mbody"] = "";
                }
            }
            catch (Exception ex)
            {
                // Response.Clear discards anything already buffered so only the error container is
                // sent.
                Response.Clear();
                Response.Write(Email.Message.Container(ex.Message));
                Response.End();
            }
		}

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: Required by ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);

			user = C.User.Current;
		}

		#region Web Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new EventHandler(Page_Load);
		}
		#endregion
	}
}
