/*
 * Shows the header of one POP3 message and offers actions on it: add the sender as a contact, save
 * the message into a query's form, reply, forward, delete and go back. On the first request it
 * copies the message fields from the session keys prefixed "m" into literals. Every later step,
 * including all click handlers, reads the account, message number, query, view page and app group
 * from those literals rather than from the session. Each load also relabels the toolbar and emits
 * a script that resizes the parent frameset. The click handlers end by writing a redirect script.
 */
namespace DravaTor.Mailbox
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Text;
	using DravaTor.C;
	using Email;
	using Content = Email.Content;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	
	public class Header : Page
	{
		protected Literal lFrom;
		protected Literal lDate;
		protected Literal lSubject;
		protected Button btBack;
		protected Button btReply;
		protected Button btForward;
		protected Button btDelete;
		/// <summary>
		/// Holds the POP3 message number; Save and btDelete_Click pass it to int.Parse inside their
		/// try blocks, so a blank or non-numeric value ends up in their catch.
		/// </summary>
		protected Literal message;
		protected Literal account;
		protected Literal lTo;
		protected HyperLink hl;
		protected Literal lDetails;
		protected HtmlTable Table1;
		protected Literal lCc;
		protected LinkButton lbt;
		protected Literal date;
		protected Literal subject;
		protected Literal viewpage;
		protected Literal query;
		protected Button btSave;
		protected Literal attachment2;
		protected Literal attachment;
		protected Button btForward2;
		protected Literal l;
		protected Literal from;
		protected Literal to;
		protected Literal cc;
		protected Button btReply2;
		protected Button btSave2;
		protected Literal attachments;
		protected Literal appgroup;
		protected _Title title;

		/// <summary>
		/// Current user, set in OnInit before the Load event fires; it supplies the localized texts
		/// through Dictionary and the login name checked in Save.
		/// </summary>
		C.User user;

		void Page_Load(object sender, EventArgs e)
		{
			DbConnection cn = new DbConnection(C.Conn.ConnectionString);
			cn.Open();

			// Session values are copied only on the first request; on postback the page works from
			// the literals filled here, so a later change of the session does not redirect this
			// page's actions.
			if (!Page.IsPostBack)
			{
				if (Session["mappgroup"] != null) appgroup.Text = Session["mappgroup"].ToString();				
				if (Session["mviewpage"] != null) viewpage.Text = Session["mviewpage"].ToString();
				if (Session["mquery"] != null) query.Text = Session["mquery"].ToString();				
				if (Session["maccount"] != null) account.Text = Session["maccount"].ToString();				
				if (Session["mmessage"] != null) message.Text = Session["mmessage"].ToString();			

				lFrom.Text = user.Dictionary[373];
				// The help icon is appended to the From label only when the notification value is
				// non-empty.
				if (Session["mnotification"] != null && Session["mnotification"].ToString().Length != 0)
					lFrom.Text += C.ToolTip.HelpIcon(user.Dictionary[675], "help", null);

				if (Session["mfrom"] != null)
				{
					// The raw sender address goes into CommandArgument for lbt_Click, while only
					// the HTML-encoded form is displayed.
					lbt.CommandArgument = Session["mfrom"].ToString();
					from.Text = HttpUtility.HtmlEncode(Session["mfrom"].ToString());
				}
				if (Session["mdate"] != null) date.Text = Session["mdate"].ToString();
				if (Session["mto"] != null) to.Text = HttpUtility.HtmlEncode(Session["mto"].ToString());
				if (Session["mcc"] != null) cc.Text = HttpUtility.HtmlEncode(Session["mcc"].ToString());
				if (Session["msubject"] != null) subject.Text = HttpUtility.HtmlEncode(Session["msubject"].ToString());
				// The attachment values are written without encoding because they already carry
				// markup, such as the comma-joined attachment links built by Message.
				if (Session["mattachment"] != null) attachment.Text = Session["mattachment"].ToString();
				if (Session["mattachment2"] != null) attachment2.Text = Session["mattachment2"].ToString();
				if (Session["mattachments"] != null) attachments.Text = Session["mattachments"].ToString();											

				//contact
				C.Moduls.Mail mail = new C.Moduls.Mail(Parser.ToInt32(account.Text), cn);
				// Contacts are loaded for the view page so that ContainsContact below can tell
				// whether the sender is already known.
				mail.LoadContacts(Parser.ToInt32(viewpage.Text), user, cn);

				lbt.Text = user.Dictionary[41];
				// The add-contact link is enabled only when a sender exists and is not yet a
				// contact; otherwise it is disabled and styled l2.
				lbt.Enabled = lbt.CommandArgument != "" && !mail.ContainsContact(lbt.CommandArgument);
				if (!lbt.Enabled) lbt.CssClass = "l2";

				// Rows 4 and 6 of Table1 hold the Cc and attachment lines and are hidden when
				// those values are empty, so this depends on the table's row order.
				Table1.Rows[4].Visible = cc.Text != "";
				Table1.Rows[6].Visible = attachment.Text != "";

				mail.Dispose();
				mail = null;
			}

			//Title
			title.FillControl(user.Dictionary[309], 0, 0);
			title.SetUserMode();

			//Header
			lDate.Text = user.Dictionary[235];
			lTo.Text = user.Dictionary[986];
			lCc.Text = user.Dictionary[133];
			lSubject.Text = user.Dictionary[936];
			lDetails.Text = user.Dictionary[283];
			hl.Text = user.Join("", user.Dictionary[574], "...");			
			// Source.aspx receives the account as a and the message number as m.
			hl.NavigateUrl = "Source.aspx?a=" + account.Text + "&m=" + message.Text;

			//column definition
			C.QueryBuilder qb = new C.QueryBuilder(Parser.ToInt32(query.Text), user, cn);

			// attach becomes true when the query's default columns include one of ctype 4, the
			// column that Save fills with a stored attachment id.
			bool attach = false;
			if (qb.ID != 0)
			{
				DataTable dt = C.DefaultColumns.Get(qb, user, cn);
				foreach (DataRow row in dt.Rows)
				{
					if (Parser.ToInt32(row["ctype"]) == 4)
					{
						attach = true;
						break;
					}
				}
				dt.Dispose();
				dt = null;
			}

			//Toolbar
			string wait = "jsWait(null, '" + Client.Text(user.Dictionary[734]) + "');";
			// The assignment inside the condition sets visibility and decides labeling at once:
			// saving needs a query, that is a non-zero qb.ID.
			if (btSave.Visible = (qb.ID != 0))
			{
				btSave.Text = user.Dictionary[819];
				btSave.Attributes["onclick"] = wait;
			}
			// The second save button appears only when the query also has an attachment column.
			if (btSave2.Visible = (qb.ID != 0 && attach))
			{
				btSave2.ToolTip = user.Dictionary[827];
				btSave2.Attributes["onclick"] = wait;
			}

			btReply.Text = user.Dictionary[786];
			btReply.Attributes["onclick"] = wait;
			btReply2.ToolTip = user.Dictionary[788];
			btReply2.Attributes["onclick"] = wait;

			btForward.Text = user.Dictionary[367];
			btForward.Attributes["onclick"] = wait;
			btForward2.ToolTip = user.Dictionary[368];
			btForward2.Attributes["onclick"] = wait;

			btDelete.Text = user.Dictionary[250];
			btDelete.Attributes["onclick"] = "return confirm2('" + Client.Text(string.Format(user.Dictionary[266], user.Dictionary[567])) + "');";

			btBack.Text = user.Dictionary[91];
			// A non-zero app group takes precedence over the view page; with neither, Back is
			// disabled.
			if (Parser.ToInt32(appgroup.Text) != 0)
			{
				btBack.Attributes["onclick"] = wait + " parent.location = '../Portlets.aspx?appgroup=" + appgroup.Text + "'; return false;";
			}
			else if (Parser.ToInt32(viewpage.Text) != 0)
			{
				btBack.Attributes["onclick"] = wait + " parent.location = '../ViewPage.aspx?viewpage=" + viewpage.Text + "'; return false;";
			}
			else
				btBack.Enabled = false;

			//Body			
			StringBuilder sb = new StringBuilder();
			Client.JavaScript1(sb);
			// The script sizes the parent frameset: the top row gets 12 px plus the title table
			// and Table1 heights plus 12 px, capped at half the parent body height, and the rest
			// becomes a rounded-up percentage. With max 800, title 40 and Table1 200, n is 264 and
			// the rows become "264,67%", since (800 − 264) × 100 / 800 is 67.
			sb.Append("var n = 12 + ");
			sb.Append(C.Client.ID(title._Table1));
			sb.Append(".offsetHeight + ");
			sb.Append(C.Client.ID(Table1));
			sb.Append(".offsetHeight + 12, max = parent.document.body.clientHeight; if (n > max/2) n = max/2; parent.document.body.rows = n + ',' + Math.ceil((max - n) * 100 / max) + '%';");
			Client.JavaScript2(sb);
			this.l.Text = sb.ToString();			

			//Clean up
			qb.Dispose();
			qb = null;

			cn.Close();
			cn.Dispose();

			DomLib.Setup(this.Page);
		}

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: Required by ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);

			// Assigned after base.OnInit but before the Load event, so Page_Load and the click
			// handlers can rely on it.
			user = C.User.Current;
		}

		#region Web Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.lbt.Click += new EventHandler(lbt_Click);
			this.btSave.Click += new EventHandler(btSave_Click);
			this.btSave2.Click += new EventHandler(btSave2_Click);
			this.btReply.Click += new EventHandler(btReply_Click);
			this.btReply2.Click += new EventHandler(btReply2_Click);
			this.btForward.Click += new EventHandler(btForward_Click);
			this.btForward2.Click += new EventHandler(btForward2_Click);
			this.btDelete.Click += new EventHandler(btDelete_Click);
			this.Load += new EventHandler(Page_Load);
		}
		#endregion

		/// <summary>
		/// Adds the sender kept in CommandArgument to the account's contacts, then disables the
		/// link so it is not offered again on this page.
		/// </summary>
		void lbt_Click(object sender, EventArgs e)
		{
			C.Moduls.Mail.AddContact(Parser.ToInt32(account.Text), Parser.ToInt32(viewpage.Text), lbt.CommandArgument, user);

			lbt.Enabled = false;
			lbt.CssClass = "l2";
		}

		/// <summary>
		/// Copies the message into a new record of the query's form. With saveeml true and a ctype
		/// 4 column present, the whole message is also stored as an .eml attachment; otherwise that
		/// column gets 0. Any failure inside the try, including a login mismatch, becomes an alert
		/// script and the page renders normally.
		/// </summary>
		void Save(bool saveeml)
		{
			bool done = false;

			DbConnection cn = new DbConnection(C.Conn.ConnectionString);
			cn.Open();

			C.QueryBuilder qb = new C.QueryBuilder(Parser.ToInt32(query.Text), user, cn);	
			if(qb.ID != 0)
			{
				C.Moduls.Mail mail = new C.Moduls.Mail(Parser.ToInt32(account.Text), cn);
				if (mail.Count != 0)
				{
                    try
                    {
                        // Only the owner of the mail account may save from it: the first account's
                        // login name must equal the current user's.
                        if (mail.LoginName(0) != user.LoginName)
                            throw new Exception(user.Dictionary[568]);

                        // GetTempFileName creates an empty file and returns its path; it receives
                        // the raw message when an attachment is stored and is deleted after a
                        // successful save.
                        string temp = System.IO.Path.GetTempFileName();

                        //save attachment ?
                        bool attach = false;
                        int attachid = 0;

                        DataTable dt = C.DefaultColumns.Get(qb, user, cn);

                        if (saveeml)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                if (Parser.ToInt32(row["ctype"]) == 4)
                                {
                                    attach = true;
                                    break;
                                }
                            }
                        }

                        Pop3 pop = new Pop3(mail.ID(0), mail.MailServer(0), mail.Account(0), mail.Password(0));
                        pop.Open();

                        // With attach the message is read and also written to temp; otherwise it
                        // is read with Content.StaticAttachment and nothing is written.
                        Email.Message msg = (attach ?
                            pop.ReadMessage_SaveEml(int.Parse(this.message.Text), temp) :
                            pop.ReadMessage(int.Parse(this.message.Text), Content.StaticAttachment));                                                

                        pop.Close();

                        if (attach)
                        {
                            DbCommand cmd = new DbCommand(cn);
                            // The stored file is named from the message date in yyyy-MM-dd form
                            // followed by .eml.
                            attachid = DravaTor.C.Attachment.Add(msg.Date.ToString("yyyy-MM-dd") + ".eml", temp, user.Settings.RootPath, cmd);
                            cmd.Dispose();
                        }

                        //save values
                        DataTable dt2 = new DataTable();

                        // dt2 holds exactly one row; each query column adds a column of the same
                        // dbname and sets that row's value.
                        dt2.Rows.Add(dt2.NewRow());

                        foreach (DataRow row in dt.Rows)
                        {
                            // ctype picks the field: 0 sender, 1 date (DateTime), 2 To, 3 subject,
                            // 4 attachment id (int), 5 body text; any other type is skipped. A
                            // repeated dbname makes Columns.Add throw, which ends in the alert.
                            switch (Parser.ToInt32(row["ctype"]))
                            {
                                case 0:
                                    dt2.Columns.Add(row["dbname"].ToString());
                                    dt2.Rows[0][row["dbname"].ToString()] = msg.From.ToString();
                                    break;
                                case 1:
                                    dt2.Columns.Add(row["dbname"].ToString(), typeof(DateTime));
                                    dt2.Rows[0][row["dbname"].ToString()] = msg.Date;
                                    break;
                                case 2:
                                    dt2.Columns.Add(row["dbname"].ToString());
                                    dt2.Rows[0][row["dbname"].ToString()] = msg.To;
                                    break;
                                case 3:
                                    dt2.Columns.Add(row["dbname"].ToString());
                                    dt2.Rows[0][row["dbname"].ToString()] = msg.Subject;
                                    break;
                                case 5:
                                    dt2.Columns.Add(row["dbname"].ToString());
                                    dt2.Rows[0][row["dbname"].ToString()] = msg.Text;
                                    break;
                                case 4:
                                    dt2.Columns.Add(row["dbname"].ToString(), typeof(int));
                                    dt2.Rows[0][row["dbname"].ToString()] = attachid;
                                    break;
                            }
                        }

                        C.DefaultValues.Save(dt2);

                        done = true;

                        dt.Dispose();
                        dt = null;

                        // The temp file is removed only on this success path.
                        System.IO.File.Delete(temp);

                    }
                    catch (Exception ex)
                    {
                        this.l.Text += Client.JavaScript(C.Client.Alert(ex.Message));
				    }

				}

				mail.Dispose();
				mail = null;
			}

			//Clean up
			string js = null;

			if (done)
			{
				// qb.FormInfo.ID is read here, before qb is disposed below.
				js = Client.JavaScript("parent.location = '../Form.aspx?form=" + qb.FormInfo.ID + "&appgroup=" + appgroup.Text + "&viewpage=" + viewpage.Text + "';");
			}

			
			qb.Dispose();
			qb = null;

			cn.Close();
			cn.Dispose();

			// On success the buffered output is discarded and only the redirect script is sent;
			// Response.End stops the request, so the page is not rendered.
			if (done) {Response.Clear();Response.Write(js);Response.End();}
		}

		void btSave_Click(object sender, EventArgs e)
		{
			Save(true);
		}

		/// <summary>
		/// Saves the fields without writing the message to an .eml file, so an attachment column
		/// receives 0.
		/// </summary>
		void btSave2_Click(object sender, EventArgs e)
		{
			Save(false);
		}

		void btReply_Click(object sender, EventArgs e)
		{
			// The reply and forward handlers differ only in the empty flag parameter (re, re2, fw
			// or fw2) on the NewMessage.aspx URL; Response.End keeps this page from rendering
			// after the script.
			Response.Write(Client.JavaScript("parent.location = 'NewMessage.aspx?appgroup=" + appgroup.Text + "&viewpage=" + viewpage.Text +  "&query=" + query.Text +  "&a=" + account.Text + "&m=" + message.Text + "&re=';"));
			Response.End();
		}

		void btReply2_Click(object sender, EventArgs e)
		{
			Response.Write(Client.JavaScript("parent.location = 'NewMessage.aspx?appgroup=" + appgroup.Text + "&viewpage=" + viewpage.Text + "&query=" + query.Text +  "&a=" + account.Text + "&m=" + message.Text + "&re2=';"));
			Response.End();
		}

		void btForward_Click(object sender, EventArgs e)
		{
			Response.Write(Client.JavaScript("parent.location = 'NewMessage.aspx?appgroup=" + appgroup.Text +  "&viewpage=" + viewpage.Text + "&query=" + query.Text + "&a=" + account.Text + "&m=" + message.Text + "&fw=';"));
			Response.End();
		}

		void btForward2_Click(object sender, EventArgs e)
		{
			Response.Write(Client.JavaScript("parent.location = 'NewMessage.aspx?appgroup=" + appgroup.Text + "&viewpage=" + viewpage.Text +  "&query=" + query.Text + "&a=" + account.Text + "&m=" + message.Text + "&fw2=';"));
			Response.End();
		}

		void btDelete_Click(object sender, EventArgs e)
		{
			// The mail module is built here without a database connection, unlike in Page_Load and
			// Save.
			C.Moduls.Mail mail = new C.Moduls.Mail(Parser.ToInt32(account.Text), null);
			if (mail.Count != 0)
			{
                try
                {
                    int id = int.Parse(this.message.Text);
                    Pop3 pop = new Pop3(mail.ID(0), mail.MailServer(0), mail.Account(0), mail.Password(0));
                    pop.Open();
                    // The message is read first and deleted only if found, then passed to
                    // ClearLog; every error is swallowed so the redirect below still runs.
                    Email.Message msg = pop.ReadMessage(id, Content.Attachment);
                    if (msg != null)
                    {
                        pop.DeleteMessage(id);
                        C.Moduls.Mail.ClearLog(msg, user, null);
                    }
                    pop.Close();
                }
                catch
                {
                }
			}
			mail.Dispose();
			mail = null;
			
			// Unlike the Back button, both redirect scripts are written when app group and view
			// page are both non-zero; when both are zero no script is sent.
			if (Parser.ToInt32(appgroup.Text) != 0)
			{
				Response.Write(Client.JavaScript("parent.location = '../Portlets.aspx?appgroup=" + appgroup.Text + "';"));
			}
			
			if (Parser.ToInt32(viewpage.Text) != 0)
			{
				Response.Write(Client.JavaScript("parent.location = '../ViewPage.aspx?viewpage=" + viewpage.Text + "';"));
			}
			
			Response.End();
		}

	}
}
