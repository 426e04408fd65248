namespace DravaTor.Email
{
	using System;
	using System.IO;
	using System.Web;
	using ICSharpCode.SharpZipLib.Zip;
	using MailKit.Net.Pop3;
	using MailKit.Security;
	using MimeKit;

	/// <summary>
	/// POP3 connection to one mailbox account (MailKit). Messages are addressed by their index in the
	/// mailbox (0 = oldest); deletions take effect on Close.
	/// </summary>
	public class Pop3
	{
		private int id;
		private string server;
		private string account;
		private string password;
		private Pop3Client client;

		/// <param name="id">ID of the account (ng_mailaccount.id).</param>
		/// <param name="server">Mail server, "host" or "host:port" (port 110 by default; 995 is POP3 over SSL).</param>
		public Pop3(int id, string server, string account, string password)
		{
			this.id = id;
			this.server = server;
			this.account = account;
			this.password = password;
		}

		/// <summary>
		/// Connects and logs in.
		/// </summary>
		public void Open()
		{
			string host = this.server.Trim();
			int port = 110;
			int n = host.LastIndexOf(':');
			if (n != -1 && int.TryParse(host.Substring(n + 1), out port))
				host = host.Substring(0, n);
			else
				port = 110;

			this.client = new Pop3Client();
			this.client.Connect(host, port, port == 995 ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None);
			this.client.Authenticate(this.account, this.password);
		}

		/// <summary>
		/// Logs out (deleting the messages marked for deletion) and disconnects.
		/// </summary>
		public void Close()
		{
			if (this.client == null) return;
			if (this.client.IsConnected) this.client.Disconnect(true);
			this.client.Dispose();
			this.client = null;
		}

		/// <summary>
		/// ID of the account (ng_mailaccount.id).
		/// </summary>
		public int Account
		{
			get { return this.id; }
		}

		/// <summary>
		/// Number of messages in the mailbox.
		/// </summary>
		public int Count
		{
			get { return this.client.Count; }
		}

		/// <summary>
		/// The number by which the pages ask for the message at the index (the index itself).
		/// </summary>
		public int ID(int index)
		{
			return index;
		}

		/// <summary>
		/// Marks the message for deletion.
		/// </summary>
		public void DeleteMessage(int index)
		{
			this.client.DeleteMessage(index);
		}

		#region Read

		/// <summary>
		/// Reads a message: only its header for Content.HeaderOnly/Head/Header, else all of it. Null when
		/// there is no message at the index.
		/// </summary>
		public Message ReadMessage(int index, Content content)
		{
			if (index < 0 || index >= this.client.Count) return null;
			bool body = content != Content.HeaderOnly && content != Content.Head && content != Content.Header;
			using (Stream stream = this.client.GetStream(index, !body))
				return new Message(MimeMessage.Load(stream), body, this.id, index, this.client.GetMessageSize(index));
		}

		/// <summary>
		/// Writes the source of the message to the response.
		/// </summary>
		public void ReadMessage(int index, HttpResponse response)
		{
			using (Stream stream = this.client.GetStream(index))
				stream.CopyTo(response.OutputStream);
		}

		/// <summary>
		/// Writes the part with the Content-ID (an inline image) to the stream, and closes it.
		/// </summary>
		public void ReadMessage(int index, Stream output, string contentId)
		{
			this.ReadMessage(index, Content.All).WritePart(contentId, output);
			output.Close();
		}

		/// <summary>
		/// Writes attachment number part (-1: all attachments in one zip file) to the stream, closes it, and
		/// returns the message.
		/// </summary>
		public Message ReadMessage(int index, Stream output, int part)
		{
			Message message = this.ReadMessage(index, Content.All);
			if (part == -1)
			{
				ZipOutputStream zip = new ZipOutputStream(output);
				for (int i = 0; i < message.Attachments.Count; i++)
				{
					zip.PutNextEntry(new ZipEntry(ZipEntry.CleanName(message.Attachment(i).FileName)));
					message.WritePart(i, zip);
					zip.CloseEntry();
				}
				zip.Finish();
			}
			else
				message.WritePart(part, output);
			output.Close();
			return message;
		}

		/// <summary>
		/// Saves the source of the message into the file (.eml) and returns the message.
		/// </summary>
		public Message ReadMessage_SaveEml(int index, string file)
		{
			using (Stream stream = this.client.GetStream(index))
			using (FileStream eml = File.Create(file))
				stream.CopyTo(eml);
			return new Message(MimeMessage.Load(file), true, this.id, index, this.client.GetMessageSize(index));
		}

		/// <summary>
		/// Reads the message and saves its attachments into the directory (its AttachmentDirectory).
		/// </summary>
		public Message ReadMessage_SaveAttachments(int index, string directory)
		{
			Message message = this.ReadMessage(index, Content.All);
			message.SaveAttachments(directory);
			return message;
		}

		#endregion
	}
}
