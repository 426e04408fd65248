/*
 * Sets up the built-in system module of a database, reusing one DbCommand throughout. If no susers
 * form is registered in stables, it inserts the base app groups and rights, creates the System
 * application, the users and user-group forms with their columns, queries and view pages, and
 * seeds the default users and groups. Column DDL is queued in a MultipleDataSaver and run before
 * any rows go into those tables. It then imports users from an optional DefaultUsers.xml, creates
 * the ssynchro form if missing, loads or creates company 1 into the static Sys settings, applies
 * optional text config files, and can replace company 2 with a demo import. Most steps are guarded
 * by a table lookup or a file check, and the consumed XML and text files are deleted, so a
 * repeated call skips the work already done; the last step activates the chosen portal.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Data;
using DravaTor.C.Columns;
using DravaTor.C.ViewFields;
using Title = DravaTor.C.Columns.Title;
using TextBox = DravaTor.C.Columns.TextBox;
using DataGrid = DravaTor.C.ViewFields.DataGrid;
using Button = DravaTor.C.ViewFields.Button;
using DataSet = System.Data.DataSet;
using File = System.IO.File;

namespace DravaTor.C.Moduls
{
	using ComboBox = DravaTor.C.Columns.ComboBox;

	internal class System2
	{
		public const int MaxId = 19;

		#region CreateModul
		/// <summary>
		/// Each region decides for itself whether to run. The empty-database block runs only when
		/// susers is absent, and the synchro block only when ssynchro is absent. The user import,
		/// config import and demo import run only when their files exist. The company region always
		/// runs. It either reads company 1 or creates it.
		/// </summary>
		public void CreateModul(DravaTorDictionary2 dictionary, DbCommand cmd)
		{
			#region Empty Database
            // Starts null and is created lazily by whichever block needs it first. The null check
            // at the end keeps its statements from being executed twice.
            MultipleDataSaver mdsColumnInfo = null;

			string serverPath = System.Config.RootPath;
			string configPath = serverPath + "Config" + "\\";

			cmd.CommandText = "SELECT id FROM stables WHERE dbname = 'susers'";
			int formUsers = cmd.ExecuteScalar2();

			// A result of 0 is taken to mean the susers form has never been registered, which is
			// the signal that the database is empty.
			if (formUsers == 0)
			{
				// Column DDL from every ColumnInfo.Create call is gathered here and executed
				// before the default users and groups are inserted.
				if (mdsColumnInfo == null) { mdsColumnInfo = new MultipleDataSaver(); }

				// The literal ids 1 and 2 in the rights rows below, and AppGroup = 2 further down,
				// point at these two groups by the ids they are expected to get in an empty table.
				// So these two inserts must stay first and in this order. The dictionary text is
				// quote-doubled because it is spliced into the SQL.
				cmd.CommandText = "INSERT INTO sappgroups (system, company, sortid, name) VALUES ('True', 1, 1, '" + dictionary[1110].Replace("'", "''") + "')";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "INSERT INTO sappgroups (system, company, sortid, name) VALUES ('True', 1, 2, 'System')";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "INSERT INTO sappgroups_rights (appgroupid, groupid) VALUES (1, 2)";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "INSERT INTO sappgroups_rights (appgroupid, userid) VALUES (1, 2)";
				cmd.ExecuteNonQuery();

				//Create Application
				AppInfo appInfo = new AppInfo(0, null);
				appInfo.System = true;
				appInfo.AppGroup = 2;
				appInfo.Type = 0;
				appInfo.Name = "System";
				// The id returned by Save becomes the App of both forms and both view pages
				// created below.
				int appgroupId = appInfo.Save(Rights.Default, cmd);

				//Create Form Users
				FormInfo formInfo = new FormInfo(0, (DbConnection)null);
				formInfo.System = true;
				formInfo.App = appgroupId;
				formInfo.Name = dictionary[1015];
				formInfo.DbName = "susers";
				// Save returns the new form id, and FormInfo.Create then builds the form's table
				// under the DbName "susers". Both must run before any ColumnInfo.Create for this
				// form, because the columns are added to that table.
				formUsers = formInfo.Save(Rights.Default, null, cmd);
				FormInfo.Create(formInfo.ID, formInfo.DbName, formInfo.IndexPID, 0, 0, cmd);

				//Create Form Users UserGroup
				formInfo = new FormInfo(0, (DbConnection)null);
				formInfo.System = true;
				formInfo.App = appgroupId;
				formInfo.Name = dictionary[1020];
				formInfo.DbName = "susergroups";
				int formUserGroup = formInfo.Save(Rights.Default, null, cmd);
				FormInfo.Create(formInfo.ID, formInfo.DbName, formInfo.IndexPID, 0, 0, cmd);

				// SColumns Table
				cmd.CommandText = "INSERT INTO scolumns (system, sortid, form, name, dbname, type, validation, default_type, width, maxlength, visible, requiredfield, showfilter, hidefooter) VALUES ('True', -1, -1, '(ID)', 'id', 'TextBox', 'Integer', '0', 0, 0, 'True', 'True', 'True', 'True')";
				// These two rows use form -1 and sortid -1 rather than a real form id. They are
				// not attached to either form created here.
				cmd.ExecuteNonQuery();
				cmd.CommandText = "INSERT INTO scolumns (system, sortid, form, name, type, visible) VALUES ('True', -1, -1, '-', 'Space', 'True')";
				cmd.ExecuteNonQuery();

				Title titleInfo = new Title(0, null);
				titleInfo.Form = formUsers;
				titleInfo.Text = dictionary[1015];
				titleInfo.Save(cmd);

				// Each user column follows the same two steps. Save stores the column's metadata,
				// and ColumnInfo.Create queues the DDL for the physical column in mdsColumnInfo.
				// The DbType comes from the column kind, validation, maximum length and the
				// connection's driver.
				TextBox columnInfo = new TextBox(0, dictionary, null);
				columnInfo.System = true;
				columnInfo.Form = formUsers;
				columnInfo.Name = dictionary[377];
				columnInfo.DbName = "fullname";
				columnInfo.MaxLength = 150;
				columnInfo.RequiredField = false;
				columnInfo.ReadOnly = true;
				columnInfo.Hidden = true;
				columnInfo.HelpText = " ";
				columnInfo.Save(null, cmd);
				ColumnInfo.Create(
					formUsers,
					"susers",
					columnInfo.ID,
					columnInfo.DbName,
					DbType.Get("TextBox", columnInfo.Validation, columnInfo.MaxLength, cmd.Driver),
					columnInfo.Index,
					columnInfo.IndexColumns,
					cmd,
					mdsColumnInfo);

				columnInfo = new TextBox(0, dictionary, null);
				columnInfo.System = true;
				columnInfo.Form = formUsers;
				columnInfo.Name = dictionary[943];
				columnInfo.DbName = "surname";
				columnInfo.RequiredField = false;
				// The #...# tokens refer to columns by DbName. A change to surname, name or title
				// (the same script is set on all three) recomputes the hidden, read-only fullname
				// field through jsFullName.
				columnInfo.OnChange = "#fullname#.value = jsFullName(#title#, #name#, #surname#);";
				// Kept because the users query below sorts on this column.
				int column_surname = columnInfo.Save(null, cmd);
				ColumnInfo.Create(
					formUsers,
					"susers",
					columnInfo.ID,
					columnInfo.DbName,
					DbType.Get("TextBox", columnInfo.Validation, columnInfo.MaxLength, cmd.Driver),
					columnInfo.Index,
					columnInfo.IndexColumns,
					cmd,
					mdsColumnInfo);

				columnInfo = new TextBox(0, dictionary, null);
				columnInfo.System = true;
				columnInfo.Form = formUsers;
				columnInfo.Name = dictionary[603];
				columnInfo.DbName = "name";
				columnInfo.RequiredField = false;
				columnInfo.OnChange = "#fullname#.value = jsFullName(#title#, #name#, #surname#);";
				columnInfo.Save(null, cmd);
				ColumnInfo.Create(
					formUsers,
					"susers",
					columnInfo.ID,
					columnInfo.DbName,
					DbType.Get("TextBox", columnInfo.Validation, columnInfo.MaxLength, cmd.Driver),
					columnInfo.Index,
					columnInfo.IndexColumns,
					cmd,
					mdsColumnInfo);

				columnInfo = new TextBox(0, dictionary , null);
				columnInfo.System = true;
				columnInfo.DbName = "title";
				columnInfo.Form = formUsers;
				columnInfo.Name = dictionary[984];
				columnInfo.Width = "50";
				columnInfo.RequiredField = false;
				columnInfo.OnChange = "#fullname#.value = jsFullName(#title#, #name#, #surname#);";
				columnInfo.Save(null, cmd);
				ColumnInfo.Create(
					formUsers,
					"susers",
					columnInfo.ID,
					columnInfo.DbName,
					DbType.Get("TextBox", columnInfo.Validation, columnInfo.MaxLength, cmd.Driver),
					columnInfo.Index,
					columnInfo.IndexColumns,
					cmd,
					mdsColumnInfo);

				DravaTor.C.Columns.Space space = new DravaTor.C.Columns.Space(0, null);
				space.Form = formUsers;
				space.Save(cmd);

				columnInfo = new TextBox(0, dictionary, null);
				columnInfo.System = true;
				columnInfo.Form = formUsers;
				columnInfo.Name = dictionary[544];
				columnInfo.DbName = "loginname";
				columnInfo.Width = "110";
				columnInfo.Save(null, cmd);
				ColumnInfo.Create(
					formUsers,
					"susers",
					columnInfo.ID,
					columnInfo.DbName,
					DbType.Get("TextBox", columnInfo.Validation, columnInfo.MaxLength, cmd.Driver),
					columnInfo.Index,
					columnInfo.IndexColumns,
					cmd,
					mdsColumnInfo);

 				columnInfo = new TextBox(0, dictionary, null);
				columnInfo.System = true;
				columnInfo.Form = formUsers;
				columnInfo.Name = dictionary[725];
				columnInfo.DbName = "password";
				columnInfo.Width = "110";
				columnInfo.Save(null, cmd);
				ColumnInfo.Create(
					formUsers,
					"susers",
					columnInfo.ID,
					columnInfo.DbName,
					DbType.Get("TextBox", columnInfo.Validation, columnInfo.MaxLength, cmd.Driver),
					columnInfo.Index,
					columnInfo.IndexColumns,
					cmd,
					mdsColumnInfo);

				space = new DravaTor.C.Columns.Space(0, null);
				space.Form = formUsers;
				space.Save(cmd);

				ComboBox columnInfoC = new ComboBox(0, dictionary, null);
				columnInfoC.System = true;
				columnInfoC.Form = formUsers;
				columnInfoC.Name = dictionary[501];
				columnInfoC.DbName = "lng";
				columnInfoC.DefaultType = 0;
				// The available languages are stored as one ";"-separated list. The default is the
				// installer's language, and MaxLength = 2 matches two-letter codes such as "en".
				columnInfoC.Values = string.Join(";", Language.Get(serverPath));
				columnInfoC.Default = dictionary.Language;
				columnInfoC.Width = "50";
				columnInfoC.MaxLength = 2;
				columnInfoC.Save(null, cmd);
				ColumnInfo.Create(
					formUsers,
					"susers",
					columnInfoC.ID,
					columnInfoC.DbName,
					DbType.Get("ComboBox", null, columnInfoC.MaxLength, cmd.Driver),
					columnInfoC.Index,
					columnInfoC.IndexColumns,
					cmd,
					mdsColumnInfo);

				space = new DravaTor.C.Columns.Space(0, null);
				space.Form = formUsers;
				space.Save(cmd);

				columnInfo = new TextBox(0, dictionary, null);
				columnInfo.System = true;
				columnInfo.Form = formUsers;
				columnInfo.Name = dictionary[20];
				columnInfo.DbName = "account";
				columnInfo.RequiredField = false;
				columnInfo.Save(null, cmd);
				ColumnInfo.Create(
					formUsers,
					"susers",
					columnInfo.ID,
					columnInfo.DbName,
					DbType.Get("TextBox", columnInfo.Validation, columnInfo.MaxLength, cmd.Driver),
					columnInfo.Index,
					columnInfo.IndexColumns,
					cmd,
					mdsColumnInfo);

				columnInfo = new TextBox(0, dictionary, null);
				columnInfo.System = true;
				columnInfo.Form = formUsers;
				columnInfo.Name = dictionary[309];
				columnInfo.DbName = "email";
				columnInfo.Validation = "eMail";
				columnInfo.RequiredField = false;
				columnInfo.Save(null, cmd);
				ColumnInfo.Create(
					formUsers,
					"susers",
					columnInfo.ID,
					columnInfo.DbName,
					DbType.Get("TextBox", columnInfo.Validation, columnInfo.MaxLength, cmd.Driver),
					columnInfo.Index,
					columnInfo.IndexColumns,
					cmd,
					mdsColumnInfo);

				space = new DravaTor.C.Columns.Space(0, null);
				space.Form = formUsers;
				// Only the last separator of each form sets Line, which closes the form's layout
				// with a line.
				space.Line = true;
				space.Save(cmd);

				titleInfo = new Title(0, null);
				titleInfo.Form = formUserGroup;
				titleInfo.Text = dictionary[1020];
				titleInfo.Save(cmd);

				columnInfo = new TextBox(0, dictionary, null);
				columnInfo.System = true;
				columnInfo.Form = formUserGroup;
				columnInfo.Name = dictionary[602];
				columnInfo.DbName = "name";
				columnInfo.HelpText = dictionary[606];
				// Kept as the sort column of the user-group query.
				int column_name2 = columnInfo.Save(null, cmd);
				ColumnInfo.Create(
					formUserGroup,
					"susergroups",
					columnInfo.ID,
					columnInfo.DbName,
					DbType.Get("TextBox", columnInfo.Validation, columnInfo.MaxLength, cmd.Driver),
					columnInfo.Index,
					columnInfo.IndexColumns,
					cmd,
					mdsColumnInfo);

				space = new DravaTor.C.Columns.Space(0, null);
				space.Form = formUserGroup;
				space.Line = true;
				space.Save(cmd);

				//Insert Users
				mdsColumnInfo.Execute(cmd);
				mdsColumnInfo = null;
				CreateUsers(dictionary.Language, cmd);

				CreateUserGroups(cmd);

				ViewPageInfo viewInfo = new ViewPageInfo(0, null);
				viewInfo.System = true;
				viewInfo.App = appgroupId;
				viewInfo.Name = dictionary[1023];
				int formUsers_ViewPage = viewInfo.Save(Rights.Default, cmd);

				viewInfo = new ViewPageInfo(0, null);
				viewInfo.System = true;
				viewInfo.App = appgroupId;
				viewInfo.Name = dictionary[1021];
				int formUserGroup_ViewPage = viewInfo.Save(Rights.Default, cmd);

				// Both queries list the whole form sorted ascending, the users by surname and the
				// groups by name. Each returned id is bound to the DataGrid of its view page
				// below.
				int idQueryUsers = QueryBuilder.Save(0, formUsers, 0, column_surname, "ASC", 0, 0, null, null, false, false, false, false, null, null, null, null, null);
				int idQueryUserGroup = QueryBuilder.Save(0, formUserGroup, 0, column_name2, "ASC", 0, 0, null, null, false, false, false, false, null, null, null, null, null);

				// Init Form Users
				DataGrid viewField = new DataGrid(0, null);
				viewField.ViewPage = formUsers_ViewPage;
				viewField.Name = dictionary[1023];
				viewField.Query = idQueryUsers;
				viewField.Save(cmd);

				DravaTor.C.ViewFields.Space viewFieldSpace = new DravaTor.C.ViewFields.Space(0, null);
				viewFieldSpace.ViewPage = formUsers_ViewPage;
				viewFieldSpace.Line = true;
				viewFieldSpace.Save(cmd);

				Button viewFormedit = new Button(0, null);
				viewFormedit.ViewPage = formUsers_ViewPage;
				viewFormedit.Name = dictionary[635];
				// The button is tied to a form through Form together with OnClickType = 1. The
				// same pair is set for the user-group page.
				viewFormedit.OnClickType = 1;
				viewFormedit.Form = formUsers;
				viewFormedit.Save(cmd);

				// Init Form Users UserGroup
				viewField = new DataGrid(0, null);
				viewField.ViewPage = formUserGroup_ViewPage;
				viewField.Name = dictionary[1021];
				viewField.Query = idQueryUserGroup;
				viewField.Save(cmd);

				viewFieldSpace = new DravaTor.C.ViewFields.Space(0, null);
				viewFieldSpace.ViewPage = formUserGroup_ViewPage;
				viewFieldSpace.Line = true;
				viewFieldSpace.Save(cmd);

				viewFormedit = new Button(0, null);
				viewFormedit.ViewPage = formUserGroup_ViewPage;
				viewFormedit.Name = dictionary[636];
				viewFormedit.OnClickType = 1;
				viewFormedit.Form = formUserGroup;
				viewFormedit.Save(cmd);

			}
			#endregion

			#region DefaultUsers
			// The file is read with its embedded schema, and every row becomes a new susers
			// record.
			string defaultUsers = configPath + "DefaultUsers.xml";
			if (File.Exists(defaultUsers))
			{
				try
				{
					DataSet dsUsers = new DataSet();
					dsUsers.ReadXml(defaultUsers, XmlReadMode.ReadSchema);
					foreach (DataRow ri in dsUsers.Tables[0].Rows)
					{
						try
						{
							// A failure on one row is caught here and logged with all of that
							// row's column values, and the loop moves on to the next row. One bad
							// user does not stop the others.
							DataSaver ds = new DataSaver("susers", 0, cmd);
							ds.Add("pform", 0);
							ds.Add("pid", 0);
							ds.Add("id2", 0);
							ds.Add("pid2", 0);
							ds.Add("account", ri["account"]);
							ds.Add("surname", ri["surname"]);
							ds.Add("name", ri["name"]);
							ds.Add("loginname", ri["loginname"]);
							ds.Add("fullname", ri["fullname"]);
							ds.Add("email", ri["email"]);
							// The stored password is the login name encrypted with the shared key
							// and IV. It is not taken from the file, and every imported user gets
							// the installer's language.
							ds.Add("password", DravaTor.Security.Encrypt(ri["loginname"].ToString(), DravaTor.C.Security.key_Password, DravaTor.C.Security.IV));
							ds.Add("lng", dictionary.Language);
							ds.Execute();
						}
						catch (Exception e)
						{
							StringBuilder sb = new StringBuilder();
							sb.Append("Import user from Active Directory ERROR " + e.Message.Trim().Replace("\r\n", " ") + "\r\n");
							foreach (DataColumn column in dsUsers.Tables[0].Columns)
							{
								sb.Append("  " + column.ColumnName + ": " + ri[column] + "\r\n");
							}
							Log.WriteToLogsDirectory("Install", sb.ToString());
						}
					}

					// Reached only when reading and the row loop finish without an outer
					// exception. If ReadXml fails, the file stays in place and the error is only
					// logged.
					File.Delete(defaultUsers);
					foreach (DataTable table in dsUsers.Tables)
					{
						table.Dispose();
					}
					dsUsers.Dispose();
					dsUsers = null;
				}
				catch (Exception e)
				{
					Log.WriteToLogsDirectory("Install", "Import users from Active Directory ERROR " + e.Message);
				}
			}
			#endregion



			#region Synchro Table
			cmd.CommandText = "SELECT id FROM stables WHERE dbname = 'ssynchro'";
			if (cmd.ExecuteScalar2() == 0)
			{
				// The empty-database block sets this back to null after executing it, so this
				// lazily creates a fresh saver for the synchro columns.
				if (mdsColumnInfo == null) { mdsColumnInfo = new MultipleDataSaver(); }

				// The synchro form and its view page go into the same application as the users
				// form.
				FormInfo appgroupInfo_users = new FormInfo(FormInfo.User(cmd), true, cmd.Connection);

				FormInfo formInfo = new FormInfo(0, (DbConnection)null);
				formInfo.System = true;
				formInfo.App = appgroupInfo_users.App;
				formInfo.Name = dictionary[946];
				formInfo.DbName = "ssynchro";
				// DenyHistory is set only on this form among those created here.
				formInfo.DenyHistory = true;
				int synchro_frm = formInfo.Save(Rights.Default, null, cmd);
				FormInfo.Create(formInfo.ID, formInfo.DbName, formInfo.IndexPID, 0, 0, cmd);

				Title title = new Title(0, null);
				title.Form = synchro_frm;
				title.Text = dictionary[946];
				title.Save(cmd);

				TextBox column = new TextBox(0, dictionary, null);
				column.System = true;
				column.Form = synchro_frm;
				column.Name = dictionary[235];
				column.DbName = "date_";
				column.Validation = "Date";
				column.Width = "110";
				column.Time = true;
				column.HelpText = dictionary[236];
				// The date column id is kept because the synchro grid's query sorts on it in
				// descending order.
				int column_Date = column.Save(null, cmd);
				ColumnInfo.Create(
					synchro_frm,
					"ssynchro",
					column.ID,
					column.DbName,
					DbType.Get("TextBox", column.Validation, column.MaxLength, cmd.Driver),
					column.Index,
					column.IndexColumns,
					cmd,
					mdsColumnInfo);

				DravaTor.C.Columns.Space space = new DravaTor.C.Columns.Space(0, null);
				space.Form = synchro_frm;
				space.Save(cmd);

				column = new TextBox(0, dictionary, null);
				column.System = true;
				column.Form = synchro_frm;
				column.Name = dictionary[303];
				column.DbName = "form";
				column.Width = "300";
				column.MaxLength = 100;
				column.Save(null, cmd);
				ColumnInfo.Create(
					synchro_frm,
					"ssynchro",
					column.ID,
					column.DbName,
					DbType.Get("TextBox", column.Validation, column.MaxLength, cmd.Driver),
					column.Index,
					column.IndexColumns,
					cmd,
					mdsColumnInfo);

				column = new TextBox(0, dictionary, null);
				column.System = true;
				column.Form = synchro_frm;
				column.Name = dictionary[437];
				column.DbName = "recordid";
				column.Validation = "Integer";
				column.Width = "50";
				column.Save(null, cmd);
				ColumnInfo.Create(
					synchro_frm,
					"ssynchro",
					column.ID,
					column.DbName,
					DbType.Get("TextBox", column.Validation, column.MaxLength, cmd.Driver),
					column.Index,
					column.IndexColumns,
					cmd,
					mdsColumnInfo);

				space = new DravaTor.C.Columns.Space(0, null);
				space.Form = synchro_frm;
				space.Save(cmd);

				TextArea ta = new TextArea(0, null);
				ta.System = true;
				ta.Form = synchro_frm;
				ta.Name = dictionary[318];
				ta.DbName = "error";
				ta.Width = "300";
				ta.Save(null, cmd);
				// The text area is created with no index and no index columns. Its DbType ignores
				// length and validation.
				ColumnInfo.Create(
					synchro_frm,
					"ssynchro",
					ta.ID,
					ta.DbName,
					DbType.Get("TextArea", null, 0, cmd.Driver),
					false,
					null,
					cmd,
					mdsColumnInfo);

				space = new DravaTor.C.Columns.Space(0, null);
				space.Form = synchro_frm;
				space.Line = true;
				space.Save(cmd);

				ViewPageInfo viewManager = new ViewPageInfo(0, null);
				viewManager.System = true;
				viewManager.App = appgroupInfo_users.App;
				viewManager.Name = dictionary[946];
				int synchro_viewpage = viewManager.Save(Rights.Default, cmd);

				DataGrid DataManager = new DataGrid(0, null);
				DataManager.ViewPage = synchro_viewpage;
				DataManager.Name = dictionary[946];
				DataManager.Query = QueryBuilder.Save(0, synchro_frm, 0, column_Date, "DESC", 0, 0, null, null, false, false, false, false, null, null, null, null, null);
				// NewRecord = false is set only on this grid among those created here.
				DataManager.NewRecord = false;
				DataManager.Save(cmd);
			}

			// Non-null only if the synchro block ran. This runs the column DDL it queued.
			if (mdsColumnInfo != null)
			{
				mdsColumnInfo.Execute(cmd);
			}
			#endregion

			#region Company Info
			// Comparing with true.ToString() matches rows whose active column holds "True". When
			// no active company is found, the portal falls back to id 1.
			string query = "SELECT id FROM scompanies WHERE active = '" + true.ToString() + "'";
			int idPortal = Data.ExecuteScalar2(query, cmd.Connection);
			if (idPortal == 0) { idPortal = 1; }						// Portal 1 if not is any active
			// Settings are always loaded from company 1, whatever idPortal was resolved to above.
			cmd.CommandText = "SELECT * FROM scompanies WHERE id = 1";
			DbDataReader drCompany = cmd.ExecuteReader();
			// When company 1 exists, its row fills the static Sys settings, with flags and numbers
			// passed through Parser. The reader is closed on both branches before the command is
			// reused.
			if (drCompany.Read())
			{
				Sys.Name = drCompany["name"].ToString();
				Sys.Url = drCompany["url"].ToString();
				Sys.Catalog = drCompany["catalog"].ToString();
				Sys.Email = drCompany["email"].ToString();
				Sys.SmtpServer = drCompany["smtp"].ToString();
				Sys.SmtpAccount = drCompany["smtpaccount"].ToString();
				Sys.SmtpPassword = drCompany["smtppassword"].ToString();
				Sys.SmtpAuthentication = Parser.ToBool(drCompany["smtpauthentication"]);
				Sys.SmtpAuthenticationType = Parser.ToInt32(drCompany["smtpauthenticationtype"]);
				Sys.SynchroPassword = drCompany["synchropassword"].ToString();
				Sys.Synchro = Parser.ToBool(drCompany["synchro"]);
				Sys.Navigator = Parser.ToInt32(drCompany["navigator"]);
				Sys.Elearning = Parser.ToInt32(drCompany["elearning"]);
				Sys.Statistics = Parser.ToBool(drCompany["enablestat"]);
				Sys.AutoReporting = Parser.ToBool(drCompany["autoreporting"]);
				drCompany.Close();
			}
			else
			{
				drCompany.Close();

				// With no company 1 row, one is written from the current Sys values. The
				// assignment inside ToString() also sets Sys.Synchro to true, so "True" is both
				// stored and kept in memory.
				DataSaver ds = new DataSaver("scompanies", 1, true, cmd);
				ds.Add("sortid", 1);
				ds.Add("name", Sys.Name);
				ds.Add("url", Sys.Url);
				ds.Add("catalog", Sys.Catalog);
				ds.Add("email", Sys.Email);
				ds.Add("smtp", Sys.SmtpServer);
				ds.Add("synchro", (Sys.Synchro = true).ToString());
				ds.Add("navigator", Sys.Navigator);
				ds.Execute();
			}
			#endregion

			#region Import file config portal
			string configName = configPath + "Name.txt";
			string configFulltext = configPath + "Fulltext.txt";
			string configURL = configPath + "URL.txt";
			string configSMTP = configPath + "SMTP.txt";
			// When at least one of the four files exists, a single update on company 1 carries
			// only the values whose files were found. Each value is also copied into Sys, and each
			// file is deleted once it has been read so it is not applied again.
			if (File.Exists(configName) || File.Exists(configFulltext) || File.Exists(configURL) || File.Exists(configSMTP))
			{
				DataSaver ds = new DataSaver("scompanies", 1, cmd);
				if(File.Exists(configName)) { ds.Add("name", Sys.Name = Files.Read(configName)); Files.Delete(configName); }
				if(File.Exists(configFulltext)) { ds.Add("catalog", Sys.Catalog = Files.Read(configFulltext)); Files.Delete(configFulltext); }
				if(File.Exists(configURL)) { ds.Add("url", Sys.Url = Files.Read(configURL)); Files.Delete(configURL); }
				if(File.Exists(configSMTP)) { ds.Add("smtp", Sys.SmtpServer = Files.Read(configSMTP)); Files.Delete(configSMTP); }
				ds.Execute();
			}
			#endregion

			#region Import demo
			// The demo archive name includes the language. For the language "en" the file is
			// Config\Demoen.zip.
			string demo = configPath + "Demo" + dictionary.Language + ".zip";
			if (File.Exists(demo))
			{
				// The loop runs only if company 2 already exists. It then queues the deletion of
				// every app group of that company before the import replaces them.
				foreach (int idCompany in Rights.Ids("SELECT id FROM scompanies WHERE id = " + 2, cmd.Connection))
				{
					MultipleDataSaver mds = new MultipleDataSaver();
					ArrayList ids = Rights.Ids("SELECT id FROM sappgroups WHERE company = " + idCompany, cmd.Connection);
					foreach (int id in ids)
					{
						// The view pages of all the groups are queued before any group itself is
						// queued for deletion.
						AppGroupInfo.DeleteViewPages(id, mds, cmd.Connection);
					}
					DravaTor.C.User user = new DravaTor.C.User();
					user.Language = "en";
					foreach (int id in ids)
					{
						AppGroupInfo.Delete(id, false, mds, user, cmd.Connection);
					}
					// Deletion errors do not stop the demo import. Whatever the saver collects in
					// ErrorLog is written to the System log.
					mds.Execute_IgnoreErrors(cmd);
					if (mds.ErrorLog != null)
					{
						Log.WriteToLogsDirectory("System", "MultipleDataSaver ERROR" + "\r\n" + mds.ErrorLog);
					}
					// The caches are cleared after the deletions so that the deleted app groups,
					// forms and views are not still served from memory when the import runs.
					AppGroupInfo.ClearCache(false, cmd.Connection);
					AppInfo.ClearCache(false, cmd.Connection);
					CategoryInfo.ClearCache(false, cmd.Connection);
					ViewPageInfo.ClearCache(false, cmd.Connection);
					ViewFieldInfo.ClearCache(false, cmd.Connection);
					FormInfo.ClearCache(false, cmd.Connection);
					Export.ClearCache(false, cmd.Connection);
					ColumnInfo.ClearCache(false, cmd.Connection);
					Assignments.ClearCache(false, cmd.Connection);
					QueryBuilder.ClearCache(false, cmd.Connection);
					Script.ClearCache(false, cmd.Connection);
				}

				DataSaver ds = new DataSaver("scompanies", 2, true, cmd);
				ds.Add("sortid", 2);
				ds.Add("name", "Demo");
				ds.Execute();

				try
				{
					DravaTor.C.User adminUser = new DravaTor.C.User();
					adminUser.Language = dictionary.Language;
					// The demo is imported into company 2 as a user with the installer's language.
					Import import = new Import(demo, false, true, adminUser, dictionary);
					import.Execute(
						2,
						0,
						null,
						false,
						false,
						false,
						true,
						serverPath,
						Sys.Developer,
						cmd.Connection);
					// Set only after a successful import, so the demo portal becomes active only
					// then. On failure, idPortal keeps the active company or 1.
					idPortal = 2;
					// The log write has its own empty catch. A failure to write the success line
					// cannot fall into the outer catch and be reported as a failed import.
					try 
					{
						Files.WriteLine(serverPath + "Logs\\Install.log", "Demo portal has been successfully installed.");
					}
					catch {}
				}
				catch (Exception e)
				{
					try 
					{
						Files.WriteLine(serverPath + "Logs\\Install.log", "Importing demo portal ERROR " + e.Message + " " + e.StackTrace);
					}
					catch {}
				}
			}
			#endregion

			// Activates whichever portal was chosen: the demo (2), the active company found
			// earlier, or 1.
			Sys.SetActivePortal(idPortal, cmd.Connection);
		}
		#endregion

		/// <summary>
		/// Inserts the two built-in users in the given language. Both get the same stored password
		/// value.
		/// </summary>
		public static void CreateUsers(string language, DbCommand cmd)
		{
			// Single quotes are doubled because the value is spliced into the SQL text. A null
			// language is concatenated as an empty string, which stores ''.
			string lng = language == null ? null : language.Replace("'", "''");
			cmd.CommandText = "INSERT INTO susers (system, pform, pid, id2, pid2, loginname, password, lng) VALUES ('True', 0, 0, 0, 0, 'Administrator', 'pn1Xly6NKqI=', '" + lng + "')";
			cmd.ExecuteNonQuery();
			cmd.CommandText = "INSERT INTO susers (system, pform, pid, id2, pid2, loginname, password, lng) VALUES ('True', 0, 0, 0, 0, 'Anonymous', 'pn1Xly6NKqI=', '" + lng + "')";
			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// The first two groups take ids from the identity column. The third gets the fixed id 999.
		/// </summary>
		public static void CreateUserGroups(DbCommand cmd)
		{
			cmd.CommandText = "INSERT INTO susergroups (system, pform, pid, id2, pid2, name) VALUES ('True', 0, 0, 0, 0, 'Administrators')";
			cmd.ExecuteNonQuery();
			cmd.CommandText = "INSERT INTO susergroups (system, pform, pid, id2, pid2, name) VALUES ('True', 0, 0, 0, 0, 'Users')";
			cmd.ExecuteNonQuery();

			// Identity insert is switched on only around the insert with the explicit id 999 and
			// switched off right after it. Later inserts into susergroups then get generated ids
			// again.
			cmd.SetIdentity("susergroups", true);
			cmd.CommandText = "INSERT INTO susergroups (id, system, pform, pid, id2, pid2, name) VALUES (999, 'True', 0, 0, 0, 0, 'External Users')";
			cmd.ExecuteNonQuery();
			cmd.SetIdentity("susergroups", false);
		}
	}
}
