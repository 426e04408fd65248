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
	/// Builds the linked app-group, app, page and page-field lists plus the client arrays that
	/// filter each list by the choice above it.
	/// </summary>
	internal class ViewFieldPicker
	{
		public static DataTable ViewPages(DataTable apps, StringBuilder sb, bool translate, User user, DbConnection conn)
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
				// An empty result may carry no columns at all; "id" and "name" are added so the
				// placeholder row can be written.
				if (categories.Rows.Count == 0 && categories.Columns.Count == 0)
				{
					categories.Columns.Add("id", typeof(int));
					categories.Columns.Add("name");
				}
				// A category row with id 0 and an empty name is always appended, so pages outside
				// any category are also fetched, listed last and shown without a prefix.
				DataRow row = categories.NewRow();
				row["id"] = 0;
				row["name"] = "";
				categories.Rows.Add(row);
				foreach (DataRow category in categories.Rows)
				{
					// Unlike the page-only picker this passes false as the third argument, so the
					// set of pages may differ from ViewPagePicker.ViewPages.
					DataTable viewpages = ViewPageInfo.Get((int)apps.Rows[i]["id"], (int)category["id"], false, translate, user, conn);
					foreach (DataRow viewpage in viewpages.Rows)
					{
						string vpname = viewpage["name"].ToString();
						if (category["name"].ToString().Length > 0)
							vpname = user.Join(" / ", category["name"], vpname);
						// Pages flagged onlyforportlet get bold markup in the name; this markup
						// also reaches the client list text.
						if (Parser.ToBool(viewpage["onlyforportlet"]))
							vpname = "<b>" + vpname + "</b>";
						dt.Rows.Add(viewpage["id"], vpname);

						if (sbViewPageID.Length > 0) { sbViewPageID.Append(";"); sbViewPageName.Append(";"); }
						sbViewPageID.Append(viewpage["id"]);
						// Names are joined with ";" and sit inside a double-quoted script string,
						// so semicolons are dropped and double quotes become single quotes; "A;B
						// \"x\"" is emitted as AB 'x'.
						sbViewPageName.Append(JsText(vpname.ToString().Replace(";", "").Replace("\"", "'")));
					}
					viewpages.Dispose(); viewpages = null;
				}
				// Index i is shared by jsApp, jsViewPagesID and jsViewPagesName, so the three
				// arrays stay aligned per app; an app with no pages still gets an entry holding
				// empty strings.
				sb.Append(" jsApp[" + i + "] = \"" + apps.Rows[i]["id"] + "\"; jsViewPagesID[" + i + "] = \"" + sbViewPageID.ToString() + "\"; jsViewPagesName[" + i + "] = \"" + sbViewPageName.ToString() + "\";");
				categories.Dispose(); categories = null;
			}
			return dt;
		}
		private static string JsText(string s)
		{
			return s.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\u2028", "\\u2028").Replace("\u2029", "\\u2029").Replace("</", "<\\/");
		}
		private static DataTable ViewFields(DataTable viewpages, StringBuilder sb, bool translate, User user, DbConnection conn)
		{
			DataTable dt = new DataTable();
			dt.Columns.Add("id", typeof(int));
			dt.Columns.Add("name");
			sb.Append("var jsViewPage = new Array(); var jsViewFieldsID = new Array(); var jsViewFieldsName = new Array();");
			for (int i = 0; i < viewpages.Rows.Count; i++)
			{
				StringBuilder sbViewFieldID = new StringBuilder();
				StringBuilder sbViewFieldName = new StringBuilder();
				DataTable viewfields = ViewFieldInfo.Get((int)viewpages.Rows[i]["id"], translate, user, conn);
				foreach (DataRow viewfield in viewfields.Rows)
				{
					string type = viewfield["type"].ToString();
					bool isportlet = Parser.ToBool(viewfield["portlet"]);
					// Only these field types are offered: DataGrid, Chart, News and eMail always,
					// RichText and HTML only when marked as portlet.
					if ((type == "RichText" && isportlet) || type == "DataGrid" || type == "Chart" || type == "News" || type == "eMail" || (type == "HTML" && isportlet)) // exception for viewfield type datagrid, chart, news, email
					{
						string vfname = viewfield["name"].ToString();
						// An unnamed Chart takes dictionary entry 429; an eMail field always takes
						// entry 445, replacing any name it has.
						if (type == "Chart" && vfname.Length == 0)
							vfname = user.Dictionary[429];
						else if (type == "eMail")
							vfname = user.Dictionary[445];
						if (isportlet)
							vfname = "<b>" + vfname + "</b>";
						dt.Rows.Add(viewfield["id"], vfname);

						if (sbViewFieldID.Length > 0) { sbViewFieldID.Append(";"); sbViewFieldName.Append(";"); }
						sbViewFieldID.Append(viewfield["id"]);
						sbViewFieldName.Append(JsText(vfname.Replace(";", "").Replace("\"", "'")));
					}
				}
				// Each page index i lines up across jsViewPage, jsViewFieldsID and
				// jsViewFieldsName; pages with no matching fields keep an empty entry.
				sb.Append(" jsViewPage[" + i + "] = \"" + viewpages.Rows[i]["id"] + "\"; jsViewFieldsID[" + i + "] = \"" + sbViewFieldID.ToString() + "\"; jsViewFieldsName[" + i + "] = \"" + sbViewFieldName.ToString() + "\";");
				viewfields.Dispose(); viewfields = null;
			}
			return dt;
		}
		/// <summary>
		/// Setzt den Inhalt der Drop-Down-Listen [AppGroup], [App], [ViewPages] und [ViewFields]
		/// </summary>
		/// <param name="lbAppGroups">ListBox für die AppGroup</param>
		/// <param name="lbApps">Listbox für die App</param>
		/// <param name="lbViewPages">ListBox für die ViewPage</param>
		/// <param name="lbViewFields">ListBox für das ViewField</param>
		/// <param name="ListBox2">Zweite ListBox, deren Inhalt beim Event [onDoubleclick] von der AppGroup und App geleert werden,
		/// da hier vorher ausgewählte Objekte einer ganz anderen AppGroup oder App gehören könnten (Beispiel: PathSpecs 1/2).
		/// Wenn sie keine zweite ListBox haben, übergeben Sie null.</param>
		/// <param name="l">Literal, in das im HTML- und JavaScript-Code eingefügt wird</param>
		public static void FillControl(ListBox lbAppGroups, ListBox lbApps, ListBox lbViewPages, ListBox lbViewFields, ListBox ListBox2, Literal l, bool translate, User user, DbConnection conn)
		{
			// Lade Informationen für [AppGroupPicker]
            DataTable appgroups = AppGroupInfo.Get(user, conn);
			// bereite JavaScript Funktion vor
			StringBuilder sb = new StringBuilder();
			// Opens the script block; every array definition appended below must come before the
			// footer added in the private FillControl.
			Client.JavaScript1(sb);
			// Fülle Dropdown Appgroup
			Controls.lb_Fill(lbAppGroups, "", appgroups);
			// Lade Informationen für [AppPicker]
			DataTable apps = ViewPagePicker.Apps(appgroups, false, sb, user, conn);
			// Fülle Dropdown App mit Icon
			Controls.lb_Fill(lbApps, "", apps);
			// Lade Informationen für [ViewPagePicker]
			DataTable viewpages = ViewPages(apps, sb, translate, user, conn);
			// Fülle Dropdown ViewPage
			Controls.lb_Fill(lbViewPages, "", viewpages);
			// Fülle ViewFields
			DataTable viewfields = ViewFields(viewpages, sb, translate, user, conn);
			// The server lists hold every app, page and field; the client call emitted later
			// narrows them to the current selection.
			Controls.lb_Fill(lbViewFields, "", viewfields);
			// Fügen Sie JavaScript-Code ein
			FillControl(lbAppGroups, lbApps, lbViewPages, lbViewFields, ListBox2, sb, l);
			// Objekte freigeben
			appgroups.Dispose(); appgroups = null;
			// The tables are disposed only after the private FillControl has run, because lb_Fill
			// and the script building both read them first.
			apps.Dispose(); apps = null;
			viewpages.Dispose(); viewpages = null;
			viewfields.Dispose(); viewfields = null;
		}
		/// <summary>
		/// Weist den Inhalt der Drop-Down-Listen [AppGroup], [App], [ViewPages] und [ViewFields] zu
		/// </summary>
		/// <param name="lbAppGroups">ListBox für die AppGroup</param>
		/// <param name="lbAppGroups_Source">ListBox mit der AppGroup (soll nach [lbAppGroups] übertragen werden)</param>
		/// <param name="lbApps">Listbox für die App</param>
		/// <param name="lbApps_Source">Listbox mit der App</param>
		/// <param name="lbViewPages">ListBox für die ViewPage</param>
		/// <param name="lbViewPages_Source">Listbox mit der ViewPage</param>
		/// <param name="lbViewFields">ListBox für das ViewField</param>
		/// <param name="lbViewFields_Source">Listbox mit dem ViewField</param>
		/// <param name="ListBox2">Zweite ListBox, deren Inhalt beim Event [onDoubleclick] von der AppGroup und App geleert werden,
		/// da hier vorher ausgewählte Objekte einer ganz anderen AppGroup oder App gehören könnten (Beispiel: PathSpecs 1/2).
		/// Wenn sie keine zweite ListBox haben, übergeben Sie null.</param>
		/// <param name="l">Literal, in das im HTML- und JavaScript-Code eingefügt wird</param>
		public static void FillControl(ListBox lbAppGroups, ListBox lbAppGroups_Source, ListBox lbApps, ListBox lbApps_Source, ListBox lbViewPages, ListBox lbViewPages_Source, ListBox lbViewFields, ListBox lbViewFields_Source, ListBox ListBox2, Literal l)
		{
			// Only the header is written here; the array definitions built by the other overload
			// are not, so the client filter calls depend on arrays already present on the page.
			StringBuilder sb = new StringBuilder();
			Client.JavaScript1(sb);
			// Items are added, not copied, so the same ListItem objects end up shared by source
			// and target lists, and the targets are not cleared first.
			for (int i = 0; i < lbAppGroups_Source.Items.Count; i++)
			{
				lbAppGroups.Items.Add(lbAppGroups_Source.Items[i]);
			}
			for (int i = 0; i < lbApps_Source.Items.Count; i++)
			{
				lbApps.Items.Add(lbApps_Source.Items[i]);
			}
			for (int i = 0; i < lbViewPages_Source.Items.Count; i++)
			{
				lbViewPages.Items.Add(lbViewPages_Source.Items[i]);
			}
			for (int i = 0; i < lbViewFields_Source.Items.Count; i++)
			{
				lbViewFields.Items.Add(lbViewFields_Source.Items[i]);
			}
			// Fügen Sie JavaScript-Code ein
			FillControl(lbAppGroups, lbApps, lbViewPages, lbViewFields, ListBox2, sb, l);
		}
		/// <summary>
		/// Fügt HTML- und JavaScript-Code in ein Literal an.
		/// </summary>
		private static void FillControl(ListBox lbAppGroups, ListBox lbApps, ListBox lbViewPages, ListBox lbViewFields, ListBox ListBox2, StringBuilder sb, Literal l)
		{
			// Client.ID(ListBox2) is given even when ListBox2 is null, per the parameter
			// documentation that allows null.
			lbAppGroups.Attributes["onchange"] = "jsFilterApps_ViewPagePicker(this, " + Client.ID(lbApps) + ", " + Client.ID(lbViewPages) + ", " + Client.ID(lbViewFields) + ", " + Client.ID(ListBox2) + ");";
			lbApps.Attributes["onchange"] = "jsFilterViewPages_ViewPagePicker(this, " + Client.ID(lbViewPages) + ", " + Client.ID(lbViewFields) + ", " + Client.ID(ListBox2) + ");";
			lbViewPages.Attributes["onchange"] = "jsFilterViewFields_ViewFieldPicker(this, " + Client.ID(lbViewFields) + ", " + Client.ID(ListBox2) + ");";
			// Aufruf der Funktionen jsFilterApps_ViewPagePicker und jsFilterViewPages_ViewPagePicker, um die DropdownListen zu füllen
			sb.Append(" jsFilterApps_ViewPagePicker(" + Client.ID(lbAppGroups) + ", " + Client.ID(lbApps) + ", " + Client.ID(lbViewPages) + ", " + Client.ID(lbViewFields) + ", " + Client.ID(ListBox2) + ");");
			// Javascript Footer
			Client.JavaScript2(sb);
			// Assigns rather than appends, replacing whatever the literal held; the ViewPagePicker
			// overloads append instead.
			l.Text = sb.ToString();
		}
	}
}
