/*
 * Loads a stored e-mail template from the cached semailbuilder table, renders a short HTML summary
 * of it, and sends e-mails queued in the semails table. The short Send overload reads a queue row,
 * loads the referenced data record and optional form links, and passes them to the long Send. The
 * long Send builds the message, picks a language from the recipients, formats each mail column of
 * the record into the body, attaches files and sends over SMTP. It then deletes the queue row on
 * success or stores the error status on it, and the user's language, switched for the send, is
 * restored before returning.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using DravaTor;
using Independentsoft.Email.Mime;

namespace DravaTor
{
namespace C
{
internal class MailBuilder {
	public static void ClearCache(bool disableCacheForAWhile, DbConnection conn) {
		Cache.Clear("semailbuilder", 0, disableCacheForAWhile, conn);
	}

	/// <summary>
	/// Each slot N (1 to 4) holds three alternatives, a script variable id, a column id and a
	/// literal value, which Title shows in that order of precedence.
	/// </summary>
	int id;
	int var1;
	int col1;
	string value1 = "";
	int var2;
	int col2;
	string value2 = "";
	int var3;
	int col3;
	string value3 = "";
	int var4;
	int col4;
	string value4 = "";
	int priority;
	string header;
	string footer;
	bool link = true;

	/// <summary>
	/// When no row with this id exists, the fields keep their defaults: ID and all numbers 0, the
	/// four values empty, header and footer null, and Link true.
	/// </summary>
	public MailBuilder(int id, DbConnection conn) {
		DataRow row = Cache.DataRow("semailbuilder", 0, "", "id", id, conn);
		if (row != null) {
			this.id = id;
			var1 = Parser.ToInt32(row["var1"].ToString());
			col1 = Parser.ToInt32(row["col1"].ToString());
			value1 = row["value1"].ToString();
			var2 = Parser.ToInt32(row["var2"].ToString());
			col2 = Parser.ToInt32(row["col2"].ToString());
			value2 = row["value2"].ToString();
			var3 = Parser.ToInt32(row["var3"].ToString());
			col3 = Parser.ToInt32(row["col3"].ToString());
			value3 = row["value3"].ToString();
			var4 = Parser.ToInt32(row["var4"].ToString());
			col4 = Parser.ToInt32(row["col4"].ToString());
			value4 = row["value4"].ToString();
			header = row["header"].ToString();
			footer = row["footer"].ToString();
			link = Parser.ToBool(row["link"]);
			priority = Parser.ToInt32(row["priority"]);
		}
	}

	public static string Title(int id, User user, DbConnection conn) {
		// Template id 0 yields only the upper-cased dictionary word for e-mail, with no template
		// lookup.
		if (id == 0) {
			return Html.InNobr(Parser.ToUpper(user.Dictionary[Dictionaries.Email], true));
		}
		MailBuilder b = new MailBuilder(id, conn);
		ColumnInfo col1 = new ColumnInfo(b.Col1, false, conn);
		ColumnInfo col2 = new ColumnInfo(b.Col2, false, conn);
		ColumnInfo col3 = new ColumnInfo(b.Col3, false, conn);
		ColumnInfo col4 = new ColumnInfo(b.Col4, false, conn);

		System.Text.StringBuilder str = new System.Text.StringBuilder();
		str.Append("<nobr>");
		// Each of the four lines shows the script variable name in parentheses when VarN is set.
		// Otherwise, when ColN resolves to a nonzero ID, it shows the translated Name2 (or Name
		// when Name2 is empty) for IDs above 1, or the raw Name in parentheses for ID 1. Failing
		// both, it shows the literal ValueN in double quotes.
		str.Append(user.Join(": ", user.Dictionary[Dictionaries.Subject], b.Var1 != 0 ? "(" + ScriptVariable.Name(b.Var1) + ")" : col1.ID != 0 ? (col1.ID > 1 ? user.Translate(col1.Name2.Length == 0 ? col1.Name : col1.Name2) : "(" + col1.Name + ")") : user.InDoubleQuotes(b.Value1, false)));
		str.Append("</nobr><br><nobr>");
		str.Append(user.Join(": ", user.Dictionary[Dictionaries.Message], b.Var2 != 0 ? "(" + ScriptVariable.Name(b.Var2) + ")" : col2.ID != 0 ? (col2.ID > 1 ? user.Translate(col2.Name2.Length == 0 ? col2.Name : col2.Name2) : "(" + col2.Name + ")") : user.InDoubleQuotes(b.Value2, false)));
		str.Append("</nobr><br><nobr>");
		str.Append(user.Join(": ", user.Dictionary[Dictionaries.Header], b.Var3 != 0 ? "(" + ScriptVariable.Name(b.Var3) + ")" : col3.ID != 0 ? (col3.ID > 1 ? user.Translate(col3.Name2.Length == 0 ? col3.Name : col3.Name2) : "(" + col3.Name + ")") : user.InDoubleQuotes(b.Value3, false)));
		str.Append("</nobr><br><nobr>");
		str.Append(user.Join(": ", user.Dictionary[Dictionaries.Footer], b.Var4 != 0 ? "(" + ScriptVariable.Name(b.Var4) + ")" : col4.ID != 0 ? (col4.ID > 1 ? user.Translate(col4.Name2.Length == 0 ? col4.Name : col4.Name2) : "(" + col4.Name + ")") : user.InDoubleQuotes(b.Value4, false)));
		str.Append("</nobr>");
		return str.ToString();
	}

	public int ID {
		get {
			return id;
		}
	}

	public int Var1 {
		get {
			return var1;
		}
	}

	public int Col1 {
		get {
			return col1;
		}
	}

	public string Value1 {
		get {
			return value1;
		}
	}

	public int Var2 {
		get {
			return var2;
		}
	}

	public int Col2 {
		get {
			return col2;
		}
	}

	public string Value2 {
		get {
			return value2;
		}
	}

	public int Var3 {
		get {
			return var3;
		}
	}

	public int Col3 {
		get {
			return col3;
		}
	}

	public string Value3 {
		get {
			return value3;
		}
	}

	public int Var4 {
		get {
			return var4;
		}
	}

	public int Col4 {
		get {
			return col4;
		}
	}

	public string Value4 {
		get {
			return value4;
		}
	}

	public string Header {
		get {
			return header;
		}
	}

	public string Footer {
		get {
			return footer;
		}
	}

	public bool Link {
		get {
			return link;
		}
	}

	public int Priority {
		get {
			return priority;
		}
	}

	static string Translate(string value, ArrayList languages) {
		// With exactly one recipient language the text is translated into it; with none or several
		// it is translated into every language, joined by " / ".
		return languages.Count == 1 ? DravaTorDictionary.Translate(value, languages[0].ToString()) : DravaTorDictionary.TranslateToAllLanguages(" / ", value);
	}

	public static string Send(int email, int emailid, System.Data.DataTable data, string from, string to, string cc, string bcc, string subject, int priority, string header, string footer, ArrayList hyperlinks, DbCommand cmd, User user, DbConnection conn) {
		// Without any recipient the message goes to the current user's own address with a prefixed
		// subject.
		if (to.Length == 0 && cc.Length == 0 && bcc.Length == 0) {
			to = user.Settings.Email;
			subject = "NG NO-RCPT: " + subject;
		}

		// E-mail message
		Message message = new Message();
		message.From.EmailAddress = from;
		message.To = Smtp.MailboxCollection(to);
		message.Cc = Smtp.MailboxCollection(cc);
		message.Bcc = Smtp.MailboxCollection(bcc);
		int i;
		// With two or more To addresses every one is moved to Bcc, so no recipient sees the
		// others. Because i is raised and lowered each pass, it stays 0, and each pass moves the
		// current first entry until To is empty. A single To address is left alone.
		if (message.To.Count > 1) {
			for (i = 0; i < message.To.Count; i++, i--) {
				message.Bcc.Add(message.To[i]);
				message.To.RemoveAt(i);
			}
		}

		string status;
		// E-mails and languages for recipients
		ArrayList emails = new ArrayList();
		ArrayList languages = new ArrayList();
		ArrayList attachments = new ArrayList();

		// Analyze recipient e-mail addresses
		string color = null;
		// The three calls share the emails list, so an address repeated across To, Cc and Bcc is
		// looked up once. After the first unknown user or empty language, languagesKnown is false,
		// the remaining lists are skipped, and languages stays empty, so texts go out in all
		// languages.
		bool languagesKnown = true;
		if (languagesKnown) AnalyzeLanguages(message.To, emails, languages, ref languagesKnown, conn);
		if (languagesKnown) AnalyzeLanguages(message.Cc, emails, languages, ref languagesKnown, conn);
		if (languagesKnown) AnalyzeLanguages(message.Bcc, emails, languages, ref languagesKnown, conn);

		// Switch user language to preffered recipient language
		string lang = user.Language;
		// The saved lang is put back before each return below, including the early return for a
		// deleted column.
		if (languages.Count == 1) {
			user.Language = languages[0].ToString();
		}

		// Email subject
		message.Subject = Translate(subject, languages);

		// Mail priority
		if (priority == (int)EmailMode.HighPriority) {
			message.Header.Add("x-priority", "high");
		}
		else if (priority == (int)EmailMode.LowPriority) {
			message.Header.Add("x-priority", "low");
		}

		// Content of the email message
		MailBody body = new MailBody(user);
		body.Header = Translate(header, languages).Trim();
		body.Footer = Translate(footer, languages).Trim();
		body.Hyperlinks = hyperlinks;

		if (data != null) {
			bool empty = true;

			// Info
			Parser2.Info info = new Parser2.Info();
			// Rows[0] must exist, and the queue-driven Send stores an error and returns before
			// calling here when the result is empty; the id column must hold an int for the cast.
			info.ID = (int)data.Rows[0]["id"];
			info.Owner = Parser.ToInt32(data.Rows[0]["userid"]);
			info.AllowModify = false;

			// For all building blocks
			DataTable mail = ColumnInfo.MailColumns(email, languages, user, conn);

			// Count single-color TextBoxes
			int singlecolors = 0;
			// Counted first because when exactly one color-picker TextBox exists, its value only
			// sets the body color and is not listed as a row (see the continue below).
			foreach (DataRow row in mail.Rows) {
				string ngtype = row["type"].ToString();
				if (ngtype == "TextBox" && Parser.ToBool(row["colorpicker"])) {
					singlecolors++;
				}
			}

			foreach (DataRow row in mail.Rows) {
				// Column type
				string ngtype = row["type"].ToString();
				string name, value;

				// A Space adds a blank row only after a listed non-Space block. empty starts true
				// and is reset after each added row to whether that row was a Space, so leading
				// and repeated Spaces get "" and are dropped by the filter at the bottom.
				if (ngtype == "Space") {
					name = "&nbsp;";
					if (empty) {
						value = "";
					}
					else {
						value = "&nbsp;";
					}
				}
				else {
					// Column DbName
					string dbname = row["dbname"].ToString();

					// Color
					bool single = ngtype == "TextBox" && Parser.ToBool(row["colorpicker"]);

					// If column was deleted return error message
					if (!data.Columns.Contains(dbname) && emailid != 0) {
						DataSaver ds = new DataSaver("semails", emailid, cmd);
						ds.Add("status", status = "Column " + dbname + " (ID " + row["columnid"] + ") deleted");
						ds.Execute();
						user.Language = lang;
						return status;
					}

					// Column name
					name = row["name"].ToString();

					// Value of the building block
					value = Parser2.FormatValue_Mail(data.Rows[0][dbname].ToString(), info, row, true, null, user, conn);

					// Collected value of color TextBoxes
					if (single) {
						// The first color-picker value fixes the color; later ones leave it
						// unchanged.
						if (color == null) {
							color = Parser.ToString(Parser.ToColor(value));
						}
						if (singlecolors == 1) {
							continue;
						}
					}

					// Change value of Attachment blocks
					if (NgType.IsAttachment(ngtype)) {
						// The column holds the attachment id; 0 means no file and clears the
						// value.
						int link = Parser.ToInt32(data.Rows[0][dbname]);
						if (link != 0) {
							// For HTML file change body
							string file = Attachment.FileName(link, conn);
							string ext = Path.GetExtension(file).ToLower();
							string path = Attachment.FilePath(link, user.Settings.RootPath, file);
							// When this block is the only mail column, header and footer are empty
							// and the file is .htm or .html, its content becomes the HTML body and
							// nothing is attached. Otherwise the file is copied to a unique temp
							// path and listed as a labelled "(file name)" row.
							if (mail.Rows.Count == 1 && body.Header.Length == 0 && body.Footer.Length == 0 && (ext == ".htm" || ext == ".html")) {
								message.HtmlBody = Files.Read(path, Files.GetEncoding(path));
								value = "";
							}
							else {
								// For one particular SMTP server name, the attachment file name
								// has its diacritics removed.
								if (user.Settings.SmtpServer == "relay.iol.cz") {
									file = DbName.RemoveDiacritics(file);
								}

								value = user.Join(" ", user.Dictionary[ngtype == "File" ? Dictionaries.FileA : Dictionaries.ImageC], "(" + file + ")");
								attachments.Add(Files.UniquePath(Path.GetTempPath() + file));
								File.Copy(path, attachments[attachments.Count - 1].ToString(), true);
							}
						}
						else {
							value = "";
						}
					}
				}

				// && binds before ||: a block is listed when its value is neither empty nor the
				// empty-span marker, and CheckBox blocks pass regardless of value.
				if (value != "" && value != "<span id=0></span>" || ngtype == "CheckBox") {
					body.Add(name, value);
					empty = ngtype == "Space";
				}
			}

			mail.Dispose();
			mail = null;
		}

		// When there is no header, text or footer and the subject starts with "http", the subject
		// is taken as an address, and the page read as UTF-8 becomes the HTML body. The title
		// match, with 7 characters cut from its front and 8 from its end and then HTML-decoded,
		// becomes the subject, and an empty page throws.
		if (body.Header.Length == 0 && body.Text().Trim().Length == 0 && body.Footer.Length == 0 && message.Subject.StartsWith("http")) {
			message.HtmlBody = new Request(message.Subject).Read(System.Text.Encoding.UTF8);
			if (message.HtmlBody.Length != 0) {
				Match m = DravaTor.C.Moduls.Mail.rTitle.Match(message.HtmlBody);
				if (m.Success) {
					message.Subject = System.Web.HttpUtility.HtmlDecode(m.Value.Substring(7, m.Value.Length - 15));
				}
			}
			else {
				throw new Exception(string.Format(user.Dictionary[Dictionaries.UnableToRead], message.Subject));
			}
		}
		// Otherwise the body is rendered as HTML with the collected color, which stays null when
		// no color-picker value was read.
		if (message.HtmlBody.Length == 0) {
			message.HtmlBody = body.Html(color);
		}

		// SMTP send
		status = Smtp.Send(message, attachments, body.Text(), user.Settings, conn);

		// Update email request in database
		if (emailid != 0) {
			if (status == null) {
				// Delete email request from database
				cmd.CommandText = "DELETE FROM semails WHERE id = " + emailid;
				cmd.ExecuteNonQuery();
			}
			else {
				// Mark error if status is not null
				DataSaver ds = new DataSaver("semails", emailid, cmd);
				ds.Add("status", status);
				ds.Execute();
			}
		}

		// Delete temporary files
		foreach (string attachment in attachments) {
			File.Delete(attachment);
		}

		// Switch back user language
		user.Language = lang;

		return status;
	}

	/// <summary>
	/// Collects distinct addresses that contain '@'. An address with no user, a user with an empty
	/// language, or a failed query clears the languages and sets languagesKnown to false.
	/// </summary>
	static void AnalyzeLanguages(Independentsoft.Email.MailboxCollection mbc, ArrayList emails, ArrayList languages, ref bool languagesKnown, DbConnection conn) {
		for (int i=0; i < mbc.Count; i++) {
			// Addresses are lower-cased before both the duplicate check and the lookup, so "A@x"
			// and "a@x" count once. Addresses without '@' are skipped without touching
			// languagesKnown.
			string s = mbc[i].EmailAddress.ToLower();
			if (s.Length != 0 && s.IndexOf('@') != -1 && !emails.Contains(s)) {
				emails.Add(s);
				try {
					DbRow row = new DbRow("SELECT lng FROM susers WHERE email = " + ParserSql.ToString(s, conn.Driver), conn);
					if (row.Read()) {
						s = row[0].ToString();
						if (s.Length == 0) {
							languages.Clear();
							languagesKnown = false;
							break;
						}
						else if (!languages.Contains(s)) {
							languages.Add(s);
						}
					}
					else {
						languages.Clear();
						languagesKnown = false;
						break;
					}
				}
				catch {
					languages.Clear();
					languagesKnown = false;
					break;
				}
			}
		}
	}

	public static ArrayList Hyperlinks(int appgroup, int viewpage, int form, int id, DataTable links, User user, DbConnection conn) {
		ArrayList hyperlinks = new ArrayList();

		// Url
		string url = user.Settings.Url;
		// An external function may replace the configured URL: an answer beginning with "OK\r\n"
		// supplies the new value after those 4 characters.
		string answer = ExternalFunctions.ngef("DravaTor.Url", new string[] {url}, false, null, conn);
		if (answer.StartsWith("OK\r\n")) {
			url = answer.Substring(4);
		}

		// Split by ;
		foreach (string u in url.Split(';')) {
			url = u;
			if (!url.EndsWith("/")) url += "/";

			// Url name
			string name = u;
			int d = name.IndexOf("//");
			if (d != -1) name = name.Substring(d + 2);
			if (name.EndsWith("/")) name = name.Substring(0, name.Length - 1);
			if (name.Length != 0) name = "(" + name + ")";
			hyperlinks.Add("<a target=_blank href=\"" + url + "Default.aspx?appgroup=" + appgroup + "&viewpage=" + viewpage + "&form=" + form + "&id=" + id + "\">" + user.Join("", user.Join(" ", user.Dictionary[Dictionaries.Form], name), "...") + "</a>");
		}

		// Internal links
		if (links != null) {
		foreach (DataRow row in links.Rows) {
			// Each linked form prefers its intranet URL over the public one, and its label comes
			// from the dictionary of the row's own language rather than the user's.
			url = row["intraneturl"].ToString();
			if (url == "") {
				url = row["url"].ToString();
			}
			if (!url.EndsWith("/")) url += "/";

			// Column name
			string name = row["name"].ToString();
			if (name.Length != 0) name = "(" + name + ")";
			hyperlinks.Add("<a target=_blank href=\"" + url + "Default.aspx?form=" + row["lform"] + "&id=" + id + "\">" + user.Join("", user.Join(" ", new DravaTorDictionary2(row["language"].ToString())[Dictionaries.Form], name), "...") + "</a>");
		}
		}

		return hyperlinks;
	}

	public static string Send(int email, User user, DbConnection conn) {
		// Returns an error text when the queue row is missing; otherwise that row supplies the
		// template, addresses, texts, priority and target record.
		DbRow row = new DbRow("SELECT * FROM semails WHERE id = " + email, conn);
		if (!row.Read()) {
			return "E-mail ID " + email + " not found";
		}

		// Row ID
		int id = (int)row["row"];

		// Form ID
		int form = Parser.ToInt32(row["form"]);

		DbCommand cmd = new DbCommand(conn);

		// Read row
		System.Data.DataTable data; 
		// A missing table, a failed query and an empty result all store the same status on the
		// queue row and return it, so the long Send never receives an empty table from here.
		try {
			data = Data.Get("SELECT * FROM " + row["dbname"] + " WHERE id = " + id, conn);
			if (data.Rows.Count == 0) {
				throw new Exception();
			}
		}
		catch {
			DataSaver ds = new DataSaver("semails", email, cmd);
			ds.Add("status", "Table " + row["dbname"] + " or record ID " + id + " deleted");
			ds.Execute();
			cmd.Dispose();
			return "Table " + row["dbname"] + " or record ID " + id + " deleted";
		}

		// Links
		System.Data.DataTable links = null;
		// Hyperlinks are built only when the row's link flag is set; otherwise null is passed and
		// the body gets no links.
		if (Parser.ToBool(row["link"])) {
			links = Links.Get(form, conn);
		}

		// Send email
		string status = Send((int)row["emailbuilder"], email, data, row["emailfrom"].ToString(), row["emailto"].ToString(), row["cc"].ToString(), row["bcc"].ToString(), row["subject"].ToString(), Parser.ToInt32(row["priority"]), row["header"].ToString(), row["footer"].ToString(), links == null ? null : Hyperlinks(Parser.ToInt32(row["appgroup"]), Parser.ToInt32(row["viewpage"]), form, id, links, user, conn), cmd, user, conn);

		cmd.Dispose();
		data.Dispose();
		data = null;
		if (links != null) {
			links.Dispose();
			links = null;
		}
		return status;
	}
}
}
}
