/*
 * Shows the records of one stored query as a paged, sortable grid with per-user view settings.
 * InitControl links the grid to a portlet id and a query id. FillControl then loads or creates the
 * user's susers_portlet row on the first request and writes the current paging and sort state back
 * on every call. It counts and binds the records and formats them as either a one-record vertical
 * list in dg2 or a row-per-record grid in dg. The sort, paging and reload handlers change that
 * state through Settings and call FillControl again with a null connection.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;

namespace DravaTor
{
	public abstract class Portlet : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.DropDownList ddlRpp;
		protected System.Web.UI.WebControls.Label lblTitle;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.WebControls.Literal lNoEntry;
		protected System.Web.UI.WebControls.Literal lPage;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.HtmlControls.HtmlTable Table3;
		protected System.Web.UI.WebControls.ImageButton imFirstPage;
		protected System.Web.UI.WebControls.ImageButton imPrevPage;
		protected System.Web.UI.WebControls.ImageButton imNextPage;
		protected System.Web.UI.WebControls.ImageButton imLastPage;
		protected System.Web.UI.HtmlControls.HtmlTable MenuTable; 
		protected System.Web.UI.HtmlControls.HtmlTable TableFrame;
		protected System.Web.UI.HtmlControls.HtmlImage imShadowTopRight; 
		protected System.Web.UI.HtmlControls.HtmlImage imShadowBottomLeft;
		protected System.Web.UI.HtmlControls.HtmlImage imShadowBottomRight;
		protected System.Web.UI.WebControls.DataGrid dg;
		protected System.Web.UI.WebControls.HyperLink hlCustomize;
		protected System.Web.UI.WebControls.ImageButton ibReload;
		protected System.Web.UI.WebControls.HyperLink hlNewRecord; 
		protected System.Web.UI.WebControls.DataGrid dg2;

		private void Page_Load(object sender, System.EventArgs e)
		{

		}
        #region Properties
        /// <summary>
        /// Write-only; the prefix keeps the title on one line and has no closing tag.
        /// </summary>
        public string Title { set { lblTitle.Text = "<nobr>" + value;}}
		/// <summary>
		/// Kept as a string attribute on dg rather than a field, so the flag stays with the grid
		/// and is parsed back with C.Parser.ToBool.
		/// </summary>
		public bool NewRecord {
			get { return C.Parser.ToBool( dg.Attributes["NewRecord"] ); }
			set { dg.Attributes["NewRecord"] = value.ToString(); }
		}
		public bool ShowPageX { set { lPage.Visible = value; } }
        #endregion
        #region Fields
        /// <summary>
        /// Set to true by the paging handlers before they call FillControl, so the page-size
        /// dropdown does not overwrite RecordsPerPage during page navigation.
        /// </summary>
        bool ignoreChange = false;
		/// <summary>
		/// Each access builds a new wrapper over dg, so the handlers rely on values set through one
		/// wrapper being read again by the next one inside FillControl.
		/// </summary>
		C.DataGrid_Control Settings { get { return new C.DataGrid_Control(dg, null, null); } }
        #endregion
        /// <summary>
        /// Stores the portlet id and the query id, then trims dg to one leading column plus one per
        /// view column. For example, 3 view columns and 6 grid columns leave columns 0 to 3.
        /// </summary>
        public void InitControl(int portlet, int viewfield, C.User user, SqlConnection conn)
		{
			dg.Attributes["portlet"] = (portlet).ToString();

			DravaTor.C.ViewFields.DataGrid vf = new DravaTor.C.ViewFields.DataGrid(viewfield);
			C.QueryBuilder qb = new C.QueryBuilder(vf.Query,false,conn);
			Settings.Query = qb.ID;
			DataTable DT_VIEW = C.ColumnInfo2.PortletColumns(qb,user,conn);

			while(dg.Columns.Count > DT_VIEW.Rows.Count + 1) dg.Columns.RemoveAt(DT_VIEW.Rows.Count + 1);
			for(int i = 0; i < dg.Columns.Count; i++)
				dg.Columns[i].HeaderStyle.CssClass = "Grid_Header";
		}
        /// <summary>
        /// Closes the connection only when FillControl opened it itself. It hides the toolbar items
        /// and pager row and shows row 2 with the message.
        /// </summary>
        private void ShowError(string message, SqlConnection conn, bool nullconn)
        {
            if (nullconn) { conn.Close(); conn.Dispose(); } 
            hlNewRecord.Visible = ibReload.Visible = Table1.Rows[1].Visible = Table1.Rows[3].Visible = false;
			lNoEntry.Text = message;

			Table1.Rows[2].Visible = true;
        }
		public void FillControl(C.User user, SqlConnection conn)
		{
			C.DataGrid_Control UI = Settings;

			// Every handler passes null, so FillControl opens its own connection here and closes
			// it at the end or in ShowError.
			bool nullconn = (null == conn);
			if (nullconn)
			{
				conn = new SqlConnection(C.Conn.ConnectionString);
				conn.Open();
			}

			C.QueryBuilder qb = new C.QueryBuilder(UI.Query, false, conn);
			SqlCommand cmd = new SqlCommand();
			cmd.Connection = conn; 
			DataTable DT_VIEW = C.ColumnInfo2.PortletColumns(qb,user,conn);
			DataTable DT_DETAIL = C.ColumnInfo2.PortletColumns_Detail(UI.Query,user,conn);
			#region First time
			// On the first request the defaults below are replaced first by the query's own
			// settings and then by any stored user row.
			if (!Page.IsPostBack)
			{
				C.Client.InitMenuTable(MenuTable, null);
				dg.DataSource = new bool[0]; dg.DataBind();

				UI.CurrentPageIndex = 0;
				UI.RecordsPerPage = 10;
				UI.SortColumn_ID = 0; 
				UI.SortDirection = "DESC";
				UI.Browse = true;

				UI.FormInfo_ID = qb.FormInfo.ID;
				UI.FormInfo_DbName = qb.FormInfo.DbName;
				UI.FormInfo_AllowModify = qb.FormInfo.AllowModify;
				UI.Join = qb.GetJoin();

				if (qb.ColorColumnInfo.ID != 0)
				{
					UI.ColorColumn_ID = qb.ColorColumnInfo.ID;
					UI.ColorColumn_DbName = qb.ColorColumnInfo.DbName;
				}

				UI.SortColumn_ID = qb.SortColumnInfo.ID;
				UI.SortDirection = qb.SortDirection;
				UI.FinalCondition = qb.Condition;

				UI.Users_vf_ID = 0;
				// Looks for the settings row stored for this user and query.
				cmd.CommandText = "SELECT * FROM [susers_portlet] WHERE [user] = " + user.ID + " AND [query] = " + UI.Query;
				SqlDataReader rd = cmd.ExecuteReader();
				if (rd.Read())
				{
					UI.Users_vf_ID = (int)rd["id"];

					UI.CurrentPageIndex = C.Parser.ToInt32( rd["currentpageindex"] ); 
					UI.RecordsPerPage = C.Parser.ToInt32( rd["recordsperpage"] ); 
					UI.SortColumn_ID = C.Parser.ToInt32( rd["sortcolumn"] ); 
					UI.SortDirection = rd["sortdirection"].ToString(); 

					UI.Browse = C.Parser.ToBool( rd["showtooltip"] ); 

					// The reader must be closed before cmd is reused on the same connection, both
					// here and in the branch below.
					rd.Close();
				}
				else
				{
					rd.Close();

					C.DataSaver ds = new C.DataSaver("susers_portlet",0,cmd);
					ds.Add("user",user.ID);
					ds.Add("query",UI.Query);

					ds.Add("currentpageindex",UI.CurrentPageIndex);
					ds.Add("recordsperpage",UI.RecordsPerPage);
					ds.Add("sortcolumn",UI.SortColumn_ID);
					ds.Add("sortdirection",UI.SortDirection);
					ds.Add("showtooltip",UI.Browse.ToString());

					// Execute returns the new row id, which the update below uses on every later
					// call.
					UI.Users_vf_ID = ds.Execute();
				}

				hlNewRecord.Visible = NewRecord;
				if (NewRecord)
				{
					hlNewRecord.NavigateUrl = "Form.aspx?form=" + UI.FormInfo_ID + "&appgroup=" + C.AppGroupInfo.QS;
					hlNewRecord.ToolTip = C.Dictionary.NewRecord + "...";
				}

				hlCustomize.ToolTip = C.Dictionary.CustomizePortlet;
				hlCustomize.Attributes["onclick"] = C.Client.NewWindow("Portlet_Customize.aspx?id=" + dg.Attributes["portlet"] + "&qid=" + UI.Query);

				ibReload.ToolTip = C.Dictionary.ReloadTable;

				lNoEntry.Text = "<nobr>" + C.Dictionary.NoEntries;

				// Page sizes offered: 1, 5, then 10 to 100 in steps of 10. Changing the selection
				// clicks the reload button, which applies the new size.
				ddlRpp.Items.Add("1"); ddlRpp.Items.Add("5"); for(int i = 1; i <= 10; i++) ddlRpp.Items.Add((i*10).ToString());
				C.Controls.ddl_SelectValue(ddlRpp,UI.RecordsPerPage.ToString());
				ddlRpp.Attributes["onchange"] = "document.all." + ibReload.ClientID + ".click();";

				lJavaScript.Text = C.Client.JavaScript(
					C.Client.imDown(imFirstPage) +
					C.Client.imDown(imPrevPage) +
					C.Client.imDown(imNextPage) +
					C.Client.imDown(imLastPage));
			}
			#endregion
			// Outside page navigation, the page size comes from the dropdown. On the first request
			// it was just set to the stored value.
			if (!ignoreChange) UI.RecordsPerPage = C.Parser.ToInt32( ddlRpp.SelectedValue );
			// Saves paging, sort and tooltip state on every fill once a user row exists.
			if (UI.Users_vf_ID != 0 )
			{
				C.DataSaver ds = new C.DataSaver("susers_portlet",UI.Users_vf_ID,cmd);

				ds.Add("currentpageindex",UI.CurrentPageIndex);
				ds.Add("recordsperpage",UI.RecordsPerPage);
				ds.Add("sortcolumn",UI.SortColumn_ID);
				ds.Add("sortdirection",UI.SortDirection);

				ds.Add("showtooltip",UI.Browse.ToString());

				ds.Execute();
			}
			// The sort column is resolved through ColumnInfo, and its ID is written back before
			// the query is built.
			C.ColumnInfo sort = new C.ColumnInfo(UI.SortColumn_ID,true,conn); UI.SortColumn_ID = sort.ID;

			string query = UI.GetQuery(DT_VIEW,sort);

			int RecordsFound = 0; DataTable data;
			try
			{
				// Uses the same join and condition as the data query. "0=0" lets FinalCondition be
				// appended as it is.
				RecordsFound = C.Parser.ToInt32( C.Sys.ExecuteScalar_Infinite("SELECT COUNT(*) FROM [" + UI.FormInfo_DbName + "]" + UI.Join + " WHERE 0=0" + UI.FinalCondition, conn) );
				data = UI.DataBind(RecordsFound,query,conn);
			}
			catch(Exception ex)
			{
				// Puts the record count and query text in a hidden span after the message.
				// Returning here skips all formatting.
				ShowError(ex.Message + "<span class=Hidden>" + RecordsFound + "; " + query + "</span>",conn,nullconn);
				return;
			}

			#region Simple Id Query
			// With one record per page and at least one record, dg2 lists the view columns as
			// rows. Each row has the column name and the value taken from data row 0. View values
			// start at index 2 of each data row.
			if (UI.RecordsPerPage == 1 && RecordsFound != 0)
			{
				dg2.Visible = true;
				dg.Visible = false;

				// An array with one element per view column creates that many dg2 items.
				dg2.DataSource = new bool[DT_VIEW.Rows.Count]; dg2.DataBind();

				dg2.Columns[dg2.Columns.Count-1].ItemStyle.Width = Unit.Percentage(100);

				for (int i = 0; i < dg2.Items.Count; i++)
				{
					// The colour panel and the edit image appear only on the first item, because
					// the whole list is one record.
					if( UI.ColorColumn_ID != 0 && i == 0)
					{
						Panel p = (Panel) dg2.Items[i].FindControl("p");
						p.BackColor = C.Parser.ToColor(data.Rows[0]["color"]); p.Visible = true;
					}

					HtmlImage im = (HtmlImage) dg2.Items[i].FindControl("im"); im.Visible = (i == 0);
					if (i == 0)
					{
						im.Alt = C.Dictionary.EditRecord;
						im.Attributes["onmousedown"] = "jsWait2('Form.aspx?form=" + UI.FormInfo_ID + "&id=" + data.Rows[0]["id"] + "&appgroup=" + C.AppGroupInfo.QS + "');";
					}

					((TableRow) dg2.Items[i]).Cells[1].Text = "<nobr>" + DT_VIEW.Rows[i]["name"];
					((TableRow) dg2.Items[i]).Cells[2].Text = C.Parser.FormatValue_DataGrid(
						data.Rows[0][2 + i].ToString(),DT_VIEW.Rows[i],false,user,conn);
				}
			} 
			#endregion
			#region Query Larger
			else
			{
				// Grid mode: item i of dg matches data row i, and view column k fills cell k+1,
				// since cell 0 holds the image and colour panel.
				dg2.Visible = false;
				dg.Visible = true;

				string detailquery = "", details = "";

				for (int i = 0; i < dg.Items.Count; i++)
				{
					if (UI.ColorColumn_ID != 0)
					{
						Panel p = (Panel) dg.Items[i].FindControl("p");
						p.BackColor = C.Parser.ToColor (data.Rows[i]["color"]); p.Visible = true;
					}

					HtmlImage im = (HtmlImage) dg.Items[i].FindControl("im"); im.Alt = C.Dictionary.EditRecord;
					im.Attributes["onmousedown"] = "jsWait2('Form.aspx?form=" + UI.FormInfo_ID + "&id=" + data.Rows[i]["id"] + "&appgroup=" + C.AppGroupInfo.QS + "');";

					for (int k = 0; k < DT_VIEW.Rows.Count; k++)
						((TableRow)dg.Items[i]).Cells[k + 1].Text = C.Parser.FormatValue_DataGrid(
							data.Rows[i][2 + k].ToString(),DT_VIEW.Rows[k],false,user,conn);

					// Browse is stored as showtooltip. GetDetails fills detailquery and details by
					// reference, and a row gets a hover tooltip only when details is not empty.
					if (UI.Browse)
					{
						((TableRow) dg.Items[i]).Cells[0].Attributes["onmouseover"] = "domTT_deactivate(this.parentElement.id); " + C.Client.CancelBubble();

						UI.GetDetails((int)data.Rows[i]["id"],UI.FormInfo_DbName,UI.FormInfo_AllowModify,null,
							DT_DETAIL,ref detailquery,ref details,user,conn);

						if (details != "")
							dg.Items[i].Attributes["onmouseover"] = C.ToolTip.OnMouseOver_Detail(detailquery,"<TABLE width=100% cellSpacing=0 cellPadding=0 border=0 style=\"background-color: #f1f1f1\">" + details + "</TABLE>");
					}
				}

				// Header links for text areas, rich text, multi-list, file and image columns get
				// an empty CommandName, so dg_ItemCommand ignores them. Other columns pass their
				// column id for sorting.
				for (int i = 0; i < DT_VIEW.Rows.Count; i++)
				{
					string type = DT_VIEW.Rows[i]["type"].ToString();
					string validation = DT_VIEW.Rows[i]["validation"].ToString();

					LinkButton lbt = C.Controls.lbt("LinkButton" + (i + 1) + "_H", dg); lbt.Text = DT_VIEW.Rows[i]["name"].ToString();

					switch (type)
					{
						case "TextArea": 
							lbt.CommandName = ""; lbt.Width = Unit.Pixel (C.Parser.ToInt32(DT_VIEW.Rows[i]["width"])); break;
						case "RichTextBox": 
							lbt.CommandName = ""; lbt.Width = Unit.Pixel (C.Parser.ToInt32(DT_VIEW.Rows[i]["width"])); break;
						case "MultiListBox":
							lbt.CommandName = ""; break;
						case "File":
							lbt.CommandName = ""; break;
						case "Image":
							lbt.CommandName = ""; break;
						default:
							lbt.CommandName = "sort"; lbt.CommandArgument = DT_VIEW.Rows[i]["columnid"].ToString() ; break;
					}

					// Only Double and AutoSum columns are aligned: 1 is centre, 2 is right, and
					// any other value leaves the default.
					if (C.Type.GetType(type,validation) == "Double" || type == "AutoSum")
						switch (C.Parser.ToInt32(DT_VIEW.Rows[i]["alignment"]))
						{
							case 1:
								dg.Columns[i+1].ItemStyle.HorizontalAlign = 
									dg.Columns[i+1].FooterStyle.HorizontalAlign	= HorizontalAlign.Center; break;
							case 2:
								dg.Columns[i+1].ItemStyle.HorizontalAlign = 
									dg.Columns[i+1].FooterStyle.HorizontalAlign	= HorizontalAlign.Right; break;
							default:
								break;
						}
				}
			} 
			#endregion
			// The pager row shows only when records exceed the page size. For example, 25 records
			// at 10 per page shows it, and a PageCount of 0 is displayed as 1.
			Table1.Rows[3].Visible = (RecordsFound > UI.RecordsPerPage);
			if ( Table1.Rows[3].Visible ) lPage.Text = "<nobr>" + C.Dictionary.Page + " " + (UI.CurrentPageIndex + 1) + " / " + 
				 (UI.PageCount == 0 ? 1 : UI.PageCount);

			// Widens the first column from 28 to 46 pixels when a colour panel is shown beside the
			// edit image.
			dg.Columns[0].ItemStyle.Width = Unit.Pixel( ((UI.ColorColumn_ID == 0) ? 28 : 46) );

			dg2.Columns[0].ItemStyle.CssClass = dg.Columns[0].ItemStyle.CssClass = "Grid_FirstColumnStyle";

			// Page bounds are kept here rather than in the handlers. With PageCount 3 and index 2,
			// Next and Last are disabled.
			imFirstPage.Enabled = imPrevPage.Enabled = !(UI.CurrentPageIndex == 0);
			imLastPage.Enabled = imNextPage.Enabled = !(UI.CurrentPageIndex == (UI.PageCount - 1));

			// Row 2 holds the "no entries" text and is shown only for zero records.
			Table1.Rows[2].Visible = (RecordsFound == 0);

			
			// Closes only a connection opened by this call.
			if (nullconn) { conn.Close(); conn.Dispose(); }
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.ibReload.Click += new System.Web.UI.ImageClickEventHandler(this.ibReload_Click);
			this.imFirstPage.Click += new System.Web.UI.ImageClickEventHandler(this.btFirstPage_Click);
			this.imPrevPage.Click += new System.Web.UI.ImageClickEventHandler(this.btPrevPage_Click);
			this.imNextPage.Click += new System.Web.UI.ImageClickEventHandler(this.btNextPage_Click);
			this.imLastPage.Click += new System.Web.UI.ImageClickEventHandler(this.btLastPage_Click);
			this.dg.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dg_ItemCommand);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// Only "sort" commands act. SwapSort uses the column id from the header link, and
		/// ignoreChange stays false, so the dropdown's page size also applies.
		/// </summary>
		private void dg_ItemCommand(object source, DataGridCommandEventArgs e)
		{
			if (e.CommandName == "sort")
			{
				Settings.SwapSort(e);
	
				FillControl(C.User.Current,null);
			}
		}

		/// <summary>
		/// Each paging handler sets ignoreChange, moves CurrentPageIndex and refills the grid.
		/// </summary>
		private void btFirstPage_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			ignoreChange = true;

			Settings.CurrentPageIndex = 0;

			FillControl(C.User.Current,null);
		}

		private void btPrevPage_Click(object sender, System.Web.UI.ImageClickEventArgs e) 
		{
			ignoreChange = true;

			Settings.CurrentPageIndex--;

			FillControl(C.User.Current,null);
		}

		private void btNextPage_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			ignoreChange = true;

			Settings.CurrentPageIndex++;	

			FillControl(C.User.Current,null);
		}
		private void btLastPage_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			C.DataGrid_Control UI = Settings;
			
			ignoreChange = true;

			UI.CurrentPageIndex = UI.PageCount - 1;	

			FillControl(C.User.Current,null);
		}
		/// <summary>
		/// Returns to the first page without setting ignoreChange, so a page size chosen in the
		/// dropdown takes effect.
		/// </summary>
		private void ibReload_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			Settings.CurrentPageIndex = 0;	

			FillControl(C.User.Current,null);
		}
	}
}
