/*
 * Renders one view page as plain text for mobile browsers, five records per page. Page_Load loads
 * the page definition, sends mailbox-type pages to the mailbox pages, and takes the query from the
 * first DataGrid field. It then reads the user's saved paging, sort and search state from
 * susers_vf and lets query-string values override it. Next it builds sort links and the records
 * text, in either statistics mode or row mode, and writes the state back. Render passes the
 * finished markup through DomLib.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor.Mobile
{
	public class ViewPage : System.Web.UI.MobileControls.MobilePage
	{
		/// <summary>
		/// The designer binds these controls: lbl holds the records or an error message, back the
		/// return link, pages the pager, links the filter and search links, and sorting the sort
		/// links.
		/// </summary>
		protected System.Web.UI.MobileControls.Form form;

		protected System.Web.UI.MobileControls.TextView lbl;
		protected System.Web.UI.MobileControls.TextView back;
		protected System.Web.UI.MobileControls.TextView pages;
		protected System.Web.UI.MobileControls.TextView links;
		protected System.Web.UI.MobileControls.TextView sorting;

		/// <summary>
		/// Base link back to this page carrying the mobile base parameters and the view page id;
		/// sort, direction, page, filter and search links append their parameter to it.
		/// </summary>
		private string vpurl = "ViewPage.aspx?" + C.Mobile.Base + "&vp=" + C.Mobile.ViewPage;

		//---------------------------------------------------------------------------
		// PAGE_LOAD
		//---------------------------------------------------------------------------

		private void Page_Load(object sender,
			System.EventArgs e)
		{
			C.User user = C.User.Current;

			// One connection serves every query and save in Page_Load, and each exit path closes
			// it.
			DbConnection conn = new DbConnection(C.Conn.ConnectionString);
			conn.Open();
			C.ViewPageInfo viewPageInfo = new C.ViewPageInfo(C.Mobile.ViewPage, conn);

			form.Title = user.Translate(viewPageInfo.Name);

			// INITIALIZE

			string u;

			// Module pages whose URL starts with a mailbox page are sent to the mobile mailbox
			// pages; the connection is closed first because the redirect leaves Page_Load.
			if (viewPageInfo.Type == 1) // modul
			{
				u = viewPageInfo.Url.ToLower();

				if (u.StartsWith("mailbox/default.aspx"))
				{
					conn.Close();
					conn.Dispose();

					RedirectToMobilePage("../Mailbox/Mobile/Default.aspx?" + C.Mobile.Base + "&vp=" + C.Mobile.ViewPage);
				}

				if (u.StartsWith("mailbox/newmessage.aspx"))
				{
					conn.Close();
					conn.Dispose();

					RedirectToMobilePage("../Mailbox/Mobile/NewMessage.aspx?" + C.Mobile.Base + "&vp=" + C.Mobile.ViewPage);
				}
			}

			int iQuery = 0;
			bool bFillTimeGaps = false;

			// Only the first DataGrid field supplies the query and the time-gap setting; an eMail
			// field found before any DataGrid redirects to the mailbox instead. If neither is
			// found, iQuery stays 0.
			C.ExtendedViewFieldInfo fieldInfo = new C.ExtendedViewFieldInfo(viewPageInfo.ID, null, user, conn);
			for (int i = 0; i < fieldInfo.Count; i++)
			{
				if (fieldInfo.Type(i) == "DataGrid")
				{
					iQuery = fieldInfo.Query(i);
					bFillTimeGaps = fieldInfo.FillTimeGaps(i);
					break;
				}
				else if (fieldInfo.Type(i) == "eMail")
				{
					fieldInfo.Dispose();
					fieldInfo = null;
					conn.Close();
					conn.Dispose();

					RedirectToMobilePage("../Mailbox/Mobile/Default.aspx?" + C.Mobile.Base + "&vp=" + C.Mobile.ViewPage);
				}
			}

			// The link names the current application when an application or category is selected,
			// otherwise the application list.
			back.Text = "<a href=\"Default.aspx?" + C.Mobile.Base + "\">" + ((C.Mobile.App != 0 || C.Mobile.Category != 0) ? user.Join("", user.Join(" ", user.Dictionary[95] /* Aplikácia */, user.Translate(viewPageInfo.AppInfo.Name)), "...") : user.Join("", user.Dictionary[91] /* Zoznam aplikácií */, "...")) + "</a>";

			C.QueryBuilder queryBuilder = new C.QueryBuilder(iQuery, user, conn);
			// When the builder has no ID, only the back link stays visible.
			if (queryBuilder.ID == 0)
				lbl.Visible = pages.Visible = sorting.Visible = links.Visible = false;
			else
			{
				// Puts a line break between the records text and the back link.
				back.Text = "<br>" + back.Text;

				// MOBILEPAGEINDEX, SORTCOLUMN, SORTDIRECTION

				int mobilePageSize = 5;
				// Defaults used when the user has no saved row for this query: first page, column
				// 0, ascending, no search.
				int mobilePageIndex = 0;
				int iColumn = 0;
				string sDirection = "ASC";
				string sSearch = "";
				DataTable dt = Data.Get("SELECT * FROM susers_vf WHERE userid = " + user.ID + " AND query = " + queryBuilder.ID, conn);
				if (dt.Rows.Count != 0)
				{
					mobilePageIndex = C.DataGrid_Control.ParsePageIndex(dt.Rows[0]["mobilepageindex"]);
					iColumn = Parser.ToInt32(dt.Rows[0]["sortcolumn"]);
					sDirection = dt.Rows[0]["sortdirection"].ToString();
					sSearch = dt.Rows[0]["search"].ToString();
				}
				// Query-string values win over the saved ones; sd accepts only the exact value
				// DESC, so anything else becomes ASC. A present se takes its text from
				// C.Mobile.Search.
				if (Request.QueryString["pi"] != null)
					mobilePageIndex = C.DataGrid_Control.ParsePageIndex(Request.QueryString["pi"]);
				if (Request.QueryString["sc"] != null)
					iColumn = Parser.ToInt32(Request.QueryString["sc"]);
				if (Request.QueryString["sd"] != null)
					sDirection = Request.QueryString["sd"] == "DESC" ? "DESC" : "ASC";
				if (Request.QueryString["se"] != null)
					sSearch = C.Mobile.Search;

				// LBL

				DbCommand cmd = new DbCommand(conn);
				DataTable columns = null;
				System.Text.StringBuilder ht = new System.Text.StringBuilder();
				bool bColumnIsVirtualDate = false;

				ht.Append("<br>" + user.Dictionary[708] /* Usporiadať podľa: */);

				// STATISTICS

				if (queryBuilder.Statistics == true)
				{
					string s;
					// In statistics mode a sort column is identified by its position: keys first,
					// then the date key, then virtual columns. With 2 keys, a date key and 3
					// virtual columns, the keys are 0 and 1, the date is 2 and the virtual columns
					// are 3 to 5.
					int iCounter = 0;

					if (queryBuilder.Keys != null)
					{
						foreach (C.VirtualColumn virtualColumn in queryBuilder.Keys)
						{
							s = virtualColumn.Name;

							ht.Append(" * " + (iCounter != iColumn ? "<a href=\"" + vpurl + "&sc=" + iCounter + "\">"
								+ s + "</a>" : user.Join(" ", s, "(" + user.Dictionary[25] + ")")));

							iCounter++;
						}
					}

					if (queryBuilder.DateKey.ColumnInfo.ID != 0)
					{
						s = queryBuilder.DateKey.Name;

						if (iCounter != iColumn)
							ht.Append(" * <a href=\"" + vpurl + "&sc=" + iCounter + "\">" + s + "</a>");
						else
						{
							ht.Append(" * " + user.Join(" ", s, "(" + user.Dictionary[25] + ")"));
							// When the date key is the sort column, the direction links are left
							// out and no sort is set on the view.
							bColumnIsVirtualDate = true;
						}

						iCounter++;
					}

					foreach (DataRow virtualColumnRow in queryBuilder.VirtualColumns.Rows)
					{
						s = queryBuilder.Name(virtualColumnRow);

						ht.Append(" * " + (iCounter != iColumn ? "<a href=\"" + vpurl + "&sc=" + iCounter + "\">"
							+ s + "</a>" : user.Join(" ", s, "(" + user.Dictionary[25] + ")")));

						iCounter++;
					}
				}

				// NOT STATISTICS

				else
				{
					// In row mode a sort column is identified by its columnid, not its position,
					// and only columns whose type allows sorting get a link.
					columns = C.ColumnInfo.Columns(queryBuilder, 1, true, false, false, user, conn);
					foreach (DataRow row in columns.Rows)
					{
						if (C.ColumnInfo.SortColumn(row["type"].ToString()) == true)
						{
							string s = row["name"].ToString();

							ht.Append(" * " + ((int)row["columnid"] != iColumn ? "<a href=\"" + vpurl + "&sc=" + row["columnid"] + "\">"
								+ s + "</a>" : user.Join(" ", s, "(" + user.Dictionary[25] + ")")));
						}
					}
				}

				if (bColumnIsVirtualDate == false)
				{
					ht.Append(" *** ");

					string s = user.Dictionary[73] /* Od */;
					ht.Append(sDirection != "ASC" ? "<a href=\"" + vpurl + "&sd=" + "ASC\">" + s + "</a>" : user.Join(" ", s, "(" + user.Dictionary[25] + ")"));

					ht.Append(" * ");

					s = user.Dictionary[280] /* Do */;
					ht.Append(sDirection != "DESC" ? "<a href=\"" + vpurl + "&sd=" + "DESC\">" + s + "</a>" : user.Join(" ", s, "(" + user.Dictionary[25] + ")"));
				}

				sorting.Text = ht.ToString();

				DataTable dataTable = null;
				System.Text.StringBuilder strB;
				int iPageCount;

				// STATISTICS

				if (queryBuilder.Statistics == true)
				{
					links.Visible = false;

					try
					{
						// Errors from building the statistics table are shown in lbl, and the
						// method returns before any state is saved.
						dataTable = queryBuilder.DataTable(false, bFillTimeGaps, null);
					}
					catch (Exception exc)
					{
						lbl.Text = exc.Message;
						cmd.Dispose();
						fieldInfo.Dispose();
						fieldInfo = null;
						queryBuilder.Dispose();
						queryBuilder = null;
						conn.Close();
						conn.Dispose();
						return;
					}

					DataView dataView = dataTable.DefaultView;

					// The view is sorted only when a column named c plus the index exists, such as
					// c3 for iColumn 3.
					if (bColumnIsVirtualDate == false && dataTable.Columns.Contains("c" + iColumn))
						dataView.Sort = "c" + iColumn + " " + sDirection;

					// Rounds up: 12 rows give 12 / 5 = 2 with remainder 2, so 3 pages.
					iPageCount = dataView.Count / mobilePageSize;
					if (dataView.Count % mobilePageSize != 0)
						iPageCount++;

					// A page past the end falls back to page 0. Page 3 of 12 rows starts at 15,
					// which is beyond index 11, so the first page is used; an empty view also
					// resets to 0, and the loop then adds nothing.
					int iStartItemIndex = mobilePageIndex * mobilePageSize;
					if (iStartItemIndex > dataView.Count - 1)
						iStartItemIndex = mobilePageIndex = 0;

					strB = new System.Text.StringBuilder();
					// Each record becomes lines of name: value, records are separated by a blank
					// line, and the loop stops after mobilePageSize records.
					for (int i = iStartItemIndex; i < dataView.Count; i++)
					{
						System.Text.StringBuilder val = new System.Text.StringBuilder();

						// KEYS

						if (queryBuilder.Keys != null)
						{
							foreach (C.VirtualColumn virtualColumn in queryBuilder.Keys)
							{
								if (val.Length != 0)
									val.Append("<br>");

								val.Append(user.Join(": ", virtualColumn.Name, queryBuilder.FormatValue(dataView[i], virtualColumn)));
							}
						}

						// DATE

						if (queryBuilder.DateKey.ColumnInfo.ID != 0)
						{
							if (val.Length != 0)
								val.Append("<br>");

							val.Append(user.Join(": ", queryBuilder.DateKey.Name, queryBuilder.FormatValue(dataView[i], queryBuilder.DateKey)));
						}

						// VIRTUAL COLUMNS

						foreach (DataRow virtualColumnRow in queryBuilder.VirtualColumns.Rows)
						{
							// A virtual column name split on @ into 3 parts is a category and into
							// 4 parts with a non-empty third part is a currency; both show the
							// third part as the value, and only when the first part is non-empty.
							// Any other name shows the formatted cell value.
							string[] sComplexValue = virtualColumnRow["name"].ToString().Split('@');

							if (sComplexValue.Length == 3)									//categories
							{
								if (sComplexValue[0].Length != 0 && sComplexValue[2].Length != 0)
								{
									if (val.Length != 0)
										val.Append("<br>");

									val.Append(user.Join(": ", queryBuilder.Name(virtualColumnRow), sComplexValue[2]));
								}
							}
							else if (sComplexValue.Length == 4 && sComplexValue[2] != "")	//currency
							{
								if (sComplexValue[0].Length != 0 && sComplexValue[2].Trim().Length != 0)
								{
									if (val.Length != 0)
										val.Append("<br>");

									val.Append(user.Join(": ", queryBuilder.Name(virtualColumnRow), sComplexValue[2]));
								}
							}
							else															//any type
							{
								if (val.Length != 0)
									val.Append("<br>");

								val.Append(user.Join(": ", queryBuilder.Name(virtualColumnRow), queryBuilder.FormatValue(dataView[i], virtualColumnRow)));
							}
						}

						// ADD

						if (strB.Length != 0)
							strB.Append("<br><br>");

						strB.Append(val);

						if (i == iStartItemIndex + mobilePageSize - 1)
							break;
					}

					dataView.Dispose();
					dataView = null;
				}

				// NOT STATISTICS

				else
				{
					// INCLUDE

					queryBuilder.IncludeIds();
					// Ids, owners and every listed column must be included in the query before
					// filters and search add their conditions.
					queryBuilder.IncludeOwners();

					foreach (DataRow row in columns.Rows)
					{
						queryBuilder.Include(row);
					}

					C.FilterAnalyzer filterAnalyzer = new C.FilterAnalyzer(queryBuilder, Data.ArrayList(columns), user, conn);
					filterAnalyzer.Mobile = true;

					foreach (DataRow row in columns.Rows)
					{
						// An rf parameter, sent by the remove-filter link, clears the stored
						// mobile filter value of every column; each column row is saved either
						// way.
						if (Request.QueryString["rf"] != null) // remove filter from page, from link at the bottom of ViewPage.aspx
							row["selectedvalue_mobile"] = "";
						else if (filterAnalyzer.ShowFilter(row) == true)
						{
							if (row["selectedvalue_mobile"] == DBNull.Value)
								row["selectedvalue_mobile"] = "-1"; // show only the last created entries, default

							filterAnalyzer.Eval(row);
							queryBuilder.IncludeFilterCondition(row);
						}
						C.GridColumns.Save(row, cmd);
					}

					// The sort column is resolved through ColumnInfo, and its ID replaces iColumn,
					// so that value is the one saved.
					C.ColumnInfo columnInfo = new C.ColumnInfo(iColumn, true, conn);
					iColumn = columnInfo.ID;

					// SEARCH

					C.SearchAnalyzer searchAnalyzer = new C.SearchAnalyzer();
					if ((sSearch = sSearch.Trim()).Length != 0)
					{
						// If no column is marked for search, every column is searched.
						bool bDefaultColumn = true;
						foreach (DataRow row in columns.Rows)
						{
							if (Parser.ToBool(row["search"]) == true)
								bDefaultColumn = false;
						}

						foreach (DataRow row in columns.Rows)
						{
							if (bDefaultColumn == true || Parser.ToBool(row["search"]) == true)
								searchAnalyzer.Include(row);
						}
						searchAnalyzer.Eval(sSearch, queryBuilder, user);
					}

					// DATAVIEW

					try
					{
						// A query failure is shown in lbl, and the method returns without saving
						// state.
						dataTable = Data.Get_Infinite(queryBuilder.GetQuery(0, false, queryBuilder.DbCondition.ToString(), columnInfo, sDirection), conn);
					}
					catch (Exception exc)
					{
						lbl.Text = exc.Message;

						cmd.Dispose();
						conn.Close();
						conn.Dispose();

						return;
					}

					// Distinct queries have duplicate entries removed from the fetched table.
					if (queryBuilder.Distinct == true)
						C.DataSaverSynchro.DistinctEntries(dataTable);

					// Search runs in two passes: Eval adds to the database condition before the
					// fetch, and Eval2 works on the fetched table.
					if (sSearch.Length != 0)
						searchAnalyzer.Eval2(sSearch, dataTable, queryBuilder, queryBuilder.DbCondition.ToString(), columnInfo, sDirection, user, conn);

					// The view applies the user's filter condition plus the search condition and
					// sorts by the resolved column and direction.
					DataView dataView = queryBuilder.DataView(dataTable, queryBuilder.ViewUserCondition.ToString() + searchAnalyzer.ViewCondition, columnInfo, null, sDirection);

					// During a search the title carries the number of matching records, with tags
					// stripped.
					if (sSearch.Length != 0)
						form.Title = Html.RemoveTags(C.SearchAnalyzer.Title(form.Title, dataView.Count, user));

					iPageCount = dataView.Count / mobilePageSize;
					if (dataView.Count % mobilePageSize != 0)
						iPageCount++;

					int iStartItemIndex = mobilePageIndex * mobilePageSize;
					if (iStartItemIndex > dataView.Count - 1)
						iStartItemIndex = mobilePageIndex = 0;

					System.Text.StringBuilder val;

					strB = new System.Text.StringBuilder();
					for (int i = iStartItemIndex; i < dataView.Count; i++)
					{
						val = new System.Text.StringBuilder();
						for (int ii = 0; ii < columns.Rows.Count; ii++)
						{
							if (val.Length != 0)
								val.Append("<br>");

							// Every record lists all columns as name: value, with HTML tags
							// removed from the formatted value.
							val.Append(user.Join(": ", columns.Rows[ii]["name"], Html.RemoveTags(C.Parser2.FormatValue(C.Parser2.ValueStyle.Detail, queryBuilder, dataView[i].Row, columns.Rows[ii], user, conn))));
						}

						if (strB.Length != 0)
							strB.Append("<br><br>");

						strB.Append(val.ToString());

						if (i == iStartItemIndex + mobilePageSize - 1)
							break;
					}

					val = new System.Text.StringBuilder();

					// FILTERS

					val.Append("<br><a href=\"Filters.aspx?" + C.Mobile.Base + "&vp=" + C.Mobile.ViewPage +
						"&q=" + queryBuilder.ID + "\">" + user.Join(" ", user.Dictionary[355] /* Filtrovat */, queryBuilder.ViewUserCondition.Length == 0 ? "" : "(" + user.Dictionary[25] + ")") + "</a>");

					// The remove-filter link appears only while a user filter is active, and its
					// rf parameter clears the filters on the next load.
					if (queryBuilder.ViewUserCondition.Length != 0)
						val.Append("<br><a href=\"" + vpurl + "&rf=\">"
							+ user.Dictionary[791] /* Odstrániť filter z stránky */ + "</a>");

					// SEARCH

					val.Append("<br><a href=\"Search.aspx?" + C.Mobile.Base + "&vp=" + C.Mobile.ViewPage +
						"&se=" + sSearch + "&q=" + queryBuilder.ID + "\">" + user.Join(" ", user.Dictionary[843] /* Hľadať */, searchAnalyzer.DbCondition == "" ? "" : "(" + user.Dictionary[25] + ")") + "</a>");

					// The clear link sends an empty se parameter and appears only while a search
					// is active.
					if (sSearch.Length != 0)
						val.Append("<br><a href=\"" + vpurl + "&se=\">"
							+ user.Dictionary[121] /* Vymazať */ + "</a>");

					links.Text = val.ToString();

					searchAnalyzer.Dispose();
					searchAnalyzer = null;

					dataView.Dispose();
					dataView = null;
				}

				// LBL

				if (strB.Length == 0)
				{
					// An empty page shows the no-records text and hides the pager; a single page
					// also hides it, while several pages add the page number, counted from 1, to
					// the title.
					strB.Append(user.Dictionary[661]);
					pages.Visible = false;
				}
				else if (iPageCount == 1)
					pages.Visible = false;
				else
					form.Title = user.Join(" - ", form.Title, user.Join(" ", user.Dictionary[717] /* Strana */, mobilePageIndex + 1));

				lbl.Text = strB.ToString();

				if (pages.Visible == true)
				{
					// The pager gets the possibly reset page index and the page count.
					pages.Text = C.Wap.Pages(mobilePageIndex, iPageCount, vpurl, user);
				}

				// SAVE

				if (dt.Rows.Count != 0)
				{
					// An existing row gets the current page index, sort column, direction and
					// search text, so the next visit resumes here.
					C.DataSaver ds_vf = new C.DataSaver("susers_vf", (int)dt.Rows[0]["id"], cmd);
					ds_vf.Add("mobilepageindex", mobilePageIndex);
					ds_vf.Add("sortcolumn", iColumn);
					ds_vf.Add("sortdirection", sDirection);
					ds_vf.Add("search", sSearch);
					ds_vf.Execute();
				}
				else
				{
					// A first visit creates the row with the user, query, page size and both
					// filter flags set to true.
					C.DataSaver ds_vf = new C.DataSaver("susers_vf", 0, cmd);
					ds_vf.Add("userid", user.ID);
					ds_vf.Add("query", queryBuilder.ID);
					ds_vf.Add("mobilepageindex", mobilePageIndex);
					ds_vf.Add("recordsperpage", mobilePageSize);
					ds_vf.Add("sortcolumn", iColumn);
					ds_vf.Add("sortdirection", sDirection);
					ds_vf.Add("showfilters", true.ToString());
					ds_vf.Add("usefilteratonce", true.ToString());
					ds_vf.Add("search", sSearch);
					ds_vf.Execute();
				}

				dt.Dispose();
				dt = null;

				if (dataTable != null)
				{
					dataTable.Dispose();
					dataTable = null;
				}

				if (columns != null)
				{
					columns.Dispose();
					columns = null;
				}

				cmd.Dispose();
			}

			// These releases run on both the builder-with-ID path and the path without it.
			fieldInfo.Dispose();
			fieldInfo = null;

			queryBuilder.Dispose();
			queryBuilder = null;

			conn.Close();
			conn.Dispose();
		}

		//---------------------------------------------------------------------------
		// RENDER
		//---------------------------------------------------------------------------

		protected override void Render(System.Web.UI.HtmlTextWriter output) 
		{
			// Renders the page into a buffer through the adapter's mobile writer, and DomLib then
			// writes the buffer to the real output.
			System.Text.StringBuilder tmpStr = new System.Text.StringBuilder();
			System.Web.UI.MobileControls.Adapters.MobileTextWriter mobileWriter = (System.Web.UI.MobileControls.Adapters.MobileTextWriter)Adapter.CreateTextWriter(new System.IO.StringWriter(tmpStr));
			base.Render(mobileWriter);
			DomLib.RenderMobilePage(output, tmpStr);
		}

		//---------------------------------------------------------------------------
		// WEB FORM DESIGNER GENERATED CODE
		//---------------------------------------------------------------------------

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent has to run first so that Page_Load is attached to Load.
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
		#endregion
	}
}
