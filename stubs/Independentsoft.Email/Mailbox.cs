// Stand-in for the Independentsoft.Email library, which is not available here: the mailbox and
// mailbox list the web app uses, parsed with MimeKit.
using System;
using System.Collections;
using System.Text;
using MimeKit;

namespace Independentsoft.Email
{
	/// <summary>One address with an optional display name.</summary>
	public class Mailbox
	{
		string name = "";
		string emailAddress = "";

		public Mailbox() { }

		/// <summary>Parses "Name &lt;address&gt;" or a bare address.</summary>
		public Mailbox(string address)
		{
			MailboxAddress parsed;
			if (address != null && MailboxAddress.TryParse(address.Trim(), out parsed))
			{
				name = parsed.Name ?? "";
				emailAddress = parsed.Address ?? "";
			}
			else emailAddress = address == null ? "" : address.Trim();
		}

		public Mailbox(string emailAddress, string name)
		{
			this.emailAddress = emailAddress ?? "";
			this.name = name ?? "";
		}

		public string Name { get { return name; } set { name = value ?? ""; } }
		public string EmailAddress { get { return emailAddress; } set { emailAddress = value ?? ""; } }

		internal MailboxAddress ToMime() { return new MailboxAddress(name, emailAddress); }

		public override string ToString()
		{
			return name.Length == 0 ? emailAddress : ToMime().ToString();
		}
	}

	/// <summary>A list of mailboxes; the string form is comma-separated.</summary>
	public class MailboxCollection : IEnumerable
	{
		readonly ArrayList list = new ArrayList();

		public MailboxCollection() { }

		/// <summary>Splits on commas outside quotes and angle brackets, one mailbox for each part.</summary>
		public MailboxCollection(string addresses)
		{
			if (addresses == null) return;
			StringBuilder part = new StringBuilder();
			bool quoted = false;
			int angle = 0;
			foreach (char c in addresses)
			{
				if (c == '"') quoted = !quoted;
				else if (c == '<' && !quoted) angle++;
				else if (c == '>' && !quoted && angle > 0) angle--;
				if (c == ',' && !quoted && angle == 0)
				{
					Add(part.ToString());
					part.Length = 0;
				}
				else part.Append(c);
			}
			if (part.ToString().Trim().Length != 0) Add(part.ToString());
		}

		public int Count { get { return list.Count; } }
		public Mailbox this[int index] { get { return (Mailbox)list[index]; } }
		public void Add(Mailbox mailbox) { list.Add(mailbox); }
		public void Add(string address) { list.Add(new Mailbox(address)); }
		public void RemoveAt(int index) { list.RemoveAt(index); }
		public IEnumerator GetEnumerator() { return list.GetEnumerator(); }

		internal void CopyTo(InternetAddressList to)
		{
			foreach (Mailbox m in list)
				if (m.EmailAddress.Length != 0) to.Add(m.ToMime());
		}

		public override string ToString()
		{
			string[] s = new string[list.Count];
			for (int i = 0; i < s.Length; i++) s[i] = list[i].ToString();
			return string.Join(", ", s);
		}
	}
}
