/*
 * An administrator edits an existing view page or creates a new one, chosen by the ID from the
 * query string. On first load, the type list (values 0, 1 and 2) and the dropdowns are filled from
 * the database. For an existing page they take its stored values; for a new one they take
 * query-string defaults. Every request sets the captions and builds jsOnLoad, which shows or hides
 * Table2 rows by type, while the server sets the same rows for the first render. Saving writes the
 * page in one transaction; for a new page with a table chosen, it also adds a DataGrid and, unless
 * the page is portlet-only, a space and a new-record button. It then updates the opener window and
 * closes.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace DravaTor
{
	public class ViewPage_Edit : System.Web.UI.Page
	{
        protected System.Web.UI.WebControls.TextBox tbName;
        protected System.Web.UI.WebControls.ValidationSummary ValidationSummary1;
        protected System.Web.UI.WebControls.Label lblName;
        protected System.Web.UI.HtmlControls.HtmlTable Table1;
        protected System.Web.UI.WebControls.TextBox tbGoToURL;
        protected System.Web.UI.WebControls.Literal lJavaScript;
        protected System.Web.UI.WebControls.DropDownList ddlApp;
        protected System.Web.UI.HtmlControls.HtmlTable Table2;
        protected System.Web.UI.WebControls.RadioButtonList rbl;
        protected System.Web.UI.WebControls.DropDownList ddlForm;
        protected System.Web.UI.WebControls.Label lblForm;
        protected System.Web.UI.WebControls.Label lblBackViewPage;
        protected System.Web.UI.WebControls.DropDownList ddlBackViewPage;
        protected System.Web.UI.WebControls.DropDownList ddlCategory;
        protected System.Web.UI.WebControls.CheckBox chbOpenFirstRecord;
        protected System.Web.UI.WebControls.Label lblInterval;
        protected System.Web.UI.WebControls.DropDownList ddlInterval;
        protected System.Web.UI.WebControls.DropDownList ddlAppGroup;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvApp;
        protected System.Web.UI.WebControls.Label lblApp;
        protected System.Web.UI.WebControls.CheckBox chbOnlyForPortlet;
        protected System.Web.UI.WebControls.Literal lTitle;
        protected System.Web.UI.WebControls.Table HeaderTable;
        protected System.Web.UI.WebControls.Label lblWait;
        protected System.Web.UI.WebControls.Button btSave;
        protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
        protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
        protected System.Web.UI.WebControls.Label lblOptions1;
        protected System.Web.UI.WebControls.Label lblOptions2;
        protected System.Web.UI.WebControls.Label lblNewDataGrid;
        protected System.Web.UI.WebControls.DropDownList ddlTable;
        protected System.Web.UI.WebControls.Literal s1;
        protected System.Web.UI.WebControls.Literal s2;
        protected System.Web.UI.WebControls.Literal s3;
        protected System.Web.UI.WebControls.Literal lTitleText;
        protected System.Web.UI.WebControls.Literal l;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvName;


		private void Page_Load(object sender, System.EventArgs e)
		{
			// Non-administrators get a hidden table and no further setup.
			Table1.Visible = C.User.Current.Administrator;
			if(!C.User.Current.Administrator) return;
            if (!this.Page.IsPostBack)
            {
                SqlConnection con = new SqlConnection(C.Conn.ConnectionString);
                con.Open();
                // The item values 0, 1 and 2 are the type codes saved to vpage.Type. The
                // row-visibility logic at the end of Page_Load relies on them being added in this
                // order.
                rbl.Items.Add(new ListItem(C.Dictionary.Get("Běžná nahlížecí stránka", "Common view page", "Gewöhnliche Ansichtsseite", "Page de visualisation réguli&egrave;re"), 0.ToString()));
                rbl.Items.Add(new ListItem(C.Dictionary.Get("Jdi na URL", "Go to URL", "Gehe zu URL", "Aller &agrave; adresse Web"), 1.ToString()));
                rbl.Items.Add(new ListItem(C.Dictionary.Get("Přesměruj na editační formulář", "Redirect to edit form", "Gehe auf Eingabeseite", "Redirige au formulaire d'édition"), 2.ToString()));
                rbl.Items[0].Selected = true;
                chbOpenFirstRecord.Text = C.Dictionary.Get("Otevřít první záznam", "Open first record", "Ersten Eintrag öffnen", "Ouvrir premier entrée");
                chbOnlyForPortlet.Text = C.Dictionary.Get("Pouze pro portlety", "Only for Portlets", "Nur für Portlets", "Uniquement pour portlets");
                C.ViewPageInfo.ddl_FillInterval(ddlInterval);
                btSave.Text = C.Dictionary.Save;
                C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait);
                // An ID of 0 from the loaded page means a new view page is being created.
                C.ViewPageInfo vpage = new C.ViewPageInfo(C.ViewPageInfo.QS, con);
                if (vpage.ID != 0)
                {
                    lTitleText.Text = C.Dictionary.Get("Upravit nahlížecí stránku", "Edit view page", "Ansichtsseite bearbeiten", "Editer page de visualisation");
                    // Fills the linked app group, application and category dropdowns and selects
                    // the page's current values.
                    C.CategoryPicker.FillControl(ddlAppGroup, vpage.AppInfo.AppGroupInfo.ID, ddlApp, vpage.AppInfo.ID, ddlCategory, vpage.Category, l, Table1, con);
                    tbName.Text = vpage.Name;
                    C.Controls.rbl_SelectValue(rbl, vpage.Type.ToString());
                    tbGoToURL.Text = vpage.Url;
                    // The forms and return pages offered are limited to those of the page's own
                    // application.
                    C.Controls.ddl_Fill(ddlForm, vpage.Form.ToString(), C.FormInfo.Get(vpage.AppInfo.ID, con));
                    C.Controls.ddl_Fill(ddlBackViewPage, vpage.BackViewPage.ToString(), C.ViewPageInfo.Get(vpage.AppInfo.ID, con));
                    chbOpenFirstRecord.Checked = vpage.OpenFirstRecord;
                    C.Controls.ddl_SelectValue(ddlInterval, vpage.RefreshInterval.ToString());
                    chbOnlyForPortlet.Checked = vpage.OnlyForPortlet;
                }
                else
                {
                    lTitleText.Text = C.Dictionary.Get("Nová nahlížecí stránka", "New view page", "Neue Ansichtsseite", "Nouvelle page de visualisation");
                    Table2.Rows[0].Style["display"] = C.Controls.Display(false);
                    // A new page gets one fixed application and category, taken from the query
                    // string, so btSave_Click reads those values back.
                    ddlApp.Items.Add(C.AppInfo.QS.ToString());
                    ddlCategory.Items.Add(C.CategoryInfo.QS.ToString());
                    C.Controls.ddl_Fill(ddlForm, "0", C.FormInfo.Get(C.AppInfo.QS, con));
                    C.Controls.ddl_Fill(ddlBackViewPage, "0", C.ViewPageInfo.Get(C.AppInfo.QS, con));
                }
                // Only a new page gets the table dropdown. The leading blank item has value 0,
                // which means no DataGrid is created on save.
                if (C.ViewPageInfo.QS == 0)
                {
                    C.Controls.ddl_Fill(ddlTable, "", C.FormInfo.Get(C.AppInfo.QS, con));
                    ddlTable.Items.Insert(0, new ListItem("", "0"));
                }
                con.Close();
            }
            // Runs on postbacks too, so captions and titles are set on every request.
            lTitle.Text = C.ViewFields.Title.Html(lTitleText.Text, C.User.Current);
            lblApp.Text = rfvApp.ErrorMessage = C.Dictionary.Application;
            lblName.Text = rfvName.ErrorMessage = C.Dictionary.Name;
            lblOptions1.Text = lblOptions2.Text = C.Dictionary.Options;
            lblForm.Text = C.Dictionary.Form;
            lblBackViewPage.Text = "<nobr>" + C.Dictionary.Get("Návrat na", "Then go to", "Weiter zur Seite", "Retour &agrave;") + "</nobr>";
            lblInterval.Text = C.Dictionary.RefreshInterval;
            C.Columns.Space.RegisterHTML(s1, s2, s3);
            lblNewDataGrid.Text = C.Dictionary.Get("Vytvořit nový DataGrid", "Create new DataGrid", "Neuen DataGrid erzeugen", "Créer nouveau DataGrid");
            ValidationSummary1.HeaderText = C.Dictionary.GetValidationSummary();
			// jsOnLoad repeats the server rules below on the client: row 3 for type 1, rows 4–6
			// for type 2, rows 7–8 for type 0, and rows 9–10 for type 0 on a new page only. Any
			// change to Table2's row order must be made in both places.
			lJavaScript.Text = C.Client.Focus(tbName) + C.Client.JavaScript("function jsOnLoad() { var table = " +
				Table2.ClientID + "; table.rows(3).style.display = jsDisplay(" + C.Controls.rbl_Checked(rbl, 1) + "); table.rows(4).style.display = table.rows(5).style.display = table.rows(6).style.display = jsDisplay(" + C.Controls.rbl_Checked(rbl, 2) + "); table.rows(7).style.display = table.rows(8).style.display = jsDisplay(" +
				C.Controls.rbl_Checked(rbl, 0) + "); table.rows(9).style.display = table.rows(10).style.display = jsDisplay(" +
				C.Controls.rbl_Checked(rbl, 0) + " && " + (C.ViewPageInfo.QS == 0 ? "true" : "false") + "); " + C.Client.ResizeTo_Script(Table1) + " }");
			// SelectedIndex matches the type value here only because the items were added in the
			// order 0, 1, 2.
			Table2.Rows[3].Style["display"] = C.Controls.Display(rbl.SelectedIndex == 1);
			Table2.Rows[4].Style["display"] = Table2.Rows[5].Style["display"] = Table2.Rows[6].Style["display"] = C.Controls.Display(rbl.SelectedIndex == 2);
			Table2.Rows[7].Style["display"] = Table2.Rows[8].Style["display"] = C.Controls.Display(rbl.SelectedIndex == 0);
			Table2.Rows[9].Style["display"] = Table2.Rows[10].Style["display"] = C.Controls.Display(rbl.SelectedIndex == 0 && C.ViewPageInfo.QS == 0);
		}
		
		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
			// Runs in OnInit, before Page_Load, and passes Table2 with the single General caption.
			C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { C.Dictionary.General }, new HtmlTable[] { Table2 }, null);
		}
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		private void btSave_Click(object sender, System.EventArgs e)
		{
            // In demo mode nothing is written and the window just closes.
            if (C.Sys.WebDemo)
            {
                C.Client.CloseWindow();
                return;
            }
			SqlConnection con = new SqlConnection(C.Conn.ConnectionString);
			con.Open();
			int id = C.ViewPageInfo.QS;
			C.ViewPageInfo vi = new C.ViewPageInfo(id, con);
			// The app group before the edit is kept so it can be compared after saving, to decide
			// whether the header must reload.
			int nAppGroup = vi.AppInfo.AppGroupInfo.ID;
			// Pages with Type 10 or more keep everything except the name; only a lower Type lets
			// the form change the other fields.
			if (vi.Type < 10)
			{
				vi.App = C.Parser.ToInt32(ddlApp.SelectedValue);
				vi.Category = C.Parser.ToInt32(ddlCategory.SelectedValue);
				vi.Name = tbName.Text;
				vi.Type = C.Parser.ToInt32(rbl.SelectedValue);
				vi.Url = tbGoToURL.Text;
				vi.Form = C.Parser.ToInt32(ddlForm.SelectedValue);
				vi.BackViewPage = C.Parser.ToInt32(ddlBackViewPage.SelectedValue);
				vi.OpenFirstRecord = chbOpenFirstRecord.Checked;
				vi.RefreshInterval = C.Parser.ToInt32(ddlInterval.SelectedValue);
				vi.OnlyForPortlet = chbOnlyForPortlet.Checked;
			}
			else
			{
				vi.Name = tbName.Text;
			}
			// The page and any default fields created with it share one transaction, so they
			// commit together or not at all.
			SqlTransaction tr = con.BeginTransaction();
			SqlCommand cmd = new SqlCommand();
			cmd.Connection = con;
			cmd.Transaction = tr;
			try
			{
				// The id returned by Save is the one given to the fields created below as their
				// ViewPage.
				id = vi.Save(cmd);
				// Nonzero only when a table was picked in ddlTable, which is filled only for new
				// pages.
				int t = C.Parser.ToInt32(ddlTable.SelectedValue);
				if(t != 0)
				{
					C.ViewFields.DataGrid vf = new C.ViewFields.DataGrid(0);
					vf.ViewPage = id;
					vf.Name = tbName.Text;
					// Builds the grid's query from table t with ascending order and empty filter
					// tables.
					vf.Query = C.QueryBuilder.Save(0, t, 0, 0, 0, "ASC", 0, 0, null, false, "", new DataTable(), new DataTable(), new DataTable(), new DataTable());
					vf.Save(cmd);
					// Portlet-only pages get just the grid; other pages also get a space line and
					// a button that opens form t.
					if(chbOnlyForPortlet.Checked == false)
					{
						C.ViewFields.Space vs = new C.ViewFields.Space(0);
						vs.ViewPage = id;
						vs.Line = true;
						vs.Save(cmd);
						C.ViewFields.Button vb = new C.ViewFields.Button(0);
						vb.ViewPage = id;
						vb.Name = C.Dictionary.NewRecord;
						vb.OnClickType = 1;
						vb.Form = t;
						vb.Save(cmd);
					}
				}
				tr.Commit();
			}
			catch(Exception ex)
			{
				// On any failure the whole transaction is undone, the command and connection are
				// released, and the exception is thrown again.
				tr.Rollback();
				cmd.Dispose();
				con.Close();
				throw ex;
			}
			cmd.Dispose();
			// The page is reloaded after commit so its app group reflects the saved application.
			vi = new C.ViewPageInfo(id, con);
		
			// For a new page, the opener is sent to Apps.aspx with the new ID. For an edited page,
			// the header frame reloads only if the app group changed, and then the opener is
			// refreshed.
			if (C.ViewPageInfo.QS == 0)
			{
				C.Client.RedirectOpener("Apps.aspx?viewpage=" + vi.ID);
			}
			else
			{
				if (nAppGroup != vi.AppInfo.AppGroupInfo.ID) C.Client.RedirectOpener("header", "Header.aspx?appgroup=" + vi.AppInfo.AppGroupInfo.ID + "&refresh=");
				C.Client.RefreshOpener(null);
			}
			C.Client.CloseWindow();
			con.Close();
		}
	}
}
