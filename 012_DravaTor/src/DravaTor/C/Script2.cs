/*
 * Manages script lines in the sngscript table and the web controls of the script editor that works
 * on them. Add and Delete keep the sortid and line numbers of the other lines of the same form and
 * action consistent. A type 21 line is always paired with a type 22 line: Add creates the partner,
 * and Delete removes it when Delete runs its own batch. AddLine and DeleteLine open a connection
 * of their own and hand it to Add and Delete. The Fill overloads that take a Literal build a
 * temporary DropDownList with the DropDownList overload and pass it to Controls.FillTemplate.
 */
using System;
using System.Collections;
using System.Data;
using System.Web.UI.WebControls;

namespace DravaTor.C
{
	internal class Script2
	{
		/// <summary>
		/// The script line of the query string ("line").
		/// </summary>
		public static int QS { get { return C.QS.Line; } }

		/// <summary>
		/// The actions of the record events, as FillScript takes them (see the Script constants).
		/// </summary>
		public class ItemTypes
		{
			/// <summary>
			/// Each constant takes its value from the Script event constants that ActionName and
			/// FillLineTypes compare actions against.
			/// </summary>
			public const int BeforeSave = Script.OnBeforeSave;
			public const int AfterSave = Script.OnAfterSave;
			public const int BeforeDelete = Script.OnBeforeDelete;
			public const int OnAfterOpen = Script.OnAfterOpen;
			public const int OnBeforeOpen = Script.OnBeforeOpen;
			public const int AfterDelete = Script.OnAfterDelete;
		}

		/// <summary>
		/// The fixed variables every script knows, for tool tips (as FillHelpVariables lists them).
		/// </summary>
		public static string ToolTip()
		{
			// The same twelve names, in the same order, are the first items FillHelpVariables
			// adds, so the two lists must be changed together.
			return "#loginname#, #usergroup#, #userid#, #username#, #form#, #today#, #now#, #day#, #month#, #year#, #monday#, #sunday#";
		}

		/// <summary>
		/// Add for the current user on a connection of its own, with the variable count of the
		/// form's and action's lines.
		/// </summary>
		public static void AddLine(int form, int action, int type, string ddmi)
		{
			DbConnection conn = new DbConnection(Conn.ConnectionString);
			conn.Open();
			// The new line gets the largest vc among the existing lines of this form and action.
			Script2.Add(form, action, type, Script2.VariableCount(form, action, conn), ddmi, User.Current, conn);
			// The Script cache is cleared on the same connection, after the insert and any partner
			// line are written.
			Script.ClearCache(true, conn);
			conn.Close();
			conn.Dispose();
		}

		/// <summary>
		/// Delete of one line with its dependent records, on a connection of its own.
		/// </summary>
		public static void DeleteLine(int id)
		{
			DbConnection conn = new DbConnection(Conn.ConnectionString);
			conn.Open();
			// Passing null makes Delete build and execute its own batch, which is also the only
			// case in which it removes a type 21 line's type 22 partner.
			Script2.Delete(id, null, conn);
			conn.Close();
			conn.Dispose();
		}

		/// <summary>
		/// Builds the display name of an action. Values below -10 are view fields, which
		/// Script.Vf2N turns into a view field id. Known event constants get fixed, untranslated
		/// names. Any other value is read as a column id. With pageName, the view page or form name
		/// and a "-" are put in front, all passed to user.Join with a space separator.
		/// </summary>
		public static string ActionName(int form, int action, bool pageName, User user, DbConnection conn)
		{
			ViewFieldInfo viewFieldInfo;
			string text;
			// This test runs before the event constants are compared, so a value below -10 never
			// reaches them.
			if (action < -10)
			{
				viewFieldInfo = new ViewFieldInfo(DravaTor.C.Script.Vf2N(action), conn);
				if (pageName)
				{
					return user.Join(" ", new object[]
					{
						user.Translate(new ViewPageInfo(viewFieldInfo.ViewPage, conn).Name),
						"-",
						user.Translate(viewFieldInfo.Name)
					});
				}
				return user.Translate(viewFieldInfo.Name);
			}
			if (action == Script.OnAfterOpen)
			{
				text = "OnAfterOpen";
			}
			else if (action == Script.OnBeforeSave)
			{
				text = "OnBeforeSave";
			}
			else if (action == Script.OnAfterSave)
			{
				text = "OnAfterSave";
			}
			else if (action == Script.OnBeforeOpen)
			{
				text = "OnBeforeOpen";
			}
			else if (action == Script.OnBeforeDelete)
			{
				text = "OnBeforeDelete";
			}
			else if (action == Script.OnAfterDelete)
			{
				text = "OnAfterDelete";
			}
			else
			{
				// Every action that is not a view field and not one of the six events is read as a
				// column id.
				text = user.Translate(new ColumnInfo(action, false, conn).Name);
			}
			if (!pageName)
			{
				return text;
			}
			FormInfo formInfo = new FormInfo(form, conn);
			return user.Join(" ", new object[]
			{
				user.Translate(formInfo.Name),
				"-",
				text
			});
		}

		/// <summary>
		/// Reads the variable count of one line, selected by its id.
		/// </summary>
		public static int VariableCount(int line, DbConnection conn)
		{
			return Data.ExecuteScalar2("SELECT vc FROM sngscript WHERE id = " + line, conn);
		}

		/// <summary>
		/// Takes the largest variable count over all lines of the form and action, which is what
		/// AddLine gives a new line.
		/// </summary>
		public static int VariableCount(int form, int action, DbConnection conn)
		{
			return Data.ExecuteScalar2(string.Concat(new object[]
			{
				"SELECT MAX(vc) FROM sngscript WHERE form = ",
				form,
				" AND action = ",
				action
			}), conn);
		}

		/// <summary>
		/// Shows the number of script lines of a form and action on a hyperlink, and makes the
		/// click open Script.aspx in a new window. For form 5, action 3 and two lines, the text is
		/// dictionary entry 585 followed by "(2)", and the URL ends with "form=5&amp;action=3".
		/// </summary>
		public static void FillScript(HyperLink hl, bool actionButtons, int form, int n, User user, DbConnection conn)
		{
			// The tool tip is built before n may be converted below, so it shows the value as
			// passed in.
			string toolTip = "form = " + form + ", n = " + n;
			// Without action buttons, an n of 0 gives a disabled link with the "l2" class and no
			// count or click handler.
			if (!actionButtons && n == 0)
			{
				hl.Text = user.Dictionary[585];
				hl.Enabled = false;
				hl.CssClass = "l2";
				return;
			}
			// With form 0, n is taken as a view field action and converted by Vf2N before it is
			// used in the count query and the URL.
			if (form == 0)
			{
				n = DravaTor.C.Script.Vf2N(n);
			}
			hl.Text = user.Join(" ", new object[]
			{
				user.Dictionary[585],
				"(" + Data.ExecuteScalar2("SELECT COUNT(*) FROM sngscript WHERE form = " + form + " AND action = " + n, conn) + ")"
			});
			// The handler ends with "return false" so that the link's own navigation does not
			// follow the window opening.
			hl.Attributes["onclick"] = string.Concat(new string[]
			{
				"innerText2(this, '",
				Client.Text(user.Dictionary[585]),
				"'); ",
				Client.Open(System.Config.Dots2Root + "Script/Script.aspx?form=" + form + "&action=" + n, Client.OpenParameter_Scrollbars),
				" return false;"
			});
			hl.ToolTip = toolTip;
		}

		/// <summary>
		/// Clears the combo box, then adds the fixed variables, then the numbered script variables
		/// 1 to variableCount, then the function templates. A variableCount of 0 or less adds no
		/// numbered variables. Only the templates are sorted.
		/// </summary>
		public static void FillHelpVariables(ComboBox cb, int variableCount, User user)
		{
			cb.Items.Clear();
			cb.Items.Add("#loginname#");
			cb.Items.Add("#usergroup#");
			cb.Items.Add("#userid#");
			cb.Items.Add("#username#");
			cb.Items.Add("#form#");
			cb.Items.Add("#today#");
			cb.Items.Add("#now#");
			cb.Items.Add("#day#");
			cb.Items.Add("#month#");
			cb.Items.Add("#year#");
			cb.Items.Add("#monday#");
			cb.Items.Add("#sunday#");
			for (int i = 1; i <= variableCount; i++)
			{
				cb.Items.Add("#" + ScriptVariable.Name(i) + "#");
			}
			ArrayList arrayList = new ArrayList();
			arrayList.Add("AVERAGE(#A#)");
			arrayList.Add("COUNT(#A#)");
			arrayList.Add("FIRST(#A#)");
			arrayList.Add("GROUP(#A#)");
			arrayList.Add("LAST(#A#)");
			arrayList.Add("SUM(#A#)");
			arrayList.Add("ADDDAYS(#today#, 1)");
			arrayList.Add("ADDMONTHS(#today#, 1)");
			arrayList.Add("ADDYEARS(#today#, 1)");
			arrayList.Add("CONTACTEMAIL(abc)");
			arrayList.Add("CONTACTNAME(abc)");
			arrayList.Add("EMAIL(abc)");
			// The template text contains two translated words, but the entry still sorts among the
			// E entries because it starts with "EQUALS(".
			arrayList.Add(string.Concat(new string[]
			{
				"EQUALS(#A#, #B#, ",
				user.Dictionary[1063],
				", ",
				user.Dictionary[653],
				")"
			}));
			arrayList.Add("FIRSTDAYINMONTH(#today#)");
			arrayList.Add("FIRSTDAYINYEAR(#today#)");
			// The example uses the current user's date format.
			arrayList.Add("FORMATDATE(#today#, " + user.DateFormat + ")");
			arrayList.Add("INDEXOF(#A#, abc)");
			arrayList.Add("LANGUAGE(#loginname#)");
			arrayList.Add("LASTDAYINMONTH(#today#)");
			arrayList.Add("LASTDAYINYEAR(#today#)");
			arrayList.Add("LENGTH(abc)");
			arrayList.Add("LOWER(abc)");
			arrayList.Add("REPLACE(#A#, abc, def)");
			arrayList.Add("SUBSTRING(#A#, 0, 1)");
			arrayList.Add("TRIM(abc)");
			arrayList.Add("UPPER(abc)");
			arrayList.Add("ABS(123)");
			arrayList.Add("ARCCOS(123)");
			arrayList.Add("ARCSIN(123)");
			arrayList.Add("ARCTAN(123)");
			arrayList.Add("CEILING(123)");
			arrayList.Add("COS(123)");
			arrayList.Add("EXP(123)");
			arrayList.Add("FLOOR(123)");
			arrayList.Add("LOG10(123)");
			arrayList.Add("POWER(123)");
			arrayList.Add("ROUND(123)");
			arrayList.Add("SIN(123)");
			arrayList.Add("SQUARE(123)");
			arrayList.Add("TAN(123)");
			// ArrayList.Sort uses the default comparer, so the templates end up in alphabetical
			// order, whatever order they are added in.
			arrayList.Sort();
			foreach (string text in arrayList)
			{
				cb.Items.Add(text);
			}
		}

		/// <summary>
		/// Lists the column placeholders of a form. For form 0 the box stays empty after the clear.
		/// For javascript, each column appears once as "#dbname#". Otherwise "#id#" and
		/// "#id:history#" come first, and then each column appears twice, for example "#price#" and
		/// "#price:history#".
		/// </summary>
		public static void FillHelpValues(ComboBox cb, int form, bool javascript, User user, DbConnection conn)
		{
			cb.Items.Clear();
			if (form != 0)
			{
				DataTable dataTable = ColumnInfo.Get(form, true, true, false, user, conn);
				if (javascript)
				{
					foreach (DataRow dataRow in dataTable.Rows)
					{
						cb.Items.Add("#" + dataRow["dbname"] + "#");
					}
				}
				else
				{
					cb.Items.Add("#id#");
					cb.Items.Add("#id:history#");
					foreach (DataRow dataRow2 in dataTable.Rows)
					{
						cb.Items.Add("#" + dataRow2["dbname"] + "#");
						cb.Items.Add("#" + dataRow2["dbname"] + ":history#");
					}
				}
				dataTable.Dispose();
				dataTable = null;
			}
		}

		/// <summary>
		/// Inserts a line with sortid 1000, a translated exception text for types 2, 12 and 16, and
		/// the given vc. DataSaver.Execute returns the new id. The method then passes that id, ddmi
		/// and the commands of a Script to DragDrop.Save. After that it shifts the line numbers of
		/// the form and action, and for type 21 it adds a type 22 partner the same way.
		/// </summary>
		public static void Add(int form, int action, int type, int variableCount, string ddmi, User user, DbConnection conn)
		{
			DbCommand dbCommand = new DbCommand(conn);
			DataSaver dataSaver = new DataSaver("sngscript", 0, dbCommand);
			dataSaver.Add("form", form);
			dataSaver.Add("action", action);
			dataSaver.Add("sortid", 1000);
			dataSaver.Add("type", type);
			if (type == 2 || type == 12 || type == 16)
			{
				dataSaver.Add("exception", user.Dictionary[325]);
			}
			dataSaver.Add("vc", variableCount);
			int id = dataSaver.Execute();
			// The Script is built from the query string's form, not from the form parameter.
			Script script = new Script(C.QS.Form, action, false, null, user, conn, conn);
			DragDrop.Save(id.ToString(), ddmi, "sngscript", script.Commands, true, conn);
			script.Dispose();
			script = null;
			// The stored sortid is read back instead of using the 1000 that was inserted.
			int sortid = Data.ExecuteScalar2("SELECT sortid FROM sngscript WHERE id = " + id, conn);
			dbCommand.CommandText = string.Concat(new object[]
			{
				"UPDATE sngscript SET line = line + 1 WHERE form = ",
				form,
				" AND action = ",
				action,
				" AND line >= ",
				sortid - 1
			});
			dbCommand.ExecuteNonQuery();
			dbCommand.Dispose();
			if (type == 21)
			{
				// The recursion stops after one level, because the partner has type 22.
				Script2.Add(form, action, 22, variableCount, ddmi, user, conn);
			}
		}

		/// <summary>
		/// Removes a line and the rows that depend on it, and closes the gap in sortid and line.
		/// With a caller's batch, the statements are only queued and the caller executes them. With
		/// null, the method makes, runs and finishes its own batch. An unknown id returns before
		/// anything is queued or executed.
		/// </summary>
		public static void Delete(int id, MultipleDataSaver ds, DbConnection conn)
		{
			bool ownBatch = ds == null;
			if (ownBatch)
			{
				ds = new MultipleDataSaver();
			}
			// The row is read before anything is queued, because the form, action, query, email,
			// sortid and type it holds decide what gets deleted and renumbered.
			DbRow dbRow = new DbRow("SELECT * FROM sngscript WHERE id = " + id, conn);
			if (!dbRow.Read())
			{
				return;
			}
			string condition = "form = " + dbRow["form"] + " AND action = " + dbRow["action"];
			ds.Add("DELETE FROM sngscript WHERE id = " + id);
			ds.Add("DELETE FROM sexpressionbuilder WHERE line = " + id);
			ds.Add("DELETE FROM sselect WHERE line = " + id);
			ds.Add("DELETE FROM snewrecord WHERE line = " + id);
			int query = Parser.ToInt32(dbRow["query"]);
			if (query != 0)
			{
				// The query's own deletes go into the same batch, so they run together with the
				// others.
				QueryBuilder.Delete(query, ds, conn);
			}
			int email = Parser.ToInt32(dbRow["email"]);
			if (email != 0)
			{
				ds.Add("DELETE FROM semailbuilder WHERE id = " + email);
				ds.Add("DELETE FROM semailcolumns WHERE email = " + email);
			}
			// For sortid 5, sortids 6 and 7 of the same form and action become 5 and 6, and every
			// line of 4 or higher drops by one.
			int sortid = Parser.ToInt32(dbRow["sortid"]);
			ds.Add(string.Concat(new object[]
			{
				"UPDATE sngscript SET sortid = sortid - 1 WHERE ",
				condition,
				" AND sortid > ",
				sortid
			}));
			ds.Add(string.Concat(new object[]
			{
				"UPDATE sngscript SET line = line - 1 WHERE ",
				condition,
				" AND line >= ",
				sortid - 1
			}));
			if (ownBatch)
			{
				ds.Execute(conn);
				// The partner search runs after the batch has executed, so it sees the renumbered
				// sortids. A type 22 line that had a sortid above the deleted one now has a sortid
				// of at least that value.
				if (Parser.ToInt32(dbRow["type"]) == 21)
				{
					// The first type 22 line at or after the deleted position, by sortid then id,
					// is taken as the partner.
					int partner = Data.ExecuteScalar2(string.Concat(new object[]
					{
						"SELECT id FROM sngscript WHERE ",
						condition,
						" AND type = 22 AND sortid >= ",
						sortid,
						" ORDER BY sortid, id"
					}), conn);
					if (partner != 0)
					{
						Script2.Delete(partner, null, conn);
					}
					else
					{
						// If none is found, the type 22 line with the highest sortid is deleted
						// instead.
						partner = Data.ExecuteScalar2("SELECT id FROM sngscript WHERE " + condition + " AND type = 22 ORDER BY sortid DESC", conn);
						if (partner != 0)
						{
							Script2.Delete(partner, null, conn);
						}
					}
				}
			}
		}

		/// <summary>
		/// Fills the line types as translated texts with running numbers. The values are the type
		/// codes, and the header and the blank separator items carry "-1".
		/// </summary>
		public static void FillLineTypes(DropDownList ddl, int action, User user)
		{
			Controls.ddl_Init(ddl, true);
			int num = 1;
			ddl.Items.Add(new ListItem(user.Dictionary[849], "-1"));
			ddl.Items.Add(new ListItem("", "-1"));
			ddl.Items.Add(new ListItem(num++ + ". " + user.Dictionary[244], "4"));
			ddl.Items.Add(new ListItem(num++ + ". " + user.Dictionary[77], "0"));
			ddl.Items.Add(new ListItem(num++ + ". " + user.Dictionary[831], "15"));
			ddl.Items.Add(new ListItem("", "-1"));
			ddl.Items.Add(new ListItem(num++ + ". " + user.Dictionary[78], "23"));
			ddl.Items.Add(new ListItem(num++ + ". " + user.Dictionary[225], "21"));
			ddl.Items.Add(new ListItem("", "-1"));
			ddl.Items.Add(new ListItem(num++ + ". " + user.Dictionary[74], "1"));
			ddl.Items.Add(new ListItem(num++ + ". " + user.Dictionary[75], "5"));
			ddl.Items.Add(new ListItem(num++ + ". " + user.Dictionary[76], "10"));
			ddl.Items.Add(new ListItem("", "-1"));
			ddl.Items.Add(new ListItem(num++ + ". " + user.Dictionary[388], "18"));
			ddl.Items.Add(new ListItem(num++ + ". " + user.Dictionary[389], "8"));
			ddl.Items.Add(new ListItem(num++ + ". " + user.Dictionary[390], "11"));
			ddl.Items.Add(new ListItem("", "-1"));
			ddl.Items.Add(new ListItem(num++ + ". " + user.Dictionary[130], "16"));
			ddl.Items.Add(new ListItem(num++ + ". " + user.Dictionary[131], "2"));
			ddl.Items.Add(new ListItem(num++ + ". " + user.Dictionary[132], "12"));
			ddl.Items.Add(new ListItem("", "-1"));
			ddl.Items.Add(new ListItem(num++ + ". " + user.Dictionary[860], "7"));
			ddl.Items.Add(new ListItem(num++ + ". " + user.Dictionary[861], "6"));
			ddl.Items.Add(new ListItem(num++ + ". " + user.Dictionary[862], "13"));
			ddl.Items.Add(new ListItem("", "-1"));
			ddl.Items.Add(new ListItem(num++ + ". " + user.Dictionary[258], "17"));
			ddl.Items.Add(new ListItem(num++ + ". " + user.Dictionary[259], "19"));
			ddl.Items.Add(new ListItem(num++ + ". " + user.Dictionary[260], "20"));
			// Types 24 to 26 are offered only for OnAfterSave, OnBeforeOpen and OnAfterDelete.
			if (action == Script.OnAfterSave || action == Script.OnBeforeOpen || action == Script.OnAfterDelete)
			{
				ddl.Items.Add(new ListItem("", "-1"));
				ddl.Items.Add(new ListItem(num++ + ". " + user.Dictionary[770], "24"));
				ddl.Items.Add(new ListItem(num++ + ". " + user.Dictionary[771], "25"));
				ddl.Items.Add(new ListItem(num++ + ". " + user.Dictionary[772], "26"));
			}
			else
			{
				// Skipping three numbers keeps the numbering of the later items the same for every
				// action, so type 14 is always shown as "24.".
				num += 3;
			}
			ddl.Items.Add(new ListItem("", "-1"));
			ddl.Items.Add(new ListItem(num++ + ". " + user.Dictionary[623], "14"));
			ddl.Items.Add(new ListItem(num++ + ". " + user.Dictionary[624], "27"));
			ddl.Items.Add(new ListItem(num++ + ". " + user.Dictionary[625], "28"));
			ddl.Items.Add(new ListItem("", "-1"));
			ddl.Items.Add(new ListItem(num++ + ". " + user.Dictionary[829], "3"));
			ddl.Items.Add(new ListItem(num++ + ". " + user.Dictionary[1103], "30"));
			ddl.Items.Add(new ListItem(num++ + ". " + user.Dictionary[1104], "31"));
			ddl.Items.Add(new ListItem("", "-1"));
			ddl.Items.Add(new ListItem(num++ + ". " + user.Dictionary[830], "29"));
			ddl.Items.Add(new ListItem(num++ + ". " + user.Dictionary[1105], "32"));
			ddl.Items.Add(new ListItem(num++ + ". " + user.Dictionary[1106], "33"));
			ddl.Items.Add(new ListItem("", "-1"));
			ddl.Items.Add(new ListItem(num++ + ". " + user.Dictionary[159], "9"));
		}

		/// <summary>
		/// Adds a blank item with value "0", then one item per column, with the column name as text
		/// and the column id as value. Existing items are not cleared.
		/// </summary>
		public static void FillColumn(DropDownList ddl, int form, User user, DbConnection conn)
		{
			ddl.Items.Add(new ListItem("", "0"));
			DataTable dataTable = ColumnInfo.Get(form, true, true, false, user, conn);
			foreach (DataRow dataRow in dataTable.Rows)
			{
				ddl.Items.Add(new ListItem(dataRow["name"].ToString(), dataRow["id"].ToString()));
			}
			dataTable.Dispose();
			dataTable = null;
		}

		public static void FillColumn(Literal template, int form, User user, DbConnection conn)
		{
			DropDownList dropDownList = new DropDownList();
			Script2.FillColumn(dropDownList, form, user, conn);
			Controls.FillTemplate(template, dropDownList);
		}

		/// <summary>
		/// Adds the comparison codes 1 to 4, then 13 and 14, then 5 to 10. Codes 11 and 12, which
		/// li_EqualTo also knows, are not offered here.
		/// </summary>
		public static void FillOperator1(DropDownList ddl, User user)
		{
			ddl.Items.Add(Script2.li_EqualTo(1, user));
			ddl.Items.Add(Script2.li_EqualTo(2, user));
			ddl.Items.Add(Script2.li_EqualTo(3, user));
			ddl.Items.Add(Script2.li_EqualTo(4, user));
			ddl.Items.Add(Script2.li_EqualTo(13, user));
			ddl.Items.Add(Script2.li_EqualTo(14, user));
			ddl.Items.Add(Script2.li_EqualTo(5, user));
			ddl.Items.Add(Script2.li_EqualTo(6, user));
			ddl.Items.Add(Script2.li_EqualTo(7, user));
			ddl.Items.Add(Script2.li_EqualTo(8, user));
			ddl.Items.Add(Script2.li_EqualTo(9, user));
			ddl.Items.Add(Script2.li_EqualTo(10, user));
		}

		public static void FillOperator1(Literal template, User user)
		{
			DropDownList dropDownList = new DropDownList();
			Script2.FillOperator1(dropDownList, user);
			Controls.FillTemplate(template, dropDownList);
		}

		public static void FillOperator2(DropDownList ddl)
		{
			// Starting at 0 puts the blank "0" item from li_Operator's default case first,
			// followed by the four arithmetic operators.
			for (int i = 0; i <= 4; i++)
			{
				ddl.Items.Add(Script2.li_Operator(i));
			}
		}

		public static void FillOperator2(Literal template)
		{
			DropDownList dropDownList = new DropDownList();
			Script2.FillOperator2(dropDownList);
			Controls.FillTemplate(template, dropDownList);
		}

		/// <summary>
		/// Adds one item per script variable from 1 to variableCount, with no blank item.
		/// </summary>
		public static void FillVariable(DropDownList ddl, int variableCount)
		{
			for (int i = 1; i <= variableCount; i++)
			{
				ddl.Items.Add(ScriptVariable.ListItem(i));
			}
		}

		public static void FillVariable(Literal template, int variableCount)
		{
			DropDownList dropDownList = new DropDownList();
			Script2.FillVariable(dropDownList, variableCount);
			Controls.FillTemplate(template, dropDownList);
		}

		/// <summary>
		/// Adds a blank "0" item, then each variable name in parentheses, with its index as value.
		/// </summary>
		public static void FillVariable2(DropDownList ddl, int variableCount)
		{
			ddl.Items.Add(new ListItem("", "0"));
			for (int i = 1; i <= variableCount; i++)
			{
				ddl.Items.Add(new ListItem("(" + ScriptVariable.Name(i) + ")", i.ToString()));
			}
		}

		public static void FillVariable2(Literal template, int variableCount)
		{
			DropDownList dropDownList = new DropDownList();
			Script2.FillVariable2(dropDownList, variableCount);
			Controls.FillTemplate(template, dropDownList);
		}

		/// <summary>
		/// The value is the operator code as a string. Any code outside 1 to 4 gives a blank item
		/// with value "0".
		/// </summary>
		public static ListItem li_Operator(int ope)
		{
            switch (ope)
            {
                case 1: return new ListItem("+", "1");
                case 2: return new ListItem("-", "2");
                case 3: return new ListItem("*", "3");
                case 4: return new ListItem("/", "4");
                default: return new ListItem("", "0");
            }
        }

		/// <summary>
		/// Gives the translated comparison text for codes 1 to 14, with the code as value. Any
		/// other code gives a blank item with value "0".
		/// </summary>
		public static ListItem li_EqualTo(int ope, User user)
		{
            switch (ope)
            {
                case 1: return new ListItem(user.Dictionary[317], "1");
                case 2: return new ListItem(user.Dictionary[290], "2");
                case 3: return new ListItem(user.Dictionary[173], "3");
                case 4: return new ListItem(user.Dictionary[289], "4");
                case 13: return new ListItem(user.Dictionary[105], "13");
                case 14: return new ListItem(user.Dictionary[288], "14");
                case 5: return new ListItem(user.Dictionary[393], "5");
                case 6: return new ListItem(user.Dictionary[394], "6");
                case 7: return new ListItem(user.Dictionary[522], "7");
                case 8: return new ListItem(user.Dictionary[524], "8");
                case 9: return new ListItem(user.Dictionary[490], "9");
                case 10: return new ListItem(user.Dictionary[492], "10");
                case 11: return new ListItem(user.Dictionary[491], "11");
                case 12: return new ListItem(user.Dictionary[493], "12");
                default: return new ListItem("", "0");
            }
        }
	}
}
