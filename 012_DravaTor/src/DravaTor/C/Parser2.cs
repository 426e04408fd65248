/*
 * Turns stored field values into display text or HTML for grid rows, detail pages and mail,
 * according to the column's control type, validation, flags and the current user. The large
 * FormatValue overload does the work, and the smaller overloads read a column definition row or
 * ColumnInfo and pass its fields to it. GetInfo and IdAlias first find which joined form and
 * record a value belongs to, so that ids, owners and modify rights come from the right join.
 * Editable grid controls and foreign-key lookups share one ColumnInfoCollection kept in the
 * connection's Container, and FK calls FormatValue again to render the referenced record.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Xsl;

using DravaTor;

using DravaTor;

namespace DravaTor.C
{
	/// <summary>
	/// Stateless helpers except the typeCases table, which is built on the first FormatValue call
	/// and then reused by every later call.
	/// </summary>
	public class Parser2
	{
		/// <summary>
		/// Names the result column that holds the record id for a column's form. The main form, or
		/// a query without joins, uses plain "id"; a joined form uses "id" followed by a number
		/// derived from its join index.
		/// </summary>
		public static string IdAlias(FormInfo fi, QueryBuilder qb, DataRow column)
		{
			// A form value of -1, or the query's own form, means the column is not from a joined
			// table.
			if (qb == null || qb.Joins == null || qb.Joins.Count == 0 || (int)column["form"] == -1 || (int)column["form"] == fi.ID) return "id";

			#region jid
			// The join number comes from a "jid" column when the definition table has one, or else
			// from a "dbname2" prefix such as "J2.title": the text between "J" and the first dot,
			// here 2.
			int jid = 0;
			if (column.Table.Columns.Contains("jid"))
				jid = (int)column["jid"];
			else if (column.Table.Columns.Contains("dbname2"))
			{
				string dbname2 = column["dbname2"].ToString();
				if (dbname2.StartsWith("J"))
				{
					int i = dbname2.IndexOf('.');
					if (i != -1)
						jid = Parser.ToInt32(dbname2.Substring(1, i - 1));				
				}
			}
			#endregion

			// Join numbers 0 and 1 map straight to "id0" and "id1", while 2 and above skip one
			// suffix: 2 gives "id3" and 3 gives "id4". This is the same mapping as GetInfo below.
			return "id" + (jid < 2 ? jid : jid + 1);
		}

		/// <summary>
		/// Identifies the record a displayed value belongs to: its form, record id, owner user id
		/// and whether that form allows changes. FormatValue uses Owner and AllowModify in its
		/// visibility check.
		/// </summary>
		public class Info
		{
			public int Form = 0;
			public int ID = 0;
			public int Owner = 0;
			public bool AllowModify = true;
		}

		/// <summary>
		/// Finds the form, record id, owner and modify right for a value in a query row, taking
		/// joined columns into account.
		/// </summary>
		public static Info GetInfo(FormInfo fi, QueryBuilder qb, DataRow row, DataRow column)
		{
			Info info = new Info();
			// A column of the main form takes its id and "userid" straight from the row and its
			// modify right from the form.
			if (qb == null || qb.Joins == null || qb.Joins.Count == 0 || (int)column["form"] == -1 || (int)column["form"] == fi.ID)
			{
				info.Form = fi.ID;
				info.ID = Parser.ToInt32(row["id"]);
				info.Owner = Parser.ToInt32(row["userid"]);
				info.AllowModify = fi.AllowModify;
				return info;
			}

			#region jid
			// Join number derivation, kept identical to the one in IdAlias.
			int jid = 0;
			if (column.Table.Columns.Contains("jid"))
				jid = (int)column["jid"];
			else if (column.Table.Columns.Contains("dbname2"))
			{
				string dbname2 = column["dbname2"].ToString();
				if (dbname2.StartsWith("J"))
				{
					int i = dbname2.IndexOf('.');
					if (i != -1)
						jid = Parser.ToInt32(dbname2.Substring(1, i - 1));				
				}
			}
			#endregion

			info.Form = (int)column["form"];
			// Join 2 reads "id3", as in IdAlias, while the owner column uses the join number as
			// is, for example "userid2".
			info.ID = Parser.ToInt32(row["id" + (jid < 2 ? jid : jid + 1)]);
			info.Owner = Parser.ToInt32(row["userid" + jid]);

			// Joins are listed from index 0, so join number n is entry n - 1.
			DataRow ji = (DataRow)qb.Joins[jid - 1];
			// The join row caches the modify right: DBNull or -1 means not loaded yet. It is
			// loaded once and stored as 1 or 0, so later rows of the same query skip the lookup.
			if (ji["allowmodify"] == DBNull.Value || (int)ji["allowmodify"] == -1)
				ji["allowmodify"] = FormInfo.LoadAllowModify(Parser.ToInt32(ji["form"]), qb.user, qb.conn) ? 1 : 0;
			info.AllowModify = (int)ji["allowmodify"] == 1;
			return info;
		}

		/// <summary>
		/// Does the same as the other GetInfo overload but starts from a ColumnInfo. It finds the
		/// join by matching the column's form against each join's "form" value.
		/// </summary>
		public static Info GetInfo(QueryBuilder qb, DataRow row, ColumnInfo ci)
		{
			Info info = new Info();
			// Column ID 1 is treated like a main-form column, as are columns of the query's own
			// form.
			if (qb.Joins == null || qb.Joins.Count == 0 || ci.Form == qb.FormInfo.ID || ci.ID == 1)
			{
				info.Form = ci.Form;
				info.ID = Parser.ToInt32(row["id"]);
				info.Owner = Parser.ToInt32(row["userid"]);
				info.AllowModify = qb.FormInfo.AllowModify;
				return info;
			}

			// Only the first join whose form matches is used. If none matches, the returned Info
			// keeps its defaults: 0 ids and AllowModify true.
			for (int i = 0; i < qb.Joins.Count; i++)
			{
				DataRow r = (DataRow)qb.Joins[i];
				if (r["form"].ToString() == ci.Form.ToString())
				{
					info.Form = ci.Form;
					// Join position i corresponds to join number i + 1, so position 0 reads "id1",
					// position 1 reads "id3" and position 2 reads "id4".
					info.ID = Parser.ToInt32(row["id" + (i < 1 ? i + 1 : i + 2)]);
					info.Owner = Parser.ToInt32(row["userid" + (i + 1)]);

					// Uses the same lazy modify-right cache on the join row as the other overload.
					if (r["allowmodify"] == DBNull.Value || (int)r["allowmodify"] == -1)
						r["allowmodify"] = FormInfo.LoadAllowModify(ci.Form, qb.user, qb.conn) ? 1 : 0;
					info.AllowModify = (int)r["allowmodify"] == 1;
					break;
				}
			}
			return info;
		}

		/// <summary>
		/// Linear scan of the view that compares each row's field as a string. It returns true on
		/// the first match and false for an empty view.
		/// </summary>
		public static bool Contains(DataView view, string dbname, string value)
		{
			foreach (DataRowView row in view)
				if (row[dbname].ToString() == value)
				{
					return true;
				}
			return false;
		} 

		/// <summary>
		/// Returns an empty string for an empty value or for text that DateTime.Parse cannot read,
		/// instead of throwing.
		/// </summary>
		public static string FormatDate(object value, bool weekNumber, User user)
		{
			if (value.ToString().Length == 0) return "";
			try
			{
				return user.FormatDate(DateTime.Parse(value.ToString()), weekNumber);
			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// Parses with Parser.ToDateTime2 instead of DateTime.Parse. It has no week-number option,
		/// and any failure gives an empty string.
		/// </summary>
		public static string FormatDate_Picker(string value, User user)
		{
			if (value.Length == 0) return "";
			try
			{
				return user.FormatDate(Parser.ToDateTime2(value));
			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// Produces the 24-hour clock time, so a value parsed as 2:05 PM becomes "14:05". Empty or
		/// unparsable input gives "".
		/// </summary>
		public static string FormatTime(object value)
		{
			if (value.ToString().Length == 0) return "";
			try
			{
				return DateTime.Parse(value.ToString()).ToString("HH:mm");
			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// Takes its input from Parser.ToDateTime2; otherwise it works like FormatTime.
		/// </summary>
		public static string FormatTime_Picker(string value)
		{
			if (value.Length == 0) return "";
			try
			{
				return Parser.ToDateTime2(value).ToString("HH:mm");
			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// Formats DateTime values as dates. Any other value is turned into a string and passed
		/// through the user's tag removal.
		/// </summary>
		public static string FormatValue(object value, User user)
		{
			return value is DateTime ?
				Parser.FormatDateTime(value, user) :
				user.RemoveUnsafeTags(value.ToString());
		}

		/// <summary>
		/// Grid is a row in a list, where in-place editing controls can appear; Detail is a
		/// single-record view. Some branches of FormatValue differ by style.
		/// </summary>
		public enum ValueStyle
		{
			Grid,
			Detail,
		}

		/// <summary>
		/// Builds a lookup address for the business registry, with the value appended as the query
		/// parameter. Callers URL-encode it first.
		/// </summary>
		public static string Url_Ares(string value)
		{
			return "http://wwwinfo.mfcr.cz/cgi-bin/ares/ares_es.cgi?ico=" + value + "&xml=1";
		}

		/// <summary>
		/// Builds a RIPE database whois search address for the given text, which callers
		/// URL-encode.
		/// </summary>
		public static string Url_RipeNet(string value)
		{
			return "http://www.ripe.net/fcgi-bin/whois?searchtext=" + value;
		}


		/// <summary>
		/// Maps control type names to the case numbers of FormatValue's switch. It is null until
		/// the first call.
		/// </summary>
		private static Hashtable typeCases = null;

		/// <summary>
		/// Decides whether a URL value may be rendered as a link. Text without a colon, or with
		/// '/', '?' or '#' before the first colon, counts as relative and is allowed, so "a/b:c"
		/// passes while "javascript:x" does not. Otherwise the scheme before the colon, lowercased,
		/// must be one of the listed standard schemes.
		/// </summary>
		private static bool IsLinkScheme(string url)
		{
			int colon = url.IndexOf(':');
			if (colon == -1) return true;
			int sep = url.IndexOfAny(new char[] { '/', '?', '#' });
			if (sep != -1 && sep < colon) return true;
			string scheme = url.Substring(0, colon).Trim().ToLower();
			return scheme == Uri.UriSchemeHttp || scheme == Uri.UriSchemeHttps || scheme == Uri.UriSchemeFtp ||
				scheme == Uri.UriSchemeMailto || scheme == Uri.UriSchemeNews || scheme == Uri.UriSchemeNntp || scheme == Uri.UriSchemeFile;
		}

		public static string FormatValue(ValueStyle style, string value, int form, int id, int owner, int columnid, string name, string dbname, string type, string validation, string symbol, bool readOnly, bool hidden, bool dayPrefix, bool time, bool weekNumber, bool editmode, string def, bool visible, bool allowModify, bool html, bool picker, bool history, bool created, bool mail, TreePickerInfo tpi, bool allowChanges, User user, DbConnection conn)
		{
			// The table is assigned only after all entries have been added, so the switch never
			// sees a partly filled table.
			if (typeCases == null)
			{
				Hashtable dir = new Hashtable(26, 0.5f);
				dir.Add("TextBox", 0);
				dir.Add("TextArea", 1);
				dir.Add("RichTextBox", 2);
				dir.Add("ComboBox", 3);
				dir.Add("ListBox", 4);
				dir.Add("Radio", 5);
				dir.Add("MultiListBox", 6);
				dir.Add("CheckBox", 7);
				dir.Add("File", 8);
				dir.Add("Image", 9);
				dir.Add("DatePicker", 10);
				dir.Add("AutoSum", 11);
				dir.Add("ForeignKey", 12);
				typeCases = dir;
			}

			// Hides the value only when all of these hold: the column is not visible, the user is
			// not an administrator, the record has a known owner (non-zero) other than the user,
			// and the form does not allow changes. Callers that pass owner 0 are never hidden
			// here.
			if (!visible && !user.AdministratorRights && owner != 0 && owner != user.ID && !allowModify) return "";

			// An unknown or null type skips the switch, so the raw value only goes through the tag
			// removal at the end.
			object kind = type == null ? null : typeCases[type];
			if (kind != null)
			switch ((int)kind)
			{
				#region 0 TextBox
				// TextBox: password masking, then grid editing, then formatting by validation,
				// then evaluation of readOnly hidden expressions.
				case 0:
					if (dbname == "password")
					{
						// Passwords are decrypted only on a Form page with ShowPassword set. If
						// decryption fails the value is masked like every other password.
						if (conn.Page != null && conn.Page is Form && ((Form)conn.Page).ShowPassword)
						{
							try
							{
								return Security.Decrypt(value, Security.key_Password, Security.IV);
							}
							catch
							{
							}
						}
						return "*****";
					}

					// The grid edit box is built only for editable HTML grid cells outside picker
					// and history views.
					if (allowChanges && style == ValueStyle.Grid && html && !picker && !history)
					{
						ColumnInfoCollection cic = null;
						// One ColumnInfoCollection per connection is stored in its Container and
						// reused by every cell, so column definitions load once and the Index
						// counter stays unique across cells.
						foreach (object o in conn.Container)
							if (o is ColumnInfoCollection)
							{
								cic = (ColumnInfoCollection)o;
								break;
							}
						if (cic == null) conn.Container.Add(cic = new ColumnInfoCollection(conn));

						ColumnInfo ci = cic[columnid];
						// An unknown column leaves the switch with the raw, unformatted value.
						if (ci.ID == 0) break;

						bool datePickerButton = false;
						StringBuilder sb = new StringBuilder();

						if (ci.Validation == "Date")
						{
							// User ID 2 gets a read-only box with no date-picker button, so no
							// wrapper table is opened for that user.
							if (user.ID != 2)
							{
								sb.Append("<table cellSpacing=\"0\" cellPadding=\"0\"><tr><td>");
								datePickerButton = true;
							}

							if (value.Length != 0) value = Parser.FormatDateTime(value, user);
						}

						sb.Append("<input type=\"text\"");
						// The box gets an id only when a picker button will point at it, for
						// example "dgtb0" for the first one on the page.
						if (datePickerButton) { sb.Append(" id=\"dgtb"); sb.Append(cic.Index); sb.Append("\""); }
						sb.Append(" value=\"");
						sb.Append(HttpUtility.HtmlEncode(value));
						sb.Append("\" class=\"tb\" style=\"width:");
						sb.Append(ci.Width);
						sb.Append("px;");
						// Only numeric validations honour alignment: 1 centres and 2 right-aligns,
						// and any other value leaves the default.
						if (ci.Validation == "Double" || ci.Validation == "Currency")
						{
							switch (ci.Alignment)
							{
								case 1: sb.Append(" text-align:center;"); break;
								case 2: sb.Append(" text-align:right;"); break;
							}
						}
						sb.Append("\" maxlength=\"");
						sb.Append(ci.MaxLength);
						// Returning false on Enter keeps the key from submitting the surrounding
						// form; the value is saved through onchange instead.
						sb.Append("\" onkeypress=\"if (event.keyCode == 13) return false;\"");
						if (user.ID != 2)
						{
							if (user.AdministratorRights)
							{
								sb.Append(" onmousedown=\"");
								sb.Append(Client.Try("cancelBubble2(event);"));
								sb.Append("\"");
							}
							sb.Append(" onclick=\"");
							sb.Append(Client.Try("cancelBubble2(event);"));
							sb.Append("\" onchange=\"");
							Client.Try1(sb); sb.Append("loadUrl('");
							sb.Append(Config.Dots2Root);
							// The generated script sends the column id and record id joined by a
							// semicolon, plus the URL-encoded new text.
							sb.Append("Save.aspx?id="); sb.Append(columnid); sb.Append(";"); sb.Append(id); sb.Append("&value=' + urlEncode(this.value));");
							Client.Try2(sb);
							sb.Append("\"");
						}
						else
						{
							sb.Append(" readonly=\"readonly\"");
						}
						sb.Append(">");
						if (datePickerButton)
						{
							sb.Append("</td><td><a href=\"javascript:\" onclick=\"");
							sb.Append(Client.OpenXY("DatePicker2.aspx?tb=dgtb" + cic.Index));
							sb.Append(" return false;\" title=\"");
							sb.Append(user.Join("", user.Dictionary[235], "..."));
							sb.Append("\"><img src=\"Images/DatePicker.gif\" onmouseout=\"imsrc(this, im41);\" onmouseover=\"imsrc(this, im42);\" onmouseup=\"imsrc(this, im42);\" onmousedown=\"imsrc(this, im43);\" height=\"20\" width=\"22\" border=\"0\"></a></td></tr></table>");
							// Advancing the shared counter gives the next date box on the page a
							// new id.
							cic.Index++;
						}
						value = sb.ToString();
						// Leaves the switch, so the edit box skips the validation formatting and
						// expression handling below.
						break;
					}

					switch (validation)
					{
						// Integer values pass through unchanged.
						case "Integer": break;
						case "Double": value = user.FormatDouble(value, symbol, html); break;
						case "Currency": value = user.FormatCurrency(value, symbol, html); break;
						// Date display: dayPrefix adds the weekday, using automatic format when
						// time is set; otherwise time selects a date-with-time format and plain
						// FormatDate is the fallback. HTML output is wrapped so it does not wrap
						// across lines.
						case "Date":
							if (dayPrefix) value = user.FormatDateTime(value, weekNumber, time ? Parser.Format.Auto : Parser.Format.DayAndDate, html);
							else if (time) value = Parser.FormatDateTime(value, weekNumber, user);
							else value = FormatDate(value, weekNumber, user);
							if (html && value.Length != 0) value = Html.InNobr(value);
							break;
						case "Time":
							// Time values are reformatted only in grid style; detail views keep
							// them as stored.
							if (style != ValueStyle.Grid) break;
							value = user.FormatDateTime(value, false, Parser.Format.Time, html);
							break;
						case "eMail":
							if (!html || picker || value.Length == 0) break;
							// The link text is the raw value; the attribute copy is
							// attribute-encoded.
							value = "<a class=l href=\"mailto:" + HttpUtility.HtmlAttributeEncode(value) + "\" onclick=\"" + Client.Try("cancelBubble2(event);") + "\">" + value + "</a>";
							break;
						case "URL":
							if (!html || picker || value.Length == 0) break;
							// Values with a scheme outside IsLinkScheme's list stay plain text.
							if (!IsLinkScheme(value)) break;
							value = "<a class=l href=\"" + HttpUtility.HtmlAttributeEncode(value) + "\" onclick=\"" + Client.Try("cancelBubble2(event);") + "\" target=_blank>" + value + "</a>";
							break;
						default:
							if (html && value.Length != 0)
							{
								// Doubling "&nbsp;" keeps runs of two spaces visible in HTML,
								// which would otherwise collapse them.
								value = value.Replace("  ", "&nbsp;&nbsp;");

								// The names listed below turn values into links to outside
								// lookups; picker views keep plain text.
								if (!picker)
								{
									if (name == "IČ" || name == "IČO")
										value = "<a href=\"" + Url_Ares(HttpUtility.UrlEncode(value.Replace(" ", ""))).Replace("\"", "") + "\" class=\"l\" target=\"_blank\" title=\"Vyhledat v databázi ARES...\" onclick=\"" + Client.Try("cancelBubble2(event);") + "\">" + value + "</a>";
									else if (name == "IP" || name.StartsWith("IP "))
										value = "<a href=\"" + Url_RipeNet(HttpUtility.UrlEncode(value)).Replace("\"", "") + "\" class=\"l\" target=\"_blank\" title=\"" + (user.Language == "cs" ? "Vyhledat v databázi RIPE..." : "RIPE Database Search...") + "\" onclick=\"" + Client.Try("cancelBubble2(event);") + "\">" + value + "</a>";
									else if (name == "Najít na mapě")
										value = "<a href=\"http://maps.google.cz/maps?q=" + HttpUtility.UrlEncode(value).Replace("\"", "") + "\" class=\"l\" target=\"_blank\" title=\"Najít adresu na mapě...\" onclick=\"" + Client.Try("cancelBubble2(event); map_Open(this, this.innerHTML, event);") + " return false;\">" + value + "</a>";
								}
							}
							break;
					}

					// A read-only hidden column can hold an expression instead of a value, and it
					// is evaluated against this record.
					if (readOnly && hidden)
					{
						if (value.StartsWith("ngef2(") && value.EndsWith(")"))
						{
							// "ngef2(args)" becomes "ngef(args, id)" before evaluation. With id
							// 15, "ngef2(a)" becomes "ngef(a, 15)"; Substring(6, length - 7)
							// removes the six-character prefix and the closing parenthesis.
							value = "ngef(" + value.Substring(6, value.Length - 7) + ", " + id + ")";
							StringAnalyzer.Eval(ref value, null, null, null, null, null, false, false, user, conn);
							break;
						}
						if (value.StartsWith("ngefx2(") && value.EndsWith(")"))
						{
							// Does the same for the seven-character "ngefx2(" prefix.
							value = "ngefx(" + value.Substring(7, value.Length - 8) + ", " + id + ")";
							StringAnalyzer.Eval(ref value, null, null, null, null, null, false, false, user, conn);
							break;
						}
						// "control(name)" is matched case-insensitively and renders another column
						// of the same form and record as a live control. The name is the text
						// between the eight-character prefix and the closing parenthesis.
						if (value.ToLower().StartsWith("control(") && value.EndsWith(")"))
						{
							ColumnInfoCollection cic = null;
							foreach (object o in conn.Container)
								if (o is ColumnInfoCollection)
								{
									cic = (ColumnInfoCollection)o;
									break;
								}
							if (cic == null) conn.Container.Add(cic = new ColumnInfoCollection(conn));
							ColumnInfo ci = cic[value.Substring(8, value.Length - 9).Trim(), form];

							// An unknown column name, or a record that is not found, leaves the
							// expression text as the value.
							if (ci.ID == 0) break;
							DbRow row = new DbRow("SELECT " + ci.DbName + " FROM " + ci.FormInfo.DbName + " WHERE id = " + id, conn);
							if (!row.Read()) break;

							// Date columns are formatted for the user; anything else, DBNull
							// included, is shown as its string form.
							value = ci.DbType == "Date" && row[0] != DBNull.Value ? Parser.FormatDateTime((DateTime)row[0], user) : row[0].ToString();

							StringBuilder sb = new StringBuilder();

							if (ci.Type == "ComboBox" || ci.Type == "ListBox" || ci.Type == "Radio")
							{
								StringBuilder sb2 = new StringBuilder();
								int w = Parser.ToInt32(ci.Width);
								// The editable combo needs edit mode, a real column id and a user
								// other than ID 2; otherwise a plain select or input is rendered.
								bool combo = ci.Type == "ComboBox" && ci.EditMode && columnid != 0 && user.ID != 2;

								if (combo) sb.Append("<div style=\"position:relative\">");

								sb.Append("<select class=\"ddl\" style=\"width:");
								sb.Append(ci.Width);
								sb.Append("px");
								if (combo)
								{
									// The select is placed absolutely and clipped from w - 20
									// pixels, so only its drop-down arrow shows over the text box
									// that follows.
									sb.Append(";z-index:101;position:absolute;clip:rect(auto auto auto ");
									sb.Append(w - 20);
									sb.Append("px)");
									if (DomLib.IsGecko || DomLib.IsOpera) sb.Append(";margin-top:1px");
								}
								sb.Append("\" onclick=\"");
								sb.Append(Client.Try(combo ? "cancelBubble2(event); this.selectedIndex = -1;" : "cancelBubble2(event);"));
								sb.Append("\"");
								if (combo && DomLib.IsSafari) { sb.Append(" onfocus=\""); sb.Append(Client.Try("this.selectedIndex = -1;")); sb.Append("\""); }
								if (columnid != 0 && user.ID != 2)
								{
									if (user.AdministratorRights)
									{
										sb.Append(" onmousedown=\"");
										sb.Append(Client.Try("cancelBubble2(event);"));
										sb.Append("\"");
									}

									sb.Append(" onchange=\"");
									Client.Try1(sb);

									if (combo)
									{
										// In combo mode, choosing an item copies it into the
										// neighbouring text box and fires that box's change event,
										// so saving happens through the box's own handler.
										sb.Append("var tb = this.parentNode.nextSibling.childNodes[0]; tb.value = ddl_SelectedItem_Value(this); tb.select(); fireEvent2(tb, 'change');");
									}
									else
									{
										sb.Append("loadUrl('");
										sb.Append(Config.Dots2Root);
										sb.Append("Save.aspx?id="); sb.Append(columnid); sb.Append(";"); sb.Append(id); sb.Append("&value=' + urlEncode(this.value));");
									}

									Client.Try2(sb);
									sb.Append("\">");

									// Non-required lists get an empty first option, which is
									// selected when the value is empty.
									if (!combo && !ci.RequiredField)
									{
										sb2.Append("<option value=\"\"");
										if (value != null && value.Length == 0)
										{
											sb2.Append(" selected=\"selected\"");
											// Setting value to null marks it as matched, so no
											// extra option for it is added below.
											value = null;
										}
										sb2.Append("></option>");
									}

									ci.InitQueryValues_ComboBox(user, conn);
									foreach (string val in ci.QueryValues)
									{
										sb2.Append("<option value=\"");
										sb2.Append(HttpUtility.HtmlEncode(val));
										sb2.Append("\"");
										// Only the non-combo select marks the matching option; the
										// combo keeps its value in the text box.
										if (!combo && value != null && value == val)
										{
											sb2.Append(" selected=\"selected\"");
											value = null;
										}
										sb2.Append(">");
										sb2.Append(user.Translate(val));
										sb2.Append("</option>");
									}
								}
								else
								{
									sb.Append(">");
								}

								// A value that is not among the query values is still shown, as a
								// selected option placed before the list.
								if (!combo && value != null)
								{
									sb.Append("<option value=\"");
									sb.Append(HttpUtility.HtmlEncode(value));
									sb.Append("\" selected=\"selected\">");
									sb.Append(user.Translate(value));
									sb.Append("</option>");
								}
								sb.Append(sb2.ToString());
								sb.Append("</select>");

								if (combo)
								{
									sb.Append("</div><nobr><input type=\"text\" value=\"");
									// After a match value is null here; HtmlEncode is given that
									// null.
									sb.Append(HttpUtility.HtmlEncode(value));
									sb.Append("\" class=\"tb\" style=\"width:");
									// The box is 18 pixels narrower than the select, which leaves
									// the arrow area showing at its right.
									sb.Append(w - 18);
									sb.Append("px\" maxlength=\"");
									sb.Append(ci.MaxLength);
									sb.Append("\" onkeypress=\"if (event.keyCode == 13) return false;\"");
									if (user.AdministratorRights)
									{
										sb.Append(" onmousedown=\"");
										sb.Append(Client.Try("cancelBubble2(event);"));
										sb.Append("\"");
									}
									sb.Append(" onclick=\"");
									sb.Append(Client.Try("cancelBubble2(event);"));
									sb.Append("\" onchange=\"");
									Client.Try1(sb); sb.Append("loadUrl('");
									sb.Append(Config.Dots2Root);
									sb.Append("Save.aspx?id="); sb.Append(columnid); sb.Append(";"); sb.Append(id); sb.Append("&value=' + urlEncode(this.value));");
									Client.Try2(sb);
									sb.Append("\"><img src=\"");
									sb.Append(Config.Root);
									sb.Append("Images/1x1.gif\" width=\"18\" height=\"10\"></nobr>");
								}
							}
							else
							{
								sb.Append("<input type=\"text\" value=\"");
								sb.Append(HttpUtility.HtmlEncode(value));
								sb.Append("\" class=\"tb\" style=\"width:");
								sb.Append(ci.Width);
								sb.Append("px;");
								if (ci.Validation == "Double" || ci.Validation == "Currency")
								{
									switch (ci.Alignment)
									{
										case 1: sb.Append(" text-align:center;"); break;
										case 2: sb.Append(" text-align:right;"); break;
									}
								}
								sb.Append("\" maxlength=\"");
								sb.Append(ci.MaxLength);
								sb.Append("\" onkeypress=\"if (event.keyCode == 13) return false;\"");
								// Without a column id, or for user ID 2, the plain box is
								// read-only and has no save handler.
								if (columnid != 0 && user.ID != 2)
								{
									if (user.AdministratorRights)
									{
										sb.Append(" onmousedown=\"");
										sb.Append(Client.Try("cancelBubble2(event);"));
										sb.Append("\"");
									}

									sb.Append(" onclick=\"");
									sb.Append(Client.Try("cancelBubble2(event);"));
									sb.Append("\" onchange=\"");
									Client.Try1(sb); sb.Append("loadUrl('");
									sb.Append(Config.Dots2Root);
									sb.Append("Save.aspx?id="); sb.Append(columnid); sb.Append(";"); sb.Append(id); sb.Append("&value=' + urlEncode(this.value));");
									Client.Try2(sb);
									sb.Append("\"");
								}
								else
								{
									sb.Append(" readonly=\"readonly\"");
								}
								sb.Append(">");
							}

							// The generated control replaces the expression as the value.
							value = sb.ToString();
						}
					}
					break;
				#endregion
				#region 1 TextArea
				case 1:
					// Text is encoded to show as text; an ngef2/ngefx2 expression, evaluated below, is left unencoded.
					if (html) value = (readOnly && hidden && (value.StartsWith("ngef2(") || value.StartsWith("ngefx2(")) && value.EndsWith(")") ? value : HttpUtility.HtmlEncode(value)).Replace("\r\n", "<br>").Replace("  ", "&nbsp;&nbsp;");
					else value = value.Replace("\r\n", "\n");

					// TextArea runs the same expression evaluation as TextBox, after the HTML
					// conversion above.
					if (readOnly && hidden)
					{
						if (value.StartsWith("ngef2(") && value.EndsWith(")"))
						{
							value = "ngef(" + value.Substring(6, value.Length - 7) + ", " + id + ")";
							StringAnalyzer.Eval(ref value, null, null, null, null, null, false, false, user, conn);
							break;
						}
						if (value.StartsWith("ngefx2(") && value.EndsWith(")"))
						{
							value = "ngefx(" + value.Substring(7, value.Length - 8) + ", " + id + ")";
							StringAnalyzer.Eval(ref value, null, null, null, null, null, false, false, user, conn);
							break;
						}
					}
					break;
				#endregion
				#region 2 RichTextBox
				case 2:
					// A RichTextBox whose default contains "#treepicker#" has its "treepicker:ID"
					// attribute values rewritten into links to the tree picker's form.
					if (def.ToLower().IndexOf("#treepicker#") != -1)
						for (int i = 0; i < value.Length; )
							if ((i = value.IndexOf("\"treepicker:", i)) != -1)
							{
								// x is the closing quote. The id starts 12 characters after i, the
								// length of the opening quote plus "treepicker:", so
								// '"treepicker:42"' yields "42".
								int x = value.IndexOf('"', i + 1);
								if (x != -1)
								{
									string href;
									// Without tree-picker info the link is replaced by an inert
									// javascript href.
									if (tpi != null) href = "\"Form.aspx?form=" + tpi.Form + "&id=" + value.Substring(i + 12, x - i - 12) + "&viewpage=" + tpi.ViewPage + "\" onclick=\"jsWait(null, '" + Client.Text(user.Dictionary[734]) + "');\"";
									else href = "\"javascript:\"";
									value = value.Substring(0, i) + href + value.Substring(x + 1);
									// Moves i to the end of the inserted href so the scan goes on
									// after it; the i++ below moves it one past.
									i += href.Length - 1;
								}
								i++;
							}
							else break;
					break;
				#endregion
				#region 3 ComboBox, 4 ListBox, 5 Radio
				case 3:
				case 4:
				case 5:
					// ComboBox, ListBox and Radio get an in-place select only in editable HTML
					// grid cells; otherwise the translated value is shown.
					if (allowChanges && style == ValueStyle.Grid && html && !picker && !history)
					{
						ColumnInfoCollection cic = null;
						foreach (object o in conn.Container)
							if (o is ColumnInfoCollection)
							{
								cic = (ColumnInfoCollection)o;
								break;
							}
						if (cic == null) conn.Container.Add(cic = new ColumnInfoCollection(conn));

						ColumnInfo ci = cic[columnid];
						// An unknown column falls back to the translated text instead of a
						// control.
						if (ci.ID == 0)
						{
							value = user.Translate(value);
							if (html && value.Length != 0) value = value.Replace("  ", "&nbsp;&nbsp;");
							break;
						}

						StringBuilder sb = new StringBuilder();
						StringBuilder sb2 = new StringBuilder();
						int w = Parser.ToInt32(ci.Width);
						// Unlike the control() path above, the combo check here uses the editmode
						// argument and the type passed in.
						bool combo = type == "ComboBox" && editmode && user.ID != 2;

						if (combo) sb.Append("<div style=\"position:relative\">");

						sb.Append("<select class=\"ddl\" style=\"width:");
						sb.Append(w);
						sb.Append("px");
						if (combo)
						{
							sb.Append(";z-index:101;position:absolute;clip:rect(auto auto auto ");
							sb.Append(w - 20);
							sb.Append("px)");
							if (DomLib.IsGecko || DomLib.IsOpera) sb.Append(";margin-top:1px");
						}
						sb.Append("\" onclick=\"");
						sb.Append(Client.Try(combo ? "cancelBubble2(event); this.selectedIndex = -1;" : "cancelBubble2(event);"));
						sb.Append("\"");
						if (combo && DomLib.IsSafari) { sb.Append(" onfocus=\""); sb.Append(Client.Try("this.selectedIndex = -1;")); sb.Append("\""); }

						// User ID 2 gets a select with no handlers and no option list, only the
						// current value.
						if (user.ID != 2)
						{
							if (user.AdministratorRights)
							{
								sb.Append(" onmousedown=\"");
								sb.Append(Client.Try("cancelBubble2(event);"));
								sb.Append("\"");
							}

							sb.Append(" onchange=\"");
							Client.Try1(sb);

							if (combo)
							{
								sb.Append("var tb = this.parentNode.nextSibling.childNodes[0]; tb.value = ddl_SelectedItem_Value(this); tb.select(); fireEvent2(tb, 'change');");
							}
							else
							{
								sb.Append("loadUrl('");
								sb.Append(Config.Dots2Root);
								sb.Append("Save.aspx?id="); sb.Append(columnid); sb.Append(";"); sb.Append(id); sb.Append("&value=' + urlEncode(this.value));");
							}

							Client.Try2(sb);
							sb.Append("\">");

							// Non-required lists offer an empty choice, which is selected when the
							// value is empty.
							if (!combo && !ci.RequiredField)
							{
								sb2.Append("<option value=\"\"");
								if (value != null && value.Length == 0)
								{
									sb2.Append(" selected=\"selected\"");
									value = null;
								}
								sb2.Append("></option>");
							}

							ci.InitQueryValues_ComboBox(user, conn);
							foreach (string val in ci.QueryValues)
							{
								sb2.Append("<option value=\"");
								sb2.Append(HttpUtility.HtmlEncode(val));
								sb2.Append("\"");
								// A matched option clears value, so the fallback option below is
								// not added.
								if (!combo && value != null && value == val)
								{
									sb2.Append(" selected=\"selected\"");
									value = null;
								}
								sb2.Append(">");
								sb2.Append(user.Translate(val));
								sb2.Append("</option>");
							}
						}
						else
						{
							sb.Append(">");
						}

						// A value missing from the list is kept as the first, selected option.
						if (!combo && value != null)
						{
							sb.Append("<option value=\"");
							sb.Append(HttpUtility.HtmlEncode(value));
							sb.Append("\" selected=\"selected\">");
							sb.Append(user.Translate(value));
							sb.Append("</option>");
						}
						sb.Append(sb2.ToString());
						sb.Append("</select>");

						// The combo's text box carries the actual save handler, which the select
						// triggers through its change event.
						if (combo)
						{
							sb.Append("</div><nobr><input type=\"text\" value=\"");
							sb.Append(HttpUtility.HtmlEncode(value));
							sb.Append("\" class=\"tb\" style=\"width:");
							sb.Append(w - 18);
							sb.Append("px\" maxlength=\"");
							sb.Append(ci.MaxLength);
							sb.Append("\" onkeypress=\"if (event.keyCode == 13) return false;\"");
							if (user.AdministratorRights)
							{
								sb.Append(" onmousedown=\"");
								sb.Append(Client.Try("cancelBubble2(event);"));
								sb.Append("\"");
							}
							sb.Append(" onclick=\"");
							sb.Append(Client.Try("cancelBubble2(event);"));
							sb.Append("\" onchange=\"");
							Client.Try1(sb); sb.Append("loadUrl('");
							sb.Append(Config.Dots2Root);
							sb.Append("Save.aspx?id="); sb.Append(columnid); sb.Append(";"); sb.Append(id); sb.Append("&value=' + urlEncode(this.value));");
							Client.Try2(sb);
							sb.Append("\"><img src=\"");
							sb.Append(Config.Root);
							sb.Append("Images/1x1.gif\" width=\"18\" height=\"10\"></nobr>");
						}

						value = sb.ToString();
					}
					else
					{
						value = user.Translate(value);
						if (html && value.Length != 0) value = value.Replace("  ", "&nbsp;&nbsp;");
					}
					break;
				#endregion
				#region 6 MultiListBox
				case 6:
					// Items are separated by tab characters, which become line breaks in detail
					// HTML and ", " elsewhere.
					value = value.Replace(Convert.ToChar(9).ToString(), style == ValueStyle.Detail && html ? "<br>" : ", ");
					if (html && value.Length != 0) value = value.Replace("  ", "&nbsp;&nbsp;");
					break;
				#endregion
				#region 7 CheckBox
				case 7:
					// The checkbox is checked when the value equals the column default. Clicking
					// saves the default or an empty string, so the stored value is either def or
					// "".
					if (editmode && style == ValueStyle.Grid && html)
					{
						StringBuilder sb = new StringBuilder();
						sb.Append("<input value=\"");
						sb.Append(HttpUtility.HtmlEncode(value));
						sb.Append("\" class=htmlchb type=checkbox");
						if (value == def) sb.Append(" checked=checked");
						sb.Append(" title=\"");
						// Only double quotes in the title are escaped.
						sb.Append(name.Replace("\"", "&quot;"));
						sb.Append("\"");
						if (allowChanges && !picker && !history && columnid != 0 && user.ID != 2)
						{
							if (user.AdministratorRights)
							{
								sb.Append(" onmousedown=\"");
								sb.Append(Client.Try("cancelBubble2(event);"));
								sb.Append("\"");
							}
							sb.Append(" onclick=\"");
							Client.Try1(sb);
							sb.Append("cancelBubble2(event); loadUrl('");
							sb.Append(Config.Dots2Root);
							sb.Append("Save.aspx?id="); sb.Append(columnid); sb.Append(";"); sb.Append(id); sb.Append("&value=' + urlEncode(this.checked ? '"); sb.Append(Client.Text(def)); sb.Append("' : ''));");
							Client.Try2(sb);
							sb.Append("\"");
						}
						else
						{
							// A checkbox that cannot be changed cancels clicks, so its state stays
							// as rendered.
							sb.Append(" onclick=\"return false\"");
						}
						sb.Append(">");

						value = sb.ToString();
					}
					else
					{
						value = user.Translate(value);
					}
					if (html && value.Length != 0) value = value.Replace("  ", "&nbsp;&nbsp;");
					break;
				#endregion
				#region 8 File
				case 8:
					// In history, a "0" on an entry that is not a creation shows a dictionary text
					// instead of an attachment link.
					value = history && !created && value == "0" ? user.Dictionary[256] : Attachment.FILE(Parser.ToInt32(value), false, picker, user, conn);
					break;
				#endregion
				#region 9 Image
				case 9:
					if (history && !created && value == "0")
					{
						value = user.Dictionary[256];
						break;
					}

					// Image settings live in the default: the second character is the grid size
					// flag and the third the detail flag; fields 3 and 4 are the grid dimensions
					// and fields 5 and 6 the detail ones.
					string[] imageDef = def.Split(';');
					int size = 0;
					switch (style)
					{
						case ValueStyle.Grid:
							// A default too short for the flag throws; the empty catch then leaves
							// size at 0, which falls back to a file link.
							try { size = Parser.ToInt32(def.Substring(1, 1)); }
							catch { }
							if (size == 0) { value = Attachment.FILE(Parser.ToInt32(value), false, picker, user, conn); break; }
							value = Attachment.IMG(Parser.ToInt32(value), false, picker, null, Parser.ToInt32(Parser.ToString(imageDef, 3)), Parser.ToInt32(Parser.ToString(imageDef, 4)), null, user, conn);
							break;
						case ValueStyle.Detail:
							try { size = Parser.ToInt32(def.Substring(2, 1)); }
							catch { }
							if (size == 0) { value = Attachment.FILE(Parser.ToInt32(value), true, picker, user, conn); break; }
							value = Attachment.IMG(Parser.ToInt32(value), true, picker, null, Parser.ToInt32(Parser.ToString(imageDef, 5)), Parser.ToInt32(Parser.ToString(imageDef, 6)), null, user, conn);
							break;
					}
					break;
				#endregion
				#region 10 DatePicker
				case 10:
					// DatePicker uses the same format choice as a TextBox with Date validation.
					if (dayPrefix) value = user.FormatDateTime(value, weekNumber, time ? Parser.Format.Auto : Parser.Format.DayAndDate, html);
					else if (time) value = Parser.FormatDateTime(value, weekNumber, user);
					else value = FormatDate(value, weekNumber, user);
					if (html && value.Length != 0) value = Html.InNobr(value);
					break;
				#endregion
				#region 11 AutoSum
				case 11:
					// AutoSum uses only the numeric formats; any other validation leaves the value
					// unchanged.
					switch (validation)
					{
						case "Integer": break;
						case "Double": value = user.FormatDouble(value, symbol, html); break;
						case "Currency": value = user.FormatCurrency(value, symbol, html); break;
					}
					break;
				#endregion
				#region 12 ForeignKey
				case 12:
					// Runs in two cases: an editable HTML grid cell, or mail output with a
					// non-empty value. In the second case the key is resolved to the referenced
					// record's text.
					if (allowChanges && style == ValueStyle.Grid && html && !picker && !history || mail && value.Length != 0)
					{
						ColumnInfoCollection cic = null;
						foreach (object o in conn.Container)
							if (o is ColumnInfoCollection)
							{
								cic = (ColumnInfoCollection)o;
								break;
							}
						if (cic == null) conn.Container.Add(cic = new ColumnInfoCollection(conn));

						ColumnInfo ci = cic[columnid];
						if (ci.ID == 0) break;

						if (allowChanges && style == ValueStyle.Grid && html && !picker && !history)
						{
							// A positive width renders a select of the referenced records. A width
							// of 0 or less shows the resolved text instead.
							if (Parser.ToInt32(ci.Width) > 0) 
							{
								StringBuilder sb = new StringBuilder();
								StringBuilder sb2 = new StringBuilder();
								sb.Append("<select class=\"ddl\" style=\"width:");
								sb.Append(ci.Width);
								sb.Append("px\" onclick=\"");
								sb.Append(Client.Try("cancelBubble2(event);"));
								sb.Append("\"");
								if (user.ID != 2)
								{
									if (user.AdministratorRights)
									{
										sb.Append(" onmousedown=\"");
										sb.Append(Client.Try("cancelBubble2(event);"));
										sb.Append("\"");
									}
									sb.Append(" onchange=\"");
									Client.Try1(sb);
									sb.Append("loadUrl('");
									sb.Append(Config.Dots2Root);
									sb.Append("Save.aspx?id="); sb.Append(columnid); sb.Append(";"); sb.Append(id); sb.Append("&value=' + urlEncode(this.value));");
									Client.Try2(sb);
									sb.Append("\">");

									// Non-required keys offer an empty choice with value "0",
									// which is selected for an empty or zero key.
									if (!ci.RequiredField)
									{
										sb2.Append("<option value=\"0\"");
										if (value != null && (value.Length == 0 || value == "0"))
										{
											sb2.Append(" selected=\"selected\"");
											value = null;
										}
										sb2.Append("></option>");
									}
								}
								else
								{
									sb.Append(">");
								}

								// User ID 2 does not load the whole list. Only the current key is
								// resolved through FK, and it is added when FK returns text
								// different from the key.
								if (user.ID != 2)
								{
									ci.InitQueryValues_ForeignKey(user, conn);
									foreach (string key in ci.QueryValues)
									{
										sb2.Append("<option value=\"");
										sb2.Append(key);
										sb2.Append("\"");
										if (value != null && value == key)
										{
											sb2.Append(" selected=\"selected\"");
											value = null;
										}
										sb2.Append(">");
										sb2.Append(user.Translate(ci.QueryValues2[key]));
										sb2.Append("</option>");
									}
								}
								else if (value.Length != 0 && value != "0")
								{
									string val = FK(value, false, ci, user, conn);
									if (val != value)
									{
										sb2.Append("<option value=\"");
										sb2.Append(value);
										sb2.Append("\" selected=\"selected\">");
										sb2.Append(val);
										sb2.Append("</option>");
										value = null;
									}
								}

								// A key not matched above stays selectable. Its raw key is shown
								// as text unless it is empty or "0".
								if (value != null)
								{
									sb.Append("<option value=\"");
									sb.Append(value);
									sb.Append("\" selected=\"selected\">");
									if (value.Length != 0 && value != "0") sb.Append(value);
									sb.Append("</option>");
								}

								sb.Append(sb2.ToString());
								sb.Append("</select>");
								value = sb.ToString();
							}
							else if (value.Length != 0)
							{
								// A key of "0" means no reference and shows as empty.
								value = value == "0" ? "" : FK(value, false, ci, user, conn);

								if (html && value.Length != 0)
									value = value.Replace("  ", "&nbsp;&nbsp;");
							}
						}
						else
						{
							// Mail and other non-editing output resolve the key with all default
							// columns of the referenced query.
							value = value == "0" ? "" : FK(value, true, ci, user, conn);

							if (html && value.Length != 0)
								value = value.Replace("  ", "&nbsp;&nbsp;");
						}
					}
					break;
				#endregion
			}

			// Every branch, controls included, ends here.
			user.RemoveUnsafeTags(ref value);
			return value;
		}

		/// <summary>
		/// Grid-cell entry point: reads the value and every setting from the column definition row
		/// and renders it in grid style with html on.
		/// </summary>
		public static string FormatValue(DataRowView row, DataRow column, bool nobr, bool picker, bool history, bool created, User user, DbConnection conn)
		{
			// Owner 0 and visible true mean the visibility check in the main overload never hides
			// grid cells; the "pdf" flag is passed in as the week-number flag.
			string value = FormatValue(
				ValueStyle.Grid,
				row[column["alias"].ToString()].ToString(),
				(int)column["form"],
				Parser.ToInt32(row[ColumnInfo.GetAlias_ID(column)]),
				0,
				(int)column["columnid"],
				column["name"].ToString(),
				column["dbname"].ToString(),
				column["type"].ToString(),
				column["validation"].ToString(),
				column["symbol"].ToString(),
				Parser.ToBool(column["readonly"]),
				Parser.ToBool(column["hidden"]),
				Parser.ToBool(column["dayprefix"]),
				Parser.ToBool(column["time"]),
				Parser.ToBool(column["pdf"]),
				Parser.ToBool(column["editmode"]),
				column["def"].ToString(),
				true,
				true,
				true,
				picker,
				history,
				created,
				false,
				null,
				Parser.ToBool(column["allowchanges"]),
				user,
				conn);

			// With nobr, short text-like values (50 characters or fewer) that contain a space are
			// kept on one line; longer values may still wrap.
			if (nobr)
				if ((column["type"].ToString() == "TextBox" && column["validation"].ToString() == "String") ||
					column["type"].ToString() == "ComboBox" ||
					column["type"].ToString() == "ListBox" ||
					column["type"].ToString() == "Radio" ||
					column["type"].ToString() == "ForeignKey")
					if (value.IndexOf(' ') != -1 && value.Length <= 50)
						value = Html.InNobr(value);

			return value;
		}

		/// <summary>
		/// Uses GetInfo so a joined column gets its own form's record id, owner and modify right.
		/// </summary>
		public static string FormatValue(ValueStyle style, QueryBuilder qb, DataRow row, DataRow column, User user, DbConnection conn)
		{
			Info info = GetInfo(qb.FormInfo, qb, row, column);
			return FormatValue(
				style,
				row[column["alias"].ToString()].ToString(),
				info.Form,
				info.ID,
				info.Owner,
				(int)column["columnid"],
				column["name"].ToString(),
				column["dbname"].ToString(),
				column["type"].ToString(),
				column["validation"].ToString(),
				column["symbol"].ToString(),
				Parser.ToBool(column["readonly"]),
				Parser.ToBool(column["hidden"]),
				Parser.ToBool(column["dayprefix"]),
				Parser.ToBool(column["time"]),
				Parser.ToBool(column["pdf"]),
				Parser.ToBool(column["editmode"]),
				column["def"].ToString(),
				Parser.ToBool(column["visible"]),
				info.AllowModify,
				true,
				false,
				false,
				false,
				false,
				null,
				Parser.ToBool(column["allowchanges"]),
				user,
				conn);
		}

		/// <summary>
		/// Detail-view entry point. Column id 0 keeps the grid-only controls out and makes controls
		/// from control() expressions read-only.
		/// </summary>
		public static string FormatValue(string value, Info info, DataRow column, bool html, TreePickerInfo tpi, User user, DbConnection conn)
		{
			return FormatValue(
				ValueStyle.Detail,
				value,
				info.Form,
				info.ID,
				info.Owner,
				0,
				column["name"].ToString(),
				column["dbname"].ToString(),
				column["type"].ToString(),
				column["validation"].ToString(),
				column["symbol"].ToString(),
				Parser.ToBool(column["readonly"]),
				Parser.ToBool(column["hidden"]),
				Parser.ToBool(column["dayprefix"]),
				Parser.ToBool(column["time"]),
				Parser.ToBool(column["pdf"]),
				Parser.ToBool(column["editmode"]),
				column["def"].ToString(),
				Parser.ToBool(column["visible"]),
				info.AllowModify,
				html,
				false,
				false,
				false,
				false,
				tpi,
				false,
				user,
				conn);
		}

		/// <summary>
		/// Mail variant: passes the real column id and mail true, so ForeignKey values resolve to
		/// the referenced record's text.
		/// </summary>
		public static string FormatValue_Mail(string value, Info info, DataRow column, bool html, TreePickerInfo tpi, User user, DbConnection conn)
		{
			return FormatValue(
				ValueStyle.Detail,
				value,
				info.Form,
				info.ID,
				info.Owner,
				(int)column["columnid"],
				column["name"].ToString(),
				column["dbname"].ToString(),
				column["type"].ToString(),
				column["validation"].ToString(),
				column["symbol"].ToString(),
				Parser.ToBool(column["readonly"]),
				Parser.ToBool(column["hidden"]),
				Parser.ToBool(column["dayprefix"]),
				Parser.ToBool(column["time"]),
				Parser.ToBool(column["pdf"]),
				Parser.ToBool(column["editmode"]),
				column["def"].ToString(),
				Parser.ToBool(column["visible"]),
				info.AllowModify,
				html,
				false,
				false,
				false,
				true,
				tpi,
				false,
				user,
				conn);
		}

		/// <summary>
		/// Resolves a foreign key to the referenced record's rendered text through the column's
		/// values query. If there is no values query, no row is found for key 0, or any step
		/// throws, the key is returned unchanged.
		/// </summary>
		private static string FK(string value, bool allcolumns, ColumnInfo ci, User user, DbConnection conn)
		{
			if (ci.ValuesQuery != 0)
			{
				// The values query is built here, and it is disposed after use below.
				QueryBuilder qb = new QueryBuilder(ci.ValuesQuery, user, conn, new bool[0]);

				if (qb.ID != 0)
				{
					try
					{
						int val = Parser.ToInt32(value);

						// A zero key is looked up only when the values query matches on a column
						// other than id.
						if (qb.ColorColumnInfo.ID > 1 || val != 0)
						{
							qb.IncludeIds();
							qb.IncludeOwners();
							qb.Include(qb.ColumnInfo);

							DataTable dt2 = null;
							if (allcolumns)
							{
								// allcolumns adds the query's default columns, which are appended
								// after the main value.
								dt2 = DefaultColumns.Get(qb, user, conn);

								foreach (DataRow dr2 in dt2.Rows)
									qb.Include(dr2["dbname2"].ToString(), dr2["alias"].ToString());
							}

							// The match column is the main table's id when the query's match
							// column ID is 1 or less, and that column otherwise.
							DataTable dt = Data.Get("SELECT " + qb.GetColumns() + " FROM " + qb.FormInfo.DbName + qb.Join + " WHERE " + (qb.ColorColumnInfo.ID <= 1 ? qb.FormInfo.DbName + ".id" : qb.ColorColumnInfo.DbName2(qb, false)) + " = " + val, conn);
							if (dt.Rows.Count != 0)
							{
								StringBuilder sb = new StringBuilder();
								// Finds the record the main column belongs to in the query row, so
								// FormatValue gets the right id and owner.
								Info info = GetInfo(qb, dt.Rows[0], qb.ColumnInfo);

								sb.Append(
									FormatValue(
										ValueStyle.Detail,
										dt.Rows[0][qb.ColumnInfo.Alias].ToString(),
										info.Form,
										info.ID,
										info.Owner,
										qb.ColumnInfo.ID,
										user.Translate(qb.ColumnInfo.Name),
										qb.ColumnInfo.DbName,
										qb.ColumnInfo.Type,
										qb.ColumnInfo.Validation,
										qb.ColumnInfo.Symbol,
										qb.ColumnInfo.ReadOnly,
										qb.ColumnInfo.Hidden,
										qb.ColumnInfo.DayPrefix,
										qb.ColumnInfo.Time,
										qb.ColumnInfo.WeekNumber,
										qb.ColumnInfo.EditMode,
										qb.ColumnInfo.Default,
										qb.ColumnInfo.Visible,
										info.AllowModify,
										true,
										false,
										false,
										false,
										false,
										null,
										qb.ColumnInfo.AllowChanges,
										user,
										conn));

								if (dt2 != null && dt2.Rows.Count != 0)
								{
									bool x = qb.ColumnInfo.DbType == "Integer";
									bool y = qb.ColumnInfo.DbType == "Double" || qb.ColumnInfo.Type == "AutoSum";

									foreach (DataRow dr2 in dt2.Rows)
									{
										string val2 = FormatValue(
											ValueStyle.Detail,
											qb,
											dt.Rows[0],
											dr2,
											user,
											conn);

										// Empty renderings, and the given empty span markup, add
										// no separator.
										if (val2.Length != 0 && val2 != "<span id=0></span>")
										{
											// Separator choice: " - " after an Integer main value,
											// a single space before a currency code that follows a
											// Double or AutoSum value, for example "150 CZK", and
											// a line break otherwise.
											sb.Append(x ? " - " : y && val2.Length == 3 && (val2 == "CZK" || val2 == "EUR" || val2 == "USD") ? " " : "<br>");
											sb.Append(val2);

											x = false;
											// The next separator depends on the column just
											// appended.
											y = DbType.GetType(dr2["type"].ToString(), dr2["validation"].ToString()) == "Double" || dr2["type"].ToString() == "AutoSum";
										}
									}
								}

								value = sb.ToString();
							}
							else if (val != 0)
							{
								// An unmatched non-zero key becomes a dictionary message; an
								// unmatched zero key stays as it was.
								value = user.Dictionary[975];
							}

							// Both tables are disposed once the text is built.
							dt.Dispose();
							dt = null;

							if (dt2 != null)
							{
								dt2.Dispose();
								dt2 = null;
							}
						}
					}
					catch
					{
					}
				}

				// Runs even when the query ID is 0 or the lookup threw.
				qb.Dispose();
				qb = null;
			}

			return value;
		}
	}
}
