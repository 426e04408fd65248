/*
 * Reads the upload entries that share one password, ordered by ng_order, and exposes their columns
 * by row index. Separately, Save places an uploaded temp file in the target directory, either
 * unzipped or copied with an optional timestamp. It may then mail a copy, rebuild a bound zip
 * archive with the file inside, and copy each placed file onward. The temp file is deleted on both
 * the success path and the exception path, and any exception is rethrown.
 */
using System;
using System.Data;
using System.IO;
using Independentsoft.Email.Mime;
using DravaTor.C.Moduls;

namespace DravaTor.C.Moduls {

	internal class FileUpload {

		private DataTable data = new DataTable();

		/// <summary>
		/// A null conn makes the constructor open its own connection and close and dispose it
		/// afterwards, while a passed-in connection is left open. A failed query is swallowed,
		/// which leaves the empty table, so Count is 0.
		/// </summary>
		public FileUpload(string password, DbConnection conn) {
			bool open = conn == null;
			if (open) {
				conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
				conn.Open();
			}

			try {
				data = Data.Get("SELECT * FROM ng_fileupload WHERE ng_password = " + ParserSql.ToString(password, conn.Driver) + " ORDER BY ng_order", conn);
			}
			catch {
			}

			if (open) {
				conn.Close();
				conn.Dispose();
			}
		}

		public void Dispose() {
			data.Dispose();
			data = null;
		}

		public DataTable DataTable {
			get {
				return data;
			}
		}

		public int Count {
			get {
				return data.Rows.Count;
			}
		}

		public int ID(int i) {
			return Parser.ToInt32(data.Rows[i]["id"]);
		}

		public string FileName(int i) {
			return data.Rows[i]["ng_filename"].ToString();
		}

		/// <summary>
		/// A DBNull or empty ng_unzip gives false, and any other text gives true.
		/// </summary>
		public bool Unzip(int i) {
			return data.Rows[i]["ng_unzip"].ToString() != "";
		}

		public string Email(int i) {
			return data.Rows[i]["ng_email"].ToString();
		}

		public string BindWith(int i) {
			return data.Rows[i]["ng_bindwith"].ToString();
		}

		public string Copy(int i) {
			return data.Rows[i]["ng_copy"].ToString();
		}

		public string Dir(int i, bool slash) {
			string dir = data.Rows[i]["ng_directory"].ToString();
			if (slash && !dir.EndsWith("\\")) dir = dir + "\\";
			return dir;
		}

		public string Date(int i) {
			string filename = Dir(i, true) + FileName(i);
			DateTime date = DateTime.MinValue;
			if (File.Exists(filename)) {
				try {
					date = File.GetLastWriteTime(filename);
				}
				catch {
				}
			}
			return date.ToString("dd.MM.yyyy HH:mm:ss");
		}

		public static bool Licence {
			get {
				return DravaTor.C.Licence.Get("FileUpload");
			}
		}

		/// <summary>
		/// When destination is an existing directory, the method recurses once with the source file
		/// name appended, so the second call takes the file branch. The copy overwrites any
		/// existing file, and a date that fails to parse with Parser.DateCulture or fails to be set
		/// is ignored.
		/// </summary>
		private static void Copy(string source, string destination, string date) {
			if (Directory.Exists(destination)) {
				if (!destination.EndsWith("\\")) destination = destination + "\\";
				Copy(source, destination + Path.GetFileName(source), date);
			}
			else {
				File.Copy(source, destination, true);
				if (date != null) {
					try {
						DateTime d = DateTime.Parse(date, Parser.DateCulture);
						File.SetCreationTime(destination, d);
						File.SetLastWriteTime(destination, d);
					}
					catch {
					}
				}
			}
		}

		public static void Save(string temp, string dir, string filename, string date, bool unzip, string email, string bindwith, string copy) {
			if (!dir.EndsWith("\\")) dir = dir + "\\";
			filename = Path.GetFileName(filename);
			string extension = Path.GetExtension(filename).ToLower();
			try {
				System.Collections.ArrayList newfiles;
				// newfiles lists what the final copy step duplicates: either the paths
				// Zip.UnzipDirectory returns or the one copied file.
				if (unzip && extension == ".zip") {
					newfiles = Zip.UnzipDirectory(temp, dir);
				}
				else {
					Copy(temp, dir + filename, date);
					newfiles = new System.Collections.ArrayList();
					newfiles.Add(dir + filename);
				}

				if (email != "") {
					string path = Files.UniquePath(Path.GetTempPath() + filename);
					Copy(temp, path, date);
					Message mail = new Message();
					mail.From.EmailAddress = "fileupload@uploads.example";
					mail.To = Smtp.MailboxCollection(email);
					mail.Subject = "New version of " + filename;
					mail.Attachments.Add(path);
					Smtp.Send(mail, null, null, C.User.Current.Settings, null);
					File.Delete(path);
				}

				if (bindwith != "" && File.Exists(bindwith) && Path.GetExtension(bindwith).ToLower() == ".zip") {
					// GetTempFileName creates a file to reserve a unique name, and that file is
					// deleted so the name can be used for a folder.
					string tempname = Path.GetTempFileName();
					string tempdir = Path.GetTempPath() + Path.GetFileName(tempname) + "\\";
					File.Delete(tempname);
					Directory.CreateDirectory(tempdir);
					Zip.UnzipDirectory(bindwith, tempdir);

					// Overwriting here adds the upload to the unpacked archive or replaces an
					// entry of the same name. The folder is then zipped and copied into dir under
					// the bound archive's name.
					File.Copy(temp, tempdir + filename, true);
					string zipname = Zip.ZipDirectory(tempdir);
					Copy(zipname, dir + Path.GetFileName(bindwith), date);
					File.Delete(zipname);
					Directory.Delete(tempdir, true);
				}

				if (copy != "") {
					foreach (string f in newfiles) {
						Copy(f, copy, date);
					}
				}

				File.Delete(temp);
			}
			catch (Exception ex) {
				File.Delete(temp);
				throw ex;
			}
		}
	}
}
