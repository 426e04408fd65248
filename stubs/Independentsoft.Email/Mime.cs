// Stand-in for the Independentsoft.Email library, which is not available here: the MIME message
// and body parts the web app builds; MimeKit makes the message text.
using System;
using System.Collections;
using System.IO;
using System.Text;
using MimeKit;
using MimeKit.Text;
using Independentsoft.Email;

namespace Independentsoft.Email.Mime
{
	public enum ContentTransferEncoding { SevenBit, EightBit, Binary, QuotedPrintable, Base64 }

	public class ParameterCollection
	{
		internal readonly ArrayList Names = new ArrayList(), Values = new ArrayList();
		public void Add(string name, string value) { Names.Add(name); Values.Add(value); }
	}

	public class ContentType
	{
		readonly string type, subType;
		readonly ParameterCollection parameter = new ParameterCollection();

		public ContentType(string type, string subType)
		{
			this.type = type;
			this.subType = subType;
		}

		public ContentType(string type, string subType, string charset) : this(type, subType)
		{
			parameter.Add("charset", charset);
		}

		public string Type { get { return type; } }
		public string SubType { get { return subType; } }
		public ParameterCollection Parameter { get { return parameter; } }

		internal string Charset
		{
			get
			{
				int i = parameter.Names.IndexOf("charset");
				return i == -1 ? null : (string)parameter.Values[i];
			}
		}

		internal void CopyTo(MimeKit.ContentType to)
		{
			for (int i = 0; i < parameter.Names.Count; i++)
				if ((string)parameter.Names[i] == "name") to.Name = (string)parameter.Values[i];
				else to.Parameters[(string)parameter.Names[i]] = (string)parameter.Values[i];
		}
	}

	public class BodyPartCollection : IEnumerable
	{
		readonly ArrayList list = new ArrayList();

		public int Count { get { return list.Count; } }
		public BodyPart this[int index] { get { return (BodyPart)list[index]; } }
		public void Add(BodyPart part) { list.Add(part); }
		public void Add(BodyPartCollection parts) { list.AddRange(parts.list); }
		public void Clear() { list.Clear(); }
		public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
	}

	/// <summary>A part: text (Body), the bytes of a stream, or a multipart holding BodyParts.</summary>
	public class BodyPart
	{
		readonly BodyPartCollection bodyParts = new BodyPartCollection();
		byte[] data;

		public BodyPart() { }

		/// <summary>A part holding what the stream holds (read now; the stream is closed).</summary>
		public BodyPart(Stream stream)
		{
			using (stream)
			{
				MemoryStream ms = new MemoryStream();
				stream.CopyTo(ms);
				data = ms.ToArray();
			}
		}

		public ContentType ContentType { get; set; }
		public ContentTransferEncoding ContentTransferEncoding { get; set; }
		public string ContentID { get; set; }
		public string Body { get; set; }
		public BodyPartCollection BodyParts { get { return bodyParts; } }

		internal bool IsText(string subType)
		{
			return ContentType != null && string.Equals(ContentType.Type, "text", StringComparison.OrdinalIgnoreCase) && string.Equals(ContentType.SubType, subType, StringComparison.OrdinalIgnoreCase);
		}

		internal MimeEntity ToMime()
		{
			string type = ContentType == null ? "text" : ContentType.Type;
			string subType = ContentType == null ? "plain" : ContentType.SubType;
			if (string.Equals(type, "multipart", StringComparison.OrdinalIgnoreCase))
			{
				Multipart multipart = new Multipart(subType);
				if (ContentType != null) ContentType.CopyTo(multipart.ContentType);
				foreach (BodyPart p in bodyParts) multipart.Add(p.ToMime());
				return multipart;
			}
			MimePart part = string.Equals(type, "text", StringComparison.OrdinalIgnoreCase) ? new TextPart(subType) : new MimePart(type, subType);
			if (ContentType != null) ContentType.CopyTo(part.ContentType);
			if (data != null) part.Content = new MimeContent(new MemoryStream(data));
			else
			{
				string charset = (ContentType == null ? null : ContentType.Charset) ?? "utf-8";
				if (part is TextPart) ((TextPart)part).SetText(charset, Body ?? "");
				else part.Content = new MimeContent(new MemoryStream(Encoding.GetEncoding(charset).GetBytes(Body ?? "")));
			}
			part.ContentTransferEncoding = Map(ContentTransferEncoding);
			if (!string.IsNullOrEmpty(ContentID)) part.ContentId = ContentID.Trim('<', '>');
			return part;
		}

		static ContentEncoding Map(ContentTransferEncoding e)
		{
			switch (e)
			{
				case ContentTransferEncoding.Base64: return ContentEncoding.Base64;
				case ContentTransferEncoding.QuotedPrintable: return ContentEncoding.QuotedPrintable;
				case ContentTransferEncoding.EightBit: return ContentEncoding.EightBit;
				case ContentTransferEncoding.Binary: return ContentEncoding.Binary;
				default: return ContentEncoding.SevenBit;
			}
		}
	}

	/// <summary>Files attached to a message, by path; read when the message is made.</summary>
	public class AttachmentCollection
	{
		internal readonly ArrayList Files = new ArrayList();
		public int Count { get { return Files.Count; } }
		public void Add(string fileName) { Files.Add(fileName); }
	}

	public class HeaderCollection
	{
		internal readonly ArrayList Names = new ArrayList(), Values = new ArrayList();
		public void Add(string name, string value) { Names.Add(name); Values.Add(value); }
	}

	/// <summary>A message. Body and HtmlBody are the text of its text/plain and text/html parts
	/// (HtmlBody is "" without one, Body is null without one); setting either makes the part.</summary>
	public class Message
	{
		readonly BodyPartCollection bodyParts = new BodyPartCollection();
		readonly AttachmentCollection attachments = new AttachmentCollection();
		readonly HeaderCollection header = new HeaderCollection();

		public Message()
		{
			From = new Mailbox();
			To = new MailboxCollection();
			Cc = new MailboxCollection();
			Bcc = new MailboxCollection();
			ReplyTo = new MailboxCollection();
		}

		public Mailbox From { get; set; }
		public MailboxCollection To { get; set; }
		public MailboxCollection Cc { get; set; }
		public MailboxCollection Bcc { get; set; }
		public MailboxCollection ReplyTo { get; set; }
		public string Subject { get; set; }
		public ContentType ContentType { get; set; }
		public BodyPartCollection BodyParts { get { return bodyParts; } }
		public AttachmentCollection Attachments { get { return attachments; } }
		public HeaderCollection Header { get { return header; } }

		BodyPart TextPart(string subType, BodyPartCollection parts)
		{
			foreach (BodyPart p in parts)
			{
				if (p.IsText(subType)) return p;
				BodyPart inner = TextPart(subType, p.BodyParts);
				if (inner != null) return inner;
			}
			return null;
		}

		void SetText(string subType, string text)
		{
			BodyPart p = TextPart(subType, bodyParts);
			if (p == null)
			{
				p = new BodyPart();
				p.ContentType = new ContentType("text", subType, "utf-8");
				p.ContentTransferEncoding = ContentTransferEncoding.QuotedPrintable;
				bodyParts.Add(p);
			}
			p.Body = text;
		}

		public string Body
		{
			get { BodyPart p = TextPart("plain", bodyParts); return p == null ? null : p.Body; }
			set { SetText("plain", value); }
		}

		public string HtmlBody
		{
			get { BodyPart p = TextPart("html", bodyParts); return p == null ? "" : p.Body ?? ""; }
			set { SetText("html", value); }
		}

		/// <summary>The message as MimeKit makes it: the body parts (under the message's content
		/// type when one is set), then the attached files in a multipart/mixed.</summary>
		internal MimeMessage ToMime()
		{
			MimeMessage m = new MimeMessage();
			if (From != null && From.EmailAddress.Length != 0) m.From.Add(From.ToMime());
			if (ReplyTo != null) ReplyTo.CopyTo(m.ReplyTo);
			if (To != null) To.CopyTo(m.To);
			if (Cc != null) Cc.CopyTo(m.Cc);
			if (Bcc != null) Bcc.CopyTo(m.Bcc);
			m.Subject = Subject ?? "";
			for (int i = 0; i < header.Names.Count; i++)
			{
				string name = (string)header.Names[i], value = (string)header.Values[i];
				if (string.Equals(name, "Date", StringComparison.OrdinalIgnoreCase))
				{
					DateTimeOffset date;
					if (MimeKit.Utils.DateUtils.TryParse(value, out date)) m.Date = date;
				}
				else m.Headers.Add(name, value);
			}

			MimeEntity body;
			if (ContentType != null && string.Equals(ContentType.Type, "multipart", StringComparison.OrdinalIgnoreCase))
			{
				Multipart multipart = new Multipart(ContentType.SubType);
				ContentType.CopyTo(multipart.ContentType);
				foreach (BodyPart p in bodyParts) multipart.Add(p.ToMime());
				body = multipart;
			}
			else if (bodyParts.Count == 1) body = bodyParts[0].ToMime();
			else
			{
				Multipart multipart = new Multipart("mixed");
				foreach (BodyPart p in bodyParts) multipart.Add(p.ToMime());
				body = multipart;
			}

			if (attachments.Count != 0)
			{
				Multipart mixed = new Multipart("mixed");
				if (bodyParts.Count != 0) mixed.Add(body);
				foreach (string file in attachments.Files)
				{
					MimePart a = new MimePart(MimeTypes.GetMimeType(file));
					a.Content = new MimeContent(new MemoryStream(File.ReadAllBytes(file)));
					a.ContentDisposition = new ContentDisposition(ContentDisposition.Attachment);
					a.ContentTransferEncoding = ContentEncoding.Base64;
					a.FileName = Path.GetFileName(file);
					mixed.Add(a);
				}
				body = mixed;
			}
			m.Body = body;
			return m;
		}

		/// <summary>Writes the message as an .eml file.</summary>
		public void Save(string fileName)
		{
			ToMime().WriteTo(fileName);
		}
	}
}
