namespace DravaTor.Email
{
	using System;
	using System.Collections;
	using MimeKit;
	using MimeKit.Utils;

	/// <summary>
	/// One e-mail address with its display name ("Name &lt;address&gt;").
	/// </summary>
	public class Mailbox
	{
		private string name = "";
		private string emailAddress = "";

		/// <summary>
		/// Parses "Name &lt;address&gt;" or a bare address; what does not parse is taken as the address.
		/// </summary>
		public Mailbox(string value)
		{
			MailboxAddress address;
			if (value == null) value = "";
			if (MailboxAddress.TryParse(value, out address))
			{
				this.name = address.Name ?? "";
				this.emailAddress = address.Address ?? "";
			}
			else
				this.emailAddress = value.Trim();
		}

		public Mailbox(string emailAddress, string name)
		{
			this.emailAddress = emailAddress ?? "";
			this.name = name ?? "";
		}

		internal Mailbox(MailboxAddress address) : this(address.Address, address.Name) { }

		public string Name
		{
			get { return this.name; }
		}

		public string EmailAddress
		{
			get { return this.emailAddress; }
		}

		/// <summary>
		/// "Name &lt;address&gt;" (the name quoted where it holds special characters), or the address alone.
		/// </summary>
		public override string ToString()
		{
			if (this.name.Length == 0) return this.emailAddress;
			string name = this.name.IndexOfAny("()<>[]:;@\\,.\"".ToCharArray()) != -1 ? MimeUtils.Quote(this.name) : this.name;
			return name + " <" + this.emailAddress + ">";
		}
	}

	/// <summary>
	/// A list of mailboxes, from a string of addresses separated by commas or semicolons.
	/// </summary>
	public class MailboxCollection : ArrayList
	{
		public MailboxCollection(string value)
		{
			InternetAddressList list;
			if (value == null || value.Trim().Length == 0) return;
			if (InternetAddressList.TryParse(value.Replace(';', ','), out list))
			{
				foreach (MailboxAddress address in list.Mailboxes)
					this.Add(new Mailbox(address));
			}
			else
			{
				foreach (string s in value.Split(',', ';'))
					if (s.Trim().Length != 0)
						this.Add(new Mailbox(s));
			}
		}

		internal MailboxCollection(InternetAddressList list)
		{
			foreach (MailboxAddress address in list.Mailboxes)
				this.Add(new Mailbox(address));
		}

		/// <summary>
		/// The mailboxes separated by ", ".
		/// </summary>
		public override string ToString()
		{
			string s = "";
			foreach (Mailbox mailbox in this)
			{
				if (s.Length != 0) s += ", ";
				s += mailbox.ToString();
			}
			return s;
		}
	}
}
