/*
 * Accepts uploaded ZIP archives and runs an import for each one. For every file it saves a
 * temporary copy, unzips it, and reads the first extracted file as a DataSet with schema. It
 * decrypts the DataSet name into a session id and finds the online user with that session. For a
 * found user whose ID is not 2, it registers the connection and runs the external ImportXml
 * function, then starts a SynchroThread. Temporary files are deleted, and the function's message
 * or the exception text is flushed.
 */
using System;
using System.Web;
using System.Collections;
using System.Threading;
using System.Data;
using System.Xml;
using DravaTor.C;

namespace DravaTor
{
	public class ImportXml : System.Web.UI.Page
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!C.Sys.Demo)
			{
				HttpPostedFile postedFile;
				string ft;
				ArrayList files;
				C.User user;
				DbConnection conn;
				string message;
				DataSet set;
				string sessionId;
                DbRow row;
				C.SynchroThread thread;

				foreach (string fileName in Request.Files.AllKeys)
				{
					postedFile = Request.Files[fileName];
					ft = System.IO.Path.GetTempFileName();
					postedFile.SaveAs(ft);
					files = null;
					user = null;
					conn = new DbConnection(C.Conn.ConnectionString);
					conn.Open();
					message = "";
					try
					{
						files = Zip.UnzipFile(ft);
						if (files.Count == 0)
						{
							throw new Exception("No files were found in ZIP archive.");
						}
						set = new DataSet();
						XmlReaderSettings settings = new XmlReaderSettings();
						// DTD processing is prohibited and no resolver is set, so the XML cannot
						// pull in external entities or documents.
						settings.ProhibitDtd = true;
						settings.XmlResolver = null;
						using (XmlReader reader = XmlReader.Create(files[0].ToString(), settings))
						{
							set.ReadXml(reader, XmlReadMode.ReadSchema);
						}
						sessionId = Security.Decrypt(set.DataSetName, C.Security.key_Licence, C.Security.IV);
						// The parsed DataSet is placed on the connection's container before the
						// external function runs and is disposed afterwards.
						conn.Container.Add(set);
						row = new DbRow("SELECT id2 FROM sonlineusers WHERE session = " + ParserSql.ToString(sessionId), conn);
						if (row.Read())
						{
							user = new C.User((int)row["id2"], C.Settings.Get(), true, conn);
							if (user.ID != 2)
							{
								conn.Register(null, null, Page, null, user);
								// The thread culture is switched to Parser.DateCulture before the
								// external function runs.
								Thread.CurrentThread.CurrentCulture = Parser.DateCulture;
								message = ExternalFunctions.ngef("NETGenium.ImportXml", new string[0], false, null, conn);
							}
							else
							{
								user = null;
							}
						}
						set.Dispose();
						set = null;
					}
					catch (Exception exc)
					{
						message = exc.Message;
					}
					if (user != null)
					{
						thread = new C.SynchroThread("ImportXml.aspx", user, conn);
						thread.Start();
					}
					conn.Close();
					conn.Dispose();
					C.Files.Delete(ft);
					if (files != null)
					{
						foreach (string s in files)
						{
							C.Files.Delete(s);
						}
					}
					Html.FlushAjaxContent(message);
				}
			}
			Html.FlushAjaxContent("");
		}
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		private void InitializeComponent()
		{
			Page.Load += Page_Load;
		}
	}
}
