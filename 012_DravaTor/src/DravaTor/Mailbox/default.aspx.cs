/*
 * Builds a compose-mail page and a raw-message download page. NewMessage.OnInit lays out the form
 * as an ordered list of field descriptors in eci, and opens the connection that the view-state
 * persistence and every later step share. On first load, Page_Load fills the fields from a message
 * being replied to or forwarded, a temp attachment folder and a default-values table. The Save
 * button then gathers the values, sends them through Mail.Send, may store a copy in the outbox and
 * redirects. Source checks that the mailbox belongs to the current login, then streams one POP3
 * message to the browser as a text file.
 */
using System;
using System.Data;
using System.Text;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor.Mailbox
{
	using Columns = DravaTor.C.Columns;
	public class NewMessage : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.PlaceHolder ph;
		protected System.Web.UI.WebControls.Literal title;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfScrollX;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfScrollY;
		protected System.Web.UI.WebControls.Literal vsjs;
		protected System.Web.UI.WebControls.ValidationSummary vs;
		protected System.Web.UI.HtmlControls.HtmlGenericControl div;
		protected System.Web.UI.HtmlControls.HtmlImage im;
		protected System.Web.UI.WebControls.Literal style, js, l, lDefaultValues, lSubmit;

		/// <summary>
		/// View state is stored through the shared connection under the key "VSP", so these
		/// overrides depend on conn having been opened in OnInit, which runs before state is loaded
		/// or saved.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium() { return DravaTor.C.ViewState.Load("VSP", conn); }
		protected override void SavePageStateToPersistenceMedium(object viewState) { DravaTor.C.ViewState.Save("VSP", viewState, conn); }

		/// <summary>
		/// Opened in OnInit and closed in NewMessage_Unload; every database call on the page goes
		/// through it.
		/// </summary>
		private DbConnection conn;
		private User user;
		private DravaTor.C.Moduls.Mail mail;
		private ExtendedColumnInfo eci;
		/// <summary>
		/// Request start time, used for the processing-time comment in PreRender and for the final
		/// log entry.
		/// </summary>
		private DateTime t0;

		#region Web Form Designer generated code
		/// <summary>
		/// The whole form must exist before view state and postback data are applied, so every
		/// field is added to eci here rather than in Page_Load. Field order matters: later code
		/// finds fields by index, name or type.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);

			t0 = DateTime.Now;
			conn = new DbConnection(Conn.ConnectionString);
			conn.Open();
			user = DravaTor.C.User.Current;
			user.Preview = true;
			conn.Register((DataTable)null, (DataTable)null, this.Page, (System.Web.UI.WebControls.Label)null, user);
			conn.EnableLogging = true;
			mail = new DravaTor.C.Moduls.Mail(user, conn);
			mail.LoadSignatures(user, conn);

			eci = new ExtendedColumnInfo(0, user, conn);
			eci.InfoColumn = true;
			Columns.Title title = new Columns.Title(0, null);

			title.Text = user.Dictionary[622];
			eci.Add(title);

			// Joins the non-empty reply-to addresses of all accounts with ';'; for example, "a@x",
			// "" and "b@y" give "a@x;b@y".
			string replyto = "";
			int i;
			for (i = 0; i < mail.Count; i++)
				if (mail.ReplyTo(i) != "")
				{
					if (replyto != "") replyto += ";";
					replyto += mail.ReplyTo(i);
				}

			// The sender combo appears only with several accounts, and its items follow account
			// order, so item index equals account index in Page_Load.
			if (mail.Count > 1)
			{
				Columns.ComboBox combo = new Columns.ComboBox(0, user.Dictionary, null);
				combo.Name = user.Dictionary[373];
				combo.Width = 570.ToString();
				for (i = 0; i < mail.Count; i++)
				{
					if (i != 0) combo.Values += ";";
					combo.Values += new DravaTor.Email.Mailbox(mail.Email(i), mail.Name(i));
				}
				eci.Add(combo);
			}

			if (replyto != "")
			{
				Columns.ComboBox combo1 = new Columns.ComboBox(0, user.Dictionary, null);
				combo1.Name = user.Dictionary[787];
				combo1.Width = 570.ToString();
				combo1.Values = replyto;
				eci.Add(combo1);
			}

			// The spacer is added only when at least one of the two optional combos above was
			// added.
			if (mail.Count > 1 ||
				replyto != "")
			{
				Columns.Space space1 = new Columns.Space(0, null);
				eci.Add(space1);
			}

			Columns.TextBox text = new Columns.TextBox(0, user.Dictionary, null);
			text.Name = user.Dictionary[986];
			text.Width = 546.ToString();
			text.MaxLength = -1;
			text.ExternalPicker = true;
			text.PickerToolTip = user.Dictionary[854];
			text.HelpText = user.Dictionary[764];

			eci.Add(text);

			text = new Columns.TextBox(0, user.Dictionary, null);
			text.Name = user.Dictionary[133];
			text.RequiredField = false;
			text.Width = 546.ToString();
			text.MaxLength = -1;
			text.ExternalPicker = true;
			text.PickerToolTip = user.Dictionary[854];
			eci.Add(text);

			text = new Columns.TextBox(0, user.Dictionary, null);
			text.Name = user.Dictionary[104];
			text.RequiredField = false;
			text.Width = 546.ToString();
			text.MaxLength = -1;
			text.ExternalPicker = true;
			text.PickerToolTip = user.Dictionary[854];
			eci.Add(text);

			Columns.Space space2 = new Columns.Space(0, null);
			eci.Add(space2);

			text = new Columns.TextBox(0, user.Dictionary, null);
			text.Name = user.Dictionary[936];
			text.RequiredField = false;
			text.Width = 570.ToString();
			text.MaxLength = 250;
			text.HelpText = user.Dictionary[937];
			eci.Add(text);

			Columns.Space space3 = new Columns.Space(0, null);
			eci.Add(space3);

			Columns.Attachment doc = new Columns.Attachment(0, null);
			doc.Name = user.Dictionary[82];
			eci.Add(doc);

			Columns.Space space4 = new Columns.Space(0, null);
			eci.Add(space4);

			title = new DravaTor.C.Columns.Title(0, null);
			title.Text = user.Dictionary[566];
			title.Style = 1;
			eci.Add(title);

			Columns.RichTextBox rtb = new DravaTor.C.Columns.RichTextBox(0, null);
			rtb.Width = 570;
			rtb.HelpText = user.Dictionary[571];
			eci.Add(rtb);

			Columns.Space space5 = new Columns.Space(0, null);
			eci.Add(space5);

			title = new Columns.Title(0, null);
			title.Text = user.Dictionary[711];
			title.Style = 1;
			eci.Add(title);

			Columns.Radio rad = new Columns.Radio(0, user.Dictionary, null);
			rad.Name = user.Dictionary[757];
			rad.Values = user.Dictionary[418] + ";" + user.Dictionary[671] + ";" + user.Dictionary[551];
			eci.Add(rad);

			Columns.Space space6 = new Columns.Space(0, null);
			eci.Add(space6);

			Columns.CheckBox chk = new Columns.CheckBox(0, user.Dictionary, null);
			chk.Name = user.Dictionary[819];
			chk.Value = "x";
			chk.HelpText = user.Dictionary[824];
			eci.Add(chk);

			Columns.Space space7 = new Columns.Space(0, null);
			space7.Line = true;
			eci.Add(space7);

			// The Save button sits second to last in eci, which is why the click handler is
			// attached through index eci.Count - 2.
			Columns.Button btn = new Columns.Button(0, null);
			btn.Name = user.Dictionary[859];
			btn.OnClickType = Columns.Button.Type_Save;
			btn.Width = "85";
			eci.Add(btn);

			btn = new Columns.Button(0, null);
			btn.Name = user.Dictionary[91];
			btn.Width = "85";
			// The "a" and "m" values pass through Parser.ToInt32, so only numbers are placed into
			// the script. A "url" value goes through JsEscape so that it cannot close the quoted
			// string. With none of these set, the button gets no OnClick.
			if (Request.QueryString["a"] != null && Request.QueryString["m"] != null)
				btn.OnClick = "jsWait('Message.aspx?appgroup=" + QS.AppGroup + "&viewpage=" + QS.ViewPage + "&query=" + QS.Query + "&a=" + Parser.ToInt32(Request.QueryString["a"]) + "&m=" + Parser.ToInt32(Request.QueryString["m"]) + "');";
			else if (Request.QueryString["url"] != null)
				btn.OnClick = "jsWait('" + JsEscape(Request.QueryString["url"]) + "');";
			else if (QS.AppGroup != 0)
				btn.OnClick = "jsWait('../Portlets.aspx?appgroup=" + QS.AppGroup + "');";
			else if (QS.ViewPage != 0)
				btn.OnClick = "jsWait('../ViewPage.aspx?viewpage=" + QS.ViewPage + "');";
			eci.Add(btn);

			// The layout pass runs after every field has been added, and then InitControls creates
			// the controls inside the placeholder ph.
			eci.AnalyzeLayout();
			eci.InitControls(this.Page, ph, null, null);

			// Unload disposes mail, eci and conn. The Save button's Click is wired to Button_Click
			// here, in OnInit, so the postback event is raised.
			this.PreRender += new EventHandler(this.NewMessage_PreRender);
			this.Unload += new EventHandler(this.NewMessage_Unload);
			((_Button)eci.FindControl(this.Page, eci.Count - 2)).Button.Click += new EventHandler(Button_Click);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// The submit script in lSubmit is rebuilt on every request. Prefilling values and the
		/// one-time scripts happen only on the first GET, because postbacks keep their values in
		/// view state.
		/// </summary>
		private void Page_Load(object sender, EventArgs e)
		{
			title.Text = user.Dictionary[622];

			StringBuilder sb = new StringBuilder();
			Client.JavaScript1(sb);

			eci.jsSubmit(sb);
			DravaTor.C.Client.Images(sb, true, false, null, true, user);
			DravaTor.C.Client.Images_RichTextBox(sb);

			Client.JavaScript2(sb);
			lSubmit.Text = sb.ToString();

			if (!this.Page.IsPostBack)
			{
				DravaTor.C.Client.Busy_OnLoad(conn.ClientEvents, div);

				// Picks the account whose address equals the user's own address, or 0 if none
				// matches.
				int iDefMail = 0;
				for (int i = 0; i < mail.Count; i++)
					if (mail.Email(i) == user.Email)
					{
						iDefMail = i;
						break;
					}

				string to = "", cc = "", bcc = "", subject = "", body = "", attachmentDirectory = null;
				string temp = Request.QueryString["temp"];
				bool saveInSent = true;

				DravaTor.Email.Message m = DravaTor.C.Moduls.Mail.Message(user);

				if (m != null)
				{
					attachmentDirectory = m.AttachmentDirectory;

					if (Request.QueryString["re"] != null ||
						Request.QueryString["re2"] != null)
					{
						// Looks at which accounts the original was sent to. The first match is
						// kept, but on a second match the user's own account wins if it is not 0.
						// For example, accounts 0–2, a message to 1 and 2, and a user address of
						// account 2: the first match sets foundMail to 1, the second replaces it
						// with 2. A match only at index 0 leaves iDefMail unchanged.
						bool found = false;
						int foundMail = 0;
						for (int i = 0; i < mail.Count; i++)
							if (m.To.IndexOf(mail.Email(i)) != -1)
								if (found)
								{
									if (iDefMail == 0)
										break;

									foundMail = iDefMail;
									break;
								}
								else
								{
									found = true;
									foundMail = i;
								}

						if (foundMail != 0)
							iDefMail = foundMail;

						// "re" answers only the reply-to addresses. "re2" also adds the original
						// recipients, joined with ", ".
						to = m.ReplyTo.ToString();
						if (Request.QueryString["re2"] != null && m.To != "")
						{
							if (to != "") to += ", ";
							to += new DravaTor.Email.MailboxCollection(m.To).ToString();
						}
						subject = "Re: " + m.Subject;
						body = m.Reply();
					}
					else if (Request.QueryString["fw"] != null)
					{
						subject = "Fw: " + m.Subject;
						body = m.Reply();
					}
					else if (Request.QueryString["fw2"] != null)
					{
						subject = "Fw: " + m.Subject;
					}
				}

				// A temp folder from the query string is used only when the message supplied no
				// attachment folder and the resolved path stays under RootPath\Temp\. Zip files in
				// it are unpacked and then deleted.
				if (attachmentDirectory == null && temp != null)
				{
					string tempRoot = user.Settings.RootPath + "Temp\\";
					if (IsInsideDirectory(tempRoot + temp, tempRoot))
					{
						attachmentDirectory = tempRoot + temp;
						foreach (string f in Directory.GetFiles(attachmentDirectory, "*.zip"))
						{
							Zip.UnzipFile(f, false);
							File.Delete(f);
						}
					}
				}

				// Default values overwrite anything taken from the original message, reading only
				// row 0. The table's hash is stored in lDefaultValues so that Button_Click can
				// rebuild it on postback.
				DefaultValues dv = new DefaultValues();
				if (dv.Table != null)
				{
					lDefaultValues.Text = new SerializableDataTable(dv.Table).Hash;
 
					if (dv.Table.Columns.Contains("to"))
						to = dv.Table.Rows[0]["to"].ToString();

					if (dv.Table.Columns.Contains("cc"))
						cc = dv.Table.Rows[0]["cc"].ToString();

					if (dv.Table.Columns.Contains("bcc"))
						bcc = dv.Table.Rows[0]["bcc"].ToString();

					if (dv.Table.Columns.Contains("subject"))
						subject = dv.Table.Rows[0]["subject"].ToString();

					if (dv.Table.Columns.Contains("body"))
						body = dv.Table.Rows[0]["body"].ToString();

					if (dv.Table.Columns.Contains("attachment"))
					{
						int attachment = Parser.ToInt32(dv.Table.Rows[0]["attachment"]);
						if (attachment != 0)
						{
							string filename = C.Attachment.FileName(attachment, conn);
							string filepath = C.Attachment.FilePath(attachment, user.Settings.RootPath, filename);
							// The stored attachment is copied into the attachment folder, and a
							// temp folder is created if none exists yet. An existing file with the
							// same name is overwritten.
							if (File.Exists(filepath))
							{
								if (attachmentDirectory == null)
									attachmentDirectory = Temp.CreateTempDirectory(true);
								File.Copy(filepath, attachmentDirectory + filename, true);
							}
						}
					}

					if (dv.Table.Columns.Contains("save"))
						saveInSent = Parser.ToBool(dv.Table.Rows[0]["save"]);
				}

				// Sets the attachment folder on the attachment field. When signatures exist, it
				// also appends a clickable list of them to the rich text field's help text in
				// eci.columns before FillControls runs.
				for (int i = 0; i < eci.Count; i++)
					if (eci.Type(i) == "Attachment" && attachmentDirectory != null)
					{
						_Attachment Attachment = (_Attachment)eci.FindControl(this.Page, i);
						Attachment.Directory = attachmentDirectory;
					}
					else if (eci.Type(i) == "RichTextBox" && mail.Signatures.Rows.Count != 0)
					{
						_RichTextBox rtb = (_RichTextBox)eci.FindControl(this.Page, i);

						sb = new StringBuilder();
						sb.Append("<br><br>");
						sb.Append(user.Dictionary[471]);
						sb.Append(":");
						sb.Append("<table cellSpacing=\"0\" cellPadding=\"2\" border=\"0\">");
						foreach (DataRow dr in mail.Signatures.Rows)
						{
							sb.Append("<td vAlign=\"top\">•</td><td><i><a class=\"l\" href=\"javascript:\" onclick=\"rtb_Insert(");
							sb.Append(DravaTor.C.Client.ID(rtb.RichTextBox.ClientID));
							sb.Append(", '");
							// Relative Download.aspx links in a signature get "../" so that they
							// resolve from this subfolder.
							sb.Append(Client.Text(dr["ng_signature"].ToString()
								.Replace("\"Download.aspx?", "\"../Download.aspx?")));
							sb.Append("'); return false;\">");
							sb.Append(dr["ng_name"]);
							sb.Append("</a></td></tr>");
						}
						sb.Append("</table>");
						DataRow a = eci.columns.Rows[i];
						a["help_text"] = a["help_text"] + sb.ToString();
					}

				eci.TabIndex++;
				eci.FillControls(this.Page, 0, true);

				// Fields are matched by the same dictionary names used in OnInit and Button_Click.
				// iDefMail != 0 implies at least two accounts, so the sender combo exists.
				for (int i = 0; i < eci.Count; i++)
					if (eci.Name(i) == user.Dictionary[373] && iDefMail != 0)
					{
						_ComboBox from = (_ComboBox)eci.FindControl(this.Page, i);
						from.DropDownList.ClearSelection();
						from.DropDownList.Items[iDefMail].Selected = true;
					}
					else if (eci.Name(i) == user.Dictionary[986])
					{
						_TextBox txt = (_TextBox)eci.FindControl(this.Page, i);
						txt.FillPicker(eci, i, "AddressBook.aspx?tb=" + txt.TextBox.ClientID + "&viewpage=" + QS.ViewPage);
						txt.SetValue(eci, i, to);
						// Focus goes to the recipient box when it is empty and to the body
						// otherwise; the two conditions are exclusive.
						if (to == "")
							l.Text = Client.JavaScript(Client.Focus(txt.TextBox));
					}
					else if (eci.Name(i) == user.Dictionary[133] ||
						eci.Name(i) == user.Dictionary[104])
					{
						_TextBox txt = (_TextBox)eci.FindControl(this.Page, i);
						txt.FillPicker(eci, i, "AddressBook.aspx?tb=" + txt.TextBox.ClientID + "&viewpage=" + QS.ViewPage);
						if (eci.Name(i) == user.Dictionary[133])
							txt.SetValue(eci, i, cc);
						else
							txt.SetValue(eci, i, bcc);
					}
					else if (eci.Name(i) == user.Dictionary[936])
					{
						_TextBox txt = (_TextBox)eci.FindControl(this.Page, i);
						txt.SetValue(eci, i, subject);
					}
					else if (eci.Type(i) == "RichTextBox")
					{
						_RichTextBox rtb = (_RichTextBox)eci.FindControl(this.Page, i);
						rtb.RichTextBox.FontFamily = "Arial";
						rtb.RichTextBox.FontSize = "10pt";
						rtb.SetValue(body);
						if (to != "")
							l.Text = Client.JavaScript(rtb.RichTextBox.ClientFocus(false));
					}
					else if (eci.Name(i) == user.Dictionary[757])
					{
						_Radio rad = (_Radio)eci.FindControl(this.Page, i);
						// Presets the middle priority option, which Button_Click maps to 3, the
						// row default.
						rad.SetValue(eci, i, user.Dictionary[671]);
					}
					else if (eci.Type(i) == "CheckBox")
					{
						_CheckBox ch = (_CheckBox)eci.FindControl(this.Page, i);
						ch.SetValue(eci, i, saveInSent ? "x" : "");
					}

				// Spacer classes f0 and f1 take their widths from eci.max; f2 is fixed at 200px.
				sb = new StringBuilder();
				sb.Append("<style type=\"text/css\">");
				sb.Append(".f0 { width: ");
				sb.Append(eci.max[0]);
				sb.Append("px; height: 1px; line-height: 1px; font-size: 1px; }");
				sb.Append(" .f1 { width: ");
				sb.Append(eci.max[1]);
				sb.Append("px; height: 1px; line-height: 1px; font-size: 1px; }");
				sb.Append(" .f2 { width: 200px; height: 1px; line-height: 1px; font-size: 1px; }");
				sb.Append("</style>");
				style.Text = sb.ToString();

				Scroll.InitScript(hfScrollX, hfScrollY, null, conn.ClientEvents, 0, user, conn);
				sb = new StringBuilder();
				Client.JavaScript1(sb);
				DravaTor.C.Client.Busy(sb, div, im);
				Client.JavaScript2(sb);

				js.Text = sb.ToString();
				conn.ClientEvents.Register(js);
			}

			Validation.Setup(vs, user);
			DravaTor.C.Client.SetupBusy(this.Page);
			DomLib.Setup(this.Page);
		}

		/// <summary>
		/// Both paths are made absolute and given a trailing separator before an ordinal,
		/// case-insensitive prefix test. This makes "Temp\ab" fail against base "Temp\abc". For
		/// example, with base C:\R\Temp\ the path C:\R\Temp\..\Web resolves to C:\R\Web\ and
		/// returns false. The base itself returns true.
		/// </summary>
		private static bool IsInsideDirectory(string path, string baseDirectory)
		{
			string fullBase = Path.GetFullPath(baseDirectory);
			if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
				fullBase += Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(path);
			if (!fullPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
				fullPath += Path.DirectorySeparatorChar;
			return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
		}

		private static string JsEscape(string s)
		{
			StringBuilder sb = new StringBuilder();
			foreach (char c in s)
				if (c == '\'' || c == '"' || c == '\\' || c == '<' || c == '>' || c == '&' || c < ' ' || c == '\u2028' || c == '\u2029')
					sb.Append("\\u").Append(((int)c).ToString("x4"));
				else
					sb.Append(c);
			return sb.ToString();
		}

		private static bool IsLocalUrl(string url)
		{
			foreach (char c in url)
				if (c <= ' ')
					return false;
			if (url.StartsWith("//") || url.StartsWith("/\\") || url.StartsWith("\\"))
				return false;
			int colon = url.IndexOf(':');
			if (colon == -1)
				return true;
			int end = url.IndexOfAny(new char[] { '/', '?', '#' });
			return end != -1 && end < colon;
		}

		private void NewMessage_PreRender(object sender, EventArgs e)
		{
			Page.RegisterClientScriptBlock("Page Processing Time", "<!-- Page Processing Time = " + user.FormatTimeSpan(DateTime.Now - t0) + " -->");
		}

		/// <summary>
		/// Also called directly from Button_Click. The null resets and the IsDisposed check make
		/// the later, regular Unload call a no-op.
		/// </summary>
		private void NewMessage_Unload(object sender, EventArgs e)
		{
			if (mail != null)
			{
				mail.Dispose();
				mail = null;
			}
			if (eci != null)
			{
				eci.Dispose();
				eci = null;
			}
			if (!conn.IsDisposed)
			{
				conn.Log("OK\r\n\r\n\r\n", DateTime.Now - t0, -1);
				conn.Close();
				conn.Dispose();
			}
		}

		/// <summary>
		/// A failed validation returns early, leaving the page to show its summary. Values are
		/// collected into a one-row DataTable so that conn.Register and the send call read them by
		/// column name.
		/// </summary>
		private void Button_Click(object sender, System.EventArgs e)
		{
			if (!Validation.Validate(this.Page, vs, vsjs)) return;

			DataTable dt = new DataTable();
			dt.Columns.Add("from");
			dt.Columns.Add("replyto");
			dt.Columns.Add("to");
			dt.Columns.Add("cc");
			dt.Columns.Add("bcc");
			dt.Columns.Add("subject");
			dt.Columns.Add("body");
			dt.Columns.Add("priority", typeof(Int32));
			dt.Columns.Add("save");

			DataRowCollection rows = dt.Rows;
			// The row starts empty, with priority 3 as the default when no radio value matches.
			rows.Add("", "", "", "", "", "", "", 3, "");

			ArrayList dAttachments = null;

			// Uses account 0 as the sender when there is one; the form's combo overrides it below.
			for (int i = 0; i < mail.Count; i++)
			{
				dt.Rows[0]["from"] = new DravaTor.Email.Mailbox(mail.Email(i), mail.Name(i)).ToString();
				break;
			}

			for (int i = 0; i < eci.Count; i++)
				if (eci.Name(i) == user.Dictionary[373])
					dt.Rows[0]["from"] = eci.GetValue(this.Page, i, true).ToString();
				else if (eci.Name(i) == user.Dictionary[787])
					dt.Rows[0]["replyto"] = eci.GetValue(this.Page, i, true).ToString();
				else if (eci.Name(i) == user.Dictionary[986])
					dt.Rows[0]["to"] = eci.GetValue(this.Page, i, true).ToString();
				else if (eci.Name(i) == user.Dictionary[133])
					dt.Rows[0]["cc"] = eci.GetValue(this.Page, i, true).ToString();
				else if (eci.Name(i) == user.Dictionary[104])
					dt.Rows[0]["bcc"] = eci.GetValue(this.Page, i, true).ToString();
				else if (eci.Name(i) == user.Dictionary[936])
					dt.Rows[0]["subject"] = eci.GetValue(this.Page, i, true).ToString();
				else if (eci.Name(i) == user.Dictionary[82])
					dAttachments = (ArrayList)eci.GetValue(this.Page, i, true);
				else if (eci.Type(i) == "RichTextBox")
					dt.Rows[0]["body"] = eci.GetValue(this.Page, i, true).ToString();
				else if (eci.Name(i) == user.Dictionary[757])
				{
					// Maps the three radio options to priorities 1, 3 and 5, in the order they
					// were listed in OnInit.
					string value = eci.GetValue(this.Page, i, true).ToString();
					if (value == user.Dictionary[418])
						dt.Rows[0]["priority"] = 1;
					else if (value == user.Dictionary[671])
						dt.Rows[0]["priority"] = 3;
					else if (value == user.Dictionary[551])
						dt.Rows[0]["priority"] = 5;
				}
				else if (eci.Type(i) == "CheckBox")
					dt.Rows[0]["save"] = eci.GetValue(this.Page, i, true);

			ArrayList ht = DravaTor.C.Moduls.Mail.Fields();

			DataTable dtDef = null;
			// The defaults table is rebuilt from the stored hash. Its "from" fills an empty
			// sender, and columns listed by Mail.Fields() are removed so that only the extra
			// columns reach SaveToOutbox. The index is decremented after RemoveAt so that the
			// shifted column is not skipped.
			if (lDefaultValues.Text.Length != 0)
			{
				dtDef = new SerializableDataTable(lDefaultValues.Text).DataTable;
				if (dt.Rows[0]["from"].ToString().Length == 0 && dtDef.Columns.Contains("from"))
					dt.Rows[0]["from"] = dtDef.Rows[0]["from"];
				for (int i = 0; i < dtDef.Columns.Count; i++)
					if (ht.Contains(dtDef.Columns[i].ColumnName))
					{
						dtDef.Columns.RemoveAt(i);
						i--;
					}
			}

			conn.Register(dt.Rows[0]);

			try
			{
				string from = dt.Rows[0]["from"].ToString(), replyto = dt.Rows[0]["replyto"].ToString(), to = dt.Rows[0]["to"].ToString(), body = dt.Rows[0]["body"].ToString();
				// The checkbox yields "x" when checked, matching the value set in OnInit.
				bool saveInSent = dt.Rows[0]["save"].ToString() == "x";
				Independentsoft.Email.Mime.Message message = DravaTor.C.Moduls.Mail.Send(
					from,
					replyto,
					to,
					dt.Rows[0]["cc"].ToString(),
					dt.Rows[0]["bcc"].ToString(),
					dt.Rows[0]["subject"].ToString(),
					body,
					(Int32)dt.Rows[0]["priority"],
					dAttachments,
					false,
					null,
					user,
					conn);

				// The sent message and the save flag are placed in conn.Container before the
				// external "DravaTor.SendMessage" hook runs. A return value of "skipsave"
				// suppresses the outbox copy.
				conn.Container.Add(message);
				conn.Container.Add(saveInSent);
				string IsDLLProcessing = ExternalFunctions.ngef("DravaTor.SendMessage", Parser.ToArray(dAttachments), false, null, conn);

				if (IsDLLProcessing != "skipsave")
				{
					if (saveInSent)
						DravaTor.C.Moduls.Mail.SaveToOutbox(message, from, replyto, to, body, dtDef, user, conn);
				}

				dt.Dispose();
				dt = null;
				if (dtDef != null)
				{
					dtDef.Dispose();
					dtDef = null;
				}

				// Resources are released before redirecting. Without a local url, app group or
				// view page, the page is redisplayed.
				NewMessage_Unload(sender, e);

				if (Request.QueryString["url"] != null && IsLocalUrl(Request.QueryString["url"]))
					Response.Redirect(Request.QueryString["url"]);

				if (QS.AppGroup != 0)
					Response.Redirect("../Portlets.aspx?appgroup=" + QS.AppGroup);
				else if (QS.ViewPage != 0)
					Response.Redirect("../ViewPage.aspx?viewpage=" + QS.ViewPage);
			}
			catch (Exception ex)
			{
				// Any failure, including one from sending, is shown to the user as a script alert
				// with the exception message.
				l.Text = Client.JavaScript(DravaTor.C.Client.Alert(ex.Message));
			}
			// Reached when no redirect happened; dt and dtDef are nulled inside the try on
			// success, so each is disposed once.
			if (dt != null)
			{
				dt.Dispose();
				dt = null;
			}
			if (dtDef != null)
			{
				dtDef.Dispose();
				dtDef = null;
			}
		}
	}

	/// <summary>
	/// Returns one raw message as a downloadable .txt file. The mailbox id comes from "a" and the
	/// message number from "m"; both must be integers, or int.Parse throws.
	/// </summary>
	public class Source : System.Web.UI.Page
	{
		private User user;

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
			user = DravaTor.C.User.Current;
		}

		#region Web Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void Page_Load(object sender, System.EventArgs e)
		{
			Response.Clear();
			Response.AppendHeader("Content-Disposition", "attachment; filename=" + DravaTor.C.Attachment.DownloadFileName(DbName.RemoveDiacritics(user.Dictionary[566]) + ".txt"));

			DravaTor.C.Moduls.Mail mail = new DravaTor.C.Moduls.Mail(int.Parse(Request.QueryString["a"]), null);
			if (mail.Count != 0)
				try
				{
					// Only the mailbox's own login may read it. Otherwise the dictionary message
					// is written into the response body instead of the message.
					if (mail.LoginName(0) != user.LoginName)
						throw new Exception(user.Dictionary[568]);

					DravaTor.Email.Pop3 pop = new DravaTor.Email.Pop3(mail.ID(0), mail.MailServer(0), mail.Account(0), mail.Password(0));
					pop.Open();
					// The message is read only when the POP3 mailbox is non-empty, and ReadMessage
					// writes it directly into Response.
					if (pop.Count != 0)
						pop.ReadMessage(int.Parse(Request.QueryString["m"]), Response);
					pop.Close();
				}
				catch (Exception ex)
				{
					Response.Write(ex.Message);
				}
			mail.Dispose();
			mail = null;

			// Response.End ends the request, so no page markup follows the file content.
			Response.End();
		}
	}
}
