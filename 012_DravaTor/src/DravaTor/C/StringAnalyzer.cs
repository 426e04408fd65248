/*
 * Expands a template string in place and reports whether anything in it was replaced. The first
 * pass finds calls written as name(args) outside double quotes. It matches their brackets and
 * splits the top-level commas into Arg spans, expanding each unquoted argument recursively before
 * dispatching on the lowercased name through htFunctions. The second pass replaces #name#
 * placeholders from row 0 of the new record, then from its history row, then from the built-in
 * values indexed by htVariables, then from the view's textboxes. A third pass fills #name# from
 * the script's variables. The two lookup tables are static and built on the first call. Many
 * functions act only for a Script whose IsComment is set and whose Test is not; these set flags or
 * default values on that script instead of producing text.
 */
using System;
using System.Web;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using System.Globalization;
using System.Drawing;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using DravaTor.C.Columns;
using Image = System.Drawing.Image;

namespace DravaTor.C
{
	/// <summary>
	/// Stateless apart from the two lazily built lookup tables at the end of the class; every call
	/// works on the string passed by reference.
	/// </summary>
	internal class StringAnalyzer
	{
		/// <summary>
		/// One argument of a matched call, kept as a span of the string being expanded. Index is
		/// its first character and Index2 the position of the comma or closing bracket after it.
		/// Value holds the trimmed text. The span, not Value, is what gets overwritten when the
		/// argument is rewritten, so Index and Index2 must stay in step with the string after every
		/// splice.
		/// </summary>
		private class Arg
		{
			/// <summary>
			/// True when the trimmed text is one quoted literal. Such arguments are neither
			/// expanded nor checked for aggregates, and ToString returns them without the quotes.
			/// </summary>
			public bool InDoubleQuotes = false;
			public int Index = 0;
			public int Index2 = 0;
            /// <summary>
            /// Length of the original untrimmed span. After the argument is rewritten, its new
            /// Value length minus this number is the shift applied to the spans that follow it.
            /// </summary>
            public int InitLength = 0;
			public string Value = null;


            /// <summary>
            /// The string is passed by ref but only read here. An empty span, such as the inside of
            /// "f()", gives Value "" rather than null, so an empty call still carries one usable
            /// argument.
            /// </summary>
            public Arg(int index, int index2, ref string value) {
                this.Index = index;
                this.Index2 = index2;
                this.InitLength = index2 - index;
				if (this.InitLength == 0) {
					this.Value = "";
					this.InDoubleQuotes = false;
					return;
				}
				// The text is trimmed, so blanks around an argument disappear from the output
				// whenever the argument is spliced back after expansion.
				this.Value = value.Substring(index, this.InitLength).Trim();
				// Quoted only if the first character is a quote and the next quote is the last
				// character. Example: "abc" with quotes qualifies. "a"+"b" does not, because its
				// second quote sits at position 2, so it is expanded as an expression. A lone
				// quote character has length 1 and never qualifies.
				this.InDoubleQuotes = (this.Value.Length > 1 && this.Value[0] == '\"' && this.Value.IndexOf('\"', 1) == this.Value.Length - 1);
			}


			/// <summary>
			/// Shifts both bounds after a splice earlier in the string changed its length. n is
			/// negative when an argument shrank, for instance when the three-character "#x#" became
			/// "5".
			/// </summary>
			public void Move(int n)
			{
				this.Index += n;
				this.Index2 += n;
			}


			/// <summary>
			/// Used wherever an argument is concatenated or passed as text (arguments[k].ToString()
			/// or string + arguments[k]), so functions see literals without quotes. Example: the
			/// argument "a,b" with its quotes reaches the function as a,b.
			/// </summary>
			public override string ToString()
			{
				if (!this.InDoubleQuotes)
					return this.Value;
				return this.Value.Substring(1, this.Value.Length - 2);
			}
		}


		/// <summary>
		/// Pass-through used by the ngefx template function. The id is passed separately and args
		/// holds only the remaining arguments.
		/// </summary>
		internal static string ngefx(string id, string[] args, bool test, DbCommand cmd, DbConnection conn)
		{
			return ExternalFunctions.ngef(id, args, test, cmd, conn);
		}


		/// <summary>
		/// Public entry point. value is rewritten in place and the result is true if any call,
		/// placeholder or script variable was replaced.
		/// </summary>
		public static bool Eval(ref string value, DataTable newdata, DataTable history, ExtendedViewFieldInfo evi, ExtendedColumnInfo eci, Script script, bool translateVariables, bool javascript, User user, DbConnection conn)
		{
			return StringAnalyzer.Eval(true, ref value, newdata, history, evi, eci, script, translateVariables, javascript, user, conn);
		}


		/// <summary>
		/// Recursive worker. Argument expansion and the re-expansion of query text in
		/// formatDataView and sql call it with firstCall false; the public overload passes true.
		/// </summary>
		private static bool Eval(bool firstCall, ref string value, DataTable newdata, DataTable history, ExtendedViewFieldInfo evi, ExtendedColumnInfo eci, Script script, bool translateVariables, bool javascript, User user, DbConnection conn)
		{
            #region a. Define variables

            // Both tables map a name to the case number of a switch below, so a name and its case
            // label must be changed together. htFunctions is filled inside this block, so it is
            // built in the same call that builds htVariables.
            if (StringAnalyzer.htVariables == null)
            {
                // Placeholder names are looked up as written, with the default case-sensitive
                // comparison of Hashtable. So "#userid#" matches and "#userId#" does not, and
                // "TreePicker" is the only mixed-case key.
                Hashtable htFunction = new Hashtable(76, (float)0.5);
                htFunction.Add("crlf", 0);
                htFunction.Add("day", 1);
                htFunction.Add("form", 2);
                htFunction.Add("id", 3);
                htFunction.Add("ipaddress", 4);
                htFunction.Add("ipaddress2", 5);
                htFunction.Add("language", 6);
                htFunction.Add("loginname", 7);
                htFunction.Add("loginname2", 8);
                htFunction.Add("pform", 9);
                htFunction.Add("pid", 10);
                htFunction.Add("mac", 11);
                htFunction.Add("monday", 12);
                htFunction.Add("month", 13);
                htFunction.Add("nid", 14);
                htFunction.Add("noreply", 15);
                htFunction.Add("now", 16);
                htFunction.Add("now2", 17);
                htFunction.Add("plannerresource", 18);
                htFunction.Add("plannerresourcefrom", 19);
                htFunction.Add("plannerresourceto", 20);
                htFunction.Add("png", 21);
                htFunction.Add("portal", 22);
                htFunction.Add("sessionid", 23);
                htFunction.Add("signature", 24);
                htFunction.Add("sunday", 25);
                htFunction.Add("tab", 26);
                htFunction.Add("today", 27);
                htFunction.Add("TreePicker", 28);
                htFunction.Add("usergroupid", 29);
                htFunction.Add("usergroupname", 30);
                htFunction.Add("usergroup", 31);
                htFunction.Add("userid", 32);
                htFunction.Add("username", 33);
                htFunction.Add("usergroups", 34);
                htFunction.Add("usersonline", 35);
                htFunction.Add("viewpage", 36);
                htFunction.Add("year", 37);
                StringAnalyzer.htVariables = htFunction;


                if (StringAnalyzer.htFunctions == null)
                {
                    // Function names are looked up after ToLower, so template calls are
                    // case-insensitive. Every key here must therefore be lower case to be
                    // reachable at all.
                    Hashtable htFunction2 = new Hashtable(180, (float)0.5);
                    htFunction2.Add("addminutes", 0);
                    htFunction2.Add("addhours", 1);
                    htFunction2.Add("adddays", 2);
                    htFunction2.Add("addmonths", 3);
                    htFunction2.Add("addworkdays", 4);
                    htFunction2.Add("addyears", 5);
                    htFunction2.Add("attachmenturl", 6);
                    htFunction2.Add("chars", 7);
                    htFunction2.Add("colorlegend", 8);
                    htFunction2.Add("colorlink", 9);
                    htFunction2.Add("colorlink2", 10);
                    htFunction2.Add("companyid", 11);
                    htFunction2.Add("contactemail", 12);
                    htFunction2.Add("contactname", 13);
                    htFunction2.Add("control", 14);
                    htFunction2.Add("copyattachment", 15);
                    htFunction2.Add("createtextfile", 16);
                    htFunction2.Add("elearninginit", 17);
                    htFunction2.Add("elearningcreatereferences", 18);
                    htFunction2.Add("elearningdeletereferences", 19);
                    htFunction2.Add("elearningcategorysortorder", 20);
                    htFunction2.Add("elearningsavecategory", 21);
                    htFunction2.Add("elearningdeletecategory", 22);
                    htFunction2.Add("elearningcoursesortorder", 23);
                    htFunction2.Add("elearningsavecourse", 24);
                    htFunction2.Add("elearningsavecourse2", 25);
                    htFunction2.Add("elearningdeletecourse", 26);
                    htFunction2.Add("email", 27);
                    htFunction2.Add("emaillink", 28);
                    htFunction2.Add("equals", 29);
                    htFunction2.Add("firstdayinmonth", 30);
                    htFunction2.Add("firstdayinyear", 31);
                    htFunction2.Add("formatdataview", 32);
                    htFunction2.Add("formatcurrency", 33);
                    htFunction2.Add("formatdate", 34);
                    htFunction2.Add("formatdouble", 35);
                    htFunction2.Add("indexof", 36);
                    htFunction2.Add("language", 37);
                    htFunction2.Add("lastdayinmonth", 38);
                    htFunction2.Add("lastdayinyear", 39);
                    htFunction2.Add("length", 40);
                    htFunction2.Add("lower", 41);
                    htFunction2.Add("ngdph", 42);
                    htFunction2.Add("ngvat", 43);
                    htFunction2.Add("ngvatrates", 44);
                    htFunction2.Add("measureworkdays", 45);
                    htFunction2.Add("ngef", 46);
                    htFunction2.Add("ngefx", 47);
                    htFunction2.Add("padleft", 48);
                    htFunction2.Add("padright", 49);
                    htFunction2.Add("pageidentifier", 50);
                    htFunction2.Add("pageidentifier2", 51);
                    htFunction2.Add("placesonmap", 52);
                    htFunction2.Add("protectscript", 53);
                    htFunction2.Add("requestform", 54);
                    htFunction2.Add("requestquerystring", 55);
                    htFunction2.Add("replace", 56);
                    htFunction2.Add("reduceattachment", 57);
                    htFunction2.Add("renameattachment", 58);
                    htFunction2.Add("resetuserpassword", 59);
                    htFunction2.Add("resource", 60);
                    htFunction2.Add("scheduleback", 61);
                    htFunction2.Add("scheduledefaultvalue", 62);
                    htFunction2.Add("scheduleform", 63);
                    htFunction2.Add("schedulemailmessage", 64);
                    htFunction2.Add("schedulesave", 65);
                    htFunction2.Add("schedulescript", 66);
                    htFunction2.Add("scheduleurl", 67);
                    htFunction2.Add("scheduleviewpage", 68);
                    htFunction2.Add("sendmailmessage", 69);
                    htFunction2.Add("senduserpassword", 70);
                    htFunction2.Add("skipdelete", 71);
                    htFunction2.Add("skipsave", 72);
                    htFunction2.Add("sleep", 73);
                    htFunction2.Add("sql", 74);
                    htFunction2.Add("substring", 75);
                    htFunction2.Add("tefuig", 76);
                    htFunction2.Add("temppassword", 77);
                    htFunction2.Add("tesuig", 78);
                    htFunction2.Add("translate", 79);
                    htFunction2.Add("treepicker", 80);
                    htFunction2.Add("trim", 81);
                    htFunction2.Add("updateautosum", 82);
                    htFunction2.Add("upper", 83);
                    htFunction2.Add("userdetails", 84);
                    htFunction2.Add("usergroup", 85);
                    htFunction2.Add("usersingroup", 86);
                    htFunction2.Add("usersingroup2", 87);
                    htFunction2.Add("writemessage", 88);
                    htFunction2.Add("writesitemap", 89);
                    StringAnalyzer.htFunctions = htFunction2;
                }
            }
			// i is the scan position: first the '(' found, later the start of the function name.
			// i2 counts quotes or bracket depth, i3 marks the start of the current argument, i4 is
			// the inner scan index, and lastIndex is the end of the last processed call.
			// multiplierString holds the replacement text; null means the call or placeholder is
			// left exactly as written.
			LexicalAnalyzer lexicalAnalyzer = null;
            string function, item, multiplierString;
			int i = 0, i2, i3, i4, i9, lastIndex = -1;
			bool changed = false, inDoubleQuotes;
			ArrayList arguments;
			StringAnalyzer.Arg argument;
            #endregion


            // 1. Find all functions
			while (i < value.Length && (i = value.IndexOf('(', i)) != -1)
            {
                #region 1a. Find index before function name, ignore if quotes are opened

				i2 = 0;
				i4 = i;

				// Counts the double quotes between the end of the last processed call and this
				// '('. An odd count means the bracket lies inside a quoted literal. Example: in
				// say "x(" y(1) the first '(' has one quote before it and is skipped; the '('
				// after y has two and is processed.
				while (i4 > 0 && (i4 = value.LastIndexOf('\"', i4 - 1)) > lastIndex)
					i2++;

				// Skip just this bracket; the next IndexOf search starts one character later.
				if (i2 % 2 == 1) {
					i++;
					continue;
				}

                #endregion

                // Depth starts at 1 for the opening bracket just found. Reaching 0 marks the
                // matching ')'.
                i2 = 1;

                #region 1b. Find arguments and closing bracket

				i3 = i + 1;

				inDoubleQuotes = false;
				arguments = null;

				// Walks forward, toggling the quote state on each '"' and counting brackets only
				// outside quotes. The loop breaks with i4 on the matching ')'. If it runs off the
				// end, i4 equals value.Length and the depth stays above zero.
				for (i4 = i3; i4 < value.Length; i4++) {
					if (value[i4] == '\"') {
						inDoubleQuotes = !inDoubleQuotes;
					} else if (!inDoubleQuotes) {
						if (value[i4] == '(') {
							i2++;
						} else if (value[i4] == ')') {
							i2--;
							if (i2 == 0)
								break;
						}
					}

					// Only commas at depth 1 outside quotes separate arguments. So f(a, g(b, c))
					// gives f two arguments, "a" and "g(b, c)", and the inner call is handled when
					// that argument is expanded.
					if (i2 == 1 && !inDoubleQuotes && value[i4] == ',') {
						if (arguments == null)
							arguments = new ArrayList();

						arguments.Add(new StringAnalyzer.Arg(i3, i4, ref value));
						i3 = i4 + 1;
					}
				}

                #endregion

                // Some brackets weren't closed
                if (i2 != 0) {
					// An unclosed bracket is skipped and the rest of the string is still searched
					// for other calls.
					i++;
					continue;
				}

                #region 1c. Add last argument

				if (arguments == null)
					arguments = new ArrayList();

                // The text from the last comma, or from the opening bracket, up to ')' becomes the
                // final argument. So every matched call has at least one argument, and "f()" has
                // Count 1 with an empty Value.
                arguments.Add(new StringAnalyzer.Arg(i3, i4, ref value));

                #endregion

                // Find start of function name
                for (; i > 0; i--)
					if (!char.IsLetterOrDigit(value, i - 1))
						break;

                #region 1d. Find function name

                // The name spans from the first letter or digit before '(' to the character before
                // it, which is arguments[0].Index - 1. Example: in "a+upper(x)" i backs up to 'u'
                // and the name is "upper". If no letter or digit precedes the bracket the name is
                // empty, no table entry matches, and the call is left as text.
                function = value.Substring(i, ((StringAnalyzer.Arg)arguments[0]).Index - 1 - i);
                item = function.ToLower();
                multiplierString = null;

                #endregion

                #region 1d. Find value for argument

                for (i2 = 0; i2 < arguments.Count; i2++) {
					argument = (StringAnalyzer.Arg)arguments[i2];
                    // Empty and quoted arguments are kept as written and skip both aggregate
                    // matching and recursive expansion.
                    if (argument.Value.Length == 0 || argument.InDoubleQuotes)
                        continue;

                    // Aggregates apply only with a script, a single argument, and that argument
                    // spelled exactly "#variable#". The whole call is then replaced by the
                    // aggregate over that script variable's values. These five names are not in
                    // htFunctions, so when no variable matches, the argument is expanded like any
                    // other and the call itself stays.
                    if (script != null && i2 == 0 && arguments.Count == 1 && (item == "average" || item == "sum" || item == "count" || item == "first" || item == "last"))
                    {
                        #region 1d.a. Multi number functions

                        // Script variable slots are numbered from 1, matching the script-variable
                        // pass at the end of Eval.
                        for (i4 = 1; i4 < script.variables.Length; i4++)
                        {
                            if (argument.Value != "#" + ScriptVariable.Name(i4) + "#")
                                continue;

                            switch (item)
                            {
                                case "average":
                                case "sum":
                                    // Strings are read as times through Parser.Time2Int and other
                                    // values as numbers, so duration values add up as integers.
                                    // Example: 1.5 and 2 sum to 3.5, and their average is 3.5 / 2
                                    // = 1.75. An empty value list averages to "0" instead of
                                    // dividing by zero.
                                    double d = 0;
                                    object[] values = script.variables[i4].Values(true);
                                    for (i3 = 0; i3 < values.Length; i3++)
                                        d += values[i3] is string ? Parser.Time2Int(values[i3]) : Parser.ToDouble(values[i3]);

                                    // Rounding to ten decimals drops binary floating-point noise
                                    // before the number becomes text; for example 0.1 + 0.2 gives
                                    // 0.3 instead of 0.30000000000000004.
                                    d = MathExt.Round(d, 10);

                                    if (item == "average")
                                        multiplierString = values.Length == 0 ? "0" : (d / values.Length).ToString();
                                    else
                                        multiplierString = d.ToString();

                                    // A decimal comma from the current culture is turned into a
                                    // point, so the result always uses '.' whatever the thread
                                    // culture.
                                    multiplierString = multiplierString.Replace(',', '.');
                                    break;
                                case "count":
                                    multiplierString = script.variables[i4].Values(true).Length.ToString();
                                    break;
                                case "first":
                                    object[] a = script.variables[i4].Values(true);
                                    // A date value is formatted with the user's date-time format
                                    // and any other value through Parser.ToString. An empty
                                    // variable yields "", which is never sent to translation.
                                    multiplierString = a.Length == 0 ? "" : a[0] is DateTime ? Parser.FormatDateTime(a[0], user) : Parser.ToString(a[0]);
                                    if (translateVariables && multiplierString.Length != 0)
                                        multiplierString = user.Translate(multiplierString);
                                    break;
                                case "last":
                                    object[] b = script.variables[i4].Values(true);
                                    multiplierString = (b.Length == 0) ? "" : (b[b.Length - 1] is DateTime ? Parser.FormatDateTime(b[b.Length - 1], user) : Parser.ToString(b[b.Length - 1]));
                                    if (translateVariables && multiplierString.Length != 0)
                                        multiplierString = user.Translate(multiplierString);
                                    break;
                            }

                            // Once a value is found, leave the variable search; the check after
                            // the loop then leaves the argument loop too, skipping recursive
                            // expansion.
                            if (multiplierString != null)
                                break;
                        }

                        #endregion

                        if (multiplierString != null)
                            break;
                    }

                    #region 1d.b. Evaluate functions inside argument

                    // The argument's own calls and placeholders are expanded first. When something
                    // changed, the span in value is replaced by the new Value and this and every
                    // later span move by the length change. Example: the argument "#x#" becoming
                    // "12" shifts later spans by 2 - 3 = -1.
                    if (StringAnalyzer.Eval(false, ref argument.Value, newdata, history, evi, eci, script, translateVariables, javascript, user, conn))
                    {
                        value = value.Substring(0, argument.Index) + argument.Value + value.Substring(argument.Index2);
                        changed = true;
                        i3 = argument.Value.Length - argument.InitLength;
                        for (i4 = i2; i4 < arguments.Count; i4++)
                            ((StringAnalyzer.Arg)arguments[i4]).Move(i3);
                    }

                    #endregion
                }

                #endregion

                // The function table is consulted only when no aggregate produced a value. item is
                // the lowercased name, so addDays and ADDDAYS reach the same case.
                if (multiplierString == null)
                {
                    object index = StringAnalyzer.htFunctions[item];
                    if (index != null)
                    switch ((int)index)
                    {
                        #region 1e. Add functions

                        // Date arithmetic group. Argument 0 is parsed by Parser.ToDateTime2 and
                        // argument 1 is read as a number in the user's language by one
                        // LexicalAnalyzer, created once per Eval and reused. The result is
                        // formatted with the user's date-time format and " 00:00" is removed, so a
                        // midnight result prints as a plain date. Any parse or range error gives
                        // "" instead of leaving the call.
                        case 0: // addMinutes(intFromDate, intMinutes)
                            if (arguments.Count != 2) break;
                            if (lexicalAnalyzer == null) lexicalAnalyzer = new LexicalAnalyzer(user.Language);
                            try { multiplierString = user.FormatDateTime(Parser.ToDateTime2(arguments[0].ToString()).AddMinutes(lexicalAnalyzer.ToDouble_NoError(arguments[1].ToString()))).Replace(" 00:00", ""); }
                            catch { multiplierString = ""; }
                            break;
                        case 1: // addHours(intFromDate, intHours)
                            if (arguments.Count != 2) break;
                            if (lexicalAnalyzer == null) lexicalAnalyzer = new LexicalAnalyzer(user.Language);
                            try { multiplierString = user.FormatDateTime(Parser.ToDateTime2(arguments[0].ToString()).AddHours(lexicalAnalyzer.ToDouble_NoError(arguments[1].ToString()))).Replace(" 00:00", ""); }
                            catch { multiplierString = ""; }
                            break;
                        case 2: // addDays(intFromDate, intDays)
                            if (arguments.Count != 2) break;
                            // addDays, addHours and addMinutes take fractional amounts, so
                            // addDays(x, 0.5) adds twelve hours; addMonths, addYears and
                            // addWorkDays read whole numbers.
                            if (lexicalAnalyzer == null) lexicalAnalyzer = new LexicalAnalyzer(user.Language);
                            try { multiplierString = user.FormatDateTime(Parser.ToDateTime2(arguments[0].ToString()).AddDays(lexicalAnalyzer.ToDouble_NoError(arguments[1].ToString()))).Replace(" 00:00", ""); }
                            catch { multiplierString = ""; }
                            break;
                        case 3: // addMonths(intFromDate, intMonths)
                            if (arguments.Count != 2) break;
                            if (lexicalAnalyzer == null) lexicalAnalyzer = new LexicalAnalyzer(user.Language);
                            try { multiplierString = user.FormatDateTime(Parser.ToDateTime2(arguments[0].ToString()).AddMonths(lexicalAnalyzer.ToInt32_NoError(arguments[1].ToString()))).Replace(" 00:00", ""); }
                            catch { multiplierString = ""; }
                            break;
                        case 4: // addWorkDays(intFromDate, intWorkDays)
                            if (arguments.Count != 2) break;
                            if (lexicalAnalyzer == null) lexicalAnalyzer = new LexicalAnalyzer(user.Language);
                            // Holiday data must be loaded onto the connection before conn.Holidays
                            // counts working days, both here and in measureWorkDays.
                            Moduls.Holidays.LoadRowFilter(newdata, history, user, conn);
                            try { multiplierString = user.FormatDateTime(conn.Holidays.AddWorkDays(Parser.ToDateTime2(arguments[0].ToString()), lexicalAnalyzer.ToInt32_NoError(arguments[1].ToString()))).Replace(" 00:00", ""); }
                            catch { multiplierString = ""; }
                            break;
                        case 5: // addYears(intFromDate, intYears)
                            if (arguments.Count != 2) break;
                            if (lexicalAnalyzer == null) lexicalAnalyzer = new LexicalAnalyzer(user.Language);
                            try { multiplierString = user.FormatDateTime(Parser.ToDateTime2(arguments[0].ToString()).AddYears(lexicalAnalyzer.ToInt32_NoError(arguments[1].ToString()))).Replace(" 00:00", ""); }
                            catch { multiplierString = ""; }
                            break;
                        #endregion
                        #region 1f. AttachmentURL function
                        // Builds the download URL from the attachment id and its stored file name.
                        // Both lookups use the same parsed id.
                        case 6: // attachmentURL(intAttachment)
                            if (arguments.Count != 1) break;
                            multiplierString = Attachment.Url(Parser.ToInt32(arguments[0]), Attachment.FileName(Parser.ToInt32(arguments[0]), conn));
                            break;
                        #endregion
                        #region 1g. Chars function
                        // Lists the characters separated by ';' and writes CR and LF as the
                        // two-character escapes \r and \n. Example: "ab" followed by a newline
                        // gives a;b;\n.
                        case 7: // chars(text)
                            {
                                if (arguments.Count != 1) break;
                                StringBuilder sb = new StringBuilder();
                                string text = arguments[0].ToString();
                                for (int j = 0; j < text.Length; j++)
                                {
                                    char c = text[j];

                                    if (sb.Length != 0)
                                        sb.Append(";");

                                    switch (c)
                                    {
                                        case '\n':
                                            sb.Append("\\n");
                                            break;
                                        case '\r':
                                            sb.Append("\\r");
                                            break;
                                        default:
                                            sb.Append(c);
                                            break;
                                    }
                                }
                                multiplierString = sb.ToString();
                            }
                            break;
                        #endregion
                        #region 1h. colorLegend function
                        // With four arguments the first three are joined as "r,g,b" and converted
                        // through Parser.ToColor into a colour string. With two, the first
                        // argument is used as CSS colour text unchanged. The last argument is
                        // translated as the caption, and Gecko browsers get an explicit box size.
                        case 8: // colorLegend(intRed, intGreen, intBlue, text)
                            if (arguments.Count == 4)
                            {
                                multiplierString = "<table cellSpacing=\"0\" cellPadding=\"0\" border=\"0\" style=\"margin-bottom:2px\"><tr><td class=\"gfc2\"><div class=\"gd\" style=\"" + (DomLib.IsGecko ? "width:16px;height:12px;" : "") + "border:#848A94 1px solid;background-color:" + Parser.ToString(Parser.ToColor(arguments[0] + "," + arguments[1] + "," + arguments[2])) + "\">&nbsp;</div></td><td>" + user.Translate(arguments[3]) + "</td></tr></table>";
                            }
                            else if (arguments.Count == 2)
                            {
                                multiplierString = "<table cellSpacing=\"0\" cellPadding=\"0\" border=\"0\" style=\"margin-bottom:2px\"><tr><td class=\"gfc2\"><div class=\"gd\" style=\"" + (DomLib.IsGecko ? "width:16px;height:12px;" : "") + "border:#848A94 1px solid;background-color:" + arguments[0] + "\">&nbsp;</div></td><td>" + user.Translate(arguments[1]) + "</td></tr></table>";
                            }
                            else if (arguments.Count == 1)
                            {
                                // With one argument the text is treated as a query and screened in
                                // lower case. It must start with "select " and contain no ';' and
                                // none of update, delete, alter or drop anywhere, so a column
                                // named lastupdate also fails the screen. A failed screen prints
                                // the heading with the text in brackets instead of running
                                // anything.
                                string query = arguments[0].ToString().ToLower();
                                if (query.StartsWith("select ") && query.IndexOf(';') == -1 && query.IndexOf("update") == -1 && query.IndexOf("delete") == -1 && query.IndexOf("alter") == -1 && query.IndexOf("drop") == -1)
                                {
                                    StringBuilder sb = new StringBuilder();
                                    DataTable dt;
                                    try
                                    {
                                        dt = Data.Get(arguments[0].ToString(), conn);
                                        sb.Append("<table cellSpacing=\"0\" cellPadding=\"0\" border=\"0\" style=\"margin-bottom:4px\"><tr><td><br><b>");
                                        sb.Append(user.Dictionary[521].ToUpper());
                                        sb.Append("</b></td></tr></table>");

                                        // Each row becomes one legend entry: column 0 is the
                                        // colour and column 1 the translated caption. A result
                                        // with fewer than two columns gives only the heading. An
                                        // exception appends its message in a heading-style block.
                                        if (dt.Columns.Count >= 2)
                                            foreach (DataRow dr in dt.Rows)
                                            {
                                                sb.Append("\r\n<table cellSpacing=\"0\" cellPadding=\"0\" border=\"0\" style=\"margin-bottom:2px\"><tr><td class=\"gfc2\"><div class=\"gd\" style=\"");
                                                if (DomLib.IsGecko)
                                                    sb.Append("width:16px;height:12px;");
                                                sb.Append("border:#848A94 1px solid;background-color:");
                                                sb.Append(Parser.ToString(Parser.ToColor(dr[0])));
                                                sb.Append("\">&nbsp;</div></td><td>");
                                                sb.Append(user.Translate(dr[1]));
                                                sb.Append("</td></tr></table>");
                                            }

                                        dt.Dispose();
                                        dt = null;
                                    }
                                    catch (Exception ex)
                                    {
                                        sb.Append("<table cellSpacing=\"0\" cellPadding=\"0\" border=\"0\" style=\"margin-bottom:4px\"><tr><td><br><b>");
                                        sb.Append(ex.Message);
                                        sb.Append("</b></td></tr></table>");
                                    }
                                    multiplierString = sb.ToString();
                                    break;
                                }
                                else
                                {
                                    multiplierString = "<table cellSpacing=\"0\" cellPadding=\"0\" border=\"0\" style=\"margin-bottom:4px\"><tr><td><br><b>" + user.Join(" ", user.Dictionary[521].ToUpper(), arguments[0].ToString().Length == 0 ? "" : "(" + arguments[0] + ")") + "</b></td></tr></table>";
                                    break;
                                }
                            }
                            break;
                        #endregion
                        #region 1i. ColorLink functions
                        case 9: // colorLink(text, url[, blnCenter])
                            {
                                if (arguments.Count != 2 && arguments.Count != 3) break;
                                // Centring needs a third argument that parses as true and the
                                // portlets page being active; otherwise the link is not wrapped in
                                // center tags.
                                bool center = arguments.Count == 3 && Parser.ToBool(arguments[2]) && System.Config.Page_IsActive(new string[] { "Portlets.aspx" });
                                string link;
                                // Opera gets a single nobr line with the icon inline. Other
                                // browsers get a two-cell table with a GIF icon for IE 5/6 and an
                                // x-small font except in Gecko and Safari. The click calls jsWait
                                // with the URL and a translated waiting text.
                                if (DomLib.IsOpera)
                                    link = Html.InNobr("<img src=\"Images/Open2.png\" width=\"21\" height=\"17\" border=\"0\" align=\"absmiddle\" style=\"margin:12px 0px 12px 0px\">&nbsp;<a class=\"lf\" href=\"javascript:\" onclick=\"return jsWait('" + arguments[1] + "', '" + Client.Text(user.Dictionary[734]) + "');\" style=\"font-size:x-small\"><b>" + user.Translate(arguments[0]) + "</b></a>");
                                else
                                    link = "<table cellSpacing=\"0\" cellPadding=\"0\" border=\"0\" style=\"margin:12px 0px 12px 0px\"><tr><td><img src=\"Images/Open2." + (DomLib.IsIE56 ? "gif" : "png") + "\" width=\"21\" height=\"17\" border=\"0\"></td><td>" + Html.InNobr("&nbsp;<a class=\"lf\" href=\"javascript:\" onclick=\"return jsWait('" + arguments[1] + "', '" + Client.Text(user.Dictionary[734]) + "');\" style=\"font-size:" + (DomLib.IsGecko || DomLib.IsSafari ? "" : "x-") + "small\"><b>" + user.Translate(arguments[0]) + "</b></a>") + "</td></tr></table>";
                                multiplierString = (center ? "<center>" : "") + link + (center ? "</center>" : "");
                            }
                            break;
                        // Same markup as colorLink, but the click opens the URL in a new window
                        // and returns false instead of calling jsWait.
                        case 10: // colorLink2(text, url[, blnCenter])
                            {
                                if (arguments.Count != 2 && arguments.Count != 3) break;
                                bool center = arguments.Count == 3 && Parser.ToBool(arguments[2]) && System.Config.Page_IsActive(new string[] { "Portlets.aspx" });
                                string link;
                                if (DomLib.IsOpera)
                                    link = Html.InNobr("<img src=\"Images/Open2.png\" width=\"21\" height=\"17\" border=\"0\" align=\"absmiddle\" style=\"margin:12px 0px 12px 0px\">&nbsp;<a class=\"lf\" href=\"javascript:\" onclick=\"window.open('" + arguments[1] + "'); return false;\" style=\"font-size:x-small\"><b>" + user.Translate(arguments[0]) + "</b></a>");
                                else
                                    link = "<table cellSpacing=\"0\" cellPadding=\"0\" border=\"0\" style=\"margin:12px 0px 12px 0px\"><tr><td><img src=\"Images/Open2." + (DomLib.IsIE56 ? "gif" : "png") + "\" width=\"21\" height=\"17\" border=\"0\"></td><td>" + Html.InNobr("&nbsp;<a class=\"lf\" href=\"javascript:\" onclick=\"window.open('" + arguments[1] + "'); return false;\" style=\"font-size:" + (DomLib.IsGecko || DomLib.IsSafari ? "" : "x-") + "small\"><b>" + user.Translate(arguments[0]) + "</b></a>") + "</td></tr></table>";
                                multiplierString = (center ? "<center>" : "") + link + (center ? "</center>" : "");
                            }
                            break;
                        #endregion
                        #region 1j. CompanyID function
                        // Uppercases the name, cuts it at the first legal-form marker found (the
                        // markers are tried in the listed order, not by position), then keeps only
                        // letters and digits. Example: "Alfa Beta s.r.o." becomes "ALFA BETA
                        // S.R.O.", " S." is found at 9, and the result is "ALFABETA".
                        case 11: // companyID(name)
                            if (arguments.Count != 1) break;

                            multiplierString = arguments[0].ToString().ToUpper();
                            int i5 = multiplierString.IndexOf(" A.");
                            if (i5 == -1)
                                i5 = multiplierString.IndexOf(" K.");
                            if (i5 == -1)
                                i5 = multiplierString.IndexOf(" KOM.");
                            if (i5 == -1)
                                i5 = multiplierString.IndexOf(" S.");
                            if (i5 == -1)
                                i5 = multiplierString.IndexOf(" SPOL.");
                            if (i5 == -1)
                                i5 = multiplierString.IndexOf(" V.");
                            if (i5 != -1)
                                multiplierString = multiplierString.Substring(0, i5);

                            StringBuilder sb2 = new StringBuilder();
                            foreach (char c in multiplierString)
                                if (char.IsLetterOrDigit(c))
                                    sb2.Append(c);

                            multiplierString = sb2.ToString();
                            break;
                        #endregion
                        #region 1k. Mailbox functions
                        // Both parse the argument as a mailbox; contactEMail returns its address
                        // part and contactName its display name.
                        case 12: // contactEMail(mailbox)
                            if (arguments.Count != 1) break;
                            multiplierString = new Email.Mailbox(arguments[0].ToString()).EmailAddress;
                            break;
                        case 13: // contactName(mailbox)
                            if (arguments.Count != 1) break;
                            multiplierString = new Email.Mailbox(arguments[0].ToString()).Name;
                            break;
                        #endregion
                        #region 1l. Control function
                        case 14: // control(dbName, value, type)
                            // Needs the column info; the control is rendered by
                            // Columns.HTML.Control from the three unquoted arguments.
                            if (eci == null || arguments.Count != 3) break;

                            multiplierString = Columns.HTML.Control(arguments[0], arguments[1], arguments[2], eci);
                            break;
                        #endregion
                        #region 1m. Attachment functions
                        // One argument duplicates the attachment and returns the new id, or 0 in
                        // test mode. Two arguments copy the stored file into the given folder,
                        // overwriting a file of the same name, and return "0"; test mode skips the
                        // copy but still returns "0". Any other count leaves the call untouched.
                        case 15: // copyAttachment(intFrom[, strTo])
                            if (script == null) break;
                            switch (arguments.Count)
                            {
                                case 1: // copyAttachment(intAttachment)
                                    multiplierString = (script.Test ? 0 : Attachment.Copy(Parser.ToInt32(arguments[0]), conn)).ToString();
                                    break;
                                case 2: // copyAttachment(intFrom, strTo)
                                    if (!script.Test)
                                    {
                                        string path = Attachment.FilePath(Parser.ToInt32(arguments[0]), System.Config.RootPath, conn);
                                        string path2 = arguments[1].ToString();
                                        // A trailing backslash is added so the original file name
                                        // is appended inside the folder rather than to its name.
                                        if (!path2.EndsWith("\\"))
                                            path2 += "\\";
                                        System.IO.File.Copy(path, path2 + System.IO.Path.GetFileName(path), true);
                                    }
                                    multiplierString = "0";
                                    break;
                            }
                            break;
                        case 16: // createTextFile(path, text)
                            // Writes only inside a comment script outside test mode, passing the
                            // text and the path to Files.Write. No result is set, so the call text
                            // stays in the output.
                            if (arguments.Count != 2 || script == null || !script.IsComment || script.Test) break;
                            Files.Write(arguments[1].ToString(), arguments[0].ToString());
                            break;
                        #endregion
                        #region 1n. E-learning functions
                        // Saves six user groups with fixed ids and names through the script's
                        // command, each with pform and pid 0. Without a script nothing is saved,
                        // but the call is still replaced by "".
                        case 17: // elearningInit()
                            if (script != null)
                            {
                                ArrayList va = new ArrayList();
                                va.Add(new object[] { 102, "02. Správce" });
                                va.Add(new object[] { 194, "9.1a E-learning - spouštění kurzů" });
                                va.Add(new object[] { 192, "9.1b E-learning - správce kurzů" });
                                va.Add(new object[] { 193, "9.1c E-learning - správce studentských účtů" });
                                va.Add(new object[] { 191, "9.1d E-learning - student" });
                                va.Add(new object[] { 190, "9.1e E-learning - lektor" });
                                foreach (object[] a in va)
                                {
                                    DataSaver ds = new DataSaver("susergroups", (int)a[0], true, script.cmd);
                                    ds.Add("pform", 0);
                                    ds.Add("pid", 0);
                                    ds.Add("name", a[1]);
                                    ds.Execute();
                                }
                            }
                            multiplierString = "";
                            break;
                        // Each e-learning action returns "" and passes the script's command when
                        // there is one, so its writes go through that command; without a script
                        // null is passed.
                        case 18: // elearningCreateReferences()
                            Moduls.Elearning.CreateReferences(conn);
                            multiplierString = "";
                            break;
                        case 19: // elearningDeleteReferences()
                            Moduls.Elearning.DeleteReferences(script == null ? null : script.cmd, conn);
                            multiplierString = "";
                            break;
                        case 20: // elearningCategorySortOrder()
                            // Settings come from a database row when one exists; only otherwise is
                            // the XML config loaded, and that object is disposed right after the
                            // call.
                            DbRow dbRow = Moduls.Elearning.Settings(conn);
                            System.XmlConfig xml = dbRow == null ? Moduls.Elearning.GetConfig() : null;
                            Moduls.Elearning.CategorySortOrder(dbRow, xml, conn);
                            multiplierString = "";
                            if (xml != null)
                            {
                                xml.Dispose();
                                xml = null;
                            }
                            break;
                        case 21: // elearningSaveCategory()
                            dbRow = Moduls.Elearning.Settings(conn);
                            xml = dbRow == null ? Moduls.Elearning.GetConfig() : null;
                            Moduls.Elearning.SaveCategory(dbRow, xml, script == null ? null : script.cmd, conn, null);
                            multiplierString = "";
                            if (xml != null)
                            {
                                xml.Dispose();
                                xml = null;
                            }
                            break;
                        case 22: // elearningDeleteCategory()
                            dbRow = Moduls.Elearning.Settings(conn);
                            xml = dbRow == null ? Moduls.Elearning.GetConfig() : null;
                            Moduls.Elearning.DeleteCategory(dbRow, xml, script == null ? null : script.cmd, conn, null);
                            multiplierString = "";
                            if (xml != null)
                            {
                                xml.Dispose();
                                xml = null;
                            }
                            break;
                        case 23: // elearningCourseSortOrder()
                            Moduls.Elearning.CourseSortOrder(conn);
                            multiplierString = "";
                            break;
                        case 24: // elearningSaveCourse()
                            dbRow = Moduls.Elearning.Settings(conn);
                            xml = dbRow == null ? Moduls.Elearning.GetConfig() : null;
                            Moduls.Elearning.SaveCourse(dbRow, xml, script == null ? null : script.cmd, conn, null);
                            multiplierString = "";
                            if (xml != null)
                            {
                                xml.Dispose();
                                xml = null;
                            }
                            break;
                        case 25: // elearningSaveCourse2()
                            Moduls.Elearning.SaveCourse2(script == null ? null : script.cmd, conn);
                            multiplierString = "";
                            break;
                        case 26: // elearningDeleteCourse()
                            Moduls.Elearning.DeleteCourse(script == null ? null : script.cmd, conn, null);
                            multiplierString = "";
                            break;
                        #endregion
                        #region 1o. E-mail functions
                        case 27: // email(loginName)
                            if (arguments.Count != 1) break;
                            // A non-zero numeric argument selects the user by id, anything else by
                            // login name quoted for the connection's driver. If the query throws,
                            // the same lookup is retried with another column name. If that fails
                            // as well, multiplierString stays null and the call remains.
                            try { multiplierString = Data.ExecuteScalar("SELECT email FROM susers WHERE " + (Parser.ToInt32(arguments[0]) != 0 ? "id = " + Parser.ToInt32(arguments[0]) : "loginname = " + ParserSql.ToString(arguments[0], conn.Driver)), conn); }
                            catch
                            {
                                try { multiplierString = Data.ExecuteScalar("SELECT ng_email FROM susers WHERE " + (Parser.ToInt32(arguments[0]) != 0 ? "id = " + Parser.ToInt32(arguments[0]) : "loginname = " + ParserSql.ToString(arguments[0], conn.Driver)), conn); }
                                catch { /* Table doesn't have needed column */ }
                            }
                            break;
                        case 28: // emailLink(formAlias, linkID)
                            if (arguments.Count != 2) break;
                            StringBuilder sb3 = new StringBuilder();
                            // Hyperlinks for the form found by alias and the given link id are
                            // joined with <br>, so each one sits on its own line.
                            foreach (string s in MailBuilder.Hyperlinks(0, 0, Data.FormId(arguments[0].ToString(), conn), Parser.ToInt32(arguments[1]), null, user, conn))
                            {
                                if (sb3.Length != 0) sb3.Append("<br>");
                                sb3.Append(s);
                            }
                            multiplierString = sb3.ToString();
                            break;
                        #endregion
                        #region 1p. equals function
                        case 29: // equals(value1, value2, value3, value4)
                            if (arguments.Count != 4) break;
                            // Compares the unquoted texts with ordinal string equality and returns
                            // the third argument when they match, otherwise the fourth. Example:
                            // equals(a, a, yes, no) gives yes.
                            multiplierString = arguments[0].ToString() == arguments[1].ToString() ? arguments[2].ToString() : arguments[3].ToString();
                            break;
                        #endregion
                        #region 1q. firstDayInMonth function
                        case 30: // firstDayInMonth(dtmMonth)
                            if (arguments.Count != 1) break;
                            // Day 1 of the parsed date's month, formatted as a date without time;
                            // a parse failure gives "".
                            try { DateTime dateTime = Parser.ToDateTime2(arguments[0].ToString()); multiplierString = user.FormatDate(new DateTime(dateTime.Year, dateTime.Month, 1)); }
                            catch { multiplierString = ""; }
                            break;
                        #endregion
                        #region 1r. firstDayInYear function
                        case 31: // firstDayInYear(dtmYear)
                            if (arguments.Count != 1) break;
                            try { multiplierString = user.FormatDate(new DateTime(Parser.ToDateTime2(arguments[0].ToString()).Year, 1, 1)); }
                            catch { multiplierString = ""; }
                            break;
                        #endregion
                        #region 1s. Format functions
                        // Uses the same select-only screen as colorLegend. The query is expanded
                        // again because a quoted query argument was skipped by the argument pass,
                        // so placeholders written inside the quotes are filled before it runs.
                        case 32: // formatDataView(selectQuery[, columnWithGroups])
                            if (arguments.Count < 1) break;
                            string query2 = arguments[0].ToString();

                            if (!query2.ToLower().StartsWith("select ") || query2.IndexOf(';') != -1 || query2.ToLower().IndexOf("update") != -1 || query2.ToLower().IndexOf("delete") != -1 || query2.ToLower().IndexOf("alter") != -1 || query2.ToLower().IndexOf("drop") != -1)
                                break;

                            // The return value is ignored; only the rewritten query2 matters here.
                            StringAnalyzer.Eval(false, ref query2, newdata, history, evi, eci, script, translateVariables, javascript, user, conn);
                            try
                            {
                                DataTable dataTable = Data.Get(query2, conn);
                                multiplierString = user.FormatDataTable2(dataTable, arguments.Count == 1 ? null : arguments[1].ToString(), arguments.Count == 3 ? arguments[2].ToString() : null, true, true, new Moduls.CSS(false, conn));
                                dataTable.Dispose();
                                dataTable = null;
                            }
                            catch (Exception ex)
                            {
                                // Any database or formatting error is shown as its message in
                                // place of the table.
                                multiplierString = ex.Message;
                            }
                            break;
                        case 33: // formatCurrency(value[, standardFormat])
                            if (arguments.Count != 1 && arguments.Count != 2) break;
                            multiplierString = user.FormatCurrency(arguments[0], arguments.Count == 2 ? arguments[1] : null);
                            break;
                        case 34: // formatDate(value[, format])
                            if (arguments.Count != 1 && arguments.Count != 2) break;
                            try
                            {
                                // One argument uses the user culture's long date pattern "D".
                                // Otherwise "w" gives the week number, "ww" the week through
                                // Parser.FormatInt32, "www" Parser.FormatWeek, and anything else
                                // is a .NET custom format such as "MM/yyyy". Parse errors and
                                // invalid formats give "".
                                DateTime dateTime2 = Parser.ToDateTime2(arguments[0].ToString());
                                if (arguments.Count == 1)
                                    multiplierString = dateTime2.ToString("D", user.Culture);
                                else
                                    switch (arguments[1].ToString())
                                    {
                                        case "w":
                                            multiplierString = Parser.ToWeek(dateTime2).ToString();
                                            break;
                                        case "ww":
                                            multiplierString = Parser.FormatInt32(Parser.ToWeek(dateTime2));
                                            break;
                                        case "www":
                                            multiplierString = Parser.FormatWeek(dateTime2);
                                            break;
                                        default:
                                            multiplierString = dateTime2.ToString(arguments[1].ToString(), user.Culture);
                                            break;
                                    }
                            }
                            catch { multiplierString = ""; }
                            break;
                        case 35: // formatDouble(value)
                            if (arguments.Count != 1) break;
                            multiplierString = user.FormatDouble(arguments[0]);
                            break;
                        #endregion
                        case 36: // indexOf(source, find)
                            if (arguments.Count != 2 || function == "indexOf") break;
                            multiplierString = arguments[0].ToString().IndexOf(arguments[1].ToString()).ToString();
                            break;
                        case 37: // language(loginName)
                            if (arguments.Count != 1) break;
                            multiplierString = Data.ExecuteScalar("SELECT lng FROM susers WHERE loginname = " + ParserSql.ToString(arguments[0], conn.Driver), conn);
                            break;
                        #region 1t. lastDayInMonth function
                        case 38: // lastDayInMonth(dtmMonth)
                            if (arguments.Count != 1) break;
                            // Day 1 of the month plus one month minus one day lands on that
                            // month's last day whatever its length, including February in leap
                            // years.
                            try { DateTime dateTime3 = Parser.ToDateTime2(arguments[0].ToString()); multiplierString = user.FormatDate(new DateTime(dateTime3.Year, dateTime3.Month, 1).AddMonths(1).AddDays(-1)); }
                            catch { multiplierString = ""; }
                            break;
                        #endregion
                        #region 1u. lastDayInYear function
                        case 39: // lastDayInYear(dtmYear)
                            if (arguments.Count != 1) break;
                            // January 1 plus one year minus one day gives December 31 of the
                            // parsed year.
                            try { multiplierString = user.FormatDate(new DateTime(Parser.ToDateTime2(arguments[0].ToString()).Year, 1, 1).AddYears(1).AddDays(-1)); }
                            catch { multiplierString = ""; }
                            break;
                        #endregion
                        case 40: // length(text)
                            if (arguments.Count != 1) break;
                            multiplierString = arguments[0].ToString().Length.ToString();
                            break;
                        case 41: // lower(text)
                            if (arguments.Count != 1) break;
                            multiplierString = arguments[0].ToString().ToLower();
                            break;
                        case 42: // ngdph(values)
                            // Both pass every argument, converted to an array, without checking
                            // the count.
                            multiplierString = Finance.DPH.ngdph(Parser.ToArray(arguments));
                            break;
                        case 43: // ngvat(values)
                            multiplierString = Finance.VAT.ngvat(Parser.ToArray(arguments));
                            break;
                        case 44: // ngvatRates(country[, date])
                            // Reads two rates for the country, for today or for the given date,
                            // and returns them with a fixed third element. Rates [a, b] give
                            // "a;b;0". Any other argument count leaves the call.
                            if (arguments.Count == 1)
                            {
                                int[] intArray = Finance.VAT.Rates(arguments[0].ToString(), DateTime.Today);
                                multiplierString = intArray[0] + ";" + intArray[1] + ";0";
                                break;
                            }
                            else if (arguments.Count == 2)
                            {
                                int[] intArray = Finance.VAT.Rates(arguments[0].ToString(), (DateTime)Parser.ToDate(arguments[1]));
                                multiplierString = intArray[0] + ";" + intArray[1] + ";0";
                                break;
                            }
                            else
                                break;
                        case 45: // measureWorkDays(intFromDate, intToDate)
                            if (arguments.Count != 2) break;
                            Moduls.Holidays.LoadRowFilter(newdata, history, user, conn);
                            try { multiplierString = conn.Holidays.MeasureWorkDays(Parser.ToDateTime2(arguments[0].ToString()), Parser.ToDateTime2(arguments[1].ToString())).ToString(); }
                            catch { multiplierString = ""; }
                            break;
                        #region 1v. External functions
                        case 46: // ngef(functionId, arg1, ...)
                            // The first argument is the function id and must be non-empty. Two
                            // e-learning ids are handled locally when at least one more argument
                            // follows. All others pass the remaining arguments to
                            // ExternalFunctions.ngef with the script's test flag and command.
                            if (!(arguments.Count != 0 && arguments[0].ToString().Length != 0))
                                break;

                            if (arguments[0].ToString().ToLower() == "elearningopencourse" && arguments.Count >= 2)
                                multiplierString = Moduls.Elearning.OpenCourse(arguments, user, conn);
                            else if (arguments[0].ToString().ToLower() == "elearningcertificate" && arguments.Count >= 2)
                                multiplierString = Moduls.Elearning.Certificate(arguments, user);
                            if (multiplierString != null) break;

                            string[] args = new string[arguments.Count - 1];
                            for (i4 = 1; i4 < arguments.Count; i4++)
                                args[i4 - 1] = arguments[i4].ToString();

                            multiplierString = ExternalFunctions.ngef(arguments[0].ToString(), args, script != null && script.Test, script == null ? null : script.cmd, conn);
                            // After the external call the script's command is set back to
                            // CommandType.Text and the script's updateform flag is raised.
                            if (script != null)
                            {
                                if (script.cmd != null)
                                    script.cmd.CommandType = CommandType.Text;
                                script.updateform = true;
                            }
                            break;
                        case 47: // ngefx(functionId, arg1, ...)
                            if (arguments.Count != 0 && arguments[0].ToString().Length != 0)
                            {
                                args = new string[arguments.Count - 1];
                                for (i4 = 1; i4 < arguments.Count; i4++)
                                    args[i4 - 1] = arguments[i4].ToString();

                                multiplierString = ngefx(arguments[0].ToString(), args, script != null && script.Test, script == null ? null : script.cmd, conn);
                                if (script != null)
                                {
                                    if (script.cmd != null)
                                        script.cmd.CommandType = CommandType.Text;
                                    script.updateform = true;
                                }
                            }
                            break;
                        #endregion
                        case 48: // padLeft(text, n, char)
                            // Needs exactly one padding character. Text already at least n long is
                            // returned unchanged. Example: padLeft(7, 3, 0) gives 007, while
                            // padLeft(1234, 3, 0) gives 1234.
                            if (arguments.Count != 3 || arguments[2].ToString().Length != 1)
                                break;

                            multiplierString = arguments[0].ToString();
                            i3 = Parser.ToInt32(arguments[1]);
                            if (multiplierString.Length >= i3)
                                break;

                            multiplierString = multiplierString.PadLeft(i3, arguments[2].ToString()[0]);
                            break;
                        case 49: // padRight(text, n, char)
                            if (arguments.Count != 3 || arguments[2].ToString().Length != 1)
                                break;

                            multiplierString = arguments[0].ToString();
                            i3 = Parser.ToInt32(arguments[1]);
                            if (multiplierString.Length >= i3)
                                break;

                            multiplierString = multiplierString.PadRight(i3, arguments[2].ToString()[0]);
                            break;
                        // Both return an identifier derived from the URL through Web.Page.
                        case 50: // pageIdentifier(url)
                            if (arguments.Count != 1) break;
                            multiplierString = Web.Page.GetIdentifier(arguments[0].ToString());
                            break;
                        case 51: // pageIdentifier2(url)
                            if (arguments.Count != 1) break;
                            multiplierString = Web.Page.GetIdentifier2(arguments[0].ToString());
                            break;
                        // Renders the map's background image and positions a clickable icon for
                        // each place inside it. A missing map row or background attachment gives
                        // "", and any exception also gives "".
                        case 52: // placesOnMap(intMapId)
                            if (arguments.Count != 1) break;

                            i3 = Parser.ToInt32(arguments[0]);
                            try
                            {
                                StringBuilder sb4 = new StringBuilder();

                                // The row holds the background attachment id and four bounds. The
                                // filter below treats column 1 as the highest latitude, 2 the
                                // lowest, 3 the lowest longitude and 4 the highest.
                                DbRow dr = new DbRow("SELECT mp.ng_mapa, mp.ng_nejsevernejsibod0, mp.ng_nejjiznejsibod0, mp.ng_nejzapadnejsibod0, mp.ng_nejvychodnejsibod0 FROM ng_mapa m INNER JOIN ng_mapovypodklad mp ON m.ng_mapovypodklad = mp.id WHERE m.id = " + i3, conn);
                                if (dr.Read())
                                {
                                    int i6 = Parser.ToInt32(dr[0]);
                                    int id = Data.FormId("ng_mistonamape", conn);

                                    if (i6 != 0)
                                    {
                                        string[] strArray1 = Attachment.Info(i6, conn);
                                        if (strArray1 != null)
                                        {
                                            string key;
                                            Size size;
                                            key = "mapaSize_" + i6;
                                            // Pixel sizes are cached in application state under a
                                            // key per attachment id, so later renders skip reading
                                            // the image; a replaced image keeps its cached size
                                            // while application state lasts.
                                            if (HttpContext.Current.Application[key] == null)
                                            {
                                                size = Attachment.ImageSize(i6, System.Config.RootPath, conn);
                                                HttpContext.Current.Application[key] = size;
                                            }
                                            else
                                                size = (Size)HttpContext.Current.Application[key];

                                            sb4.Append("<div style=\"position:relative;width:");
                                            sb4.Append(size.Width);
                                            sb4.Append("px;height:");
                                            sb4.Append(size.Height);
                                            sb4.Append("px\"><img src=\"");
                                            sb4.Append(Attachment.Url(i6, strArray1[0]));
                                            sb4.Append("\" border=\"0\" width=\"");
                                            sb4.Append(size.Width);
                                            sb4.Append("\" height=\"");
                                            sb4.Append(size.Height);
                                            sb4.Append("\" style=\"position:absolute;top:0px;left:0px\">");

                                            double d1 = Parser.ToDouble(dr[1]);
                                            double d2 = Parser.ToDouble(dr[2]);
                                            double d3 = Parser.ToDouble(dr[3]);
                                            double d4 = Parser.ToDouble(dr[4]);

                                            ArrayList arrayList = new ArrayList();
                                            try
                                            {
                                                // The table name gets "_view" when stables marks the
                                                // form as using a view. The first query also reads
                                                // anchor and offset columns. If it throws, the catch
                                                // repeats the query without them and uses "" and 0
                                                // instead.
                                                DbCommand dbCommand = new DbCommand("SELECT m.ng_mistonamape, m.id, o.ng_obrazek, m.ng_zemepisnasirka0, m.ng_zemepisnadelka0, o.ng_stred, o.ng_posunstredunaosex, o.ng_posunstredunaosey FROM ng_mistonamape" + (Parser.ToBool(Data.ExecuteScalar("SELECT useview FROM stables WHERE dbname = 'ng_mistonamape'", conn)) ? "_view" : "") + " m INNER JOIN ng_obmistanamape o ON m.ng_obrazek = o.id WHERE m.ng_mapa = " + i3 + " ORDER BY m.id", conn);
                                                DbDataReader dr2 = dbCommand.ExecuteReader();
                                                while (dr2.Read())
                                                {
                                                    double d5 = Parser.ToDouble(dr2[3]);
                                                    double d6 = Parser.ToDouble(dr2[4]);
                                                    // Places outside the map's bounds, or without an
                                                    // icon attachment, are dropped.
                                                    if (d5 < d2 || d5 > d1 || d6 < d3 || d6 > d4)
                                                        continue;

                                                    int i7 = Parser.ToInt32(dr2[2]);
                                                    if (i7 == 0)
                                                        continue;

                                                    // y grows downward from the top latitude and x
                                                    // rightward from the lowest longitude. Example:
                                                    // bounds 50..49 and 14..16 on a 200x100 image; a
                                                    // place at 49.5, 15 gets y = 0.5 * 100 / 1 = 50 and
                                                    // x = 1 * 200 / 2 = 100. The row is stored as text,
                                                    // id, icon, y, x, anchor, offset x, offset y.
                                                    arrayList.Add(new object[] { dr2[0].ToString(), (int)dr2[1], i7, (int)((d1 - d5) * size.Height / (d1 - d2)), (int)((d6 - d3) * size.Width / (d4 - d3)), dr2[5], Parser.ToInt32(dr2[6]), Parser.ToInt32(dr2[7]) });
                                                }
                                                dr2.Close();
                                                dbCommand.Dispose();
                                            }
                                            catch
                                            {
                                                // Fallback with the same row shape, so the placement
                                                // code below handles both queries alike.
                                                DbCommand dbCommand = new DbCommand("SELECT m.ng_mistonamape, m.id, o.ng_obrazek, m.ng_zemepisnasirka0, m.ng_zemepisnadelka0 FROM ng_mistonamape" + (Parser.ToBool(Data.ExecuteScalar("SELECT useview FROM stables WHERE dbname = 'ng_mistonamape'", conn)) ? "_view" : "") + " m INNER JOIN ng_obmistanamape o ON m.ng_obrazek = o.id WHERE m.ng_mapa = " + i3 + " ORDER BY m.id", conn);
                                                DbDataReader dr2 = dbCommand.ExecuteReader();
                                                while (dr2.Read())
                                                {
                                                    double d5 = Parser.ToDouble(dr2[3]);
                                                    double d6 = Parser.ToDouble(dr2[4]);
                                                    if (d5 < d2 || d5 > d1 || d6 < d3 || d6 > d4)
                                                        continue;

                                                    int i7 = Parser.ToInt32(dr2[2]);
                                                    if (i7 == 0)
                                                        continue;

                                                    arrayList.Add(new object[] { dr2[0].ToString(), (int)dr2[1], i7, (int)((d1 - d5) * size.Height / (d1 - d2)), (int)((d6 - d3) * size.Width / (d4 - d3)), "", 0, 0 });
                                                }
                                                dr2.Close();
                                                dbCommand.Dispose();
                                            }

                                            foreach (object[] a in arrayList)
                                            {
                                                int id2 = (int)a[2];

                                                // Icon file info and size are cached per icon
                                                // attachment as well. Icons whose info cannot be
                                                // read are skipped.
                                                key = "mistoInfo_" + id2;
                                                if (HttpContext.Current.Application[key] == null)
                                                {
                                                    strArray1 = Attachment.Info(id2, conn);
                                                    if (strArray1 == null)
                                                        continue;

                                                    HttpContext.Current.Application[key] = strArray1;
                                                }
                                                else
                                                    strArray1 = (string[])HttpContext.Current.Application[key];

                                                key = "mistoSize_" + id2;
                                                if (HttpContext.Current.Application[key] == null)
                                                {
                                                    size = Attachment.ImageSize(id2, System.Config.RootPath, conn);
                                                    HttpContext.Current.Application[key] = size;
                                                }
                                                else
                                                    size = (Size)HttpContext.Current.Application[key];

                                                int x = 0;
                                                int y = 0;
                                                // Each named anchor pins one corner, or the centre,
                                                // of the icon to the computed point and then adds
                                                // the stored offsets. The default centres square
                                                // icons and puts other icons' bottom-left corner on
                                                // the point. Example: a 20x30 icon at (100, 50) with
                                                // no offsets gets x 100 and y 20.
                                                switch (a[5].ToString())
                                                {
                                                    case "Uprostřed":
                                                        x = (int)a[4] - size.Width / 2 + (int)a[6];
                                                        y = (int)a[3] - size.Height / 2 + (int)a[7];
                                                        break;
                                                    case "Vpravo nahoře":
                                                        x = (int)a[4] - size.Width + (int)a[6];
                                                        y = (int)a[3] + (int)a[7];
                                                        break;
                                                    case "Vpravo dole":
                                                        x = (int)a[4] - size.Width + (int)a[6];
                                                        y = (int)a[3] - size.Height + (int)a[7];
                                                        break;
                                                    case "Vlevo nahoře":
                                                        x = (int)a[4] + (int)a[6];
                                                        y = (int)a[3] + (int)a[7];
                                                        break;
                                                    case "Vlevo dole":
                                                        x = (int)a[4] + (int)a[6];
                                                        y = (int)a[3] - size.Height + (int)a[7];
                                                        break;
                                                    default:
                                                        x = size.Width == size.Height ? (int)a[4] - size.Width / 2 + (int)a[6] : (int)a[4] + (int)a[6];
                                                        y = size.Width == size.Height ? (int)a[3] - size.Height / 2 + (int)a[7] : (int)a[3] - size.Height + (int)a[7];
                                                        break;
                                                }

                                                // Plain-text names with a space or hyphen are
                                                // wrapped in nobr so the tooltip text does not wrap.
                                                // Names that contain markup are passed unchanged.
                                                string text = (string)a[0];
                                                if (text.IndexOf('<') == -1 && text.IndexOf('>') == -1 && (text.IndexOf(' ') != -1 || text.IndexOf('-') != -1))
                                                    text = Html.InNobr(text);

                                                // Each icon links to its place record in the form
                                                // resolved earlier and shows a tooltip with the
                                                // place's name.
                                                sb4.Append("<a href=\"javascript:\" onclick=\"return jsWait('");
                                                sb4.Append(FormPath.Url(id, (int)a[1]));
                                                sb4.Append("', '");
                                                sb4.Append(Client.Text(user.Dictionary[734]));
                                                sb4.Append("');\"");
                                                sb4.Append(" onmouseover=\"");
                                                sb4.Append(ToolTip.OnMouseOver(text));
                                                sb4.Append("\"><img src=\"");
                                                sb4.Append(Attachment.Url(id2, strArray1[0]));
                                                sb4.Append("\" border=\"0\" width=\"");
                                                sb4.Append(size.Width);
                                                sb4.Append("\" height=\"");
                                                sb4.Append(size.Height);
                                                sb4.Append("\" style=\"position:absolute;top:");
                                                sb4.Append(y);
                                                sb4.Append("px;left:");
                                                sb4.Append(x);
                                                sb4.Append("px\"></a>");
                                            }

                                            sb4.Append("</div>");
                                        }
                                    }
                                }

                                multiplierString = sb4.ToString();
                            }
                            catch
                            {
                                multiplierString = "";
                            }

                            break;
                        case 53: // protectScript(intFormId, intId, strErrorMessage)
                            // When Script.GetProcessing reports the given record as being
                            // processed, the translated message is stored as the script's
                            // processing error. No result is set, so the call text remains.
                            if (arguments.Count != 3 || script == null || !script.IsComment || script.Test || !Script.GetProcessing(Parser.ToInt32(arguments[0]), Parser.ToInt32(arguments[1]), conn)) break;
                            script.ProcessingError = user.Translate(arguments[2]);
                            break;
                        case 54: // requestForm(input)
                            // Both need a page on the connection and return the request value
                            // converted by Parser.ToString.
                            if (arguments.Count != 1 || conn.Page == null) break;
                            multiplierString = Parser.ToString(conn.Page.Request.Form[arguments[0].ToString()]);
                            break;
                        case 55: // requestQueryString(input)
                            if (arguments.Count != 1 || conn.Page == null) break;
                            multiplierString = Parser.ToString(conn.Page.Request.QueryString[arguments[0].ToString()]);
                            break;
                        case 56: // replace(text, old, new)
                            if (arguments.Count != 3) break;
                            // Replaces every occurrence ordinally. An empty second argument makes
                            // String.Replace throw, and nothing here catches it.
                            multiplierString = arguments[0].ToString().Replace(arguments[1].ToString(), arguments[2].ToString());
                            break;
                        case 57: // reduceAttachment(intId, intWidth, intHeight)
                            if (arguments.Count != 3) break;
                            int attachmentId = Parser.ToInt32(arguments[0]);
                            int width = Parser.ToInt32(arguments[1]);
                            int height = Parser.ToInt32(arguments[2]);
                            // Needs an attachment id and at least one non-zero dimension. A
                            // missing file or a null thumbnail stops without output.
                            if (attachmentId == 0 || width == 0 && height == 0) break;

                            string fileName = Attachment.FileName(attachmentId, conn);

                            string path3 = Attachment.FilePath(attachmentId, System.Config.RootPath, fileName);
                            if (!System.IO.File.Exists(path3)) break;

                            Image img = DravaTor.C.Moduls.Gallery.Thumbnail(path3, width, height);
                            if (img == null) break;


                            EncoderParameters ep = new EncoderParameters(1);
                            ep.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);

                            // The thumbnail overwrites the original file, saved with the second
                            // installed image encoder at quality 100. A file whose extension is
                            // not exactly ".jpg" (in lower case) is then renamed to .jpg, and the
                            // sfiles row gets the new name and matching content type. No result
                            // text is set.
                            img.Save(path3, ImageCodecInfo.GetImageEncoders()[1], ep);
                            img.Dispose();

                            if (System.IO.Path.GetExtension(fileName).ToLower() != ".jpg")
                            {
                                System.IO.File.Move(path3, System.IO.Path.ChangeExtension(path3, ".jpg"));

                                DbCommand ccm = new DbCommand(conn);
                                DataSaver da = new DataSaver("sfiles", attachmentId, ccm);
                                da.Add("filename", fileName = System.IO.Path.ChangeExtension(fileName, ".jpg"));
                                da.Add("type", Attachment.ContentType(fileName));
                                da.Execute();
                                ccm.Dispose();
                            }
                            break;
                        #region 1w. Rename attachment function
                        case 58: // renameAttachment(intId, text)
                            if (arguments.Count != 2) break;
                            // The new base name is cleaned by DbName.FileName and the stored
                            // extension is kept. Example: renaming a .pdf attachment to "report"
                            // saves "report.pdf". A zero id, an empty name or an unknown
                            // attachment changes nothing.
                            int attachment = Parser.ToInt32(arguments[0]);
                            if (attachment == 0 || arguments[1].ToString().Length == 0) break;

                            string name = System.IO.Path.GetFileNameWithoutExtension(DbName.FileName(arguments[1].ToString(), false));
                            if (name.Length == 0) break;

                            string[] info = Attachment.Info(attachment, conn);
                            if (info == null) break;

                            DbCommand cm = new DbCommand(conn);
                            DataSaver dataSaver = new DataSaver("sfiles", attachment, cm);
                            dataSaver.Add("filename", name + System.IO.Path.GetExtension(info[0]));
                            dataSaver.Execute();
                            cm.Dispose();
                            break;
                        #endregion
                        case 59: // resetUserPassword(strColumn, strFrom, strSubject, strMessage)
                            if (arguments.Count != 4 || script == null || !script.IsComment || script.Test) break;
                            // The column name is concatenated into the SQL text, so it must match
                            // the plain identifier pattern; otherwise the function does nothing.
                            if (!Regex.IsMatch(arguments[0].ToString(), "^[A-Za-z_][A-Za-z0-9_]*$")) break;
                            // Targets users with id above 2 whose flag column and email are both
                            // non-empty.
                            DataTable dt2 = Data.Get("SELECT id, loginname, lng, email FROM susers WHERE id > 2 AND NOT " + arguments[0] + " = '' AND NOT email = ''", conn);
                            if (dt2.Rows.Count != 0)
                            {
                                DataSaverSynchroCollection dssc = new DataSaverSynchroCollection(conn);
                                DbCommand cmd = new DbCommand(conn);
                                // Each of the eight characters comes from one random byte modulo
                                // the 62 allowed characters. Example: byte 70 gives index 8, which
                                // is 'I'.
                                string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
                                int n = 8;
                                RandomNumberGenerator random = RandomNumberGenerator.Create();
                                foreach (DataRow dr in dt2.Rows)
                                {
                                    StringBuilder sb5 = new StringBuilder();
                                    byte[] bytes = new byte[n];
                                    random.GetBytes(bytes);
                                    for (int j = 0; j < n; j++)
                                        sb5.Append(chars[bytes[j] % chars.Length]);
                                    string password = sb5.ToString();

                                    // The mail text uses the recipient's language: the translated
                                    // message, a blank line if it was not empty, then login and
                                    // password lines with two dictionary labels.
                                    DravaTor.DravaTorDictionary2 nv = new DravaTor.DravaTorDictionary2(dr["lng"].ToString());

                                    sb5 = new StringBuilder();
                                    sb5.Append(DravaTor.DravaTorDictionary.Translate(arguments[3].ToString(), nv.Language).Trim());
                                    if (sb5.Length != 0)
                                        sb5.Append("\r\n\r\n");
                                    sb5.Append(nv[544]);
                                    sb5.Append(": ");
                                    sb5.Append(dr["loginname"]);
                                    sb5.Append("\r\n");
                                    sb5.Append(nv[725]);
                                    sb5.Append(": ");
                                    sb5.Append(password);

                                    Independentsoft.Email.Mime.Message oMessage = new Independentsoft.Email.Mime.Message();
                                    oMessage.From.EmailAddress = arguments[1].ToString();
                                    oMessage.To.Add(dr["email"].ToString());
                                    oMessage.Subject = DravaTor.DravaTorDictionary.Translate(arguments[2].ToString(), nv.Language);

                                    Independentsoft.Email.Mime.BodyPart oBodyPart = new Independentsoft.Email.Mime.BodyPart();
                                    oBodyPart.ContentType = new Independentsoft.Email.Mime.ContentType("text", "plain", "utf-8");
                                    oBodyPart.ContentTransferEncoding = Independentsoft.Email.Mime.ContentTransferEncoding.Base64;
                                    oBodyPart.Body = sb5.ToString();

                                    oMessage.ContentType = new Independentsoft.Email.Mime.ContentType("multipart", "alternative");
                                    oMessage.BodyParts.Add(oBodyPart);

                                    // The encrypted new password is stored and the flag column
                                    // cleared only when Smtp.Send returns null. A failed send
                                    // keeps the old password and the flag, so the user is picked
                                    // up again on a later run.
                                    string error = Smtp.Send(oMessage, (ArrayList)null, (string)null, user.Settings, (DbConnection)null);
                                    if (error == null)
                                    {
                                        DataSaverSynchro dss = dssc["susers", (int)dr["id"]];
                                        dss.Add("password", Security.Encrypt(password, Security.key_Password, Security.IV));
                                        dss.Add(arguments[0].ToString(), "");
                                        dss.Save(user, user.Settings.RootPath, cmd);
                                    }
                                }
                                cmd.Dispose();
                            }
                            dt2.Dispose();
                            dt2 = null;
                            // "OK" is written after the loop even when no user qualified. The call
                            // itself sets no result.
                            conn.WriteMessage("OK", true);
                            break;
                        case 60: // resource(intResourceId)
                            if (arguments.Count != 1) break;
                            // Returns the entry of the user's second dictionary at the given
                            // number.
                            multiplierString = user.Dictionary2[Parser.ToInt32(arguments[0])];
                            break;
                        case 61: // scheduleBack(blnBack)
                            // The argument's value is not read; any single argument sets the flag.
                            // The same applies to scheduleSave, skipDelete and skipSave.
                            if (arguments.Count != 1 || script == null || !script.IsComment || script.Test) break;
                            script.sback = true;
                            break;
                        #region 1x. scheduleDefaultValue function
                        case 62: // scheduleDefaultValue(dbName, value) || scheduleDefaultValue(dbName, type, value)
                            // script.defaultvalues must already have row 0. A missing column is
                            // added, then row 0 is set. Two arguments store text. Three choose
                            // String, Integer, Double or Date; an unknown type name or an
                            // unparsable date stores nothing. A column created earlier keeps its
                            // original type.
                            if (arguments.Count <= 1 || arguments[0].ToString().Length <= 0 || script == null) break;

                            if (arguments.Count == 2) // scheduleDefaultValue(dbName, value)
                            {
                                if (!script.defaultvalues.Columns.Contains(arguments[0].ToString()))
                                    script.defaultvalues.Columns.Add(arguments[0].ToString());
                                script.defaultvalues.Rows[0][arguments[0].ToString()] = arguments[1].ToString();
                            }
                            else if (arguments.Count == 3) // scheduleDefaultValue(dbName, type, value)
                            {
                                switch (arguments[1].ToString())
                                {
                                    case "String":
                                        if (!script.defaultvalues.Columns.Contains(arguments[0].ToString()))
                                            script.defaultvalues.Columns.Add(arguments[0].ToString());
                                        script.defaultvalues.Rows[0][arguments[0].ToString()] = arguments[2].ToString();
                                        break;
                                    case "Integer":
                                        if (!script.defaultvalues.Columns.Contains(arguments[0].ToString()))
                                            script.defaultvalues.Columns.Add(arguments[0].ToString(), typeof(int));
                                        script.defaultvalues.Rows[0][arguments[0].ToString()] = Parser.ToInt32(arguments[2]);
                                        break;
                                    case "Double":
                                        if (!script.defaultvalues.Columns.Contains(arguments[0].ToString()))
                                            script.defaultvalues.Columns.Add(arguments[0].ToString(), typeof(double));
                                        script.defaultvalues.Rows[0][arguments[0].ToString()] = Parser.ToDouble(arguments[2]);
                                        break;
                                    case "Date":
                                        if (!script.defaultvalues.Columns.Contains(arguments[0].ToString()))
                                            script.defaultvalues.Columns.Add(arguments[0].ToString(), typeof(DateTime));
                                        try { DateTime date = Parser.ToDateTime2(arguments[2].ToString()); script.defaultvalues.Rows[0][arguments[0].ToString()] = date; }
                                        catch { }
                                        break;
                                }
                            }
                            break;
                        #endregion
                        case 63: // scheduleForm(intFormId[, intId])
                            if (arguments.Count != 1 && arguments.Count != 2 || script == null || !script.IsComment || script.Test) break;
                            script.sform = Parser.ToInt32(arguments[0]);
                            // The second argument may be a ';' list and only its first id is used.
                            // Example: "12;15" sets sid to 12.
                            if (arguments.Count == 2)
                                script.sid = Parser.ToInt32(arguments[1].ToString().Split(';')[0]);
                            break;
                        #region 1y. scheduleMailMessage function
                        case 64: // scheduleMailMessage(strFrom, strTo, strCc, strSubject, strText, intAttachmentId, blnWaitTillInQueue[, strPairNameValue...])
                            // The first seven arguments fill the columns named by
                            // Moduls.Mail.Fields, in order. From index 7 on, arguments alternate:
                            // odd indexes name columns and even indexes hold their values.
                            // Example: arguments 7 = a and 8 = b set column a to b.
                            if (arguments.Count < 7 || script == null || !script.IsComment || script.Test) break;
                            script.semail = true;

                            ArrayList fields = Moduls.Mail.Fields();
                            for (i4 = 0; i4 < 7; i4++)
                            {
                                if (!script.defaultvalues.Columns.Contains((string)fields[i4]))
                                    script.defaultvalues.Columns.Add((string)fields[i4]);
                                script.defaultvalues.Rows[0][(string)fields[i4]] = arguments[i4];
                            }

                            // A trailing name with no value only adds its column.
                            for (i4 = 7; i4 < arguments.Count; i4++)
                                if (i4 % 2 == 1)
                                {
                                    if (!script.defaultvalues.Columns.Contains(arguments[i4].ToString()))
                                        script.defaultvalues.Columns.Add(arguments[i4].ToString());
                                }
                                else
                                    script.defaultvalues.Rows[0][arguments[i4 - 1].ToString()] = arguments[i4];
                            break;
                        #endregion
                        #region 1z. Other scheduled functions
                        case 65: // scheduleSave(blnSave)
                            if (arguments.Count != 1 || script == null || !script.IsComment || script.Test) break;
                            script.ssave = true;
                            break;
                        case 66: // scheduleScript(intScriptId)
                            if (arguments.Count != 1 || script == null || !script.IsComment || script.Test) break;
                            // The id is converted by Script.Vf2N before it is queued on the
                            // script.
                            script.sscript.Add(Script.Vf2N(Parser.ToInt32(arguments[0])));
                            break;
                        case 67: // scheduleURL(strUrl)
                            if (arguments.Count != 1 || script == null || !script.IsComment || script.Test) break;
                            script.surl = arguments[0].ToString();
                            break;
                        case 68: // scheduleViewPage(intViewPageId)
                            if (arguments.Count != 1 || script == null || !script.IsComment || script.Test) break;
                            script.sviewpage = Parser.ToInt32(arguments[0]);
                            break;
                        #endregion
                        case 69: // sendMailMessage(...7 texts, intAttachmentId, blnWaitTillInQueue[, strPairNameValue...])
                            // Nine fixed arguments: seven texts, the attachment id at index 7 and
                            // the wait flag at 8. From index 9, odd indexes name the columns of a
                            // one-row table and even indexes hold their values, as in
                            // scheduleMailMessage.
                            if (arguments.Count < 9 || script == null || !script.IsComment || script.Test) break;
                            DataTable dt3 = null;
                            if (arguments.Count > 9)
                            {
                                dt3 = new DataTable();
                                dt3.Rows.Add(dt3.NewRow());
                                for (i4 = 9; i4 < arguments.Count; i4++)
                                    if (i4 % 2 == 1)
                                        dt3.Columns.Add(arguments[i4].ToString());
                                    else
                                        dt3.Rows[0][arguments[i4 - 1].ToString()] = arguments[i4];
                            }

                            ArrayList attachments = new ArrayList();
                            i3 = Parser.ToInt32(arguments[7]);
                            if (i3 != 0)
                            {
                                string path = Attachment.FileName(i3, conn);
                                string path2 = Attachment.FilePath(i3, user.Settings.RootPath, path);
                                if (System.IO.File.Exists(path2))
                                {
                                    // The stored file is copied into a new temporary directory
                                    // under its stored name, and that copy is what gets attached.
                                    attachments.Add(Temp.CreateTempDirectory(true) + path);
                                    System.IO.File.Copy(path2, attachments[0].ToString(), true);
                                }
                            }

                            try
                            {
                                // Priority 3 is passed. Any exception from sending is discarded,
                                // and the call sets no result text.
                                Moduls.Mail.Send(arguments[0].ToString(), arguments[1].ToString(), arguments[2].ToString(), arguments[3].ToString(), arguments[4].ToString(), arguments[5].ToString(), arguments[6].ToString(), 3, attachments, Parser.ToBool(arguments[8]), dt3, user, conn);
                            }
                            catch { }
                            if (dt3 != null)
                            {
                                dt3.Dispose();
                                dt3 = null;
                            }
                            break;
                        case 70: // sendUserPassword(strColumn, strFrom, strSubject, strMessage)
                            if (arguments.Count != 4 || script == null || !script.IsComment || script.Test) break;
                            // Works like resetUserPassword but mails the existing password. Users
                            // whose stored password cannot be decrypted are skipped. After a
                            // successful send only the flag column is cleared.
                            if (!Regex.IsMatch(arguments[0].ToString(), "^[A-Za-z_][A-Za-z0-9_]*$")) break;
                            DataTable dt4 = Data.Get("SELECT id, loginname, password, lng, email FROM susers WHERE id > 2 AND NOT " + arguments[0] + " = '' AND NOT email = ''", conn);
                            if (dt4.Rows.Count != 0)
                            {
                                DataSaverSynchroCollection dssc = new DataSaverSynchroCollection(conn);
                                DbCommand cmd = new DbCommand(conn);
                                foreach (DataRow dr in dt4.Rows)
                                {
                                    string password;
                                    // A decrypt failure continues with the next user.
                                    try { password = Security.Decrypt(dr["password"].ToString(), Security.key_Password, Security.IV); }
                                    catch { continue; }

                                    DravaTor.DravaTorDictionary2 nv = new DravaTor.DravaTorDictionary2(dr["lng"].ToString());

                                    StringBuilder sb6 = new StringBuilder();
                                    sb6.Append(DravaTor.DravaTorDictionary.Translate(arguments[3].ToString(), nv.Language).Trim());
                                    if (sb6.Length != 0)
                                        sb6.Append("\r\n\r\n");
                                    sb6.Append(nv[544]);
                                    sb6.Append(": ");
                                    sb6.Append(dr["loginname"]);
                                    sb6.Append("\r\n");
                                    sb6.Append(nv[725]);
                                    sb6.Append(": ");
                                    sb6.Append(password);

                                    Independentsoft.Email.Mime.Message oMessage = new Independentsoft.Email.Mime.Message();
                                    oMessage.From.EmailAddress = arguments[1].ToString();
                                    oMessage.To.Add(dr["email"].ToString());
                                    oMessage.Subject = DravaTor.DravaTorDictionary.Translate(arguments[2].ToString(), nv.Language);

                                    Independentsoft.Email.Mime.BodyPart oBodyPart = new Independentsoft.Email.Mime.BodyPart();
                                    oBodyPart.ContentType = new Independentsoft.Email.Mime.ContentType("text", "plain", "utf-8");
                                    oBodyPart.ContentTransferEncoding = Independentsoft.Email.Mime.ContentTransferEncoding.Base64;
                                    oBodyPart.Body = sb6.ToString();

                                    oMessage.ContentType = new Independentsoft.Email.Mime.ContentType("multipart", "alternative");
                                    oMessage.BodyParts.Add(oBodyPart);

                                    string error = Smtp.Send(oMessage, (ArrayList)null, (string)null, user.Settings, (DbConnection)null);
                                    if (error == null)
                                    {
                                        DataSaverSynchro dss = dssc["susers", (int)dr["id"]];
                                        dss.Add(arguments[0].ToString(), "");
                                        dss.Save(user, user.Settings.RootPath, cmd);
                                    }
                                }
                                cmd.Dispose();
                            }
                            dt4.Dispose();
                            dt4 = null;
                            conn.WriteMessage("OK", true);
                            break;
                        case 71: // skipDelete(blnSkip)
                            if (arguments.Count != 1 || script == null || !script.IsComment || script.Test) break;
                            script.skipdelete = true;
                            break;
                        case 72: // skipSave(blnSkip)
                            if (arguments.Count != 1 || script == null || !script.IsComment || script.Test) break;
                            script.skipsave = true;
                            break;
                        case 73: // sleep(intMs)
                            if (arguments.Count != 1 || script == null || !script.IsComment) break;
                            // Blocks the current thread for the given milliseconds. Unlike the
                            // other script functions it also runs in test mode.
                            System.Threading.Thread.Sleep(Parser.ToInt32(arguments[0]));
                            break;
                        #region 1r. sql function
                        case 74: // sql(selectQuery)
                            if (arguments.Count != 1) break;
                            string query3 = arguments[0].ToString();
                            // Same select-only screen as colorLegend. The query is expanded again
                            // so placeholders inside a quoted query are filled before it runs.
                            if (!query3.ToLower().StartsWith("select ") || query3.IndexOf(';') != -1 || query3.ToLower().IndexOf("update") != -1 || query3.ToLower().IndexOf("delete") != -1 || query3.ToLower().IndexOf("alter") != -1 || query3.ToLower().IndexOf("drop") != -1)
                                break;

                            StringAnalyzer.Eval(false, ref query3, newdata, history, evi, eci, script, translateVariables, javascript, user, conn);
                            try
                            {
                                DbCommand cmd2 = new DbCommand(query3, conn);
                                DbDataReader dr3 = cmd2.ExecuteReader();
                                bool read = dr3.Read();
                                // In JavaScript mode with several columns, the first row becomes a
                                // new Array(...) literal. Numbers use '.' decimals, dates are
                                // formatted and quoted, and other values are escaped by
                                // Client.Text and quoted. With no row the shape remains, with 0
                                // and '' elements. Example: columns 5 and x give new Array(5,
                                // 'x'). Otherwise the first cell, or "" for no row, is returned;
                                // errors return their message.
                                if (javascript && dr3.FieldCount > 1)
                                {
                                    StringBuilder sb7 = new StringBuilder();
                                    sb7.Append("new Array(");
                                    for (i4 = 0; i4 < dr3.FieldCount; i4++)
                                    {
                                        if (i4 != 0)
                                            sb7.Append(", ");

                                        System.Type type = dr3.GetFieldType(i4);

                                        if (type == typeof(int) || type == typeof(long) || type == typeof(double) || type == typeof(decimal))
                                            sb7.Append(read ? Parser.ToDouble(dr3[i4]).ToString().Replace(',', '.') : "0");
                                        else if (type == typeof(DateTime))
                                        {
                                            sb7.Append("'");
                                            if (read)
                                                sb7.Append(user.FormatDateTime((DateTime)dr3[i4]).Replace(" 00:00", ""));
                                            sb7.Append("'");
                                        }
                                        else
                                        {
                                            sb7.Append("'");
                                            if (read)
                                                sb7.Append(Client.Text(dr3[i4].ToString()));
                                            sb7.Append("'");
                                        }
                                    }
                                    sb7.Append(")");
                                    multiplierString = sb7.ToString();
                                }
                                else
                                    multiplierString = read ? dr3[0].ToString() : "";

                                dr3.Close();
                                cmd2.Dispose();
                            }
                            catch (Exception ex)
                            {
                                multiplierString = ex.Message;
                            }
                            break;
                        #endregion
                        #region 1aa. substring function
                        case 75: // substring(value, intStartIndex, intLength)
                            if (arguments.Count != 3)
                                break;

                            if (lexicalAnalyzer == null)
                                lexicalAnalyzer = new LexicalAnalyzer(user.Language);

                            try
                            {
                                // Start and length are read in the user's language, and a length
                                // of -1 means to the end. Example: substring(abcdef, 2, -1) gives
                                // cdef and substring(abcdef, 1, 2) gives bc. Out-of-range values
                                // give "".
                                multiplierString = (item = arguments[0].ToString()).Substring(i3 = lexicalAnalyzer.ToInt32_NoError(arguments[1].ToString()), (i4 = lexicalAnalyzer.ToInt32_NoError(arguments[2].ToString())) == -1 ? item.Length - i3 : i4);
                            }
                            catch
                            {
                                multiplierString = "";
                            }
                            break;
                        #endregion
                        case 76: // tefuig(message, groupId...)
                            {
                                // Throws the translated message when the user belongs to any
                                // listed group; group 1 also matches user id 1. Wrapping the ids
                                // in ';' makes them match whole: ";3;15;" contains ";15;" but not
                                // ";1;". When no group matches, the call text stays. The exception
                                // leaves Eval.
                                string groups = ";" + user.GroupId + ";";
                                bool found = false;
                                for (i4 = 1; i4 < arguments.Count; i4++)
                                {
                                    string group = ";" + arguments[i4] + ";";
                                    if (group == ";1;" && user.ID == 1 || groups.IndexOf(group) != -1)
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                                if (!found)
                                    break;

                                throw new Exception(user.Translate(arguments[0]));
                            }
                        case 77: // tempPassword(password)
                            if (arguments.Count != 1) break;
                            multiplierString = Security.GetTempPassword(arguments[0].ToString());
                            break;
                        case 78: // tesuig(message, groupId...)
                            {
                                // The reverse check: throws unless the user is in a listed group.
                                // The message appends the group names (translated, or the raw
                                // argument when no name is found) through a dictionary format
                                // string.
                                string groups = ";" + user.GroupId + ";";
                                bool found = false;
                                for (i4 = 1; i4 < arguments.Count; i4++)
                                {
                                    string group = ";" + arguments[i4] + ";";
                                    if (group == ";1;" && user.ID == 1 || groups.IndexOf(group) != -1)
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                                if (found)
                                    break;

                                if (arguments.Count == 1)
                                    throw new Exception(user.Translate(arguments[0]));

                                StringBuilder sb9 = new StringBuilder();
                                for (i4 = 1; i4 < arguments.Count; i4++)
                                {
                                    string groupName = Data.ExecuteScalar("SELECT name FROM susergroups WHERE id = " + Parser.ToInt32(arguments[i4]), conn);
                                    if (sb9.Length != 0)
                                        sb9.Append(", ");
                                    sb9.Append(groupName.Length == 0 ? arguments[i4] : user.Translate(groupName));
                                }

                                throw new Exception(user.Join(" ", user.Translate(arguments[0]), string.Format(user.Dictionary[1144], sb9.ToString())));
                            }
                        case 79: // translate(text)
                            if (arguments.Count != 1) break;
                            multiplierString = user.Translate(arguments[0]);
                            break;
                        case 80: // treePicker(intId, intViewPageId)
                            if (arguments.Count != 2) break;
                            // Argument 0 is spliced between "' + " and " + '", so it becomes a
                            // script expression evaluated in the browser. Argument 1 is literal
                            // text in the URL.
                            multiplierString = Client.Open(System.Config.Dots2Root + "TreePicker.aspx?id=' + " + arguments[0] + " + '&viewpage=" + arguments[1]);
                            break;
                        case 81: // trim(text)
                            if (arguments.Count != 1) break;
                            multiplierString = arguments[0].ToString().Trim();
                            break;
                        case 82: // updateAutoSum(intRowId, intFormId)
                            if (arguments.Count != 2) break;
                            // The form argument may be a numeric id or an alias resolved by
                            // Data.FormId. The call sets no result text.
                            int formId = Parser.ToInt32(arguments[1]);
                            if (formId == 0)
                                formId = Data.FormId(arguments[1].ToString(), conn);
                            Data.UpdateAutoSum(Parser.ToInt32(arguments[0]), formId, user, System.Config.RootPath, script == null ? null : script.cmd, conn);
                            break;
                        case 83: // upper(text)
                            if (arguments.Count != 1) break;
                            multiplierString = arguments[0].ToString().ToUpper();
                            break;
                        case 84: // userDetails(text)
                            // Only attributes the user actually has are returned; date values use
                            // the user's date-time format.
                            if (arguments.Count != 1 || !user.Attributes.Contains(arguments[0].ToString())) break;
                            object attribute = user.Attributes[arguments[0].ToString()];
                            multiplierString = attribute is DateTime ? Parser.FormatDateTime(attribute, user) : Parser.ToString(attribute);
                            break;
                        case 85: // userGroup(loginName)
                            {
                                if (arguments.Count != 1) break;
                                StringBuilder sb10 = new StringBuilder();
                                // Group names of the user are joined with ';'. An unknown login
                                // name gives "".
                                int userId = Data.ExecuteScalar2("SELECT id FROM susers WHERE loginname = " + ParserSql.ToString(arguments[0], conn.Driver), conn);
                                if (userId != 0)
                                {
                                    DbCommand cmd3 = new DbCommand("SELECT susergroups.name FROM susers_rights INNER JOIN susergroups ON susers_rights.groupid = susergroups.id WHERE susers_rights.userid = " + userId, conn);
                                    DbDataReader dr4 = cmd3.ExecuteReader();
                                    while (dr4.Read())
                                    {
                                        if (sb10.Length != 0)
                                            sb10.Append(";");
                                        sb10.Append(dr4[0]);
                                    }
                                    dr4.Close();
                                    cmd3.Dispose();
                                }
                                multiplierString = sb10.ToString();
                            }
                            break;
                        case 86: // usersInGroup(groups...)
                            {
                                ArrayList users = new ArrayList();
                                for (i4 = 0; i4 < arguments.Count; i4++)
                                {
                                    if (arguments[i4].ToString().Length == 0)
                                        continue;

                                    // Each argument may hold several tab-separated groups; numeric
                                    // ones are read by id and others by name. Members are
                                    // deduplicated in first-seen order and joined with ';'.
                                    // Example: arguments "3<tab>admins" and "3" list the users of
                                    // both groups once.
                                    foreach (string group in arguments[i4].ToString().Split(Convert.ToChar(9)))
                                    {
                                        int groupId = Parser.ToInt32(group);
                                        foreach (int userId in groupId == 0 ? Data.UsersInGroup(group, conn) : Data.UsersInGroup(groupId, conn))
                                            if (!users.Contains(userId))
                                                users.Add(userId);
                                    }
                                }
                                multiplierString = Parser.Join(";", users);
                            }
                            break;
                        case 87: // usersInGroup2(groups...)
                            {
                                ArrayList users = new ArrayList();
                                for (i4 = 0; i4 < arguments.Count; i4++)
                                {
                                    if (arguments[i4].ToString().Length == 0)
                                        continue;

                                    foreach (string group in arguments[i4].ToString().Split(Convert.ToChar(9)))
                                    {
                                        int groupId = Parser.ToInt32(group);
                                        foreach (string userName in groupId == 0 ? Data.UsersInGroup2(group, conn) : Data.UsersInGroup2(groupId, conn))
                                            if (!users.Contains(userName))
                                                users.Add(userName);
                                    }
                                }
                                multiplierString = Parser.Join(";", users);
                            }
                            break;
                        case 88: // writeMessage(text[, blnThrowException])
                            // Passes the translated text to conn.WriteMessage, with the second
                            // argument parsed as its flag when given.
                            if (arguments.Count != 1 && arguments.Count != 2 || script == null || !script.IsComment || script.Test) break;
                            conn.WriteMessage(user.Translate(arguments[0]), arguments.Count == 2 && Parser.ToBool(arguments[1]));
                            break;
                        case 89: // writeSiteMap(title, url)
                            // Writes only inside a comment script outside test mode; no result
                            // text is set.
                            if (arguments.Count == 2 && script != null && script.IsComment && !script.Test)
                                Web.Pages.WriteSiteMap(arguments[0].ToString(), arguments[1].ToString(), conn);
						    break;
                    }
				}
				
				// The last argument's Index2 is the closing bracket. A result replaces everything
				// from the name start to ')' and the scan resumes after the inserted text, so
				// results are not rescanned in this pass. Without a result the scan resumes at
				// ')'. Example: "x upper(ab) y" becomes "x AB y" and scanning resumes at the space
				// after AB.
				argument = (StringAnalyzer.Arg)arguments[arguments.Count - 1];
				if (multiplierString != null) {
					value = value.Substring(0, i) + multiplierString + value.Substring(argument.Index2 + 1);
					i += multiplierString.Length;
					changed = true;
				} else {
					i = argument.Index2;
				}

				lastIndex = i;
            }

            #region 2. Find all variables

            // Each pair of '#' delimits a candidate name. The first source that yields a value
            // wins: the record, then history, then built-ins, then textboxes.
            i = 0;
            while (i < value.Length && (i = value.IndexOf('#', i)) != -1)
            {
                // A final unmatched '#' is passed over and left as text.
                if ((i2 = value.IndexOf('#', i + 1)) != -1)
                {
                    function = value.Substring(i + 1, i2 - i - 1);
                    multiplierString = null;
                    if (newdata != null && newdata.Rows.Count != 0)
                    {
                        bool colon = false;

                        // ":value" is just removed. ":ids" is removed and flagged for id
                        // conversion below.
                        if (function.EndsWith(":value"))
                            function = function.Substring(0, function.Length - 6);

                        if (function.EndsWith(":ids"))
                        {
                            function = function.Substring(0, function.Length - 4);
                            colon = true;
                        }

                        // A field caption is mapped to its database column name, so #Caption# and
                        // #dbname# read the same cell.
                        if (eci != null)
                            for (i4 = 0; i4 < eci.Count; i4++)
                                if (eci.DbName(i4) != "" && function == eci.Name(i4))
                                {
                                    function = eci.DbName(i4);
                                    break;
                                }

                        // System columns are excluded here, so names such as id can fall through
                        // to the history and built-in branches.
                        if (newdata.Columns.Contains(function) && !DbName.System(function))
                        {
                            multiplierString = (newdata.Rows[0][function] is DateTime ? Parser.FormatDateTime(newdata.Rows[0][function], user) : newdata.Rows[0][function].ToString());
                            // An empty cell in an int, long or double column gives "0", so
                            // arithmetic on the result still works.
                            if (multiplierString == "")
                                if (newdata.Columns[function].DataType == typeof(int) || newdata.Columns[function].DataType == typeof(long) || newdata.Columns[function].DataType == typeof(double))
                                    multiplierString = "0";

                            // The stored password is decrypted only on Form pages that show
                            // passwords. A decrypt failure keeps the stored text.
                            if (function == "password" && conn.Page != null && conn.Page is Form && ((Form)conn.Page).ShowPassword)
                                try { multiplierString = DravaTor.Security.Decrypt(multiplierString, Security.key_Password, Security.IV); }
                                catch { }

                            // For a MultiListBox whose values come from a query, the stored values
                            // are converted through that query. Any other column keeps its text.
                            if (colon && eci != null && script != null)
                                for (int ii=0; ii<eci.Count; ii++) {
                                    if (eci.DbName(ii) == function) {
                                        if (eci.Type(ii) != "MultiListBox" || eci.ValuesType(ii) != 1 || eci.ValuesQuery(ii) == 0)
                                            break;

                                        QueryBuilder qb = new QueryBuilder(eci.ValuesQuery(ii), script, eci.ds, user, conn);
                                        if (qb.ID == 0)
                                            break;

                                        string sql = "";
                                        try {
                                            // Stored values are tab-separated. Each is matched
                                            // against column 0 of the query result and the
                                            // matching row's column 1 (the id included second) is
                                            // appended, tab-separated, in stored order; unmatched
                                            // values are dropped. Example: "A<tab>C" with rows
                                            // (A,1), (B,2), (C,3) gives "1<tab>3". Errors are
                                            // logged with the query and give "".
                                            string[] values = multiplierString.Length == 0 ? new string[0] : multiplierString.Split(Convert.ToChar(9));
                                            if (values.Length != 0) {
                                                qb.ExcludeAllColumns();
                                                qb.Include(new ColumnInfo[] { qb.ColumnInfo });
                                                qb.Include(qb.FormInfo.DbName + ".id", "id");

                                                StringBuilder sb8 = new StringBuilder();
                                                DataTable dt = Data.Get(sql = qb.GetQuery(0), conn);
                                                foreach (string id in values)
                                                {
                                                    foreach (DataRow dr in dt.Rows)
                                                    {
                                                        if (dr[0].ToString() == id)
                                                        {
                                                            if (sb8.Length != 0)
                                                                sb8.Append(Convert.ToChar(9));
                                                            sb8.Append(dr[1]);
                                                            break;
                                                        }
                                                    }
                                                }
                                                dt.Dispose();
                                                dt = null;

                                                multiplierString = sb8.ToString();
                                            }
                                        }
                                        catch (Exception ex) {
                                            Log.WriteToLogsDirectory("System", "Reading :ids values * " + sql + " ERROR " + ex.Message);
                                            multiplierString = "";
                                        }
                                        finally
                                        {
                                            qb.Dispose();
                                            qb = null;
                                        }
                                        break;
                                    }
                                }
                        }
                    }

                    // Reached only when nothing was found yet and the name ends in ":history". The
                    // history row is read with the same caption mapping, formatting and password
                    // handling. A name "id" with no such column falls back to eci.ds.BeforeID.
                    if (multiplierString == null && history != null && history.Rows.Count != 0 && function.EndsWith(":history"))
                    {
                        function = function.Substring(0, function.Length - 8);
                        if (eci != null)
                            for (i9 = 0; i9 < eci.Count; i9++)
                                if (eci.DbName(i9) != "" && function == eci.Name(i9))
                                {
                                    function = eci.DbName(i9);
                                    break;
                                }

                        if (history.Columns.Contains(function) && !DbName.System(function))
                        {
                            multiplierString = (history.Rows[0][function] is DateTime ? Parser.FormatDateTime(history.Rows[0][function], user) : history.Rows[0][function].ToString());
                            if (multiplierString == "" && (history.Columns[function].DataType == typeof(int) || history.Columns[function].DataType == typeof(long) || history.Columns[function].DataType == typeof(double)))
                                multiplierString = "0";

                            if (function == "password" && conn.Page != null && conn.Page is Form && ((Form)conn.Page).ShowPassword)
                                try { multiplierString = DravaTor.Security.Decrypt(multiplierString, Security.key_Password, Security.IV); }
                                catch { }
                        }
                        else if (function == "id" && eci != null)
                            multiplierString = eci.ds.BeforeID.ToString();
                    }

                    if (multiplierString == null)
                    {
                        // Built-in values; the lookup is case-sensitive, unlike the function
                        // lookup.
                        object index = StringAnalyzer.htVariables[function];
                        if (index != null)
                        switch ((int)index)
                        {
                            #region 1ab. crlf Sjsvariable
                            case 0: // crlf
                                multiplierString = "\r\n";
                                break;
                            #endregion
							#region 1ac. day Sjsvariable
							case 1: // day
								multiplierString = DateTime.Now.Day.ToString();
								break;
							#endregion
							#region 1ad. form Sjsvariable
							case 2: // form
								// form, id, pform and pid prefer the record or column info and
								// fall back to the request only inside an HTTP context. Otherwise
								// the placeholder is left.
								if (eci != null)
									multiplierString = eci.form.ToString();
								else if (HttpContext.Current != null)
									multiplierString = QS.Form.ToString();
								break;
							#endregion
							#region 1ae. id Sjsvariable
							case 3: // id
								// Reads the record's column of the same name; Parser.ToInt32 turns
								// a missing value into "0".
								if (newdata != null && newdata.Rows.Count != 0)
									multiplierString = Parser.ToInt32(newdata.Rows[0][function]).ToString();
								else if (HttpContext.Current != null)
									multiplierString = QS.ID.ToString();
								break;
							#endregion
							#region 1af. ipAddress Sjsvariable
							case 4: // ipAddress
								// ipaddress and ipaddress2 return the same value, as do loginname
								// and loginname2.
								multiplierString = Sys.IPAddress;
								break;
							#endregion
							#region 1ag. ipAddress2 Sjsvariable
							case 5: // ipAddress2
								multiplierString = Sys.IPAddress;
								break;
							#endregion
							#region 1ah. language Sjsvariable
							case 6: // language
								multiplierString = user.Language;
								break;
							#endregion
							#region 1ai. loginName Sjsvariable
							case 7: // loginName
								multiplierString = user.LoginName;
								break;
							#endregion
							#region 1aj. loginName2 Sjsvariable
							case 8: // loginName2
								multiplierString = user.LoginName;
								break;
							#endregion
							#region 1ak. pForm Sjsvariable
							case 9: // pForm
								if (newdata != null && newdata.Rows.Count != 0)
									multiplierString = Parser.ToInt32(newdata.Rows[0][function]).ToString();
								else if (HttpContext.Current != null)
									multiplierString = QS.PForm.ToString();
								break;
							#endregion
							#region 1al. pId Sjsvariable
							case 10: // pId
								if (newdata != null && newdata.Rows.Count != 0)
									multiplierString = Parser.ToInt32(newdata.Rows[0][function]).ToString();
								else if (HttpContext.Current != null)
									multiplierString = QS.PID(conn).ToString();
								break;
							#endregion
							#region 1am. mac Sjsvariable
							case 11: // mac
								// The licence table is formatted with the current MAC in its
								// heading, and the table is disposed afterwards.
								DataTable macs = Licence.MAC(true, true);
								multiplierString = user.FormatDataTable2(macs, "MAC (" + Licence.MAC() + ")", null, true, true, new Moduls.CSS(false, conn));
								macs.Dispose();
								macs = null;
								break;
							#endregion
							#region 1an. monday Sjsvariable
							case 12: // monday
								multiplierString = user.FormatDate(Parser.Monday(DateTime.Now));
								break;
							#endregion
							#region 1ao. month Sjsvariable
							case 13: // month
								multiplierString = DateTime.Now.Month.ToString();
								break;
							#endregion
							#region 1ap. nextId Sjsvariable
							case 14: // nextId
								if (eci != null)
									multiplierString = eci.nid.ToString();
								break;
							#endregion
							#region 1aq. noReply Sjsvariable
							case 15: // noReply
								multiplierString = "noreply@" + DravaTor.Web.Page.GetIdentifier(user.Settings.Portal) + "." + (user.Settings.Language == "cs" ? "cz" : "com");
								break;
							#endregion
							#region 1ar. now Sjsvariable
							case 16: // now
								multiplierString = user.FormatDateTime(DateTime.Now);
								break;
							#endregion
							#region 1as. now2 Sjsvariable
							case 17: // now2
								// The user's date-time pattern with seconds appended, formatted in
								// the invariant culture.
								multiplierString = DateTime.Now.ToString(user.DateTimeFormat + ":ss", System.Globalization.CultureInfo.InvariantCulture);
								break;
							#endregion
							#region 1at. plannerResource Sjsvariable
							case 18: // plannerResource
								if (HttpContext.Current != null)
									multiplierString = Parser.ToString(HttpContext.Current.Session["PlannerResource"]);
								break;
							#endregion
							#region 1au. plannerResourceFrom Sjsvariable
							case 19: // plannerResourceFrom
								if (HttpContext.Current != null)
									multiplierString = Parser.ToString(HttpContext.Current.Session["PlannerResourceFrom"]);
								break;
							#endregion
							#region 1av. plannerResourceTo Sjsvariable
							case 20: // plannerResourceTo
								if (HttpContext.Current != null)
									multiplierString = Parser.ToString(HttpContext.Current.Session["PlannerResourceTo"]);
								break;
							#endregion
							#region 1aw. png Sjsvariable
							case 21: // png
								multiplierString = DomLib.IsIE56 ? "gif" : "png";
								break;
							#endregion
							#region 1ax. portal Sjsvariable
							case 22: // portal
								multiplierString = user.Settings.Portal;
								break;
							#endregion
							#region 1ay. sessionId Sjsvariable
							case 23: // sessionId
								if (HttpContext.Current != null)
									multiplierString = HttpContext.Current.Session.SessionID;
								break;
							#endregion
							#region 1az. signature Sjsvariable
							case 24: // signature
								// Login name, password and the absolute current URL are joined
								// with tabs, encrypted with the signature key, then URL-encoded so
								// the value fits in a query string.
								if (HttpContext.Current != null)
									multiplierString = HttpContext.Current.Server.UrlEncode(DravaTor.Security.Encrypt(user.LoginName + Convert.ToChar(9) + user.Password + Convert.ToChar(9) + HttpContext.Current.Request.Url.Scheme + System.Uri.SchemeDelimiter + HttpContext.Current.Request.Url.Host + HttpContext.Current.Response.ApplyAppPathModifier(HttpContext.Current.Request.RawUrl), Security.key_Signature, Security.IV));
								break;
							#endregion
							#region 1ba. sunday Sjsvariable
							case 25: // sunday
								// Monday of the current week plus six days.
								multiplierString = user.FormatDate(Parser.Monday(DateTime.Now).AddDays(6.0));
								break;
							#endregion
							#region 1bb. tab Sjsvariable
							case 26: // tab
								multiplierString = "\t";
								break;
							#endregion
							#region 1bc. today Sjsvariable
							case 27: // today
								multiplierString = user.FormatDate(DateTime.Now);
								break;
							#endregion
							#region 1bd. TreePicker Sjsvariable
							case 28: // TreePicker
								// Replaced by "", so the placeholder simply disappears.
								multiplierString = "";
								break;
							#endregion
							#region 1be. userGroupId Sjsvariable
							case 29: // userGroupId
								// The user's group ids as the user object holds them.
								multiplierString = user.GroupId;
								break;
							#endregion
							#region 1bf. userGroupName Sjsvariable
							case 30: // userGroupName
							case 31: // userGroup
								multiplierString = user.GroupName;
								break;
							#endregion
							#region 1bg. userId Sjsvariable
							case 32: // userId
								multiplierString = user.ID.ToString();
								break;
							#endregion
							#region 1bh. userName Sjsvariable
							case 33: // userName
								multiplierString = user.Name;
								break;
							#endregion
							#region 1bi. User group rights Sjsvariable
							case 34: // usergroups
								StringBuilder line = new StringBuilder();
								line.Append("<table cellSpacing=\"0\" cellPadding=\"0\">");
								Rights2 rs2 = new Rights2(conn);
								rs2.Summary_Groups(line, false, user, conn);
								line.Append("</table>");
								multiplierString = "<table class=\"g\" cellSpacing=\"0\" cellPadding=\"0\"><tr><td class=\"gr gt\"><h4>" + Html.InNobr(user.Join(" ", user.Dictionary[807], "(" + user.Dictionary[1021] + ")")) + "</h4></td></tr><tr><td>" + line.ToString() + "</td></tr></table>";
								break;
							#endregion
							#region 1bj. User online Sjsvariable
							case 35: // usersOnline
								// A logout postback is handled before listing, so the removed
								// session no longer appears. Demo mode ignores the request.
								if (DravaTor.C.Client.EventTarget == "StringAnalyzer_LogoutUser" && !Sys.Demo)
								{
									DbCommand cmd2 = new DbCommand(conn);
									LoginManagement.Remove(DravaTor.C.Client.EventArgument, true, cmd2);
									cmd2.Dispose();
								}

								DataTable dt3 = LoginManagement.OnlineUsers2(true, user, conn);
								dt3.Columns.Add("message");
								dt3.Columns.Add("logout");
								foreach (DataRow dr in dt3.Rows)
								{
									// The row for the current session gets dimmed icons and no
									// links, so users cannot message or log out themselves.
									bool ownSession = dr["session"].ToString() == HttpContext.Current.Session.SessionID;

									line = new StringBuilder();
									line.Append("<nobr>");
									if (!ownSession)
									{
										string loginName = dr["loginname"].ToString();
										// Removes nobr wrappers: "<nobr>" has 6 characters and
										// "</nobr>" 7, so Substring(6, Length - 13) keeps the
										// inner text. Example: "<nobr>abc</nobr>" (16 characters)
										// gives abc. An empty or "&nbsp;" full name falls back to
										// the login name.
										if (loginName.StartsWith("<nobr>") && loginName.EndsWith("</nobr>"))
											loginName = loginName.Substring(6, loginName.Length - 13);

										string fullName = dr["fullname"].ToString();
										if (fullName.StartsWith("<nobr>") && fullName.EndsWith("</nobr>"))
											fullName = fullName.Substring(6, fullName.Length - 13);
										if (fullName.Length == 0 || fullName == "&nbsp;")
											fullName = loginName;

										line.Append("<a href=\"javascript:\" onclick=\"");
										// Both names are URL-encoded because they go into the
										// query string of the message window.
										line.Append(Client.Open("RichComment.aspx?id=" + dr["id"] + "&loginname=" + HttpUtility.UrlEncode(loginName) + "&fullname=" + HttpUtility.UrlEncode(fullName)));
										line.Append(" return false;\">");
									}
									line.Append("<img src=\"Images/Message.gif\" width=\"16\" height=\"16\" border=\"0\" title=\"");
									line.Append(user.Join("", user.Dictionary[1116], "..."));
									line.Append("\" style=\"margin-top:1px;");
									if (ownSession)
										line.Append((DomLib.IsIE ? "filter:alpha(opacity=20);" : "opacity:0.2;"));
									line.Append("\">");
									if (!ownSession)
										line.Append("</a>");
									line.Append("&nbsp;<a href=\"javascript:\" onclick=\"var o = window.open('Chat.aspx?u1=");
									line.Append(user.ID);
									line.Append("&amp;u2=");
									line.Append(dr["id"]);
									line.Append("'); if (o != null) o.focus(); return false;\"><img src=\"Images/History.gif\" width=\"16\" height=\"16\" border=\"0\" title=\"");
									line.Append(user.Join("", user.Dictionary[1117], "..."));
									line.Append("\" style=\"margin-top:1px\"></a>");
									line.Append("</nobr>");
									dr["message"] = line.ToString();

									line = new StringBuilder();
									if (!ownSession)
									{
										// After confirmation the link posts back
										// StringAnalyzer_LogoutUser with the row's session id; the
										// branch at the top of this case handles it on the next
										// render.
										line.Append("<a href=\"javascript:\" onclick=\"if (confirm2('");
										line.Append(Client.Text(user.Dictionary[549]));
										line.Append("', 'delete')) __doPostBack('StringAnalyzer_LogoutUser', '");
										line.Append(dr["session"]);
										line.Append("'); return false;\">");
									}
									line.Append("<img src=\"Images/Delete.gif\" width=\"14\" height=\"18\" border=\"0\" title=\"");
									line.Append(user.Dictionary[550]);
									line.Append("\" style=\"margin-top:1px;");
									if (ownSession)
										line.Append((DomLib.IsIE ? "filter:alpha(opacity=20);" : "opacity:0.2;"));
									line.Append("\">");
									if (!ownSession)
										line.Append("</a>");
									dr["logout"] = line.ToString();
								}

								// The table is rendered with column!caption pairs, and the working
								// table is disposed afterwards.
								multiplierString = user.FormatDataTable2(dt3, user.Join(" ", user.Dictionary[1023], "online"), null, false, true, new Moduls.CSS(false, conn), "loginname!" + user.Dictionary[1015], "fullname!" + user.Dictionary[377], "ip!" + user.Dictionary[489], "login!" + user.Dictionary[542], "activity!" + user.Dictionary[27], "|license!" + user.Dictionary[1082] + "|", "|message!" + user.Dictionary[1115] + "|", "|logout!" + user.Dictionary[546] + "|");
								dt3.Dispose();
								dt3 = null;
								break;
							#endregion
							#region 1bk. viewPage Sjsvariable
							case 36: // viewPage
								if (HttpContext.Current != null)
									multiplierString = QS.ViewPage.ToString();
								break;
							#endregion
							#region 1bl. year Sjsvariable
							case 37: // year
								multiplierString = DateTime.Now.Year.ToString();
								break;
							#endregion
						}
                    }

                    // Textboxes are numbered from 1: #textbox2# reads textboxvalues[1].
                    if (multiplierString == null && evi != null && evi.textboxvalues != null)
                        for (int jj = 0; jj < evi.textboxvalues.Count; jj++)
                            if (function == "textbox" + (jj + 1))
                            {
                                multiplierString = evi.textboxvalues[jj].ToString();
                                break;
                            }

                    // Replace #function#
                    if (multiplierString != null)
                    {
                        // i is set so that the i++ below lands just after the inserted text. When
                        // nothing is replaced, i++ lets the closing '#' start the next pair.
                        // Example: in "#x#y#" with x unknown, "#y#" is tried next.
                        value = value.Substring(0, i) + multiplierString + value.Substring(i2 + 1);
                        i += multiplierString.Length - 1;
                        changed = true;
                    }
                }

                i++;
            }

            #endregion

            #region 3. Scripts

            // Script variables are filled only after the built-ins, so a built-in of the same name
            // wins. Slot 0 is never matched.
            if (script != null)
            {
                i = 0;
                while (i < value.Length && (i = value.IndexOf('#', i)) != -1)
                {
                    if ((i2 = value.IndexOf('#', i + 1)) != -1)
                    {
                        function = value.Substring(i + 1, i2 - i - 1);
                        multiplierString = null;

                        for (i9 = 1; i9 < script.variables.Length; i9++)
                        {
                            if (function == ScriptVariable.Name(i9))
                            {
                                // The variable is rendered as text with ";" passed as the
                                // separator.
                                multiplierString = script.variables[i9].ToString(false, ";", user);

                                // Translation applies only when requested and the text is
                                // non-empty.
                                if (!translateVariables || multiplierString.Length == 0)
                                    break;

                                multiplierString = user.Translate(multiplierString);
                                break;
                            }
                        }

                        // Replace #function#
                        if (multiplierString != null)
                        {
                            value = value.Substring(0, i) + multiplierString + value.Substring(i2 + 1);
                            i += multiplierString.Length - 1;
                            changed = true;
                        }
                    }

                    i++;
                }
            }

            #endregion

            // true if any function, placeholder or script variable was replaced, here or in a
            // nested argument. The argument pass splices an argument back only when this is true.
            return changed;
		}


		/// <summary>
		/// Placeholder name to case number of the built-in switch; null until the first Eval builds
		/// it.
		/// </summary>
		private static Hashtable htVariables = null;

		/// <summary>
		/// Lowercase function name to case number of the function switch; built together with
		/// htVariables.
		/// </summary>
		private static Hashtable htFunctions = null;
	}
}
