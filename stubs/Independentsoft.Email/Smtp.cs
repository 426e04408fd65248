// Stand-in for the Independentsoft.Email library, which is not available here: the SMTP client
// the web app sends with, through MailKit.
using System;
using System.Net;
using MailKit.Security;
using Independentsoft.Email.Mime;

namespace Independentsoft.Email.Smtp
{
	public enum AuthenticationType { None, Auto, Login, Plain, CramMD5 }

	public class SmtpClient
	{
		readonly string server;
		readonly MailKit.Net.Smtp.SmtpClient client = new MailKit.Net.Smtp.SmtpClient();

		/// <summary>The server's host name, port 25.</summary>
		public SmtpClient(string server)
		{
			this.server = server;
		}

		public void Connect()
		{
			client.Connect(server, 25, SecureSocketOptions.StartTlsWhenAvailable);
		}

		public void Login(AuthenticationType type, string account, string password)
		{
			NetworkCredential credential = new NetworkCredential(account, password);
			switch (type)
			{
				case AuthenticationType.Login: client.Authenticate(new SaslMechanismLogin(credential)); break;
				case AuthenticationType.Plain: client.Authenticate(new SaslMechanismPlain(credential)); break;
				case AuthenticationType.CramMD5: client.Authenticate(new SaslMechanismCramMd5(credential)); break;
				default: client.Authenticate(credential); break;
			}
		}

		public void Send(Message message)
		{
			client.Send(message.ToMime());
		}

		public void Disconnect()
		{
			if (client.IsConnected) client.Disconnect(true);
		}
	}
}
