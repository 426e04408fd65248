using System;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.IO;
using System.Collections;

namespace DravaTor.C
{
	/// <summary>
	/// Analizator pretrazivanja. Obavlja analizu nad svakim stupcem forme i kreira
	/// uvjete pretrazivanja. Slijed rada analizatora je slijedeci:
	/// - izvrsi se SearchAnalyzer.Eval
	/// - ukoliko je u razmatranje dosla File kolona, traze se
	///   nazivi datoteka koji odgovaraju rijecima
	/// - za File kolone s dokumentima trazi se u indeksima operativnog
	///   sustava s aspekta kljucnih rijeci
	/// </summary>
	public class SearchAnalyzer
	{
		/// <summary>
		/// Columns under analysis. The table stays null until the first Include, and while it is
		/// null Eval and Eval2 return without doing anything.
		/// </summary>
		DataTable columns;
		
		private void Init()
		{
			if (columns == null)
			{
				// Column order must match the object arrays in the Include overloads. The last
				// column, "files", is filled only by Eval2.
				columns = new DataTable();
				columns.Columns.Add("columnid", typeof(int));
				columns.Columns.Add("name");
				columns.Columns.Add("dbname");
				columns.Columns.Add("dbname2");
				columns.Columns.Add("alias");
				columns.Columns.Add("type");
				columns.Columns.Add("validation");
				columns.Columns.Add("files");
			}
		}

		/// <summary>
		/// Best practice pri upotrebi objekta.
		/// </summary>
		public void Dispose()
		{
			if (columns != null)
			{
				columns.Dispose();
				columns = null;
			}
		}

		/// <summary>
		/// Stupci u analizi.
		/// </summary>
		public DataTable Columns
		{
			get
			{
				return columns;
			}
		}

		/// <summary>
		/// Database condition. Eval2 rebuilds it.
		/// </summary>
		StringBuilder c1 = new StringBuilder();

		/// <summary>
		/// Uvjet za upit na bazu.
		/// </summary>
		public string DbCondition
		{
			get
			{
				return c1.ToString();
			}
		}

		/// <summary>
		/// View filter condition, built in step with c1 but using aliases and Access syntax.
		/// </summary>
		StringBuilder c2 = new StringBuilder();

		/// <summary>
		/// Uvjet za filtriranje pogleda.
		/// </summary>
		public string ViewCondition
		{
			get
			{
				return c2.ToString();
			}
		}

		/// <summary>
		/// Ubacuje stupac po kojem ide upit.
		/// </summary>
		/// <param name="ci">Info o stupcu.</param>
		/// <param name="qb">Upit.</param>
		public void Include(ColumnInfo ci, QueryBuilder qb)
		{
			Init();

			// neposredno SQL zvjezdica ne ubacuje - i ne prozivodi gresku
			if (ci.ID != 0)
			{
				columns.Rows.Add(new object[]
				{
					ci.ID, ci.Name, ci.DbName, ci.DbName2(qb, false),
					ci.DbName2(qb, true), ci.Type, ci.Validation, ""
				});
			}
		}

		/// <summary>
		/// Ubacuje stupac po kojem ide upit iz DataRow-a.
		/// </summary>
		/// <param name="column">Redak stupca iz db-a.</param>
		public void Include(DataRow column)
		{
			Init();

			columns.Rows.Add(new object[]
			{
				column["columnid"], column["name"], column["dbname"],
				column["dbname2"], column["alias"], column["type"],
				column["validation"], ""
			});
		}

		/// <summary>
		/// Ubacuje stupac u analizu.
		/// </summary>
		/// <param name="dbname">Naziv polja / kolone na nizskom nivou</param>
		/// <param name="type">Naziv tipa.</param>
		/// <param name="validation">Validacija.</param>
		public void Include(string dbname, string type, string validation)
		{
			Init();

			// A column added by name gets id 0, and its name is used as name, dbname, dbname2 and
			// alias.
			columns.Rows.Add(new object[]
			{
				0, dbname, dbname, dbname, dbname,
				type, validation, ""
			});
		}

		/// <summary>
		/// Nad ubacenim stupcima razmatra pravila da li je search
		/// kompatibilan i ubacuje ih radi pretrazivanja ili ne.
		/// </summary>
		/// <param name="search">Uvjeti.</param>
		/// <param name="qb">Ubacivanje u upit.</param>
		/// <param name="user">Ulogirani korisnik. Za dohvat riječi 'and' i 'or'.</param>
		public void Eval(string search, QueryBuilder qb, User user)
		{
			if (columns == null)
				return;

			string[] words = Search.Words(search);
			// Words are lowercased before they are compared with these entries, so an entry
			// matches only in its lowercase form.
			string kwand = user.Dictionary[61]; // and
			string kwor = user.Dictionary[707]; // or

			// Attachment columns always join the query, whatever the words are, because Eval2
			// reads their link values to find files.
			foreach (DataRow row in columns.Rows)
			{
				if (NgType.IsAttachment(row["type"].ToString())) // ostali se tipovi odreduju u FILE-u
				{
					qb.Include(row);
				}
			}

			foreach (string word in words)
			{
				if (word.ToLower() != kwand && word.ToLower() != kwor)
				{
					foreach (DataRow row in columns.Rows)
					{
						string type;

						// A parse attempt only decides whether the column joins the query. String
						// columns join for any word that is not a connective. Types for which
						// GetType returns null are skipped.
						if ((type = DbType.GetType(row["type"].ToString(), row["validation"].ToString())) != null)
						switch (type)
						{
							case "String":
								qb.Include(row);
								break;

							case "Integer":
								try
								{
									int.Parse(word);
									qb.Include(row);
								}
								catch
								{}
								break;

							case "Double":
								try
								{
									// Dots are turned into commas, so a word parses only if the
									// current culture reads a comma as the decimal separator.
									double.Parse(word.Replace(".", ","));
									qb.Include(row);
								}
								catch
								{}
								break;

							case "Date":
								try
								{
									DateTime.Parse(word, Parser.DateCulture);
									qb.Include(row);
								}
								catch
								{}
								break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Nakon izvrsenja upita u datatable provjerava File kolone i kljucne rijeci
		/// te slaze uvjete za bazu i za pogled.
		/// </summary>
		/// <param name="search">Uvjeti.</param>
		/// <param name="data">Rezultat prethodnog QueryBuilder.DataTable.</param>
		/// <param name="qb">Upit.</param>
		/// <param name="DbCondition">Uvjeti za filtriranje.</param>
		/// <param name="sc">Sortiranje.</param>
		/// <param name="sd">Smjer sortiranja.</param>
		/// <param name="user">Ulogirani korisnik. Za dohvat riječi 'and' i 'or'.</param>
		/// <param name="conn">Konekcija.</param>
		public void Eval2(string search, DataTable data, QueryBuilder qb, string DbCondition, ColumnInfo sc, string sd, User user, DbConnection conn)
		{
			if (columns == null)
				return;

			// Both conditions are reset on every call.
			c1 = new StringBuilder();
			c2 = new StringBuilder();
			string[] words = Search.Words(search);
			string kwand = user.Dictionary[61]; // and
			string kwor = user.Dictionary[707]; // or

			// files

			if (data != null && qb != null && qb.ID > 0)
			{
				// sb1 and sb2 are built once, for the first attachment column that has hits, and
				// are reused for the other columns.
				StringBuilder sb1 = null;
				StringBuilder sb2 = null;

				foreach (DataRow row in columns.Rows)
				{
					if (NgType.IsAttachment(row["type"].ToString())) // ostali se tipovi odreduju u FILE-u
					{
						string alias = row["alias"].ToString();

						// prebaci sve linkove u sectore pogodaka
						DataView view = qb.DataView(data, " AND " + alias + " > 0", sc, null, sd);

						// Only rows with a link value above 0 are considered.
						if (view.Count != 0)
						{
							// ako je previse redaka, datoteke se dohvacaju jednim upitom
							if (view.Count > 100)
							{
								// With more than 100 linked rows, filenames come from one join
								// with sfiles under DbCondition instead of an IN list. The id
								// column is renamed to the alias so that later filters by alias
								// still work.
								string f = row["dbname2"].ToString();

								if (f.IndexOf('.') == -1)
									f = qb.FormInfo.DbName + "." + f;

								view = Data.Get("SELECT sfiles.id, sfiles.filename FROM " + qb.FormInfo.DbName + qb.Join + " INNER JOIN sfiles ON " + f + " = sfiles.id" + QueryBuilder.WHERE(DbCondition, false), "", "", conn);
								view.Table.Columns[0].ColumnName = alias;
							}
							else
							{
								// dohvati sva filename koji im odgovaraju
								StringBuilder sb = new StringBuilder();
								foreach (DataRowView rowView in view)
								{
									if (sb.Length != 0)
										sb.Append(",");

									sb.Append(rowView[alias]);
								}

								DataTable filenames = Data.Get("SELECT id, filename FROM sfiles WHERE id IN (" + sb.ToString() + ")", conn);
								Hashtable hash = Data.Hashtable(filenames);

								// The filename column is added to data itself, so all attachment
								// columns share it.
								if (!data.Columns.Contains("filename"))
									data.Columns.Add("filename");

								// spremi ih, u novi stupac

								foreach (DataRowView rowView in view)
								{
									// An id with no sfiles row gets a DBNull filename.
									DataRow row2 = Data.DataRow(hash, rowView[alias]);
									rowView["filename"] = (row2 != null ? row2["filename"] : DBNull.Value);
								}

								filenames.Dispose();
								filenames = null;
							}

							// reduciraj meni dokumente s obzirom na and/or
							if (sb1 == null)
							{
								// Each word becomes a filename LIKE term. A connective sets the
								// link for the terms after it, and AND is the default. For
								// example, "a or b c" gives LIKE a OR LIKE b OR LIKE c.
								sb1 = new StringBuilder();

								string link = "AND";
								foreach (string word in words)
								{
									if (word.ToLower() == kwand)
										link = "AND";
									else
										if (word.ToLower() == kwor)
											link = "OR";
										else
									{
										if (sb1.Length != 0)
											sb1.Append(" " + link + " ");

										sb1.Append("filename LIKE " + ParserSql.ToString(word, true, true, DbDriver.Access));
									}
								}
							}

							StringBuilder files = new StringBuilder();
							DataView view2 = new DataView(view.Table, alias + " > 0 AND (" + sb1.ToString() + ")", view.Sort, DataViewRowState.CurrentRows);

							foreach (DataRowView vw in view2)
							{
								if (files.Length != 0)
									files.Append(",");

								files.Append(vw[alias]);
							}

							// ako je keyword sadrzi li rijeci
							if (row["type"].ToString() == "File" && Sys.Catalog != "")
							{
								// Full-text lookup runs only for type "File" when a catalog is
								// set, and only for the listed extensions. Index entries are named
								// id plus extension.
								ArrayList files2 = new ArrayList();
								foreach (DataRowView view3 in view)
								{
									string extension = Path.GetExtension(view3["filename"].ToString()).ToLower();

									switch (extension)
									{
										case ".htm":
										case ".html":
										case ".eml":
										case ".xml":
										case ".txt":
										case ".doc":
										case ".xls":
										case ".pdf":
											files2.Add(view3[alias] + extension);
											break;
									}
								}

								if (files2.Count != 0)
								{
									if (sb2 == null)
									{
										sb2 = new StringBuilder();

										string link = "AND";
										// Single-letter words are merged into their neighbours.
										// Terms that contain a space are quoted as phrases.
										foreach (string word in FulltextWords(words))
										{
											if (word.ToLower() == kwand)
												link = "AND";
											else
												if (word.ToLower() == kwor)
													link = "OR";
												else
												{
													if (sb2.Length != 0)
														sb2.Append(" " + link + " ");

													sb2.Append(word.IndexOf(' ') == -1 ? word : "\"" + word + "\"");
												}
										}
									}

									StringBuilder whr = new StringBuilder();
									for (int i = 0; i < files2.Count; i++)
									{
										if (whr.Length != 0)
											whr.Append(" OR ");

										whr.Append("filename = " + ParserSql.ToString(files2[i]));

										// 100 je neki limit
										if ((i != 0 && i % 100 == 0) || i == files2.Count - 1)
										{
											string query = "SELECT filename FROM SCOPE() AS fulltext WHERE (" + whr.ToString() + ") AND CONTAINS('" + sb2.ToString().Replace("'", "''") + "') > 0";
											whr = new StringBuilder();

											// index server baza
											try
											{
												// A failing batch is logged and skipped, so hits
												// from the other batches still count.
												OleDbConnection conn2 = new OleDbConnection("Provider=MSIDXS;Data Source=" + Sys.Catalog);
												DataSet ds = new DataSet();
												OleDbDataAdapter da = new OleDbDataAdapter(query, conn2);
												da.Fill(ds, "fulltext");
												da.Dispose();

												foreach (DataRow row2 in ds.Tables[0].Rows)
												{
													if (files.Length != 0)
														files.Append(",");

													// The id is the part of the indexed filename before
													// the first dot.
													files.Append(row2[0].ToString().Split('.')[0]);
												}

												foreach (DataTable dt in ds.Tables)
													dt.Dispose();

												ds.Dispose();
												ds = null;
											}
											catch (Exception ex)
											{
												Log.WriteToLogsDirectory("Fulltext", ex.Message + "; " + query);
											}
										}
									}
								}
							}

							// A comma-separated list of ids from filename matches and full-text
							// hits. It may contain duplicates.
							if (files.Length != 0)
								row["files"] = files.ToString();

							view2.Dispose();
							view2 = null;
						}
						view.Dispose();
						view = null;
					}
				}
			}

			// qb 2

			string link2 = "AND";
			// For each non-connective word, its alternatives across all columns are joined with
			// OR. These groups are joined by the most recent connective.
			foreach (string word in words)
			{
				if (word.ToLower() == kwand)
					link2 = "AND";
				else
					if (word.ToLower() == kwor)
						link2 = "OR";
					else
					{
						StringBuilder sb1 = new StringBuilder();
						StringBuilder sb2 = new StringBuilder();

						foreach (DataRow row in columns.Rows)
						{
							string type;

							if ((type = DbType.GetType(row["type"].ToString(), row["validation"].ToString())) != null)
							switch (type)
							{
								case "String":
									string str = word;
									bool[] caseInsensitives = new bool[]{true, true};

									if (sb1.Length != 0)
									{
										sb1.Append(" OR ");
										sb2.Append(" OR ");
									}

									// A leading or trailing '|' is stripped and clears the
									// matching flag for that side. A lone '|' stays as it is, and
									// "||" loses only its first bar.
									if (str.Length > 1 && str[0] == '|')
									{
										str = str.Substring(1);
										caseInsensitives[0] = false;
									}

									if (str.Length > 1 && str[str.Length - 1] == '|')
									{
										str = str.Substring(0, str.Length - 1);
										caseInsensitives[1] = false;
									}

									sb1.Append(row["dbname2"] + " LIKE " + ParserSql.ToString(str, caseInsensitives[0], caseInsensitives[1], conn.Driver));
									sb2.Append(row["alias"] + " LIKE " + ParserSql.ToString(str, caseInsensitives[0], caseInsensitives[1], DbDriver.Access));
									break;

								case "Integer":
									if (NgType.IsAttachment(row["type"].ToString()))
									{
										// Attachment columns match by the id list from the file
										// pass. When no file matched, continue skips the column.
										if (row["files"].ToString().Length == 0)
											continue;

										if (sb1.Length != 0)
										{
											sb1.Append(" OR ");
											sb2.Append(" OR ");
										}

										sb1.Append(row["dbname2"] + " IN (" + row["files"] + ")");
										sb2.Append(row["alias"] + " IN (" + row["files"] + ")");
									}
									else
										try
										{
											int i = int.Parse(word);

											if (sb1.Length != 0)
											{
												sb1.Append(" OR ");
												sb2.Append(" OR ");
											}

											sb1.Append(row["dbname2"] + " = " + i);
											sb2.Append(row["alias"] + " = " + i);
										}
										catch
										{}
									break;

								case "Double":
									try
									{
										double d = double.Parse(word.Replace(".", ","));

										if (sb1.Length != 0)
										{
											sb1.Append(" OR ");
											sb2.Append(" OR ");
										}

										sb1.Append(row["dbname2"] + " = " + d.ToString().Replace(",", "."));
										sb2.Append(row["alias"] + " = " + d.ToString().Replace(",", "."));
									}
									catch
									{}
									break;

								case "Date":
									try
									{
										// za access je hardkodiran format

										DateTime dt = DateTime.Parse(word, Parser.DateCulture);

										if (sb1.Length != 0)
										{
											sb1.Append(" OR ");
											sb2.Append(" OR ");
										}

										// A time of exactly midnight means the whole day, so the
										// range runs from dt to the next day.
										if (dt.Hour == 0 && dt.Minute == 0)
										{
											sb1.Append(ParserSql.Date(row["dbname2"].ToString(), dt, dt.AddDays(1), user.Settings.DateFormat, conn.Driver));
											sb2.Append(ParserSql.Date(row["alias"].ToString(), dt, dt.AddDays(1), null, DbDriver.Access));
										}
										else
										{
											sb1.Append(row["dbname2"] + " = " + ParserSql.ToDateTime(dt, user.Settings.DateFormat, conn.Driver));
											sb2.Append(row["alias"] + " = " + ParserSql.ToDateTime(dt, null, DbDriver.Access));
										}
									}
									catch
									{}
									break;
							}
						}

						// A word that fits no column adds nothing, so it neither narrows nor
						// widens the result.
						if (sb1.Length != 0)
						{
							if (c1.Length != 0)
							{
								c1.Append(" " + link2 + " ");
								c2.Append(" " + link2 + " ");
							}

							c1.Append("(" + sb1.ToString() + ")");
							c2.Append("(" + sb2.ToString() + ")");
						}
					}
			}

			// ovdje mora biti AND

			if (c1.Length != 0)
			{
				// The leading " AND " lets callers append the condition to an existing WHERE.
				c1 = new StringBuilder(" AND (" + c1.ToString() + ")");
				c2 = new StringBuilder(" AND (" + c2.ToString() + ")"); 
			}
			else
				if (search.Length != 0)
			{
				c1 = new StringBuilder(" AND 0=2"); // ne vrati ništa ako je netko krivo upisao
				c2 = new StringBuilder(" AND 0=2"); // ne vrati ništa ako je netko krivo upisao
			}
		}
		
		/// <summary>
		/// Naslov prozora za search.
		/// </summary>
		/// <param name="title">Naslov forme.</param>
		/// <param name="n">Broj dokumenata koji odgovaraju vrijednostima.</param>
		/// <param name="user">Ulogirani korisnik.</param>
		/// <returns>Vraca naslov prozora.</returns>
		public static string Title(string title, int n, User user)
		{
			string occurrence;

			// Only n = 2, 3 and 4 take the second form. Values such as 0, 5, 22 and 100 take the
			// third.
			switch (n)
			{
				case 1:
					occurrence = user.Dictionary[369]; // 'pojava'
					break;

				case 2:
				case 3:
				case 4:
					occurrence = string.Format(user.Dictionary[370], n); // pojave
					break;

				default:
					occurrence = string.Format(user.Dictionary[371], n);
					break;
			}
			
			return user.Join(" ", title, "<span style=\"font-weight:normal\">(" + occurrence + ")</span>");
		}

		/// <summary>
		/// Prebaci rijeci s jednim slovom unazad ili unaprijed.
		/// </summary>
		/// <param name="words">Sve rijeci.</param>
		/// <returns>Spojene rijeci.</returns>
		private static ArrayList FulltextWords(string[] words)
		{
			ArrayList words2 = new ArrayList();
			foreach (string word in words)
				words2.Add(word);

			// A single-letter word is joined to the next word, or to the previous one if it is
			// last. For example, {"a","b","cd"} becomes {"a b","cd"}. Connectives of one letter
			// are merged as well.
			for (int i = 0; i < words2.Count; i++)
			{
				if (words2[i].ToString().Length == 1)
				{
					if (i + 1 < words2.Count)
					{
						words2[i + 1] = words2[i] + " " + words2[i + 1];
						words2.RemoveAt(i);
						--i;
					}
					else
						if (i - 1 >= 0)
					{
						words2[i - 1] = words2[i - 1] + " " + words2[i];
						words2.RemoveAt(i);
						--i;
					}
				}
			}

			return words2;
		}

		/// <summary>
		/// Boldanje rezultata kod simple searcha.
		/// </summary>
		/// <param name="value">Ulazna vrijednost.</param>
		/// <param name="words">Dijelovi koje treba definirati kao result.</param>
		/// <returns>Nova vrijednost.</returns>
		public static string FulltextResult(string value, string[] words)
		{
			if (value.Length == 0)
				return value;

			// Text with no angle brackets is highlighted as a whole.
			if (value.IndexOf('<') == -1 && value.IndexOf('>') == -1)
				return FulltextResult2(value, words);

			bool inTag = false;
			int p = 0;

			// Only text between tags is highlighted. i moves forward by the growth of the replaced
			// segment, so scanning resumes at the same '<'.
			for (int i = 0; i < value.Length; i++)
			{
				if (value[i] == '<')
				{
					if (!inTag && i > p)
					{
						string str;
						value = value.Substring(0, p) + (str = FulltextResult2(value.Substring(p, i - p), words)) + value.Substring(i);
						i += str.Length - (i - p);
					}

					inTag = true;
				}
				else
					if (value[i] == '>')
				{
					inTag = false;
					p = i + 1;
				}
			}

			// Handles text after the last closing '>'.
			if (!inTag && p > 0 && p < value.Length)
				value = value.Substring(0, p) + FulltextResult2(value.Substring(p), words);

			return value;
		}

		/// <summary>
		/// FulltextResult pod fja.
		/// </summary>
		/// <param name="value">Ulazna vrijednost.</param>
		/// <param name="words">Dijelovi koje treba bolad-ati.</param>
		/// <returns>Novi string.</returns>
		private static string FulltextResult2(string value, string[] words)
		{
			if (value.Length == 0)
				return value;

			foreach (string word in words)
			{
				if (word.Length != 0)
				{
					int i = 0;
					// The search runs on the lowercased value, so only words without uppercase
					// letters can match.
					while (i < value.Length && (i = value.ToLower().IndexOf(word, i)) != -1)
					{
						value = value.Substring(0, i) + "<b>" + value.Substring(i, word.Length) + "</b>" + value.Substring(i + word.Length);
						// Skips the inserted "<b>" (3) and "</b>" (4) plus the word, so the same
						// hit is not wrapped twice. For example, a two-letter hit at 5 resumes the
						// search at 14.
						i += 3 + word.Length + 4;
					}
				}
			}

			return value;
		}
	}
}
