/*
 * Parses definition lines into one DbForm per line, each holding a list of DbColumn objects whose
 * SQL types DbType chooses for the connection's driver. The constructor splits every line at its
 * first space into a table name and a column list; Columns splits that list at commas and each
 * entry at a space, and SqlType turns the type code into SQL. A, B and DB only supply definition
 * lines and never build forms themselves. Form and Contains find a parsed table by name, ignoring
 * case.
 */
using System;
using System.Collections;

namespace DravaTor
{
	/// <summary>
	/// A set of tables described by definition lines "table column type, column type, ...".
	/// Types: i int, b boolean ('True'/'False' in VARCHAR(5)), s text of 250 characters, sN
	/// text of N characters, t long text, d date and time, f double. Every table also has the
	/// identity column id. The SQL types come from DbType for the connection's driver.
	/// </summary>
	public class DbStructure
	{
		/// <summary>
		/// Holds one entry per definition line, in the same order as the lines.
		/// </summary>
		private DbForm[] forms;

		public DbStructure(string[] definition, DbConnection conn)
		{
			// A null definition array throws NullReferenceException here; an empty one gives a
			// structure with no forms.
			forms = new DbForm[definition.Length];
			for (int i = 0; i < definition.Length; i++)
			{
				// Trimming first means that outer spaces cannot yield an empty table name or make
				// the first space land before the name.
				string line = definition[i].Trim();
				// Only the first space separates the name. In "stables_lock lock b", for example,
				// the name is "stables_lock" and "lock b" is the column list.
				int space = line.IndexOf(' ');
				// A line with no space becomes a table with a null column list instead of
				// throwing.
				forms[i] = new DbForm(0, space == -1 ? line : line.Substring(0, space), space == -1 ? null : Columns(line.Substring(space + 1), conn), 0, conn);
			}
		}

		/// <summary>
		/// The columns of "column type, column type, ...".
		/// </summary>
		internal static ArrayList Columns(string definition, DbConnection conn)
		{
			// The columns keep the order in which they appear in the definition.
			ArrayList columns = new ArrayList();
			// A trailing comma produces an empty entry whose Split yields no type, so c[1] throws
			// IndexOutOfRangeException.
			foreach (string column in definition.Split(','))
			{
				// Name and type must be separated by exactly one space. Two spaces put an empty
				// string in c[1], and SqlType then throws at code[0]. Any text after a second
				// space is ignored.
				string[] c = column.Trim().Split(' ');
				// The type string depends on conn.Driver, so one definition gives different SQL
				// for MySQL than for the other drivers.
				columns.Add(new DbColumn(0, c[0], SqlType(c[1], conn.Driver), false, null, null, conn));
			}
			return columns;
		}

		/// <summary>
		/// This returns the internal array itself, not a copy, so replacing one of its entries also
		/// changes what Form finds.
		/// </summary>
		public DbForm[] Forms
		{
			get { return forms; }
		}

		/// <summary>
		/// The table of this name, or null.
		/// </summary>
		public DbForm Form(string name)
		{
			// The comparison ignores case. With duplicate names, the first form in definition
			// order wins.
			foreach (DbForm form in forms)
				if (string.Compare(form.Name, name, true) == 0)
					return form;
			// An unknown name returns null rather than throwing, and Contains relies on that.
			return null;
		}

		public bool Contains(string name)
		{
			return Form(name) != null;
		}

		/// <summary>
		/// Only the first character selects the type, so "int" would count as 'i'; only 's' reads
		/// the characters that follow.
		/// </summary>
		private static string SqlType(string code, DbDriver driver)
		{
			// An empty code throws IndexOutOfRangeException, not the ArgumentException below.
			switch (code[0])
			{
				case 'i': return DbType.IntType(driver);
				// On MySQL this gives VARCHAR(5) and otherwise nvarchar(5), which is just long
				// enough for 'False'.
				case 'b': return DbType.StringType(5, driver);
				// "s" gives 250 characters and "s4000" gives 4000; StringType also turns "s0" into
				// 250. A suffix that is not a number makes int.Parse throw FormatException.
				case 's': return DbType.StringType(code.Length == 1 ? 250 : int.Parse(code.Substring(1)), driver);
				case 't': return DbType.TextType(driver);
				// On MySQL this gives DATETIME and otherwise datetime.
				case 'd': return DbType.DateType(driver);
				// On MySQL this gives DOUBLE and otherwise float.
				case 'f': return DbType.DoubleType(driver);
			}
			// The exception message is the unrecognised code itself, for example "x5".
			throw new ArgumentException(code);
		}

		/// <summary>
		/// The fixed system tables, created or extended before the modules run.
		/// </summary>
		public static string[] A()
		{
			// Each call builds a new array, so a caller may change its copy without affecting
			// later calls. In "scolorpicker color s50", for example, the table gets one column,
			// color, with 50 characters.
			return new string[]
			{
				"sappgroups company i, image i, name s, sortid i, system b",
				"sappgroups_rights appgroupid i, groupid i, userid i",
				"sapps appgroup i, height i, name s, sortid i, style i, system b, type i",
				"sapps_rights appid i, groupid i, userid i",
				"sassignments c1 i, c2 i, columnid i, hide b, query i, search b",
				"scategories app i, name s, sortid i, system b",
				"scategories_rights categoryid i, groupid i, userid i",
				"schat date d, fullname s, loginname s, session s, type i, user1 i, user2 i, value t",
				"sclearcache date d, name s",
				"scolorpicker color s50",
				"scolumns alignment i, allowchanges b, alternatecolor b, button_onclick t, button_title s, button_width s50, buttonnow b, byvalues b, checked b, colorpicker b, comment b, copyrows b, dayprefix b, dbname s, deactivatesearch b, def s4000, default_type i, default_useever b, editmode b, excelimport b, extendedmax1 i, filtergroup i, filterquery i, filterrpp i, form i, gotoviewpage i, height s50, help_text t, help_type i, helpquery i, hidden b, hidefooter b, indexcolumn b, indexcolumns s, maxlength i, minindex s50, multipleassignment b, name s, name2 s, onblur t, onchange t, onclick t, onfocus t, pdf b, pickeraddvalue b, pickerer b, pickernr b, pickerrpp i, pickertooltip s, printtemplate s, query i, readonly b, requiredfield b, rnd i, rows i, runscript b, sheet i, sheets b, showdetails b, showfilter b, showfilters b, showfooter b, showgrid b, showtooltip b, showuppertoolbar b, snaptoprevious b, sortid i, symbol s50, system b, texttype i, time b, type s50, usefilteratonce b, val t, validation s50, values_type i, valuesquery i, visible b, width s50, width2 s50, width3 s50",
				"scolumns_conditions andor i, brackets_a i, brackets_b i, columnid i, comparecolumn i, conditioncolumn i, inquery i, operator i, value s",
				"scolumns_rights columnid i, groupid i, userid i",
				"scompanies active b, autoreporting b, catalog s, elearning i, email s, enablestat b, fulltext s, lastrestart d, name s, navigator i, restartpassword s, smtp s, smtpaccount s, smtpauthentication b, smtpauthenticationtype i, smtppassword s, sortid i, state t, synchro b, synchropassword s, templatespassword s, url s",
				"sdefaultcolumns columnid i, query i, sortid i, type i",
				"semailbuilder col1 i, col2 i, col3 i, col4 i, footer t, header t, link b, priority i, value1 t, value2 t, value3 t, value4 t, var1 i, var2 i, var3 i, var4 i",
				"semailcolumns columnid i, email i, sortid i",
				"semails appgroup i, bcc t, cc t, dbname s, emailbuilder i, emailfrom s, emailto t, footer t, form i, header t, link b, priority i, row i, status t, subject t, viewpage i",
				"sexport cs t, dbname s, driver i, form i, name s",
				"sexportcolumns columnid i, dbname s, dbtype s50, export i, value s",
				"sexpressionbuilder andor i, brackets_a i, brackets_b i, col1 i, col2 i, line i, operator i, value2 t, var1 i, var2 i",
				"sexpressionbuilder_links andor i, brackets_a i, brackets_b i, col1 i, col2 i, columnid i, link i, operator i, value2 t, var1 i, var2 i",
				"sfavorites company i, name s, sortid i, user i, userid i, viewpage i",
				"sfiles filename s, filename_zip s, type s",
				"sfiles_lock date d, fid i, loginname s",
				"slinkedcolumns columnid i, link i, linkedcolumn i, linkedcolumn_dbname s",
				"slinkedservers intraneturl s, language s10, name s, password s, url s",
				"slinks form i, lform i, lformdbname s, lserver i, sortid i",
				"smultiselect andor i, brackets_a i, brackets_b i, columnid i, comparecolumn i, conditioncolumn i, inquery i, operator i, query i, type i, user i, userid i, value s",
				"snewrecord col1 i, col2 i, col3 i, col4 i, columnid i, form i, line i, operator i, value1 t, value2 t, var1 i, var2 i",
				"sngscript action i, col1 i, col2 i, col3 i, col4 i, col5 i, comment t, email i, exception t, form i, line i, operator1 i, operator2 i, query i, sortid i, type i, validation s50, value1 t, value2 t, value3 t, value4 t, value5 t, var1 i, var2 i, var3 i, var4 i, var5 i, vc i",
				"sngscript_processing action i, form i, processing b",
				"sonlineusers activity d, external_license b, id2 i, internal_license b, ip s50, local b, login d, loginname s, session s",
				"sportlets columnid i, company i, name s, sortid i, user i, userid i, viewfield i",
				"sportlets_settings refreshinterval i, showimage b, userid i",
				"squerybuilder colorcolumn i, colortext b, columnid i, datecolumn i, dayrandom i, dayrandom_lastdate d, defaultdate s50, defaultdate2 s50, distinct2 b, form i, form2 i, joincolumn i, joincolumn2 i, jointype s10, jointype2 i, saveto b, sortcolumn i, sortdirection s10, stat b",
				"squerybuilder_colors color s50, query i",
				"squerybuilder_columns alignment i, columnid i, name s, query i, type i",
				"squerybuilder_conditions andor i, brackets_a i, brackets_b i, columnid i, comparecolumn i, conditioncolumn i, header s, inquery i, operator i, query i, value s",
				"squerybuilder_headers color s50, header s, query i",
				"squerybuilder_joins andor i, c1 i, c1_2 i, c1_2value s, c1value s, c2 i, c2_2 i, f1 i, f1_2 i, form i, query i, type i",
				"srelations datagrid i, viewfield i",
				"sselect col i, col1 i, col2 i, col3 i, form i, line i, operator i, value t, var i",
				"ssynchronization beforeid i, currentid i, currentpform i, currentpid i, emails t, finalid i, form i, groupid i, id2 i, link i, loginname s, owner i, pid2 i, saved b, size i, temp i, userid i",
				"ssynchronization_ids form i, fromid i, toid i",
				"ssynchronization_ids2 finalid i, form i, id2 i",
				"ssynchronization_temp date d",
				"stables allowdelete b, app i, dbname s, denyhistory b, denyonafterdelete b, denyonafterload b, denyonaftersave b, denyonbeforedelete b, denyonbeforeopen b, denyonbeforesave b, disablejavascript b, hideback b, hidedelete b, hidesave b, indexpid i, javascript t, javascript_back t, javascript_delete t, name s, newrecord b, nrtext s, nrtype i, saveonly b, sortid i, system b, useview b",
				"stables_lock lock b",
				"stables_rights_modify form i, groupid i, userid i",
				"stemp date d, dir b, path s",
				"suseradministrators_rights groupid i, userid i",
				"susergroups_rights groupid i, userid i",
				"susers_portlet currentpageindex i, query i, recordsperpage i, showtooltip b, sortcolumn i, sortdirection s10, user i, userid i",
				"susers_portletcolumns columnid i, query i, sortid i, type i, user i, userid i",
				"susers_relations datagrid i, userid i, viewfield i",
				"susers_rights groupid i, userid i",
				"susers_tables form i, scrollx s50, scrolly s50, tab s50, userid i",
				"susers_vf browse b, currentpageindex i, dataset i, filter t, fromdate d, history i, lastdetail i, lastdetail_ i, lastdetailform i, lastdetailform_ i, mobilepageindex i, nodata b, query i, recordsperpage i, search t, showdatasource b, showdetails b, showfilters b, showfooter b, showgrid b, showtooltip b, showuppertoolbar b, sortcolumn i, sortdirection s10, titlecolumn i, todate d, usefilteratonce b, user i, userid i",
				"susers_vfc columnid i, history i, query i, search b, selectedfrom i, selectedpage i, selectedrank i, selectedtext t, selectedvalue t, selectedvalue_mobile t, sortid i, type i, user i, userid i",
				"susers_viewpages scrollx s50, scrolly s50, tab s50, userid i, viewpage i",
				"sversion exportinfo t, version f",
				"sviewfields alignment i, alternatecolor b, byvalues b, copyrows b, def t, default_type i, enable3d b, excelimport b, font s50, form i, gotoviewpage i, height s50, indexcolumn b, multicalendar b, multipleassignment b, name s, newrecord b, onclick t, palette s50, pdf b, portlet b, printtemplate s, query i, query1 i, query2 i, query3 i, rightangleaxes b, runscript b, sheet i, sheets b, showdetails b, showfilters b, showfooter b, showgrid b, showtooltip b, showuppertoolbar b, size i, sortid i, symbol s50, system b, texttype i, type s50, usefilteratonce b, viewpage i, width s50, xauto b",
				"sviewfields_rights groupid i, userid i, viewfieldid i",
				"sviewpages app i, backviewpage i, category i, form i, gotourl s, hideportletifempty b, name s, onlyforportlet b, openfirstrecord b, refreshinterval i, sortid i, system b, type i",
				"sviewpages_rights groupid i, userid i, viewpageid i"
			};
		}

		/// <summary>
		/// The tables the modules create as forms (System2, CSS, Holidays, Statistics,
		/// InvalidLogins), with the standard columns of a form and of its history table; applied
		/// after the modules, it adds those a table made by an older version lacks.
		/// </summary>
		public static string[] B()
		{
			// Each of these nine names produces two definition lines below.
			string[] names = new string[] { "susers", "susergroups", "ssynchro", "slayout", "sholiday", "sstatistics", "sstatistics2", "sstatistics3", "sinvalidlogins" };
			// Nine names give 18 lines: the form table at the even index 2*i and its history table
			// at the odd index 2*i+1.
			string[] definition = new string[names.Length * 2];
			for (int i = 0; i < names.Length; i++)
			{
				// The single space matches the split the constructor performs, so the shared
				// column list DbForm.FormColumns is parsed as this table's columns.
				definition[2 * i] = names[i] + " " + DbForm.FormColumns;
				// The history table takes its name from the form with "_history" appended.
				// Truncate_Form in DbName keeps eight characters free for exactly this suffix.
				definition[2 * i + 1] = names[i] + "_history " + DbForm.HistoryColumns;
			}
			// The array is built anew on every call, in the same interleaved form-then-history
			// order.
			return definition;
		}

		/// <summary>
		/// The tables the Tools page lists besides forms: the fixed system tables.
		/// </summary>
		public static string[] DB()
		{
			// Because A builds a fresh array, callers of DB can change the result without
			// affecting A's later output.
			return A();
		}
	}
}
