using System;
using System.Data;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.Caching;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Resources;
using System.Net.Mail;
using System.Runtime.Serialization.Formatters.Binary;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
namespace DravaTor.C
{
	/// <summary>
	/// Builds the app-group, app and page lists and the client arrays behind
	/// jsFilterApps_ViewPagePicker and jsFilterViewPages_ViewPagePicker.
	/// </summary>
	internal class ViewPagePicker
	{
		/// <summary>
		/// Erzeugt die Tabelle der Apps und bereitet den Javascriptcode vor
		/// </summary>
		/// <param name="appgroups">Tabelle der AppGroups, deren Apps geholt werden sollen</param>
		/// <param name="hideSeparators">gibt an, ob Separatoren herausgefiltert werden sollen</param>
		/// <param name="sb">StringBuilder-Objekt zum Mitverarbeiten vom generierten Javascriptcode</param>
		/// <returns>Tabelle mit den Informationen von Apps</returns>
		public static DataTable Apps(DataTable appgroups, bool hideSeparators, StringBuilder sb, User user, DbConnection conn)
		{
			DataTable dt = new DataTable();
			dt.Columns.Add("id", typeof(int));
			dt.Columns.Add("name");
			sb.Append("var jsAppGroup = new Array(); var jsAppsID = new Array(); var jsAppsName = new Array();");
			for (int i = 0; i < appgroups.Rows.Count; i++)
			{
				StringBuilder sbAppID = new StringBuilder();
				StringBuilder sbAppName = new StringBuilder();
				// Apps are fetched once per group, so the returned table holds all apps from all
				// groups in group order.
				DataTable apps = AppInfo.Get((int)appgroups.Rows[i]["id"], hideSeparators, user, conn);
				foreach (DataRow app in apps.Rows)
				{
					dt.Rows.Add(app["id"], app["name"]);

					if (sbAppID.Length > 0) { sbAppID.Append(";"); sbAppName.Append(";"); }
					sbAppID.Append(app["id"]);
					sbAppName.Append(app["name"].ToString().Replace(";", "").Replace("\"", "'"));
				}
				// jsAppGroup[i], jsAppsID[i] and jsAppsName[i] describe the same group; IDs and
				// names are ";"-separated in the same order, so removing ";" from names keeps the
				// two lists the same length.
				sb.Append(" jsAppGroup[" + i + "] = \"" + appgroups.Rows[i]["id"] + "\"; jsAppsID[" + i + "] = \"" + sbAppID.ToString() + "\"; jsAppsName[" + i + "] = \"" + sbAppName.ToString() + "\";");
				apps.Dispose(); apps = null;
			}
			return dt;
		}
		/// <summary>
		/// Erzeugt die Tabelle der ViewPages und bereitet den Javascriptcode vor
		/// </summary>
		/// <param name="apps">Tabelle der Apps, deren ViewPages geholt werden sollen</param>
		/// <param name="sb">StringBuilder</param>
		/// <param name="translate">Den Informationen muss nicht mehr übersetzt werden bei true</param>
		/// <returns>Tabelle mit den Informationen von Viewpages</returns>
		private static DataTable ViewPages(DataTable apps, StringBuilder sb, bool translate, User user, DbConnection conn)
		{
			DataTable dt = new DataTable();
			dt.Columns.Add("id", typeof(int));
			dt.Columns.Add("name");
			sb.Append("var jsApp = new Array(); var jsViewPagesID = new Array(); var jsViewPagesName = new Array();");
			for (int i = 0; i < apps.Rows.Count; i++)
			{
				StringBuilder sbViewPageID = new StringBuilder();
				StringBuilder sbViewPageName = new StringBuilder();
				DataTable categories = CategoryInfo.Get((int)apps.Rows[i]["id"], translate, user, conn);
				// Empty results may have no schema; the columns are needed before the id 0
				// placeholder row can be added.
				if (categories.Rows.Count == 0 && categories.Columns.Count == 0)
				{
					categories.Columns.Add("id", typeof(int));
					categories.Columns.Add("name");
				}
				// The placeholder category with id 0 picks up uncategorised pages and adds no " /
				// " prefix since its name is empty.
				DataRow row = categories.NewRow();
				row["id"] = 0;
				row["name"] = "";
				categories.Rows.Add(row);
				foreach (DataRow category in categories.Rows)
				{
					// Passes true as the third argument, whereas ViewFieldPicker passes false.
					DataTable viewpages = ViewPageInfo.Get((int)apps.Rows[i]["id"], (int)category["id"], true, translate, user, conn);
					foreach (DataRow viewpage in viewpages.Rows)
					{
						// App with Subname
						string vpname = viewpage["name"].ToString();
						if (category["name"].ToString().Length > 0)
							vpname = DravaTor.DravaTorDictionary.JoinTerms(" / ", category["name"], vpname);
						dt.Rows.Add(viewpage["id"], vpname);

						if (sbViewPageID.Length > 0) { sbViewPageID.Append(";"); sbViewPageName.Append(";"); }
						sbViewPageID.Append(viewpage["id"]);
						sbViewPageName.Append(HttpUtility.JavaScriptStringEncode(vpname.ToString().Replace(";", "").Replace("\"", "'")));
					}
					viewpages.Dispose(); viewpages = null;
				}
				sb.Append(" jsApp[" + i + "] = \"" + apps.Rows[i]["id"] + "\"; jsViewPagesID[" + i + "] = \"" + sbViewPageID.ToString() + "\"; jsViewPagesName[" + i + "] = \"" + sbViewPageName.ToString() + "\";");
				categories.Dispose(); categories = null;
			}
			return dt;
		}
		/// <summary>
		/// Setzt den Inhalt der Drop-Down-Listen [AppGroup], [App] und [ViewPages]
		/// </summary>
		/// <param name="lbAppGroups">ListBox für die AppGroup</param>
		/// <param name="lbApps">Listbox für die App</param>
		/// <param name="lbViewPages">ListBox für die ViewPage</param>
		/// <param name="ListBox2">Zweite ListBox, deren Inhalt beim Load von der AppGroup und App geleert wird (Internet Explorer),
		/// da der Event [onDoubleclick] erst beim zweiten Klick erfolgt. Wenn sie keine zweite ListBox haben, übergeben Sie null.</param>
		/// <param name="l">Literal, in das im HTML- und JavaScript-Code eingefügt wird</param>
		public static void FillControl_Favorites(bool hideSeparators, ListBox lbAppGroups, ListBox lbApps, ListBox lbViewPages, ListBox ListBox2, Literal l, bool translate, User user, DbConnection conn)
		{
			// Lade Informationen für [AppGroupPicker]
            DataTable appgroups = AppGroupInfo.Get(user, conn);

			// bereite JavaScript Funktion [jsFilterApps_ViewPagePicker] vor
			StringBuilder sb = new StringBuilder();
			Client.JavaScript1(sb);
			// Fülle Dropdown Appgroup
			Controls.lb_Fill(lbAppGroups, "", appgroups);
			// Lade Informationen für [AppPicker]
			DataTable apps = Apps(appgroups, hideSeparators, sb, user, conn);
			// Fülle Dropdown App mit Icon
			Controls.lb_Fill(lbApps, "", apps);
			// Füge Javascript zur Dropdown AppGruppe für die Funktion hinzu
			lbAppGroups.Attributes["onchange"] = "jsFilterApps_ViewPagePicker(this, " + Client.ID(lbApps) + ", " + Client.ID(lbViewPages) + ", null, " + Client.ID(ListBox2) + ");";
			// Lade Informationen für [ViewPagePicker]
			DataTable viewpages = ViewPages(apps, sb, translate, user, conn);
			// Fülle Dropdown ViewPage
			Controls.lb_Fill(lbViewPages, "", viewpages);
			// Füge Javascript zur Dropdown App für die Funktion hinzu
			lbApps.Attributes["onchange"] = "jsFilterViewPages_ViewPagePicker(this, " + Client.ID(lbViewPages) + ", null, " + Client.ID(ListBox2) + ");";

			// Aufruf der Funktion jsFilterApps_ViewPagePicker
			sb.Append(" jsFilterApps_ViewPagePicker(" + Client.ID(lbAppGroups) + ", " + Client.ID(lbApps) + ", " + Client.ID(lbViewPages) + ", null, " + Client.ID(ListBox2) + ");");
			Client.JavaScript2(sb);
			// Appends with +=, so several pickers can write script into one literal.
			l.Text += sb.ToString();
			// Objekte freigeben
			appgroups.Dispose(); appgroups = null;
			apps.Dispose(); apps = null;
			viewpages.Dispose(); viewpages = null;
		}
		/// <summary>
        /// Setzt den Inhalt der Drop-Down-Listen [AppGroup], [App] und [ViewPages]
        /// </summary>
        /// <param name="ddlApp">DropDownList für die App</param>
        /// <param name="ddlViewPage">DropDownList für die ViewPages</param>
        /// <param name="vpi">ViewPageInfo-Objekt für die aktuelle ViewPage</param>
        /// <param name="table">Tabelle mit dem Picker</param>
		public static void FillControl(bool hideSeparators, DropDownList ddlAppGroup, DropDownList ddlApp, DropDownList ddlViewPage, ViewPageInfo vpi, Literal l, HtmlTable table, bool translate, User user, DbConnection conn)
        {
			// Lade Informationen für [AppGroupPicker]
            DataTable appgroups = AppGroupInfo.Get(user, conn);
			// bereite JavaScript Funktion vor
			StringBuilder sb = new StringBuilder();
			Client.JavaScript1(sb);
			// Fülle Dropdown Appgroup
			Controls.ddl_Fill(ddlAppGroup, vpi.AppInfo.AppGroup.ToString(), appgroups);
			// Lade Informationen für [AppPicker]
			DataTable apps = Apps(appgroups, hideSeparators, sb, user, conn);
			// Fülle Dropdown App mit Icon
			Controls.ddl_Fill(ddlApp, vpi.App.ToString(), apps);
			// Füge Javascript zur Dropdown AppGruppe für die Funktion hinzu
			ddlAppGroup.Attributes["onchange"] = "jsFilterApps_ViewPagePicker(this, " + Client.ID(ddlApp) + ", " + Client.ID(ddlViewPage) + ", null, null); if (docready) setTimeout('" + Client.Resize(table, true) + "', 100);";
			// Lade Informationen für [ViewPagePicker]
			DataTable viewpages = ViewPages(apps, sb, translate, user, conn);
			// Fülle Dropdown ViewPage
			Controls.ddl_Fill(ddlViewPage, vpi.ID.ToString(), viewpages);
        // Füge Javascript zur Dropdown App für die Funktion hinzu
        ddlApp.Attributes["onchange"] = "jsFilterViewPages_ViewPagePicker(this, " + Client.ID(ddlViewPage) + ", null, null); if (docready) setTimeout('" + Client.Resize(table, true) + "', 100);";

			// Aufruf der Funktion jsFilterApps_ViewPagePicker
			sb.Append(" jsFilterApps_ViewPagePicker(" + Client.ID(ddlAppGroup) + ", " + Client.ID(ddlApp) + ", " + Client.ID(ddlViewPage) + ", null, null);");
			Client.JavaScript2(sb);
			// Appends to the literal; the initial client call then filters the lists around the
			// preselected values.
			l.Text += sb.ToString();
			// Objekte freigeben
			appgroups.Dispose(); appgroups = null;
		
        }
	}
}
