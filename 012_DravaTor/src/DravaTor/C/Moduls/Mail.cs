using System;
using System.IO;
using System.Data;
using System.Collections;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Web;
using DravaTor.Email;

namespace DravaTor.C.Moduls
{
	using Mailbox = DravaTor.Email.Mailbox;
	/// <summary>
	/// Object model for MAIL.LIC.
	/// </summary>
	internal class Mail
	{
		//private
		#region Private members

		private DataTable data = new DataTable();
		private DataTable contacts = new DataTable();
		private DataTable signatures = new DataTable();

		/// <summary>
		/// Null until LoadContacts runs. After it, this holds either the matching address book
		/// query or the ng_mailcontact fallback. Dispose releases it.
		/// </summary>
		private QueryBuilder qb = null;
		private ColumnInfo ci_name = null;
		private ColumnInfo ci_email = null;
		private ColumnInfo ci_mobile = null;
		/// <summary>
		/// Filled from every matching address book, and cleared only when the ng_mailcontact
		/// fallback is used.
		/// </summary>
		private ArrayList helpcolumns = new ArrayList();

		static public ArrayList Fields()
		{
			ArrayList values = new ArrayList();
			values.Add("to");
			values.Add("cc");
			values.Add("bcc");
			values.Add("subject");
			values.Add("body");
			values.Add("attachment");
			values.Add("save");
			return values;
		}

		#endregion

		//public
		#region Public members

		public static Regex rTitle = 
			new Regex(@"<title>.+?</title>",RegexOptions.Singleline);
		/// <summary>
		/// Set by LoadContacts to the condition of whichever query loaded Contacts.
		/// </summary>
		public string DbCondition = "";

		#endregion

		//properties
		#region Properties

		public static bool Licence
		{
			get { return C.Licence.Get("OfficeMail"); }
		}

		public DataTable Contacts
		{
			get { return this.contacts; }
		}

		public DataTable Signatures
		{
			get { return this.signatures; }
		}

		#endregion
		
		//constructor/destructor
		#region Constructor/Destructor

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="id">ID of POP3/SMTP connection.</param>
		public Mail(int id, DbConnection conn)
		{
			// A connection is opened here only when the caller passes null, and only that one is
			// closed below. A caller's connection is left open.
			bool localconn = (conn==null);
			if(localconn) 
			{
				conn = new DbConnection(Conn.ConnectionString); 
				conn.Open();
			}
			// If the query fails, data stays an empty table and Count returns 0.
			try
			{
				//Load POP3/SMTP connection
				data = Data.Get(
					"SELECT * FROM ng_mailaccount WHERE id = " + id,conn);
			}
			catch {}

			if(localconn) 
			{
				conn.Close();
				conn.Dispose();
			}
		}
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="user">Current DravaTor user.</param>
		public Mail(User user, DbConnection conn)
		{
			bool localconn = (conn==null);
			if(localconn) 
			{
				conn = new DbConnection(Conn.ConnectionString); 
				conn.Open();
			}
			try
			{
				//Retrieve mail accounts of current user
				data = Data.Get(
					"SELECT * FROM ng_mailaccount WHERE ng_user = "
					+ ParserSql.ToString(user.LoginName,conn.Driver)
					+ QueryBuilder.ORDERBY("name",false,"id","ASC"),conn);
			}
			catch {}

			if(localconn) 
			{
				conn.Close();
				conn.Dispose();
			}
		}
		
		/// <summary>
		/// Deallocate memory used by this object.
		/// </summary>
		public void Dispose()
		{
			// Call this once only. The tables are set to null, so a second call throws
			// NullReferenceException.
			this.data.Dispose(); 
			this.data = null;
			this.contacts.Dispose(); 
			this.contacts = null;
			this.signatures.Dispose(); 
			this.signatures = null;

			if(this.qb!=null) 
			{
				this.qb.Dispose();
				this.qb = null;
			}
		}

		#endregion

		//methods
		#region Data

		/// <summary>
		/// Load contacts for specific viewpage.
		/// </summary>
		/// <param name="viewpage">View page of the addressbook.</param>
		public void LoadContacts(int viewpage, User user, DbConnection conn)
		{
			//Retrieve all view pages that have e-mail fields
			DataTable fields = Data.Get(
				"SELECT viewpage FROM sviewfields"
				+ " WHERE type = 'eMail'",conn);

			#region Boost the priority of viewpage number user requested

			// n is 0 for the requested view page and 1 for all others, so sorting by n visits the
			// requested page first. Example: pages 5, 7, 9 with viewpage 7 give n = 1, 0, 1.
			fields.Columns.Add("n",typeof(int));
			foreach(DataRow dr in fields.Rows) 
				dr[1] = ((int)dr[0]==viewpage ? 0 : 1);
			DataView viewfields = new DataView(
				fields,"","n",DataViewRowState.CurrentRows);

			#endregion
						
			foreach(DataRowView row in viewfields) //Loop view pages
			{
				ExtendedViewFieldInfo vf = 
					new ExtendedViewFieldInfo((int)row[0],null,user,conn);
				// Stops at the first e-mail field of the address book type whose query has both a
				// name and an email column. The break leaves qb set, which also ends the outer
				// loop.
				for(int i=0;i<vf.Count;i++)
				{
					if(vf.Type(i)!="eMail") continue;
					if(vf.TextType(i)!=1) continue; //AddressBook view
					
					//Check QueryBuilder
					qb = new QueryBuilder(vf.Query2(i),user,conn);
					if(qb.ID==0)
					{
						qb.Dispose();
						qb = null;
						continue;
					}
				
					//Get columns
					DataTable columns = DefaultColumns.Get(qb,user,conn);
					foreach(DataRow drc in columns.Rows) //Loop fields
					{
						// If several rows share a ctype, the last one wins.
						switch(Parser.ToInt32(drc["ctype"]))
						{
							case 0: //Name
								this.ci_name = new ColumnInfo(
									Parser.ToInt32(drc["columnid"]),true,conn);
								break;
							case 1: //eMail address
								this.ci_email = new ColumnInfo(
									Parser.ToInt32(drc["columnid"]),true,conn);
								break;
							case 3: //Mobile number
								this.ci_mobile = new ColumnInfo(
									Parser.ToInt32(drc["columnid"]),true,conn);
								break;
							case 2: //Help columns
								ColumnInfo ci = new ColumnInfo(
									Parser.ToInt32(drc["columnid"]),true,conn);
								if(ci.ID!=0)
									this.helpcolumns.Add(ci);
								break;
						}
					}
					
					//Load if columns are found
					if(this.ci_name!=null && this.ci_name.ID!=0
						&& this.ci_email!=null && this.ci_email.ID!=0) 
					{
						try
						{
							// If this query throws, qb stays set. The fallback below is then
							// skipped, and Contacts keeps its previous table.
							this.contacts =
								Data.Get(
								QueryBuilder.GetQuery(0,
								this.ci_name.DbName2(this.qb,false) + ", "
								+ this.ci_email.DbName2(this.qb,false)
								+ (this.ci_mobile!=null 
								&& this.ci_mobile.ID!=0 ?
								", " + this.ci_mobile.DbName2(this.qb,false)
								: ""),
								this.qb.FormInfo.DbName,
								this.qb.FormInfo.View,
								this.qb.Join,
								this.qb.Joins,
								(this.DbCondition = this.qb.DbCondition.ToString()),
								this.qb.SortColumnInfo,
								this.qb.SortDirection,
								false,false,conn.Driver),conn);
						}
						catch {}
						columns.Dispose();
						break;
					}
					// This field had no usable columns. qb is cleared so the search continues and
					// the fallback can still apply.
					this.qb.Dispose();
					this.qb = null;
					columns.Dispose();
				}
				if(this.qb!=null) break;
			}
			// No address book matched, so the user's own rows in ng_mailcontact are used, with
			// columns looked up by name. Help columns from other forms no longer apply.
			if(this.qb==null)
			{
				this.qb = new QueryBuilder(0,user,conn);
				this.qb.FormInfo = new FormInfo("ng_mailcontact",conn);
				
				this.ci_name = new ColumnInfo("name",this.qb.FormInfo.ID,false,conn);
				this.ci_email = new ColumnInfo("email",this.qb.FormInfo.ID,false,conn);
				this.ci_mobile = new ColumnInfo("mobile",this.qb.FormInfo.ID,false,conn);

				this.helpcolumns.Clear();
				
				try
				{
					this.contacts = 
						Data.Get("SELECT " + this.ci_name.DbName + ", "
						+ this.ci_email.DbName + ", " + this.ci_mobile.DbName 
						+ " FROM " + this.qb.FormInfo.DbName
						+ QueryBuilder.WHERE(
						this.DbCondition = " AND ng_user = "
						+ ParserSql.ToString(user.LoginName,conn.Driver),false)
						+ QueryBuilder.ORDERBY("name",false,"id","ASC"),conn);
				}
				catch {}
			}
		}

		/// <summary>
		/// Load signatures of current user.
		/// </summary>
		/// <param name="user">Current DravaTor user.</param>
		public void LoadSignatures(User user, DbConnection conn)
		{
			try
			{
				//Retrieve signatures of current user
				this.signatures = Data.Get(
					"SELECT * FROM ng_mailsignature WHERE ng_user = "
					+ ParserSql.ToString(user.LoginName,conn.Driver)
					+ QueryBuilder.ORDERBY("ng_name",false,"id","ASC"),conn);
			}
			catch {}
		}

		/// <summary>
		/// Get count of records.
		/// </summary>
		public int Count
		{
			// Counts rows loaded by the constructor, either one account by id or all accounts of
			// the user.
			get { return this.data.Rows.Count; }
		}

		public QueryBuilder AddressBook
		{
			get { return this.qb; }
		}
		
		public ColumnInfo ColumnInfo_Name
		{
			get { return this.ci_name; }
		}
		
		public ColumnInfo ColumnInfo_Email
		{
			get { return this.ci_email; }
		}
		
		public ColumnInfo ColumnInfo_Mobile
		{
			get { return this.ci_mobile; }
		}

		public ArrayList HelpColumns_Email
		{
			get { return helpcolumns; }
		}

		#endregion

		#region Accounts

		/// <summary>
		/// Get ID of POP3/SMTP connection.
		/// </summary>
		/// <param name="i">Record index.</param>
		public int ID(int i) { return Parser.ToInt32(this.data.Rows[i]["id"]); }

		/// <summary>
		/// Get value of "login name" field.
		/// </summary>
		/// <param name="i">Record index.</param>
		public string LoginName(int i) { return data.Rows[i]["ng_user"].ToString(); }

		/// <summary>
		/// Get value of "name" field.
		/// </summary>
		/// <param name="i">Record index.</param>
		public string Name(int i) { return data.Rows[i]["name"].ToString(); }

		/// <summary>
		/// Get value of "e-mail address" field.
		/// </summary>
		/// <param name="i">Record index.</param>
		public string Email(int i) { return data.Rows[i]["email"].ToString(); }

		/// <summary>
		/// Get value of "ReplyTo" field.
		/// </summary>
		/// <param name="i">Record index.</param>
		public string ReplyTo(int i)
		{
			// Returns "" when the replyto column is missing.
			try { return data.Rows[i]["replyto"].ToString(); }
			catch { return ""; }
		}

		/// <summary>
		/// Get value of "mail server" field.
		/// </summary>
		/// <param name="i">Record index.</param>
		public string MailServer(int i) { return data.Rows[i]["mailserver"].ToString(); }

		/// <summary>
		/// Returns if the mail server is local directory.
		/// </summary>
		/// <param name="i">Record index.</param>
		public bool LocalDirectory(int i) { return Directory.Exists(this.MailServer(i)); }

		/// <summary>
		/// Get value of "account" field.
		/// </summary>
		/// <param name="i">Record index.</param>
		public string Account(int i) { return data.Rows[i]["account"].ToString(); }

		/// <summary>
		/// Get value of "mobile" field.
		/// </summary>
		/// <param name="i">Record index.</param>
		public string Mobile(int i) { return data.Rows[i]["mobile"].ToString(); }
			
		/// <summary>
		/// Get decrypted password from "password" field.
		/// </summary>
		/// <param name="i">Record index.</param>
		public string Password(int i)
		{
			// If decryption fails, the stored value is returned unchanged.
			try
			{
				return Security.Decrypt(
					data.Rows[i]["password"].ToString(),
					Security.key_Password,
					Security.IV);
			}
			catch { return data.Rows[i]["password"].ToString(); }
		}

		#endregion

		#region Address book

		/// <summary>
		/// Check if the contact exists in Address book.
		/// </summary>
		/// <param name="contact">Contact name and email address.</param>
		public bool ContainsContact(string contact)
		{
			// Matches on e-mail address only, not on name. LoadContacts must run first so that
			// ci_email is set.
			return Parser2.Contains(
				this.contacts.DefaultView,
				ci_email.DbName,
				new Mailbox(contact).EmailAddress);
		}

		/// <summary>
		/// Add contact to the address book.
		/// </summary>
		/// <param name="account">ID of POP3/SMTP account.</param>
		/// <param name="viewpage">ID of view page.</param>
		/// <param name="value">Contact name and email address.</param>
		/// <param name="user">Current NG user.</param>
		public static void AddContact(
			int account, int viewpage, string value, User user)
		{
			// An empty value returns before any connection is opened.
			if(value.Length==0) return;

			bool addcontact = false;
			DbConnection conn = new DbConnection(Conn.ConnectionString);
			conn.Open();
			Mail mail = new Mail(account,conn);
			
			mail.LoadContacts(viewpage,user,conn);
			// AddressBook is never null after LoadContacts, so only the form ID needs checking.
			if(mail.AddressBook.FormInfo.ID!=0)
			{
				Mailbox mailbox = new Mailbox(value);
				// Contacts for the built-in ng_mailcontact table are saved directly. For any other
				// form, the values go to DefaultValues.Save and the browser is sent to that form's
				// page.
				if(mail.AddressBook.FormInfo.DbName=="ng_mailcontact")
				{
					//Insert contact directly to database table
					DbCommand temp = new DbCommand(conn);
					try
					{
						DataSaverSynchro ds = new DataSaverSynchro(
							mail.AddressBook.FormInfo.ID,0,user,conn);
						ds.Set("pform",0);
						ds.Set("pid",0);
						ds.Set("userid",user.ID);
						ds.Set("id2",0);
						ds.Set("pid2",0);
						ds.Set("ng_user",user.LoginName);
						ds.Set("name",mailbox.Name);
						ds.Set("email",mailbox.EmailAddress);
						ds.Save(false,null,temp,conn);
						ds.Dispose();
						ds = null;
					}
					catch {}
					temp.Dispose();
				}
				else
				{
					//Call form's UpdateText function
					DataTable test = new DataTable();
					test.Columns.Add(mail.ColumnInfo_Name.DbName);
					test.Columns.Add(mail.ColumnInfo_Email.DbName);
					test.Rows.Add(new object[2]{mailbox.Name,mailbox.EmailAddress});
					DefaultValues.Save(test);
					addcontact = true;
				}
			}
			// value is reused for the response script. Null means nothing is written.
			value = null;

			if(addcontact) value = Client.JavaScript(
				"parent.location = '../Form.aspx?form="
				+ mail.AddressBook.FormInfo.ID + "&viewpage=" 
				+ viewpage + "';");
			// Everything is released before writing, because HttpResponse.End aborts the thread
			// and nothing after it runs.
			mail.Dispose();
			mail = null;

			conn.Close();
			conn.Dispose();

			if(value!=null)	//Write data to client
			{
				HttpResponse writer = HttpContext.Current.Response;
				writer.Clear();
				writer.Write(value);
				writer.End();
			}
		}
		
		#endregion

		#region Message

		/// <summary>
		/// Read message from POP3 account.
		/// </summary>
		/// <param name="user">Current NG user.</param>
		public static Message Message(User user)
		{
			HttpRequest request = HttpContext.Current.Request;
			// Query string keys: a is the account id, m is the message id, and fw or fw2 choose
			// how attachments are saved.
			if(request.QueryString["a"]==null) return null; //No message selected

			//Open POP3 connection
			Mail mail = new Mail(int.Parse(request.QueryString["a"]),null);
			// The account must belong to the current user. Otherwise null is returned and the
			// mailbox is never opened.
			if(mail.Count==0 || mail.LoginName(0)!=user.LoginName) 
			{
				mail.Dispose();
				mail = null;
				return null;
			}
			Pop3 pop3 = new Pop3(mail.ID(0),
				mail.MailServer(0),mail.Account(0),mail.Password(0));
			pop3.Open();

			Message message = null;
			if(pop3.Count!=0)
			{
				// m is parsed only when the mailbox has messages. int.Parse throws if it is
				// missing or not numeric.
				int id = int.Parse(request.QueryString["m"]);
				if(request.QueryString["fw"]!=null)
					message = pop3.ReadMessage_SaveAttachments(
						id,Temp.CreateTempDirectory(true));
				else if(request.QueryString["fw2"]!=null)
				{
					// The raw message goes to a temp file, then is copied as an .eml named from
					// Dictionary[566] into the directory holding its attachments. An existing copy
					// is overwritten.
					string temp = Path.GetTempFileName();
					string dir = Temp.CreateTempDirectory(true);
					message = pop3.ReadMessage_SaveEml(id,temp);
					File.Copy(temp,dir + user.Dictionary[566] + ".eml",true);
					File.Delete(temp);
					message.ReadAttachments(dir);
				}
				else 
					message = pop3.ReadMessage(id,Content.All);
			}
			pop3.Close();
			mail.Dispose();
			mail = null;
			return message;
		}

		/// <summary>
		/// Mark message as read.
		/// </summary>
		/// <param name="message">E-mail message.</param>
		/// <param name="user">Current NG user.</param>
		public static void MarkAsRead(Message message, User user)
		{
			DbConnection conn = new DbConnection(Conn.ConnectionString);
			conn.Open();

			try
			{
				string messageid = message.MessageID;
				// Truncated to 100 characters, as in ClearLog, so both look up the same stored
				// entry.
				if(messageid.Length>100) messageid = messageid.Substring(0,100);

				//Check if "ng_maillog" already contains an entry
				DbCommand temp = new DbCommand(
					"SELECT id FROM ng_maillog WHERE ng_user = "
					+ user.ID + " AND ng_messageid = "
					+ ParserSql.ToString(messageid),conn);
				DbDataReader dr = temp.ExecuteReader();
				// An entry is inserted only when none exists, so there is at most one row per user
				// ID and message ID. Here ng_user is user.ID, while in ng_mailaccount it is the
				// login name.
				bool found = dr.Read();
				dr.Close();
				
				//Save "ng_maillog" entry
				if(!found)
				{
					DataSaver ds = new DataSaver("ng_maillog",0,temp);
					ds.Add("ng_user",user.ID);
					ds.Add("ng_date",message.Date);
					ds.Add("ng_messageid",messageid);
					ds.Execute();
				}
				// DataSaver uses this command, so it is disposed only after Execute.
				temp.Dispose();
			}
			catch {}
			
			// Any failure is ignored, and the connection is still closed.
			conn.Close();
			conn.Dispose();
		}
		
		/// <summary>
		/// Clear log entry of current message.
		/// </summary>
		/// <param name="message">E-mail message to remove from unread.</param>
		/// <param name="user">Current NG user.</param>
		public static void ClearLog(Message message, User user, DbConnection conn)
		{
			bool localconn = (conn==null);
			if(localconn) 
			{
				conn = new DbConnection(Conn.ConnectionString); 
				conn.Open();
			}
			try
			{
				string messageid = message.MessageID;
				if(messageid.Length>100) messageid = messageid.Substring(0,100);

				DbCommand temp = new DbCommand(
					"DELETE FROM ng_maillog WHERE ng_user = "
					+ user.ID + " AND ng_messageid = "
					+ ParserSql.ToString(messageid),conn);
				temp.ExecuteNonQuery();
				temp.Dispose();
			}
			catch {}

			if(localconn) 
			{
				conn.Close();
				conn.Dispose();
			}
		}
		
		/// <summary>
		/// Create and send new E-mail message.
		/// </summary>
		/// <param name="user">Current NG user.</param>
		public static Independentsoft.Email.Mime.Message Send(
			string from,
			string replyto,
			string to,
			string cc,
			string bcc,
			string subject,
			string body,
			int priority,
			ArrayList files,
			bool save,
			DataTable savevalues,
			User user, DbConnection conn)
		{
			if(!Mail.Licence) 
				throw new Exception(String.Format(user.Dictionary[65],
					"Office Mail"));

			#region Init message

			// Decides whether the body is wrapped by Container or sent as given.
			bool ishtml = false; //Create message pane container for text messages
			if(body.Trim().Length==0)
			{
				// An empty body with an http subject fetches that page as UTF-8. Its title becomes
				// the subject: "<title>" is 7 characters and "</title>" is 8, so
				// "<title>Hi</title>" (17) gives Substring(7, 2) = "Hi".
				if(subject.StartsWith("http")) //Message body from remote URL
				{
					body = new Request(subject).Read(System.Text.Encoding.UTF8);
					if(body.Length!=0) 
					{
						Match m = rTitle.Match(body);
						if(m.Success)
							subject = 
								HttpUtility.HtmlDecode(m.Value.Substring(7,m.Value.Length-15));
						ishtml = true; //Do not create message pane container for html messages
					}
					else
						throw new Exception(
							String.Format(user.Dictionary[1152],subject));
				}
				else if(files!=null && files.Count==1) //Message body from file
				{
					string ext = Path.GetExtension(files[0].ToString()).ToLower();
					if(ext==".htm" || ext==".html") 
					{
						body = Files.Read(files[0].ToString(),
							Files.GetEncoding(files[0].ToString()));
						files.Clear();
						ishtml = true; //Do not create message pane container for html messages
					}
				}
			}
			else if(body.StartsWith("<!DOCTYPE") //Html message
				|| body.StartsWith("<html") || body.StartsWith("<HTML"))
			{
				ishtml = true; //Do not create message pane container for html messages
			}

			Independentsoft.Email.Mime.Message message = 
				new Independentsoft.Email.Mime.Message();

			// An empty from falls back to the user's address, and to the user's name when one is
			// set.
			if(from.Length!=0)
				message.From = new Independentsoft.Email.Mailbox(from);
			else
			{
				message.From.EmailAddress = user.Email;
				if(user.Name.Length!=0) message.From.Name = user.Name;
			}
			// With no recipients at all, the message goes to the user's own settings address,
			// marked in the subject.
			if(to.Length==0 && cc.Length==0 && bcc.Length==0)
			{
				to = user.Settings.Email;
				subject = "NG NO-RCPT: " + subject;
			}
			message.ReplyTo = Smtp.MailboxCollection(replyto);
			message.To = Smtp.MailboxCollection(to);
			message.Cc = Smtp.MailboxCollection(cc);
			message.Bcc = Smtp.MailboxCollection(bcc);
			message.Subject = subject;
			
			message.HtmlBody = ishtml ? body :
				DravaTor.Email.Message.Container(body,"Arial","10pt");
			message.Header.Add("x-priority",priority.ToString());

			#endregion

			//Send the message
			string cantsend = Smtp.Send(
				message,files,null,user.Settings,conn);
			if(cantsend!=null)
				throw new Exception(user.Join(" ",user.Dictionary[864],cantsend));

			#region Save message

			// body here is the unwrapped body, so the outbox stores it without the Container
			// markup.
			if(save) SaveToOutbox(
				message,from,replyto,to,body,savevalues,user,conn);

			#endregion
			
			return message;
		}

		/// <summary>
		/// Save a message to Outbox form view.
		/// </summary>
		/// <param name="message">EmailMessage object.</param>
		/// <param name="from">From address.</param>
		/// <param name="replyto">ReplyTo address.</param>
		/// <param name="to">To address.</param>
		/// <param name="body">Message body.</param>
		/// <param name="savevalues">DravaTor DataTable with additional columns/values to save.</param>
		/// <param name="user">Current DravaTor user.</param>
		/// <param name="conn">Database connection.</param>
		public static void SaveToOutbox(
			Independentsoft.Email.Mime.Message message,
			string from, string replyto, string to, string body,
			DataTable savevalues,
			User user, DbConnection conn)
		{
			FormInfo fi = new FormInfo("ng_mailoutbox",conn);
			// Without an ng_mailoutbox form, nothing is saved and no error is raised.
			if(fi.ID!=0) 
			{
				DbCommand temp = new DbCommand(conn);
				try 
				{
					//Treat new record as synchronisation
					DataSaverSynchro ds = new DataSaverSynchro(
						fi.ID,0,user,conn);
					ds.Set("pform",0);
					ds.Set("pid",0);
					ds.Set("userid",user.ID);
					ds.Set("id2",0);
					ds.Set("pid2",0);
					// Only the first row of savevalues is used. Columns that ds rejects are
					// skipped.
					if(savevalues!=null)
						foreach(DataColumn dc in savevalues.Columns)
							try { ds.Set(dc.ColumnName,
								savevalues.Rows[0][dc.ColumnName]); }
							catch {}
					
					//Get TO addresses
					MailboxCollection mailboxes = new MailboxCollection(to);
					to = "";
					foreach(Mailbox mailbox in mailboxes)
					{
						if(to!="") to += ", ";
						to += mailbox.EmailAddress;
					}

					try //Set From
					{
						// replyto takes precedence over from when it is not empty.
						ds.Set("ng_from",new Mailbox(
							replyto==""?from:replyto).EmailAddress);
					}
					catch {}
					
					ds.Set("ng_to",to);
					ds.Set("ng_subject",message.Subject);
					ds.Set("ng_message",body);
					// The .eml is written to a temp file, stored through Attachment.Add, and the
					// temp file is deleted.
					if(ds.newdata.Columns.Contains("ng_download")) //.eml file column
					{
						string dir = Path.GetTempFileName();
						message.Save(dir);
						ds.Set("ng_download",Attachment.Add(
							user.Dictionary[566] + ".eml",dir,
							user.Settings.RootPath,temp));
						File.Delete(dir);
					}
					ds.Set("ng_user",user.LoginName);
					ds.Set("ng_date",DateTime.Now);
					ds.Save(false,null,temp,conn);
					ds.Dispose();
					ds = null;
				}
				catch {}
				temp.Dispose();
			}
		}

		#endregion
	}
}
