/*
 * Static helpers grouped by task: reading, writing and naming files; history rows for saved and
 * deleted records; filling HTML templates and stripping tags; finding dictionary languages; a
 * formula evaluator; and a queue of SQL statements and file deletions. For a formula,
 * LexicalAnalyzer.Translate tokenizes with NextToken and builds a CNode tree through the
 * recursive-descent methods E, EC, T, TC and F, and Eval then walks that tree. History rows are
 * put together in a DataSaver on the command the caller passes. MultipleCommand only collects
 * statements and paths, and acts on them when an Execute method runs; where deletions happen, they
 * follow the statements.
 */
namespace DravaTor.C
{
	using System;
	using System.Collections;
	
	/// <summary>
	/// Delete, GetEncoding, Read(path), ReadLines(path) and Size(path) swallow exceptions and fall
	/// back to a default value. The encoding-taking readers, ReadStream and the writers pass
	/// exceptions on to the caller.
	/// </summary>
	public class Files
	{
		/// <summary>
		/// Deletes a file; a file that cannot be deleted (in use, no rights) stays.
		/// </summary>
		public static void Delete(string path)
		{
			// Every exception from the delete is swallowed, so the caller cannot tell whether the
			// file is gone.
			try
			{
				System.IO.File.Delete(path);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Empties a folder (its files and subfolders); the folder itself stays.
		/// </summary>
		public static void DeleteTempDirectory(string path)
		{
			// Nothing is caught here, so one file that cannot be deleted stops the method and
			// leaves later entries in place. Files go first, then each subfolder with all its
			// contents.
			foreach (string file in System.IO.Directory.GetFiles(path))
				System.IO.File.Delete(file);
			foreach (string dir in System.IO.Directory.GetDirectories(path))
				System.IO.Directory.Delete(dir, true);
		}

		/// <summary>
		/// The encoding of a text file by its byte order mark; the system's default encoding for
		/// a file without one (or one that cannot be read).
		/// </summary>
		public static System.Text.Encoding GetEncoding(string path)
		{
			// Three bytes are enough because the longest mark tested, the UTF-8 one, is three
			// bytes long.
			byte[] bom = new byte[3];
			// n stays 0 when the file cannot be opened, so every test below fails and Default is
			// returned.
			int n = 0;
			try
			{
				System.IO.FileStream stream = System.IO.File.OpenRead(path);
				n = stream.Read(bom, 0, 3);
				stream.Close();
			}
			catch
			{
			}
			// n guards each test so only bytes actually read count; a two-byte file FF FE gives n
			// = 2, skips the UTF-8 test and returns little-endian UTF-16 (Unicode).
			if (n >= 3 && bom[0] == 0xEF && bom[1] == 0xBB && bom[2] == 0xBF) return System.Text.Encoding.UTF8;
			if (n >= 2 && bom[0] == 0xFF && bom[1] == 0xFE) return System.Text.Encoding.Unicode;
			if (n >= 2 && bom[0] == 0xFE && bom[1] == 0xFF) return System.Text.Encoding.BigEndianUnicode;
			return System.Text.Encoding.Default;
		}

		/// <summary>
		/// Unlike Read(path), this overload lets a missing or locked file throw.
		/// </summary>
		public static string Read(string path, System.Text.Encoding encoding)
		{
			return System.IO.File.ReadAllText(path, encoding);
		}

		/// <summary>
		/// Wraps the lines in an ArrayList, the same type ReadLines(path) returns; exceptions pass
		/// through.
		/// </summary>
		public static ArrayList ReadLines(string path, System.Text.Encoding encoding)
		{
			return new ArrayList(System.IO.File.ReadAllLines(path, encoding));
		}

		/// <summary>
		/// The size of a file as text ("1.5 kB").
		/// </summary>
		public static string Size2(string path)
		{
			// Chains the two Size overloads, first the byte count (0 when the file cannot be
			// opened) and then the text; 1536 bytes gives 1536 / 1024 = 1.5, shown as "1.5 kB".
			return Size(Size(path));
		}

		/// <summary>
		/// The path, or when a file has it already the path with " (1)", " (2)"... before the
		/// extension.
		/// </summary>
		public static string UniquePath(string path)
		{
			// Each candidate is rebuilt from the original path, so suffixes don't pile up: with
			// report.txt and report (1).txt present it returns report (2).txt. A free path comes
			// back unchanged.
			string unique = path;
			for (int i = 1; System.IO.File.Exists(unique); i++)
				unique = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path), System.IO.Path.GetFileNameWithoutExtension(path) + " (" + i + ")" + System.IO.Path.GetExtension(path));
			return unique;
		}

		public static string Read(string path)
		{
			try
			{
				// Reads with the system's default encoding whatever the file holds; any failure
				// gives "", which looks the same as an empty file.
				System.IO.StreamReader stream = new System.IO.StreamReader(path, System.Text.Encoding.Default);
				string text = stream.ReadToEnd();
				stream.Close();
				return text;
			}
			catch
			{
				return "";
			}
		}

		public static ArrayList ReadLines(string path)
		{
			ArrayList lines = new ArrayList();
			try
			{
				System.IO.StreamReader stream = new System.IO.StreamReader(path, System.Text.Encoding.Default);
				// Peek returns -1 at the end of the stream, so the loop stops after the last line;
				// a failure midway keeps the lines already read, and a failure to open gives an
				// empty list.
				while (stream.Peek() >= 0)
					lines.Add(stream.ReadLine());
				stream.Close();
			}
			catch
			{
			}
			return lines;
		}

		public static byte[] ReadStream(string path)
		{
			System.IO.FileStream stream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
			byte[] data = new byte[stream.Length];
			stream.Read(data, 0, (int)stream.Length);
			stream.Close();
			return data;
		}

		public static void Write(string path, string body)
		{
			// CreateText replaces any existing file.
			System.IO.TextWriter stream = System.IO.File.CreateText(path);
			stream.Write(body);
			stream.Close();
		}

		public static void WriteLine(string path, string text)
		{
			// AppendText creates the file when it is absent; each call opens and closes the file
			// and adds one line with a line terminator.
			System.IO.TextWriter stream = System.IO.File.AppendText(path);
			stream.WriteLine(text);
			stream.Close();
		}

		public static void WriteStream(string path, byte[] source)
		{
			// FileMode.Create truncates an existing file before writing.
			System.IO.FileStream stream = new System.IO.FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.Write);
			stream.Write(source, 0, source.Length);
			stream.Close();
		}

		public static double Size(string path)
		{
			try
			{
				// The length comes back as a double to feed Size(double); 0 for a file that cannot
				// be opened, so a missing file and an empty one look alike.
				System.IO.FileStream stream = new System.IO.FileStream(path, System.IO.FileMode.Open);
				double length = stream.Length;
				stream.Close();
				return length;
			}
			catch
			{
				return 0;
			}
		}

		public static string Size(double n)
		{
			// Below 1024 gives bytes, below 1048576 (1024 × 1024) gives kB, otherwise MB, rounded
			// to two decimals: 500 gives "500 b", 2621440 gives "2.5 MB". The number is formatted
			// with the current culture.
			if (n < 1024)
				return n + " b";
			else if (n < 1048576)
				return Math.Round(n / 1024, 2) + " kB";
			else if (n >= 1048576)
				return Math.Round(n / 1048576, 2) + " MB";
			return "";
		}

		public static string UniqueName(string path)
		{
			// Inserts a counter that starts at 0 before the last dot: x.txt becomes x0.txt, then
			// x1.txt, each built from the original path.
			string name = path;
			int c = 0;
			while (System.IO.File.Exists(name))
			{
				name = path.Substring(0, path.LastIndexOf(".")) + c + System.IO.Path.GetExtension(path);
				c++;
			}
			return name;
		}

		public static string UniqueName2(string path)
		{
			// Prefixes "_" to the file name until it is free (a.txt, _a.txt, __a.txt); the
			// separator is always a backslash.
			while (System.IO.File.Exists(path))
				path = System.IO.Path.GetDirectoryName(path) + "\\_" + System.IO.Path.GetFileName(path);
			return path;
		}
	}


	/// <summary>
	/// History rows go to the record table's name plus "_history". The SqlCommand overloads write a
	/// "user" column, and the DbCommand ones write "userid" plus the record's pform, pid and owner.
	/// </summary>
	public class History
	{
		/// <summary>
		/// The key and system columns a history row never logs (as WriteSaveHistory leaves them out; a
		/// history table has no id2 and pid2, and its userid holds the login name).
		/// </summary>
		public static bool SystemColumn(string dbname)
		{
			// Matches case-sensitively, unlike FormColumn, which lowercases; "pform" is not in
			// this list.
			switch (dbname)
			{
				case "id": case "system": case "locked": case "ptable": case "pid": case "user": case "id2": case "pid2": case "userid":
					return true;
			}
			return false;
		}

		/// <summary>
		/// Logs one column's value into the history row being written.
		/// </summary>
		public static void Save(DataSaver history, string dbname, object value)
		{
			history.Add(dbname, value);
		}

		/// <summary>
		/// Whether any column of newdata's first row differs from history's.
		/// </summary>
		public static bool Change(System.Data.DataTable history, System.Data.DataTable newdata)
		{
			// Only columns both tables share are compared; each table needs at least one row,
			// because Change reads Rows[0] of both.
			foreach (System.Data.DataColumn column in newdata.Columns)
				if (history.Columns.Contains(column.ColumnName) && Change(history, newdata, column.ColumnName))
					return true;
			return false;
		}

		public static bool Change(System.Data.DataTable history, System.Data.DataTable newdata, string dbname)
		{
			System.Data.DataRow data = newdata.Rows[0];
			System.Data.DataRow hs = history.Rows[0];
			// These two DBNull checks catch null against empty text, which ToString alone would
			// call equal: DBNull against "" is a change, but both DBNull is not.
			if (data[dbname] == System.DBNull.Value && hs[dbname] != System.DBNull.Value)
				return true;
			if (data[dbname] != System.DBNull.Value && hs[dbname] == System.DBNull.Value)
				return true;
			// Otherwise values compare as text, so an int 1 and a string "1" count as equal.
			if (data[dbname].ToString() != hs[dbname].ToString())
				return true;
			return false;
		} 


		public static void WriteSaveHistory(string dbname, int nID, System.Data.DataTable history, System.Data.DataTable newdata, System.DateTime date, string user, System.Data.SqlClient.SqlCommand cmd)
		{
			// This overload takes the date from the caller and logs the author in "user".
			DataSaver ds = new DataSaver(dbname + "_history", 0, cmd);
			ds.Add("date", date);
			ds.Add("user", user);
			ds.Add("changedid", nID);
			// A new record is recognised when the old row's id, converted by Parser.ToInt32, is 0.
			if (Parser.ToInt32(history.Rows[0]["id"]) == 0)
				ds.Add("created", "x");

			bool change = false;
			for (int c = 0; c < newdata.Columns.Count; c++)
			{
				string cname = newdata.Columns[c].ColumnName;
				// There is no history.Columns.Contains check here, so history must hold every
				// column of newdata; pform, id2, pid2 and userid are not excluded and get logged
				// as values.
				if (cname != "id" && cname != "system" && cname != "locked" && cname != "ptable" && cname != "pid" && cname != "user" && Change(history, newdata, cname))
				{
					change = true;
					ds.Add(cname, newdata.Rows[0][cname]);
				}
			}
			// With no changed column, nothing is written, not even the date, user and created
			// marks already added.
			if (change)
				ds.Execute();
		}		


		/// <summary>
		/// Writes the history row of a save into dbname_history (date, userid = the login name,
		/// changedid, created "x" for a new record, the record's pform, pid and owner) with the
		/// columns whose value changed; nothing when none changed.
		/// </summary>
		public static void WriteSaveHistory(string dbname, int nID, System.Data.DataTable history, System.Data.DataTable newdata, string user, bool created, DbCommand cmd)
		{
			// NewHistoryRow copies pform, pid and owner from newdata's row, so the log shows their
			// new values.
			DataSaver ds = NewHistoryRow(dbname, nID, newdata.Rows[0], user, cmd);
			if (created)
				ds.Add("created", "x");
			bool change = false;
			foreach (System.Data.DataColumn column in newdata.Columns)
			{
				// FormColumn skips key and standard columns case-insensitively, and columns
				// missing from history are ignored.
				if (!FormColumn(column.ColumnName) && history.Columns.Contains(column.ColumnName) && Change(history, newdata, column.ColumnName))
				{
					change = true;
					ds.Add(column.ColumnName, newdata.Rows[0][column]);
				}
			}
			if (change)
				ds.Execute();
		}

		/// <summary>
		/// Marks the record's history rows deleted and adds a last one ("deleted" x) holding the
		/// record's values as they were, so the record can be restored from it.
		/// </summary>
		public static void WriteDeleteHistory(string dbname, int nID, System.Data.DataTable history, string user, DbCommand cmd)
		{
			// Earlier rows of the record are flagged before the new row is added, and the new row
			// carries the flag itself, so afterwards every history row of nID is marked.
			cmd.CommandText = "UPDATE " + dbname + "_history SET deleted = 'x' WHERE changedid = " + nID;
			cmd.ExecuteNonQuery();

			DataSaver ds = NewHistoryRow(dbname, nID, history.Rows[0], user, cmd);
			ds.Add("deleted", "x");
			foreach (System.Data.DataColumn column in history.Columns)
				if (!FormColumn(column.ColumnName) && history.Rows[0][column] != System.DBNull.Value)
					ds.Add(column.ColumnName, history.Rows[0][column]);
			ds.Execute();
		}

		/// <summary>
		/// A new row of dbname_history about record nID (row: the record's values).
		/// </summary>
		static DataSaver NewHistoryRow(string dbname, int nID, System.Data.DataRow row, string user, DbCommand cmd)
		{
			DataSaver ds = new DataSaver(dbname + "_history", 0, cmd);
			ds.Add("date", System.DateTime.Now);
			// userid holds the login name here, which is why the record's own userid (its owner)
			// goes to userid2 below.
			ds.Add("userid", user);
			ds.Add("changedid", nID);
			// Each of these columns is optional; it is copied only when the source table has it.
			if (row.Table.Columns.Contains("pform")) ds.Add("pform", row["pform"]);
			if (row.Table.Columns.Contains("pid")) ds.Add("pid", row["pid"]);
			if (row.Table.Columns.Contains("userid")) ds.Add("userid2", row["userid"]);
			return ds;
		}

		/// <summary>
		/// The key and standard columns of a form table, which a history row holds in its own
		/// columns or not at all.
		/// </summary>
		static bool FormColumn(string dbname)
		{
			// Lowercases first, so "ID" or "PForm" match too.
			switch (dbname.ToLower())
			{
				case "id": case "system": case "pform": case "pid": case "userid": case "id2": case "pid2": case "locked": case "ptable": case "user":
					return true;
			}
			return false;
		}

		public static void WriteDeleteHistory(string dbname, int nID, System.DateTime date, string user, System.Data.SqlClient.SqlCommand cmd)
		{
			// Uses bracketed names, and adds a bare "deleted" row that holds no column values.
			cmd.CommandText = "UPDATE [" + dbname + "_history] SET [deleted] = 'x' WHERE [changedid] = " + nID;
			cmd.ExecuteNonQuery();

			DataSaver ds = new DataSaver(dbname + "_history", 0, cmd);
			ds.Add("date", date);
			ds.Add("user", user);
			ds.Add("changedid", nID);
			ds.Add("deleted", "x");
			ds.Execute();
		}
	}


	public class HTML
	{
		public static string FormatTemplate(string html)
		{
			// Prepends a style that removes paragraph margins and appends Client.JavaScript's
			// output for window.print().
			html = "<style>P { margin-top: 0px; margin-bottom: 0px; }</style>" + html + Client.JavaScript("window.print();");
			// Line breaks become spaces, then repeated passes collapse runs: four spaces become
			// two after one pass and one after the next, since a single Replace doesn't rescan its
			// own output.
			html = html.Replace("\r\n", " ");
			while (html.IndexOf("  ") != -1)
				html = html.Replace("  ", " ");
			// Only this exact opening tag is removed; its closing </span> stays.
			html = html.Replace("<span style='display:none'>", "");
			return html;
		}		


		private static string GetTR(string html, string tabledbname, bool form)
		{
			string tr = null;
			// Placeholders look like "#table#.#column#"; in form mode, "#*#.#column#" is used when
			// no table-specific one exists.
			int p = html.IndexOf("#" + tabledbname + "#.#");
			if (p == -1)
				if (form)
					p = html.IndexOf("#*#.#");
			if (p != -1)
			{
				// The row runs from the last "<tr" before the placeholder to the first "</tr>"
				// after it, matched in lowercase, so <TR> also counts; the + 5 keeps the closing
				// tag.
				int start = html.Substring(0, p).ToLower().LastIndexOf("<tr");
				int end = html.ToLower().IndexOf("</tr>", p);
				if (start != -1 && end != -1)
					tr = html.Substring(start, end - start + 5);
			}
			return tr;
		}


		public static string DataGrid_To_Template(string html, FormInfo fi, string query, DbConnection conn, bool form)
		{
			User user = User.Current;
			System.Data.DataTable data = Data.Get(query, conn);
			System.Data.DataTable ci = ColumnInfo.Get(fi.ID, true, true, true, user, conn);
			// Each pass expands one template row. Expanding strips its '#' characters, so the next
			// GetTR call finds the next template row or returns null, which ends the loop. With no
			// data rows, the template row is replaced by "" and disappears.
			for (string tr; (tr = GetTR(html, fi.DbName, form)) != null; )
			{
				string s = "";
				for (int i = 0; i < data.Rows.Count; i++)
				{
					string t = tr;
					for (int j = 0; j < ci.Rows.Count; j++)
					{
						string dbname = ci.Rows[j]["dbname"].ToString();
						// This substring test only screens before formatting: a column name inside
						// another, such as name inside lastname, costs one needless format, since
						// the replacement below uses the exact placeholder.
						if (t.IndexOf(dbname) != -1)
						{
							// Formats data row i with the j-th entry of the column info's default
							// view.
							string val = Parser.FormatValue_Detail(data.Rows[i], ci.DefaultView[j], fi.AllowModify, true, user, conn);
							t = t.Replace("#" + fi.DbName + "#.#" + dbname + "#", val);
							if (form)
								t = t.Replace("#*#.#" + dbname + "#", val);
						}
					}
					// Removes every '#' left in the row, including unmatched placeholders and any
					// '#' inside formatted values.
					t = t.Replace("#", "");
					s += t;
				}
				// Replace swaps every identical copy of this row text at once.
				html = html.Replace(tr, s);
			}
			return html;
		}


		public static string RemoveTags(string html)
		{
			// del is on from '<' through the next '>', so "a<b>c</b>" gives "ac"; a '<' that is
			// never closed drops the rest of the text, and a lone '>' outside a tag is kept.
			bool del = false;
			string s = "";
			for (int c = 0; c < html.Length; c++)
			{
				if (html[c] == '<')
					del = true;
				if (!del)
					s += html[c];
				if (html[c] == '>')
					del = false;
			}
			return s;
		}


		public static string RemoveUnknownTags(string html, ref ArrayList array)
		{
			// Line breaks, paragraph ends and rules become "\n"; the one left by a final paragraph
			// is dropped below.
			html = html.Replace("\r\n", "").Replace("&nbsp;", " ");
			html = html.Replace("<BR>", "\n").Replace("<br>", "\n");
			html = html.Replace("</P>", "\n").Replace("</p>", "\n");
			html = html.Replace("<HR>", "\n").Replace("<hr>", "\n");
			if (html.EndsWith("\n"))
				html = html.Substring(0, html.Length - 1); // posledni </p>

			// Entries in array use the index into this list: 0 for b, 1 for strong, and so on.
			string[] tags = { "b", "strong", "i", "em", "u", "sub", "sup" };
			int p, p2;
			for (int t = 0; t < tags.Length; t++)
			{
				// Kept tags are hidden as ngleft…ngright markers without angle brackets, so
				// RemoveTags passes them, and are then turned back in lowercase. Only bare tags in
				// all upper or all lower case survive; <b class=x> is stripped.
				html = html.Replace("<" + tags[t].ToUpper() + ">", "ngleft" + tags[t] + "ngright").Replace("</" + tags[t].ToUpper() + ">", "ngleft/" + tags[t] + "ngright");
				html = html.Replace("<" + tags[t] + ">", "ngleft" + tags[t] + "ngright").Replace("</" + tags[t] + ">", "ngleft/" + tags[t] + "ngright");
			}
			html = RemoveTags(html).Replace("ngleft", "<").Replace("ngright", ">");
			for (int t = 0; t < tags.Length; t++)
			{
				// The copy keeps only this tag, so positions count plain-text characters. Each
				// opening tag is removed, then the next closing tag after it, and {tag index,
				// start, length} is recorded: "a<b>bc</b>d" gives "abcd" and {0, 1, 2}. An opening
				// tag with no closing tag is dropped with no entry.
				string test = RemoveTags(html.Replace("<" + tags[t] + ">", "ngleft" + tags[t] + "ngright").Replace("</" + tags[t] + ">", "ngleft/" + tags[t] + "ngright")).Replace("ngleft", "<").Replace("ngright", ">");
				while ((p = test.IndexOf("<" + tags[t] + ">")) != -1)
				{
					test = test.Remove(p, 2 + tags[t].Length);
					p2 = test.IndexOf("</" + tags[t] + ">", p);
					if (p2 != -1)
					{
						test = test.Remove(p2, 3 + tags[t].Length);
						array.Add(new int[] { t, p, p2 - p });
					}
				}
			}
			// The returned text carries no tags; formatting survives only in array, whose
			// positions match this text.
			return RemoveTags(html);
		}
	}


	public class Language
	{
		public const string cz = "cz";
		public const string en = "en";
		public const string de = "de";
		public const string fr = "fr";

		/// <summary>
		/// The languages that have a dictionary file (Config\Dictionary.&lt;language&gt;.txt under the
		/// root path), sorted.
		/// </summary>
		public static string[] Get(string rootPath)
		{
			string dir = System.IO.Path.Combine(rootPath, "Config");
			// A missing Config folder gives an empty array rather than an exception.
			if (!System.IO.Directory.Exists(dir)) return new string[0];
			ArrayList list = new ArrayList();
			// "Dictionary.de.txt" gives the name "Dictionary.de" and then the text after its first
			// dot, "de"; "Dictionary.en.old.txt" would give "en.old".
			foreach (string file in System.IO.Directory.GetFiles(dir, "Dictionary.*.txt"))
			{
				string name = System.IO.Path.GetFileNameWithoutExtension(file);
				list.Add(name.Substring(name.IndexOf('.') + 1));
			}
			list.Sort();
			return (string[])list.ToArray(typeof(string));
		}

		/// <summary>
		/// The user's language as a language code: the old constant cz is cs; others stay.
		/// </summary>
		public static string Convert(string language)
		{
			return language == cz ? "cs" : language;
		}
	}




	/// <summary>
	/// A node of the formula tree LexicalAnalyzer builds; Eval computes the subtree's value
	/// recursively on every call.
	/// </summary>
	public abstract class CNode
	{
		public abstract double Eval();
	}


	/// <summary>
	/// The parameterless constructor lets subclasses such as CUMinNode assign Child themselves.
	/// </summary>
	public abstract class CUNode : CNode
	{
		protected CNode Child;

		public CUNode() { }

		public CUNode(CNode Chld)
		{
			Child = Chld;
		}
	}


	public abstract class CBNode : CNode
	{
		protected CNode Left;
		protected CNode Right;

		public CBNode() { }

		public CBNode(CNode L, CNode R)
		{
			Left = L;
			Right = R;
		}
	}


	public class CUMinNode : CUNode
	{
		public CUMinNode(CNode Chld)
		{
			Child = Chld;
		}

		public override double Eval()
		{
			return -Child.Eval();
		}
	}


	public class CAddNode : CBNode
	{
		public CAddNode(CNode L, CNode R)
		{
			Left = L;
			Right = R;
		}

		public override double Eval()
		{
			return Left.Eval() + Right.Eval();
		}
	}


	public class CSubNode : CBNode
	{
		public CSubNode(CNode L, CNode R)
		{
			Left = L;
			Right = R;
		}

		public override double Eval()
		{
			return Left.Eval() - Right.Eval();
		}
	}


	public class CMulNode : CBNode
	{
		public CMulNode(CNode L, CNode R)
		{
			Left = L;
			Right = R;
		}

		public override double Eval()
		{
			return Left.Eval() * Right.Eval();
		}
	}


	public class CDivNode : CBNode
	{
		public CDivNode(CNode L, CNode R)
		{
			Left = L;
			Right = R;
		}

		public override double Eval()
		{
			// Double division: dividing by 0 gives infinity or NaN rather than an exception.
			return Left.Eval() / Right.Eval();
		}
	}


	public class CModNode : CBNode
	{
		public CModNode(CNode L, CNode R)
		{
			Left = L;
			Right = R;
		}

		public override double Eval()
		{
			// The double remainder keeps the dividend's sign: -7 % 3 gives -1, and 7.5 % 2 gives
			// 1.5.
			return Left.Eval() % Right.Eval();
		}
	}


	/// <summary>
	/// A leaf constant; it also holds function results that F computes while parsing.
	/// </summary>
	public class CNumNode : CNode
	{
		protected double Val;

		public CNumNode(double V)
		{
			Val = V;
		}

		public override double Eval()
		{
			return Val;
		}
	}



	/// <summary>
	/// The grammar is E = ["-"] T {("+"|"-") T}, T = F {("*"|"/"|"%") F}, F = number | "(" E ")" |
	/// function "(" E ")". Operators group left to right, so 8-3-2 builds Sub(Sub(8,3),2) = 3.
	/// </summary>
	public class LexicalAnalyzer
	{
		/// <summary>
		/// F compares a lowercased identifier against these names.
		/// </summary>
		public static string[] Functions()
		{
			return new string[] { "abs", "arccos", "arcsin", "arctan", "ceiling", "cos", "exp", "floor", "log10", "power", "round", "sin", "square", "tan" };
		}

		/// <summary>
		/// Character 8 stands for the end of the text: NextToken reads it at index text.Length,
		/// where state 0 returns Token.Null and the other states close their token.
		/// </summary>
		private char ch8 = Convert.ToChar(8);
		/// <summary>
		/// i is the index of the last character consumed; NextToken pre-increments it, and a state
		/// that ends its token on a foreign character steps back with i-- so the next call reads
		/// that character again.
		/// </summary>
		private int i;
		private string[] functions;
		/// <summary>
		/// The lookahead token: each parser method expects it already read and leaves the following
		/// one read.
		/// </summary>
		private Token token;
		private string text;
		private string laString = "";
		private double laDouble = 0;

		public LexicalAnalyzer()
		{
			functions = Functions();
		}

		/// <summary>
		/// The callers pass the user's language; the analyzer reads '.' and ',' alike, and its
		/// error texts follow the current user's language through Dictionary.
		/// </summary>
		public LexicalAnalyzer(string language) : this()
		{
		}

		private Token NextToken()
		{
			char znak;
			// stav is the state: 0 start, 6 identifier, 7 integer digits, 8 fraction, 9 after 'e',
			// 10 after an exponent sign, 11 exponent digits, 12 after a leading point, 13 after a
			// leading 0.
			int stav = 0, exp = 0, etmp = 1;
			double tmp = 0.1;

			i++;
			while (i <= text.Length)
			{
				znak = (i == text.Length) ? ch8 : text[i];
				switch (stav)
				{
					case 0:
						if (znak != ' ' && znak != '\n' && znak != '\t')
						{
							if (znak == '+') return Token.Add;
							if (znak == '-') return Token.Sub;
							if (znak == '*') return Token.Mul;
							if (znak == '/') return Token.Div;
							if (znak == '%') return Token.Mod;
							if (znak == '(') return Token.LP;
							if (znak == ')') return Token.RP;
							// An identifier starts with a letter or '_' and continues with
							// letters, digits or '_'.
							if (Char.IsLetter(znak) || znak == '_')
							{
								laString = znak.ToString();
								stav = 6;
							}
							else if (znak == '0')
							{
								laDouble = 0;
								stav = 13;
							}
							else if (znak == '.' || znak == ',')
							{
								laDouble = 0;
								tmp = 0.1;
								stav = 12;
							}
							else if (Char.IsDigit(znak))
							{
								stav = 7;
								laDouble = znak - '0';
							}
							else
							{
								if (znak == ch8) return Token.Null;
								return Token.Error;
							}
						}
						break;
					case 6:
						if (Char.IsLetter(znak) || Char.IsDigit(znak) || znak == '_') laString += znak;
						else
						{
							i--;
							return Token.String;
						}
						break;
					// "3,25e2" runs: 7 gives 3, ',' goes to 8, the digits add 0.2 and 0.05, 'e'
					// goes to 9, '2' goes to 11, and the end character gives 3.25 × 10^2 = 325.
					case 7:
						if (Char.IsDigit(znak)) laDouble = laDouble * 10 + znak - '0';
						else if (znak == '.' || znak == ',')
						{
							tmp = 0.1;
							stav = 8;
						}
						else if (znak == 'e')
						{
							exp = 0;
							etmp = 1;
							stav = 9;
						}
						else
						{
							i--;
							return Token.Double;
						}
						break;
					// tmp is the place value of the next fraction digit: 0.1, 0.01 and so on.
					case 8:
						if (Char.IsDigit(znak))
						{
							laDouble += tmp * (znak - '0');
							tmp /= 10;
						}
						else if (znak == 'e')
						{
							exp = 0;
							etmp = 1;
							stav = 9;
						}
						else
						{
							i--;
							return Token.Double;
						}
						break;
					// Only lowercase 'e' starts an exponent, and a digit must follow (after an
					// optional sign), so "2e" or "2e+" gives Token.Error.
					case 9:
						if (znak == '+' || znak == '-')
						{
							etmp = (znak == '-') ? -1 : 1;
							stav = 10;
						}
						else if (Char.IsDigit(znak))
						{
							exp = znak - '0';
							stav = 11;
						}
						else return Token.Error;
						break;
					case 10:
						if (Char.IsDigit(znak))
						{
							exp = znak - '0';
							stav = 11;
						}
						else return Token.Error;
						break;
					case 11:
						if (Char.IsDigit(znak)) exp = 10 * exp + znak - '0';
						else
						{
							i--;
							laDouble *= Math.Pow(10, exp * etmp);
							return Token.Double;
						}
						break;
					// ".5" gives 0.5, then continues in state 8 with tmp 0.01, so ".55" gives
					// 0.55.
					case 12:
						if (Char.IsDigit(znak))
						{
							stav = 8;
							laDouble = 0.1 * (znak - '0');
							tmp = 0.01;
						}
						else return Token.Error;
						break;
					// After a leading 0 only a decimal point continues the number; any other
					// character ends the token with the value 0.
					case 13:
						if (znak == '.' || znak == ',')
						{
							tmp = 0.1;
							stav = 8;
						}
						else
						{
							i--;
							return Token.Double;
						}
						break;
				}
				i++;
			}
			// Calls made after the end character was read land here, so the lookahead stays Null.
			return Token.Null;
		}

		private CNode E()
		{
			// A leading minus negates only the first term: "-2*3" gives -(2*3) = -6, and "-2+3"
			// gives 1.
			if (token == Token.Sub)
			{
				token = NextToken();
				return EC(new CUMinNode(T()));
			}
			return EC(T());
		}

		private CNode EC(CNode op)
		{
			switch (token)
			{
				case Token.Add:
					token = NextToken();
					// No minus is accepted after '+': "5 + -3" reaches F with Token.Sub and throws
					// SyntaxError, and the same holds after *, / and %.
					return EC(new CAddNode(op, T()));
				case Token.Sub:
					token = NextToken();
					// A minus right after the operator negates the next term, so "5 - -3" gives 8.
					if (token == Token.Sub)
					{
						token = NextToken();
						return EC(new CSubNode(op, new CUMinNode(T())));
					}
					return EC(new CSubNode(op, T()));
				default:
					return op;
			}
		}

		private CNode T()
		{
			// TC binds *, / and % tighter than + and -: "2+3*4" builds Add(2, Mul(3,4)) = 14.
			return TC(F());
		}

		private CNode TC(CNode op)
		{
			switch (token)
			{
				case Token.Mul:
					token = NextToken();
					return TC(new CMulNode(op, F()));
				case Token.Div:
					token = NextToken();
					return TC(new CDivNode(op, F()));
				case Token.Mod:
					token = NextToken();
					return TC(new CModNode(op, F()));
				default:
					return op;
			}
		}

		private CNode F()
		{
			// The shared name-to-index table is built on first use and reused afterwards.
			if (Sys.ah == null)
			{
				Hashtable ht = new Hashtable(30, 0.5F);
				ht.Add("abs", 0);
				ht.Add("arccos", 1);
				ht.Add("arcsin", 2);
				ht.Add("arctan", 3);
				ht.Add("ceiling", 4);
				ht.Add("cos", 5);
				ht.Add("exp", 6);
				ht.Add("floor", 7);
				ht.Add("log10", 8);
				ht.Add("power", 9);
				ht.Add("round", 10);
				ht.Add("sin", 11);
				ht.Add("square", 12);
				ht.Add("tan", 13);
				Sys.ah = ht;
			}

			switch (token)
			{
				case Token.Double:
					CNode a = new CNumNode(laDouble);
					token = NextToken();
					return a;
				case Token.LP:
					token = NextToken();
					a = E();
					if (token != Token.RP)
						throw new Exception(Dictionary.RightParenthesisExpected);
					token = NextToken();
					return a;
				case Token.String:
					string func = laString.ToLower();
					// The name must appear in the function list; a plain identifier falls through
					// to the unknown-function error.
					for (int reset = 0; reset < functions.Length; reset++)
						if (functions[reset] == func)
						{
							token = NextToken();
							if (token != Token.LP)
								throw new Exception(Dictionary.LeftParenthesisExpected);
							token = NextToken();
							a = E();
							if (token != Token.RP)
								throw new Exception(Dictionary.RightParenthesisExpected);
							token = NextToken();

							// The argument is evaluated now and replaced by a constant node, so
							// "abs(-3)+1" becomes Add(Num 3, Num 1).
							object index = Sys.ah[func];
							if (index != null)
								switch ((int)index)
								{
									case 0:
										return new CNumNode(Math.Abs(a.Eval()));
									case 1:
										return new CNumNode(Math.Acos(a.Eval()));
									case 2:
										return new CNumNode(Math.Asin(a.Eval()));
									case 3:
										return new CNumNode(Math.Atan(a.Eval()));
									case 4:
										return new CNumNode(Math.Ceiling(a.Eval()));
									case 5:
										return new CNumNode(Math.Cos(a.Eval()));
									case 6:
										return new CNumNode(Math.Exp(a.Eval()));
									case 7:
										return new CNumNode(Math.Floor(a.Eval()));
									case 8:
										return new CNumNode(Math.Log10(a.Eval()));
									case 9:
										return new CNumNode(Math.Pow(a.Eval(), 2.0));
									case 10:
										return new CNumNode(Math.Round(a.Eval()));
									case 11:
										return new CNumNode(Math.Sin(a.Eval()));
									case 12:
										return new CNumNode(Math.Sqrt(a.Eval()));
									case 13:
										return new CNumNode(Math.Tan(a.Eval()));
								}
							return a;
						}
					throw new Exception(Dictionary.Get("Neznámá funkce \"" + laString + "\"", "Unknown function \"" + laString + "\"", "Unbekannte Funktion \"" + laString + "\"", "Fonction \"" + laString + "\" inconnue"));
				default:
					// Any other token in factor position, such as an operator, ')', the end of the
					// text or Error, throws; "2*" therefore fails.
					throw new Exception(Dictionary.SyntaxError);
			}
		}

		public CNode Translate(string text)
		{
			// Empty text gives the constant 0 without tokenizing.
			CNode a = new CNumNode(0);
			if (text == "") return a;
			this.text = text;

			// Translate must run before the parser methods, since it sets text, the position and
			// the first lookahead; i = -1 makes the first NextToken read index 0.
			i = -1;
			token = NextToken();
			return E();
		}

		/// <summary>
		/// The value of a formula such as "2*(3+1)"; a malformed formula throws.
		/// </summary>
		public double ToDouble(string text)
		{
			return Translate(text).Eval();
		}

		public int ToInt32(string text)
		{
			// Convert.ToInt32 rounds to the nearest integer with ties to even (2.5 gives 2, 3.5
			// gives 4) and throws OverflowException for out-of-range values.
			return Convert.ToInt32(ToDouble(text));
		}

		/// <summary>
		/// As ToDouble, but 0 for a formula that cannot be evaluated.
		/// </summary>
		public double ToDouble_NoError(string text)
		{
			try { return ToDouble(text); }
			catch { return 0; }
		}

		public int ToInt32_NoError(string text)
		{
			// Any exception, overflow included, gives 0.
			try { return ToInt32(text); }
			catch { return 0; }
		}
	}



	public class MultipleCommand
	{
		/// <summary>
		/// Statements run in the order they were added; files and dirs are removed only by Commit.
		/// </summary>
		private ArrayList queries = new ArrayList();
		private ArrayList files = new ArrayList();
		private ArrayList dirs = new ArrayList();

		public MultipleCommand() { }

		public void Add(string query)
		{
			queries.Add(query);
		}

		public void Add(ArrayList array)
		{
			for (int c = 0; c < array.Count; c++)
				queries.Add(array[c]);
		}

		public void DeleteFile(string path)
		{
			files.Add(path);
		}

		public void DeleteDirectory(string path)
		{
			dirs.Add(path);
		}

		/// <summary>
		/// Deletes the queued files first, then the folders, skipping missing paths and ignoring
		/// failures; it runs no SQL.
		/// </summary>
		public void Commit()
		{
			for (int c = 0; c < files.Count; c++)
				if (System.IO.File.Exists(files[c].ToString()))
					try
					{
						System.IO.File.Delete(files[c].ToString());
					}
					catch { }
			for (int c = 0; c < dirs.Count; c++)
				if (System.IO.Directory.Exists(dirs[c].ToString()))
					try
					{
						System.IO.Directory.Delete(dirs[c].ToString(), true);
					}
					catch { }
		}

		public void Execute(System.Data.SqlClient.SqlCommand cmd)
		{
			int c = 0;
			try
			{
				// c stays at the failing index so the catch can name that statement; the
				// statements before it have already run on cmd.
				for (c = 0; c < queries.Count; c++)
				{
					cmd.CommandText = queries[c].ToString();
					cmd.ExecuteNonQuery();
				}
			}
			catch (Exception x)
			{
				// The new message is "statement: original message"; the original exception type is
				// not kept.
				throw new Exception(queries[c].ToString() + ": " + x.Message);
			}
		}

		public void Execute()
		{
			System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(Conn.ConnectionString);
			conn.Open();
			// All statements share one transaction, and files and folders are deleted only after
			// trans.Commit succeeds, so a failing statement rolls everything back and nothing is
			// deleted.
			System.Data.SqlClient.SqlTransaction trans = conn.BeginTransaction();
			System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
			cmd.Connection = conn;
			cmd.Transaction = trans;
			cmd.CommandTimeout = 0; // neomezene
			try
			{
				Execute(cmd);
				trans.Commit();
				Commit();
			}
			catch (Exception x)
			{
				trans.Rollback();
				cmd.Dispose();
				conn.Close();
				conn.Dispose();
				throw x;
			}
			cmd.Dispose();
			conn.Close();
			conn.Dispose();
		}

		public void Execute_IgnoreErrors(System.Data.SqlClient.SqlCommand cmd)
		{
			// Each statement runs on its own; a failing one is skipped, the rest still run, and
			// the queued deletions happen regardless.
			for (int c = 0; c < queries.Count; c++)
				try
				{
					cmd.CommandText = queries[c].ToString();
					cmd.ExecuteNonQuery();
				}
				catch { }
			Commit();
		}

		public void Execute_IgnoreErrors()
		{
			// There is no transaction here, so each statement takes effect as soon as it runs.
			System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(Conn.ConnectionString);
			conn.Open();
			System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
			cmd.Connection = conn;
			cmd.CommandTimeout = 0; // neomezene
			Execute_IgnoreErrors(cmd);
			conn.Close();
			conn.Dispose();
		}
	}
}
