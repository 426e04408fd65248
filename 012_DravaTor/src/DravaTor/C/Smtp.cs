/*
 * Builds outgoing mail messages and sends them through the Independentsoft SMTP client. The public
 * Send overload that takes settings unpacks them into the longer overload. That overload stamps a
 * Date header and swaps Download.aspx links in the HTML body for embedded cid image parts. It then
 * adds file attachments, rebuilds the body as a plain-text/HTML alternative, maps the integer auth
 * setting and decrypts the password. The private Send delivers the message, or logs the failure
 * and saves the message to disk, and returns null on success or the error text. MailboxCollection
 * parses address lists on its own.
 */
using System;
using System.IO;
using System.Collections;
using Independentsoft.Email;
using Independentsoft.Email.Mime;
using Independentsoft.Email.Smtp;
namespace DravaTor.C
{
	class Smtp
	{
		public static MailboxCollection MailboxCollection(string value)
		{
			if(value==null || value=="") return new MailboxCollection();
			MailboxCollection mailboxes=new MailboxCollection(value.Replace(';',','));
			for(int i=0; i<mailboxes.Count;i++)
			{
				bool removed=false;
				if(mailboxes[i].EmailAddress.Length==0 || mailboxes[i].EmailAddress.IndexOf('@')==-1)
				{
					removed=true;
				}
				else
				{
					for(int j=0;j<i;j++)
					{
						if(mailboxes[j].EmailAddress.ToLower()==mailboxes[i].EmailAddress.ToLower())
						{
							removed=true;
							break;
						}
					}
				}
				if(removed)
				{
					mailboxes.RemoveAt(i);
					// Steps back after a removal so the element that shifted into index i is
					// checked too.
					i--;
				}
			}
			return mailboxes;
		}
		/// <summary>
		/// Any exception raised while unpacking settings or sending is returned as its message text
		/// instead of being thrown.
		/// </summary>
		public static string Send(Message message,ArrayList files, string plaintext, Settings settings, DbConnection conn)
		{
			try
			{
				return Send(message, files, plaintext, settings.RootPath, settings.SmtpServer, settings.SmtpAuthentication, settings.SmtpAuthenticationType, settings.SmtpAccount, settings.SmtpPassword, conn);
			}
			catch(Exception ex)
			{
				return ex.Message;
			}
		}
		public static string Send(Message message, ArrayList files, string plaintext, string rootpath, string server, bool authentication, int authenticationtype,string account, string password, DbConnection conn)
		{
			// The "r" pattern always ends in " GMT" but is formatted from local time, so that
			// suffix is replaced by the local UTC offset. For example, 02:00:00 becomes "020000",
			// drops its trailing "00" to "0200" and gets "+0200"; -05:00:00 gives "-0500".
			string date=DateTime.Now.ToString("r");
			if(date.EndsWith(" GMT"))
			{
				date=date.Substring(0,date.Length-4);
				string s=(System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now)).ToString().Replace(":","");
				if(s.EndsWith("00"))
				{
					s=s.Substring(0,s.Length-2);
				}
				if(!s.StartsWith("-"))
				{
					s="+"+s;
				}
				date=date+" "+s;
			}
			message.Header.Add("Date",date);

			#region HTML BODY
			// Images are only inlined when a connection is given, because attachment ids resolve
			// to file names through it.
			if(conn!=null)
			{
				string html=message.HtmlBody;
				if(html!=null && html!="")
				{
					BodyPartCollection images=new BodyPartCollection();
					int n=0;
					// Each link's token runs up to the next double quote; it is decrypted and its
					// first ';' field is taken as the attachment id. Any failure leaves that link
					// unchanged.
					while(n<html.Length && (n=html.IndexOf("Download.aspx?",n))!=-1)
					{
						int m;
						if((m=html.IndexOf('"',n+1))!=-1)
						{
							try
							{
								int id=Parser.ToInt32(DravaTor.Security.Decrypt(html.Substring(n+"Download.aspx?".Length,m-(n+"Download.aspx?".Length)),Security.key_File,Security.IV).Split(';')[0]);
								string name=Attachment.FileName(id,conn);
								string extention=Path.GetExtension(name).ToLower();
								if(Attachment.IsImage(extention))
								{
									FileStream file=new FileStream(Attachment.FilePath(id,rootpath,name),FileMode.Open);
									BodyPart image=new BodyPart(file);
									ContentType img=new ContentType("image",extention.Substring(1));
									img.Parameter.Add("name",name);
									image.ContentType=img;
									image.ContentID="<"+id+">";
									image.ContentTransferEncoding=ContentTransferEncoding.Base64;
									images.Add(image);
									// The link becomes "cid:"+id, matching the ContentID set
									// above, so the HTML points at the embedded part.
									html = html.Substring(0,n)+"cid:"+id+html.Substring(m);
								}
							}
							catch{}
						}
						n++;
					}
					// The body becomes multipart/related: a multipart/alternative part (plain text
					// if given, then HTML) followed by the image parts.
					if(images.Count>0)
					{
						message.BodyParts.Clear();
						ContentType type=new ContentType("multipart","related");
						type.Parameter.Add("type","multipart/alternative");
						message.ContentType=type;

						BodyPart body=new BodyPart();
						body.ContentType=new ContentType("multipart","alternative");

						BodyPart partialPlainBody=new BodyPart();
						if(plaintext!=null)
						{
							partialPlainBody.ContentType=new ContentType("text","plain","utf-8");
							partialPlainBody.ContentTransferEncoding=ContentTransferEncoding.QuotedPrintable;
							partialPlainBody.Body=plaintext;
						}

						BodyPart partialHTMLBody=new BodyPart();
						partialHTMLBody.ContentType=new ContentType("text","html","utf-8");
						partialHTMLBody.ContentTransferEncoding=ContentTransferEncoding.QuotedPrintable;
						partialHTMLBody.Body=html;
								
						if(plaintext!=null)
						{
							body.BodyParts.Add(partialPlainBody);
						}
						body.BodyParts.Add(partialHTMLBody);
						message.BodyParts.Add(body);
						message.BodyParts.Add(images);
					}
				}
			}
			#endregion

			#region ATTACHMENTS
			if(files!=null)
			{
				foreach(string file in files)
				{
					message.Attachments.Add(file);
				}
			}
			#endregion

			#region ADD  PLAINTEXT
			// With one body part and no attachments, the content type becomes
			// multipart/alternative. When Body is null, the parts are first rebuilt as an optional
			// plain-text part followed by the HTML part.
			if(message.BodyParts.Count==1 && message.Attachments.Count==0)
			{
				if(message.Body==null)
				{
					string html=message.HtmlBody;
					message.BodyParts.Clear();

					BodyPart partialPlainBody=new BodyPart();
					if(plaintext!=null)
					{
						partialPlainBody.ContentType=new ContentType("text","plain","utf-8");
						partialPlainBody.ContentTransferEncoding=ContentTransferEncoding.QuotedPrintable;
						partialPlainBody.Body=plaintext;
					}

					BodyPart partialHTMLBody=new BodyPart();
					partialHTMLBody.ContentType=new ContentType("text","html","utf-8");
					partialHTMLBody.ContentTransferEncoding=ContentTransferEncoding.QuotedPrintable;
					partialHTMLBody.Body=html;
								
					if(plaintext!=null)
					{
						message.BodyParts.Add(partialPlainBody);
					}
					message.BodyParts.Add(partialHTMLBody);
				}
				ContentType type=new ContentType("multipart","alternative");
				message.ContentType=type;
			}
			#endregion
				
			#region AUTHENTICATION
			// Values 0 to 3 map to library types; any other value, or authentication turned off,
			// leaves None so no login is attempted.
			AuthenticationType authenticationType=AuthenticationType.None;
			if(authentication)
			{
				switch(authenticationtype)
				{
					case 0:     // AUTO
						authenticationType=AuthenticationType.Auto;
						break;
					case 1:     // LOGIN
						authenticationType=AuthenticationType.Login;
						break;
					case 2:     // PLAIN
						authenticationType=AuthenticationType.Plain;
						break;
					case 3:     // CRAM_MD5
						authenticationType=AuthenticationType.CramMD5;
						break;
				}
			}
			#endregion

			// If decryption throws, the password is used as given.
			try
			{
				password=Security.Decrypt(password,Security.key_Password,Security.IV);
			}
			catch{}
			return Send(message,rootpath,server,authenticationType,account,password);
		}
		/// <summary>
		/// On failure it tries to disconnect, appends a timestamped line to Logs\SMTP.log and saves
		/// the message as a time-named .eml. Paths are built by concatenation, so rootpath must end
		/// with a separator.
		/// </summary>
		private static string Send(Message message, string rootpath, string server, AuthenticationType type, string account, string password)
		{
			SmtpClient client=new SmtpClient(server);
			string warning=null;
			try
			{
				client.Connect();
				if(type!=AuthenticationType.None)
				{
					client.Login(type,account,password);
				}
				client.Send(message);
				client.Disconnect();
			}
			catch(Exception ex)
			{
				try
				{
					client.Disconnect();
				}
				catch{}
				DateTime time=DateTime.Now;
				warning=ex.Message;

				try
				{
					Files.WriteLine(rootpath+@"Logs\SMTP.log",time.ToString("yyyy-MM-dd HH:mm:ss")+" "+ex.Message);
				}
				catch{}
				try
				{
					message.Save(rootpath+@"Logs\SMTP "+time.ToString("yyyy-MM-dd HH-mm-ss")+".eml");
				}
				catch{}
			}
			return warning;
		}
	}
}
