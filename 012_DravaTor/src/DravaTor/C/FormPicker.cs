/*
 * Builds the three linked lists of a form picker (application groups, the applications of each
 * group, the forms of each application) and the script arrays that let the browser narrow one list
 * by the choice in another. AppGroups reads the groups of the active portal. Apps and Forms each
 * take the previous level's DataSet, query the children of every row in it, and return one flat
 * table of all children. For each parent position they also append parallel JavaScript arrays.
 * FillControl calls the three in that order on one StringBuilder, fills the drop-down lists and
 * wires their onchange handlers.
 */
using System;
using System.Text;
using System.Data;
namespace DravaTor.C {
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI;
	using System.Text;
	using System.Collections.Generic;

	internal class FormPicker
	{
		/// <summary>
		/// Returns a DataSet with one id/name table with names translated into language; with
		/// allowBlank, a row with id 0 and a parenthesized dictionary text goes first.
		/// </summary>
		public static DataSet AppGroups (bool allowBlank, string language, DbConnection conn) {
			DataSet ds = new DataSet ();
			DataTable cols = Data.Get ("SELECT id, name FROM sappgroups WHERE company = " + Sys.ActivePortal + " ORDER BY sortid, id", conn);
			Dictionary.TranslateNames (cols, language);
			if (allowBlank) {
				// The blank row is inserted after TranslateNames, so its text is never translated
				// as a name.
				cols.Rows.InsertAt (cols.NewRow (), 0);
				cols.Rows [0] [0] = 0;
				cols.Rows [0] [1] = '(' + new DravaTorDictionary2 (language) [668] + ')';
			}
			ds.Tables.Add (cols);

			return ds;
		}

		/// <summary>
		/// For each group row d, the group's applications go into the flat table cols2, and the
		/// script gets jsAppGroup[d] = group id, jsAppsID[d] = ids joined by ';', and jsAppsName[d]
		/// = names joined the same way. Example: group 5 with apps 7 "A" and 9 "B;x" at d = 0 gives
		/// "5", "7;9" and "A;Bx".
		/// </summary>
		public static DataSet Apps (DataSet AppGroups, StringBuilder sb, bool allowBlank, string language, DbConnection conn) {
			DravaTorDictionary2 dict = new DravaTorDictionary2 (language);
			DataSet ds = new DataSet ();
			DataTable cols2 = new DataTable ();
			cols2.Columns.Add ("id", typeof (int));
			cols2.Columns.Add ("name");
			sb.Append ("var jsAppGroup = new Array(); var jsAppsID = new Array(); var jsAppsName = new Array();");
			for (int d = 0; d < AppGroups.Tables[0].Rows.Count; d++)
			{
				StringBuilder apps = new StringBuilder ();
				StringBuilder apps_name = new StringBuilder ();
				// With a blank group row from AppGroups, the first pass queries applications of
				// group id 0.
				DataTable cols = Data.Get ("SELECT id, name FROM sapps WHERE appgroup = " + AppGroups.Tables[0].Rows[d]["id"] + " ORDER BY sortid, id", conn);
				Dictionary.TranslateNames (cols, language);
				// Only the first group gets the blank entry, so the flat table holds it once, at
				// the top, and it sits in that group's script arrays with id 0.
				if (d == 0)
				{
					if (allowBlank)
					{
						cols.Rows.InsertAt(cols.NewRow(), 0);
						cols.Rows[0][0] = 0;
						cols.Rows[0][1] = "(" + dict[668] + ")";
					}
				}
				foreach (DataRow row in cols.Rows)
				{
					cols2.Rows.Add(new object[] { row["id"], row["name"] });
					if (apps.Length != 0)
					{
						apps.Append(";");
						apps_name.Append(";");
					}
					apps.Append(row["id"]);
					// ';' is removed because it is the list separator; '"' becomes "'" because the
					// list is written inside a double-quoted script string.
					apps_name.Append(row["name"].ToString ().Replace (";", "").Replace ("\"", "'"));
				}
				sb.Append(" jsAppGroup[" + d + "] = \"" + AppGroups.Tables[0].Rows[d]["id"] + "\"; jsAppsID[" + d + "] = \"" + apps + "\"; jsAppsName[" + d + "] = \"" + apps_name + "\";");
				// The per-group table can go: its rows are already copied into cols2.
				cols.Dispose ();
				cols = null;
			}
			ds.Tables.Add (cols2);

			return ds;
		}

		/// <summary>
		/// Works like Apps one level down: it reads stables per application, sorts by sortid then
		/// name, carries dbname, and fills jsApp, jsTablesID and jsTablesName indexed by position
		/// in the flat application table. The blank row's dbname stays null.
		/// </summary>
		public static DataSet Forms (DataSet Apps, StringBuilder sb, bool allowBlank, string language, DbConnection conn) {
			DravaTorDictionary2 dict = new DravaTorDictionary2 (language);
			DataSet ds = new DataSet ();
			DataTable cols2 = new DataTable ();
			cols2.Columns.Add ("id", typeof (int));
			cols2.Columns.Add ("name");
			cols2.Columns.Add ("dbname");
			sb.Append ("var jsApp = new Array(); var jsTablesID = new Array(); var jsTablesName = new Array();");
			for (int d = 0; d < Apps.Tables[0].Rows.Count; d++)
			{
				StringBuilder tables = new StringBuilder ();
				StringBuilder tables_name = new StringBuilder ();
				DataTable cols = Data.Get ("SELECT id, name, dbname FROM stables WHERE app = " + Apps.Tables[0].Rows[d]["id"] + " ORDER BY sortid, name", conn);
				Dictionary.TranslateNames (cols, language);
				if (d == 0)
				{
					if (allowBlank)
					{
						cols.Rows.InsertAt (cols.NewRow (), 0);
						cols.Rows[0][0] = 0;
						cols.Rows[0][1] = "(" + dict[668] + ")";
					}
				}
				foreach (DataRow row in cols.Rows)
				{
					cols2.Rows.Add(new object[] { row["id"], row["name"], row["dbname"] });
					if (tables.Length != 0)
					{
						tables.Append(";");
						tables_name.Append(";");
					}
					tables.Append(row["id"]);
					tables_name.Append(row["name"].ToString ().Replace (";", "").Replace ("\"", "'"));
				}
				sb.Append(" jsApp[" + d + "] = \"" + Apps.Tables[0].Rows[d]["id"] + "\"; jsTablesID[" + d + "] = \"" + tables + "\"; jsTablesName[" + d + "] = \"" + tables_name + "\";");
				cols.Dispose ();
				cols = null;
			}
			ds.Tables.Add (cols2);

			return ds;
		}

		/// <summary>
		/// The three picker lists as separate controls (the FormPicker user control's fill, for
		/// pages that lay the lists out themselves), preselecting the form's group and application;
		/// the filter script goes into l.
		/// </summary>
		public static void FillControl (DropDownList ddlAppGroups, DropDownList ddlApps, DropDownList ddlForms, int form, Button bt, Literal l, System.Web.UI.HtmlControls.HtmlTable table, bool allowBlank, DbConnection conn) {
			// The form's FormInfo supplies the group and application ids that preselect the first
			// two lists.
			FormInfo fi = new FormInfo (form, conn);
			string language = User.Current.Language;
			StringBuilder sb = new StringBuilder ();
			Client.JavaScript1 (sb);
			DataSet dsAppGroups = AppGroups (allowBlank, language, conn);
			Controls.ddl_Fill (ddlAppGroups, fi.AppInfo.AppGroupInfo.ID.ToString (), dsAppGroups.Tables[0]);
			// Apps must follow AppGroups; Forms uses dsApps, so its array indexes match the flat
			// application list.
			DataSet dsApps = Apps (dsAppGroups, sb, allowBlank, language, conn);
			Controls.ddl_Fill (ddlApps, fi.AppInfo.ID.ToString (), dsApps.Tables[0]);
			// Without a button, the literal null is passed; the table is resized 100 ms later only
			// once docready is set.
			ddlAppGroups.Attributes["onchange"] = "jsFilterApps_FormPicker(this, " + Client.ID (ddlApps) + ", " + Client.ID (ddlForms) + ", " + (bt != null ? Client.ID (bt) : "null") + "); if (docready) setTimeout('" + Client.Resize (table, true) + "', 100);";
			DataSet dsForms = Forms (dsApps, sb, allowBlank, language, conn);
			Controls.ddl_Fill (ddlForms, form.ToString (), dsForms.Tables[0]);
			ddlApps.Attributes["onchange"] = "jsFilterTables_FormPicker(this, " + Client.ID (ddlForms) + ", " + (bt != null ? Client.ID (bt) : "null") + "); if (docready) setTimeout('" + Client.Resize (table, true) + "', 100);";
			// Runs the group filter once when the script loads.
			sb.Append (" jsFilterApps_FormPicker(" + Client.ID (ddlAppGroups) + ", " + Client.ID (ddlApps) + ", " + Client.ID (ddlForms) + ", " + (bt != null ? Client.ID (bt) : "null") + ");");
			Client.JavaScript2 (sb);
			l.Text = sb.ToString ();
		}
	}
}
