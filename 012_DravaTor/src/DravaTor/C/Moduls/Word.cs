/*
 * Builds Word documents with Aspose.Word, either from a stored template or from a blank document
 * backed by a temp file. It fills them by appending tables from data, or by filling merge fields
 * whose names are wrapped in '#'. Open must run first, because it creates the document and the
 * DocumentBuilder that every other member writes through. InsertValues tries the form columns, the
 * row's own columns, dates, filters, variables and PrintColumns in that order, and the shared
 * written flag set by Write ends the search for a field. Save writes to the path Open recorded,
 * and Flush passes that path to Attachment.Flush.
 */
using System;
using System.Data;
using System.Web;
using System.Text.RegularExpressions;
using System.IO;
using System.Collections;
using System.Security.Cryptography;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor;
using Aspose.Word;

namespace DravaTor.C.Moduls
{
	class Word
	{
		/// <summary>
		/// This is the file Open read, or the temp file it registered; Save overwrites it and Flush
		/// sends it.
		/// </summary>
		string path;
		/// <summary>
		/// Holds the licence state read at construction; when false, Write puts "demo " before
		/// every value it fills.
		/// </summary>
		bool officeword;
		DbConnection conn;
		User user;
		Document document;
		DocumentBuilder builder;

		public static bool Licence { get { return C.Licence.Get("OfficeWord"); } }

		/// <summary>
		/// InsertValues casts the items to PrintColumn and matches them by fields shaped like type
		/// plus index, then "#.#", then a column name.
		/// </summary>
		public ArrayList PrintColumns = new ArrayList();
		public bool done = false;
		/// <summary>
		/// Write sets this to true; InsertValues clears it for each field and checks it after each
		/// lookup stage, so later stages are skipped.
		/// </summary>
		bool written;

		public Word(User user, DbConnection conn)
		{
			officeword = Licence;
			this.conn = conn;
			this.user = user;
			// The Aspose licence file is applied only when it exists under Config in the root
			// path.
			string licPath = System.Config.RootPath + "Config" + Path.DirectorySeparatorChar + "Aspose.Word.lic";
			if (File.Exists(licPath)) new Aspose.Word.License().SetLicense(licPath);
		}
		public void Open(string path)
		{
			// With a null path, a blank document is started and a temp file is registered through
			// Temp.Add, so Save still has a target.
			if (path == null)
			{
				Temp.Add(this.path = Path.GetTempFileName(), conn);
				document = new Document();
			}
			else
			{
				// The source file is read fully into memory, and its path is kept, so Save writes
				// back over it.
				document = new Document(new MemoryStream(Files.ReadStream(this.path = path)));
			}
			builder = new DocumentBuilder(document);
		}
        /// <summary>
        /// Writes one table: a bold header row of column names, then one row per data row filled
        /// from each cell's ToString. It also sets 10-point margins and landscape orientation on
        /// the current page setup.
        /// </summary>
        public void DataTable_To_Word(System.Data.DataTable data)
        {
            builder.StartTable();
            int c, r;
            for (c = 0; c < data.Columns.Count; c++)
            {
                builder.InsertCell();

                builder.Font.Bold = true;
                builder.Write(data.Columns[c].ColumnName);
            }
 			builder.PageSetup.LeftMargin = builder.PageSetup.RightMargin = builder.PageSetup.TopMargin = builder.PageSetup.BottomMargin = 10;
			builder.PageSetup.Orientation = Aspose.Word.Orientation.Landscape;
			builder.EndRow();

            // Bold is switched off after the header row; otherwise every data cell would inherit
            // it.
            builder.Font.Bold = false;
            for (r = 0; r < data.Rows.Count; r++)
            {
                for (c = 0; c < data.Columns.Count; c++)
                {
                    builder.InsertCell();
                    builder.Write(data.Rows[r][c].ToString());
                }
                builder.EndRow();
            }

            builder.EndTable();
        }
		/// <summary>
		/// For each data row, writes a two-column table of label and value, with one row per entry
		/// in columns. Each entry supplies its name, dbname and type; the type picks HTML, image,
		/// file label or formatted text for the value.
		/// </summary>
		public void DataGrid_To_Word(QueryBuilder qb, System.Data.DataTable columns, System.Data.DataTable data)
		{
			builder.ParagraphFormat.LeftIndent = builder.ParagraphFormat.SpaceBefore = builder.ParagraphFormat.SpaceAfter = 2;

			int r;
			string val;
			int i;
			for (r = 0; r < data.Rows.Count; r++)
			{
				// A section break before every record except the first puts each record on its own
				// page.
				if (r != 0) builder.InsertBreak(BreakType.SectionBreakNewPage);

				foreach (DataRow column in columns.Rows)
				{
					builder.InsertCell();
					builder.Font.ClearFormatting();
					builder.Font.Bold = true;
					builder.Font.Size = 12;
					builder.Write(column["name"].ToString());
					builder.CellFormat.Width = 84.96;

					builder.InsertCell();
					builder.Font.ClearFormatting();
					builder.Font.Size = 12;
					builder.CellFormat.Width = 368.64;

					val = data.Rows[r][column["dbname"].ToString()].ToString();
					switch (column["type"].ToString())
					{
						case "RichTextBox":
							WriteHtml(val);
							break;
						case "Image":
							// Image values are attachment ids, and 0 means none; a failed image
							// insert is swallowed and the cell stays empty.
							i = Parser.ToInt32(val);
							if (i != 0) try { builder.InsertImage(DravaTor.C.Attachment.FilePath(i, user.Settings.RootPath, conn)); }
								catch { }
							break;
						case "File":
							// File values are shown as dictionary entry 345 followed by the
							// attachment's file name in parentheses.
							if (Parser.ToInt32(val) != 0) builder.Write(user.Join(" ", user.Dictionary[345], "(" + DravaTor.C.Attachment.FileName(Parser.ToInt32(val), conn) + ")"));
							break;
						default:
							builder.Write(Parser2.FormatValue(val, Parser2.GetInfo(qb.FormInfo, qb, data.Rows[r], column), column, false, null, user, conn));
							break;
					}

					builder.EndRow();
				}
				builder.EndTable();
			}
		}
		public void Save(bool protect)
		{
			// The protection type allows only revisions, so a protected document can be changed
			// only as tracked changes.
			if (protect) document.Protect(ProtectionType.AllowOnlyRevisions);
			document.Save(path);
		}
		public void Flush(Page page, string filename, DbConnection conn)
		{
			Attachment.Flush(page, path, filename, conn);
		}
		public void InsertValues(FormInfo fi, QueryBuilder qb, System.Data.DataTable columns, DataRow data, string date1, string date2, string filters, DataRow variables)
		{
			int p, q;
			string r;
			object d;
			foreach (string field in document.MailMerge.GetFieldNames())
			{
				if (field.StartsWith("#") && field.EndsWith("#"))
				{
					r = field.Substring(1, field.Length - 2);
					string f = null; if ((p = r.IndexOf('@')) != -1) { f = r.Substring(p + 1); r = r.Substring(0, p); }
					if (r == "") continue;

					written = false;
					if (data != null)
					{
						if (fi != null && columns != null)
						{
							foreach (DataRow column in columns.Rows)
							{
								if (column["dbname"].ToString() != "")
								{
									// Without joins, r is compared with dbname; when qb has joins,
									// it is compared with jdbname.
									if (r == column[qb == null || qb.Joins == null || qb.Joins.Count == 0 ? "dbname" : "jdbname".ToLower()].ToString())
									{
										// Passing null moves to the field and marks it written;
										// the switch then writes the content at the cursor.
										Write(field, null);
                                    	d=data[r];
										switch (column["type"].ToString())
										{
											case "RichTextBox":
												WriteHtml(d.ToString());
												break;
											case "Image":
												if (Parser.ToInt32(d) == 0) builder.Write("");
												else try { builder.InsertImage(DravaTor.C.Attachment.FilePath((int)d, user.Settings.RootPath, conn)); }
													catch { }
												break;
											case "File":
												if (Parser.ToInt32(d) == 0) builder.Write("");
												else builder.Write(user.Join(" ", user.Dictionary[345], "(" + DravaTor.C.Attachment.FileName((int)d, conn) + ")"));
												break;
											default:
												builder.Write(Html.Format(Parser2.FormatValue(d.ToString(), Parser2.GetInfo(fi, qb, data, column), column, false, null, user, conn), f, variables, user));
												break;
										}
										break;
									}
								}
							}
						}
						if (written) continue;

						// As a fallback, any column of the row's table whose lowercased name
						// equals r is used. Because r is not lowercased, a field name containing
						// capitals can't match here.
						foreach (DataColumn column in data.Table.Columns)
						{
							if (r == column.ColumnName.ToLower())
							{
								Write(field, Html.Format(data[column].ToString(), f, variables, user));
								break;
							}
						}
						if (written) continue;

						if (r == "identifiers")
						{
							Write(field, PrintColumn.Identifiers(data.Table));
							continue;
						}
					}

					if (r == "date1")
					{
						Write(field, Html.Format(date1, f, variables, user));
						continue;
					}
					if (r == "date2")
					{
						Write(field, Html.Format(date2, f, variables, user));
						continue;
					}

					// Filters are tab-separated, so "#f0#" gets the first part and "#f1#" the
					// second. The filters argument must not be null once a field reaches this
					// step.
					string[] filts = filters.Split(Convert.ToChar(0x9));
					for (p = 0; p < filts.Length; p++)
					{
						if (r == "f" + p)
						{
							Write(field, Html.Format(filts[p], f, variables, user));
							break;
						}
					}
					if (written) continue;

					if (r == "filters")
					{
						Write(field, Html.Format(String.Join(", ", filts), f, variables, user));
						continue;
					}

					// Variables are matched by exact column name; integer columns formatted as
					// "image" or "Image" are treated as attachment ids.
					if (variables != null)
						for (p = 0; p < variables.Table.Columns.Count; p++)
							if (r == variables.Table.Columns[p].ColumnName)
							{
								string type = DbType.GetType(variables.Table.Columns[p].DataType);
								if (type == "Integer")
								{
									if (f == "image" || f == "Image")
									{
										Write(field, "");
										int i = Parser.ToInt32(variables[p]);
										if (i == 0) break;
										try { builder.InsertImage(DravaTor.C.Attachment.FilePath(i, user.Settings.RootPath, conn)); }
										catch { }
										break;
									}
								}
								string s = Html.Format(variables[p].ToString(), f, variables, user);
								// Formatted text containing no '<' is written as plain text;
								// otherwise it is treated as HTML with CRLF turned into <br>.
								if (s.IndexOf('<') == -1)
								{
									Write(field, s);
									break;
								}
								s = s.Replace("\r\n", "<br>");
								Write(field, null);

								if (s.IndexOf('\t') == -1)
								{
									WriteHtml(s);
									break;
								}

								// Tab-separated HTML parts are inserted one by one with literal
								// tabs between them. For example, "a\tb<i>" becomes
								// WriteHtml("a"), then a tab, then WriteHtml("b<i>").
								string[] ss = s.Split('\t');
								for (int i = 0; i < ss.Length; i++)
								{
									if (i != 0) builder.Write("\t");
									WriteHtml(ss[i]);
								}
								break;
							}
					// This last stage runs only for names containing "#.#". For example, field
					// "#list2#.#amount#" gives r "list2#.#amount", which matches a PrintColumn of
					// type "List" with index 2 and column amount.
					if (!written)
					if (r.IndexOf("#.#") != -1)
					{
						foreach (PrintColumn pc in PrintColumns)
						{
							if (pc.data != null)
							{
								if (pc.columns != null)
								{
									foreach (DataRow column in pc.columns.Rows)
									{
										if (column["dbname"].ToString() != "")
										{
											if (r == pc.type.ToLower() + pc.index + "#.#" + column[qb == null || qb.Joins == null || qb.Joins.Count == 0 ? "dbname" : "jdbname"].ToString())
											{
												Write(field, null);
												// Every row of the PrintColumn's data goes into the
												// one field, separated by ", ".
												for (q = 0; q < pc.data.Rows.Count; q++)
												{
													d=pc.data.Rows[q][column[qb == null || qb.Joins == null || qb.Joins.Count == 0 ? "dbname" : "jdbname"].ToString()];
													if (q != 0) builder.Write(", ");
													switch (column["type"].ToString())
													{
														case "RichTextBox":
															WriteHtml(d.ToString());
															break;
														case "Image":
															if (Parser.ToInt32(d) == 0) builder.Write("");
															else try { builder.InsertImage(DravaTor.C.Attachment.FilePath((int)d, user.Settings.RootPath, conn)); }
																catch { }
															break;
														case "File":
															if (Parser.ToInt32(d) == 0) builder.Write("");
															else builder.Write(user.Join(" ", user.Dictionary[345], "(" + DravaTor.C.Attachment.FileName((int)d, conn) + ")"));
															break;
														default:
															builder.Write(Html.Format(Parser2.FormatValue(d.ToString(), Parser2.GetInfo(fi, qb, pc.data.Rows[q], column), column, false, null, user, conn), f, variables, user));
															break;
													}
												}
												break;
											}
										}
									}
								}
								if (written) break;

								foreach (DataColumn column in pc.data.Columns)
								{
									if (r == pc.type.ToLower() + pc.index + "#.#" + column.ColumnName.ToLower())
									{
										Write(field, null);
										for (q = 0; q < pc.data.Rows.Count; q++)
										{
											if (q != 0) builder.Write(", ");
											builder.Write(Html.Format(pc.data.Rows[q][column].ToString(), f, variables, user));
										}
										break;
									}
								}
								if (written) break;
							}
						}
						if (written) continue;
					}
				}
			}
		}
		/// <summary>
		/// The lazy pattern matches one tag at a time, and Singleline lets a tag span line breaks.
		/// </summary>
		static Regex r = new Regex("<.+?>", RegexOptions.Singleline);
		void Write(string field, string value)
		{
			builder.MoveToMergeField(field);
			if (!officeword) builder.Write("demo ");
			if (value != null) builder.Write(value);
			written = true;
		}
		/// <summary>
		/// First tries InsertHtml as given. If that throws, every tag is cut down to its name, so
		/// '&lt;font color=red&gt;' becomes '&lt;font&gt;', and the insert is retried; a second
		/// failure is not caught.
		/// </summary>
		void WriteHtml(string value)
		{
			try
			{
				builder.InsertHtml(value);
			}
			catch
			{
				int i = 0;
				Match m;
				string html = "";

				while (i < value.Length && (m = r.Match(value, i)).Success)
				{
					value = value.Substring(0, m.Index) + (html = "<" + value.Substring(m.Index + 1, m.Length - 2).Split(' ')[0] + ">") + value.Substring(m.Index + m.Length);
					i =m.Index + html.Length;
				}
				builder.InsertHtml(value);
			}
		}
	}
}
