namespace DravaTor.Email
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Text.RegularExpressions;
	using System.Web;
	using MimeKit;

	/// <summary>
	/// Priority of a message (X-Priority 1-2 high, 4-5 low).
	/// </summary>
	public enum Priority
	{
		High,
		Normal,
		Low
	}

	/// <summary>
	/// What Pop3.ReadMessage takes from the server: the header only (HeaderOnly, Head, Header), or the
	/// whole message (ToolTip, FullText, Attachment, StaticAttachment, All).
	/// </summary>
	public enum Content
	{
		HeaderOnly,
		Head,
		Header,
		ToolTip,
		FullText,
		Attachment,
		StaticAttachment,
		All
	}

	/// <summary>
	/// One attachment of a received message; its links open Mailbox/Attachment.aspx.
	/// </summary>
	public class Attachment
	{
		private string fileName;
		private string contentType;
		private int account;
		private int message;
		private int part;

		internal Attachment(string fileName, string contentType, int account, int message, int part)
		{
			this.fileName = fileName;
			this.contentType = contentType;
			this.account = account;
			this.message = message;
			this.part = part;
		}

		public string FileName
		{
			get { return this.fileName; }
		}

		public string ContentType
		{
			get { return this.contentType; }
		}

		/// <summary>
		/// Link for the pages in Mailbox/.
		/// </summary>
		public string Link
		{
			get { return "<a class=\"l\" target=\"_blank\" href=\"" + Message.Url("", this.account, this.message, "p=" + this.part) + "\">" + HttpUtility.HtmlEncode(this.fileName) + "</a>"; }
		}

		/// <summary>
		/// Link for the pages in Mailbox/Mobile/.
		/// </summary>
		public string LinkMobile
		{
			get { return "<a href=\"" + Message.Url("../", this.account, this.message, "p=" + this.part) + "\">" + HttpUtility.HtmlEncode(this.fileName) + "</a>"; }
		}
	}

	/// <summary>
	/// A received e-mail message (read by Pop3, parsed by MimeKit).
	/// </summary>
	public class Message
	{
		private static Regex rCid = new Regex("([\"'(])cid:([^\"')]+)", RegexOptions.IgnoreCase);
		private static Regex rBody = new Regex("<body[^>]*>(.*)</body>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
		private static Regex rTags = new Regex("<(script|style)[^>]*>.*?</\\1>|<[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

		private MimeMessage mime;
		private bool body;
		private int account;
		private int id;
		private int size;
		private ArrayList attachments = new ArrayList();
		private ArrayList parts = new ArrayList();
		private string attachmentDirectory = null;

		public Message()
		{
			this.mime = new MimeMessage();
		}

		/// <param name="body">False when only the header was read.</param>
		internal Message(MimeMessage mime, bool body, int account, int id, int size)
		{
			this.mime = mime;
			this.body = body;
			this.account = account;
			this.id = id;
			this.size = size;

			if (body)
				foreach (MimeEntity entity in mime.BodyParts)
				{
					if (!entity.IsAttachment && (entity is TextPart || entity.ContentId != null)) continue;
					string name = entity is MimePart ? ((MimePart)entity).FileName : null;
					if (name == null && entity is MessagePart && ((MessagePart)entity).Message != null)
						name = (((MessagePart)entity).Message.Subject ?? "message") + ".eml";
					if (name == null)
					{
						string ext;
						name = "attachment" + (MimeTypes.TryGetExtension(entity.ContentType.MimeType, out ext) ? ext : "");
					}
					this.parts.Add(entity);
					this.attachments.Add(new Attachment(name, entity.ContentType.MimeType, account, id, this.attachments.Count));
				}
		}

		#region Container

		/// <summary>
		/// The message pane: the text (HTML) in a block with the default font.
		/// </summary>
		public static string Container(string text)
		{
			return Container(text, "Arial", "10pt");
		}

		/// <summary>
		/// The message pane: the text (HTML) in a block with the given font family and size.
		/// </summary>
		public static string Container(string text, string fontFamily, string fontSize)
		{
			return "<div style=\"font-family: " + fontFamily + "; font-size: " + fontSize + ";\">" + text + "</div>";
		}

		/// <summary>
		/// Mailbox/Attachment.aspx with its encrypted query string (account, message, and the part or content id).
		/// </summary>
		internal static string Url(string prefix, int account, int message, string part)
		{
			return prefix + "Attachment.aspx?" + DravaTor.Security.Encrypt("a=" + account + "&m=" + message + "&" + part, C.Security.key_File, C.Security.IV);
		}

		#endregion

		#region Header

		/// <summary>
		/// ID of the mailbox account (ng_mailaccount.id).
		/// </summary>
		public int Account
		{
			get { return this.account; }
		}

		/// <summary>
		/// Index of the message in the mailbox.
		/// </summary>
		public int ID
		{
			get { return this.id; }
		}

		public string MessageID
		{
			get { return this.mime.MessageId ?? ""; }
		}

		public int Size
		{
			get { return this.size; }
		}

		public Mailbox From
		{
			get
			{
				foreach (MailboxAddress address in this.mime.From.Mailboxes)
					return new Mailbox(address);
				return new Mailbox("", "");
			}
		}

		/// <summary>
		/// The Reply-To addresses, or the sender where there are none.
		/// </summary>
		public MailboxCollection ReplyTo
		{
			get { return new MailboxCollection(this.mime.ReplyTo.Count != 0 ? this.mime.ReplyTo : this.mime.From); }
		}

		public string To
		{
			get { return new MailboxCollection(this.mime.To).ToString(); }
		}

		public string Cc
		{
			get { return new MailboxCollection(this.mime.Cc).ToString(); }
		}

		public string Subject
		{
			get { return this.mime.Subject ?? ""; }
		}

		public DateTime Date
		{
			get { return this.mime.Date == DateTimeOffset.MinValue ? DateTime.MinValue : this.mime.Date.LocalDateTime; }
		}

		/// <summary>
		/// Address that asks for a read receipt (Disposition-Notification-To), "" when none.
		/// </summary>
		public string Notification
		{
			get { return this.mime.Headers[HeaderId.DispositionNotificationTo] ?? ""; }
		}

		public Priority Priority
		{
			get
			{
				switch (this.mime.XPriority)
				{
					case XMessagePriority.Highest:
					case XMessagePriority.High:
						return Priority.High;
					case XMessagePriority.Low:
					case XMessagePriority.Lowest:
						return Priority.Low;
				}
				return Priority.Normal;
			}
		}

		public bool Signed
		{
			get { return this.mime.Body != null && this.mime.Body.ContentType.IsMimeType("multipart", "signed"); }
		}

		/// <summary>
		/// Whether the message has attachments (from the header alone: a multipart/mixed message).
		/// </summary>
		public bool ContainsAttachment
		{
			get
			{
				if (this.body) return this.attachments.Count != 0;
				return this.mime.Body != null && this.mime.Body.ContentType.IsMimeType("multipart", "mixed");
			}
		}

		#endregion

		#region Body

		/// <summary>
		/// The plain text of the message (from its HTML where it has no text part).
		/// </summary>
		public string Text
		{
			get
			{
				if (this.mime.TextBody != null) return this.mime.TextBody;
				if (this.mime.HtmlBody != null) return HttpUtility.HtmlDecode(rTags.Replace(this.mime.HtmlBody, ""));
				return "";
			}
		}

		/// <summary>
		/// The message as HTML for the body frame: its HTML part (inline images linked to Attachment.aspx),
		/// or its text in the message pane.
		/// </summary>
		public string Html
		{
			get
			{
				string html = this.mime.HtmlBody;
				if (html == null)
					return Container(TextToHtml(this.Text));
				return rCid.Replace(html, delegate(Match m)
				{
					return m.Groups[1].Value + Url("", this.account, this.id, "cid=" + m.Groups[2].Value);
				});
			}
		}

		/// <summary>
		/// Body of a reply or forward: the original's header lines and its text, quoted.
		/// </summary>
		public string Reply()
		{
			string original;
			if (this.mime.HtmlBody != null)
			{
				Match m = rBody.Match(this.mime.HtmlBody);
				original = m.Success ? m.Groups[1].Value : this.mime.HtmlBody;
			}
			else
				original = TextToHtml(this.Text);

			return "<br><br>-----Original Message-----<br>" +
				"<b>From:</b> " + HttpUtility.HtmlEncode(this.From.ToString()) + "<br>" +
				"<b>Sent:</b> " + HttpUtility.HtmlEncode(this.Date.ToString()) + "<br>" +
				"<b>To:</b> " + HttpUtility.HtmlEncode(this.To) + "<br>" +
				(this.Cc.Length != 0 ? "<b>Cc:</b> " + HttpUtility.HtmlEncode(this.Cc) + "<br>" : "") +
				"<b>Subject:</b> " + HttpUtility.HtmlEncode(this.Subject) + "<br>" +
				"<blockquote style=\"margin: 0 0 0 5px; padding-left: 5px; border-left: 2px solid #1010ff;\">" + original + "</blockquote>";
		}

		private static string TextToHtml(string text)
		{
			return HttpUtility.HtmlEncode(text).Replace("\r\n", "\n").Replace("\n", "<br>");
		}

		#endregion

		#region Attachments

		/// <summary>
		/// The attachments (Attachment objects).
		/// </summary>
		public ArrayList Attachments
		{
			get { return this.attachments; }
		}

		public Attachment Attachment(int i)
		{
			return (Attachment)this.attachments[i];
		}

		/// <summary>
		/// The attachment of a part; part -1 stands for all attachments in one zip file.
		/// </summary>
		public Attachment AttachmentByPart(int part, string zipName)
		{
			if (part == -1)
				return new Attachment(zipName, "application/zip", this.account, this.id, -1);
			return this.Attachment(part);
		}

		/// <summary>
		/// Link to all attachments in one zip file.
		/// </summary>
		public string AttachmentsLink(string zipName)
		{
			return "<a class=\"l\" target=\"_blank\" href=\"" + Url("", this.account, this.id, "p=-1") + "\">" + HttpUtility.HtmlEncode(zipName) + "</a>";
		}

		/// <summary>
		/// Directory the attachments were saved to (null when they were not saved).
		/// </summary>
		public string AttachmentDirectory
		{
			get { return this.attachmentDirectory; }
		}

		/// <summary>
		/// Takes the files in the directory as the attachments of a new message.
		/// </summary>
		public void ReadAttachments(string directory)
		{
			this.attachmentDirectory = directory;
		}

		/// <summary>
		/// Writes the content of an attachment (decoded) to the stream.
		/// </summary>
		internal void WritePart(int part, Stream output)
		{
			MimeEntity entity = (MimeEntity)this.parts[part];
			if (entity is MessagePart)
				((MessagePart)entity).Message.WriteTo(output);
			else
				((MimePart)entity).Content.DecodeTo(output);
		}

		/// <summary>
		/// Writes the content of the part with the Content-ID (an inline image) to the stream.
		/// </summary>
		internal void WritePart(string contentId, Stream output)
		{
			contentId = contentId.Trim('<', '>');
			foreach (MimeEntity entity in this.mime.BodyParts)
				if (entity.ContentId == contentId && entity is MimePart)
				{
					((MimePart)entity).Content.DecodeTo(output);
					return;
				}
		}

		/// <summary>
		/// Saves the attachments into the directory (path ending with a separator).
		/// </summary>
		internal void SaveAttachments(string directory)
		{
			for (int i = 0; i < this.parts.Count; i++)
				using (FileStream file = File.Create(directory + Path.GetFileName(this.Attachment(i).FileName)))
					this.WritePart(i, file);
			this.attachmentDirectory = directory;
		}

		#endregion
	}
}
