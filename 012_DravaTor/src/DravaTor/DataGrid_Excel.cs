/*
 * Exports the current query's grid to an Excel workbook, or imports an uploaded workbook back,
 * depending on the export and import query-string flags. On first load, Page_Load builds the mode
 * radio list and hides the upload rows when import is off. On every load it regenerates client
 * script that shows or hides table rows 2 and 4 and toggles the OK button from the selected mode.
 * OnInit sets the shared user field, which Page_Load and both click handlers read. btUpload_Click
 * saves the posted file to a temp path and passes it to OfficeExcel, while btOK_Click builds
 * column and row tables through Export and flushes the workbook.
 */
using System;
using System.IO;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data;
using DravaTor;
using DravaTor.C;
using DravaTor.C.Moduls;
using DravaTor.Web;

namespace DravaTor
{
	public class DataGrid_Excel : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Label lblMessage;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblSelect;
		protected System.Web.UI.HtmlControls.HtmlInputFile file;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.WebControls.Label lblWaitFile;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblType;
		protected System.Web.UI.WebControls.Button btOK;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions;
		protected System.Web.UI.WebControls.CheckBox chbAllColumns;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.WebControls.Literal lTitleText;
		protected System.Web.UI.WebControls.RadioButtonList rbl;
		protected System.Web.UI.WebControls.Literal lUpload;
		protected System.Web.UI.WebControls.Button btUpload;
		protected HfValue HfValue1;

		/// <summary>
		/// Page state is read back through DravaTor.Web.ViewState.Decompress, so it must match the
		/// format written by SavePageStateToPersistenceMedium below.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium()
		{
			return DravaTor.Web.ViewState.Decompress(Page);
		}

		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			DravaTor.Web.ViewState.Compress(Page, viewState);
		}

        /// <summary>
        /// Assigned in OnInit; ASP.NET raises Init before Load and postback events, so it is set
        /// before any handler below dereferences it.
        /// </summary>
        C.User user;

        private void Page_Load(object sender, System.EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                // Flags are read only on the first request; on postback the mode lives in the
                // radio list's state instead.
                Boolean export = Parser.ToBool(Request.QueryString["export"]);
                Boolean import = Parser.ToBool(Request.QueryString["import"]);

                if (import)
                {
                    lTitleText.Text = "MS Excel Export/Import";
                }
                else
                {
                    file.Visible = false;
                    lTitleText.Text = "MS Excel Export";

                    // Without import, the first three rows of Table2 are hidden, which includes
                    // the upload row that the script also toggles.
                    C.Controls.SetDisplay(Table2.Rows[0].Style, false);
                    C.Controls.SetDisplay(Table2.Rows[1].Style, false);
                    C.Controls.SetDisplay(Table2.Rows[2].Style, false);
                }

                chbAllColumns.Text = user.Dictionary[51];
                chbAllColumns.Enabled = !QS.DenyCustomization;
                Client.SetWaitButton(Table2, 2, file, lUpload, btUpload, lblWaitFile, user);
                Client.SetWaitButton(ToolbarTable, 0, btOK, lblWait, user);

                // HtmlInputFile only sends file content when the form posts as
                // multipart/form-data; without this, PostedFile would carry no upload on postback.
                foreach (Control ctrl in Page.Controls)
                {
                    if (ctrl is HtmlForm)
                    {
                        HtmlForm form = (HtmlForm)ctrl;
                        form.Enctype = "multipart/form-data";
                    }
                }

                if (export)
                {
                    // Export is added before import, so when both flags are set the export option
                    // becomes item 0 and is preselected.
                    rbl.Items.Add(new System.Web.UI.WebControls.ListItem(user.Dictionary[335], "e"));
                }
                if (import)
                {
                    rbl.Items.Add(new System.Web.UI.WebControls.ListItem(user.Dictionary[443], "i"));
                }
                // Precondition: at least one flag must be true, otherwise the list is empty and
                // indexing item 0 throws.
                rbl.Items[0].Selected = true;
            }

            // Labels, title and script are rebuilt on every request, postbacks included.
            lTitle.Text = C.ViewFields.Title.Html(lTitleText.Text, user);
            C.Controls.Fill(lblType, user.Dictionary[1000], rbl);
            C.Controls.Fill(lblSelect, user.Dictionary[853], file);
            C.Controls.Fill(lblOptions, user.Dictionary[705], null);

            System.Text.StringBuilder scr = new System.Text.StringBuilder();
            Client.JavaScript1(scr);
            // The script sets sv to 'e' only when the first radio is checked and its value is 'e'.
            // On an import-only page, item 0 is 'i', so sv is 'i', row 2 (upload) is shown, row 4
            // is hidden and OK is disabled.
            scr.Append("function lo() { var sv = ");
            scr.Append(Client.rbl_Checked(rbl, 0));
            scr.Append(" && ");
            scr.Append(Client.rbl_Value(rbl, 0));
            scr.Append(" == 'e' ? 'e' : 'i'; var table = ");
            scr.Append(Client.ID(Table2));
            scr.Append("; table.rows[2].style.display = jsDisplay(sv == 'i'); table.rows[4].style.display = jsDisplay(sv == 'e'); ");
            scr.Append(Client.ID(btOK));
            scr.Append(".disabled = sv == 'i'; ");
            scr.Append(Client.Resize(Table1, false));
            scr.Append("}");
            Client.JavaScript2(scr);
            lJavaScript.Text = scr.ToString();

            // Server-side mirror of lo(), so the initial render matches the selected mode before
            // the script runs.
            C.Controls.SetDisplay(Table2.Rows[2].Style, rbl.SelectedValue == "i");
            C.Controls.SetDisplay(Table2.Rows[4].Style, rbl.SelectedValue == "e");

            DomLib.Setup(Page);
        }

		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);

			user = C.User.Current;

			// Uses user.Dictionary, so this call must stay after user is assigned.
			C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { user.Dictionary[385] }, new HtmlTable[] { Table2 }, null);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
            this.btUpload.Click += new System.EventHandler(this.btUpload_Click);
            this.btOK.Click += new System.EventHandler(this.btOK_Click);
            this.Load += new System.EventHandler(this.Page_Load);

		}

		private void btUpload_Click(object sender, System.EventArgs e)
		{
			if (Sys.Demo)
			{
				Client.Close(Response);
			}

			// A missing or zero-length upload is ignored, and the page simply re-renders.
			if ((file.PostedFile != null) && (file.PostedFile.ContentLength != 0))
			{
				DbConnection Conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
				Conn.Open();
				// GetTempFileName creates an empty file. ChangeExtension then gives a sibling path
				// that keeps the uploaded extension, for example x.tmp becomes x.xls. Both paths
				// are registered with Temp.
				string file1 = Path.GetTempFileName();
				DravaTor.C.Temp.Add(file1, Conn);
				string file2 = Path.ChangeExtension(file1, Path.GetExtension(file.PostedFile.FileName));
				DravaTor.C.Temp.Add(file2, Conn);
				file.PostedFile.SaveAs(file2);
				// A second connection, Manager, is given to OfficeExcel, while Conn is passed
				// separately to Excel_DataGrid.
				DbConnection Manager = new DbConnection(DravaTor.C.Conn.ConnectionString);
				Manager.Open();
				bool sucess = false;
				OfficeExcel Excel = new OfficeExcel(user, Manager);
				try
				{
					try
					{
						Excel.Open(file2);
					}
					catch
					{
						throw new Exception(user.Join(": ", user.Dictionary[479], file2));
					}
					// A non-null return is an error message and is routed to the same catch.
					string excelError = Excel.Excel_DataGrid(QS.QID, Conn);
					if (excelError != null)
					{
						throw new Exception(excelError);
					}
					Client.RefreshOpener(Response, "main");
					sucess = true;
				}
				catch (Exception x)
				{
					Client.Error(Page, x.Message, lblMessage);
				}
				// Cleanup runs whether or not the import succeeded, because every exception is
				// caught above.
				Excel.Dispose();
				Conn.Close();
				Conn.Dispose();
				Manager.Close();
				Manager.Dispose();
				// The window is closed only on success, so on failure the error in lblMessage
				// stays visible.
				if (sucess)
				{
					Client.Close(Response);
				}
			}
		}

		private void btOK_Click(object sender, System.EventArgs e)
		{
			// HfValue1 carries the grid parameters, and the export stops when Kept rejects them.
			if (!C.HfValue.Kept(HfValue1.Value)) return;
			DbConnection Conn = new DbConnection(C.Conn.ConnectionString);
			Conn.Open();
			string param = HfValue1.Value;
			Boolean sucess = false;
			C.QueryBuilder builder = new C.QueryBuilder(QS.QID, user, Conn);
			DataTable columns = Export.GetColumns(builder, chbAllColumns.Checked, false, false, user, Conn);
			DataTable rows = Export.GetData(builder, param, columns, false, user, Conn);
			OfficeExcel Excel = new OfficeExcel(user, Conn);
			try
			{
				Excel.Open();
				// The third argument is true here, while the Export page passes false for the same
				// call.
				Excel.DataGrid_To_Excel(columns, rows.DefaultView, true);
				Excel.Save(false);
				sucess = true;
			}
			catch (Exception x)
			{
				Client.Error(Page, x.Message, lblMessage);
			}
			Excel.Dispose();
			builder.Dispose();
			builder = null;
			columns.Dispose();
			columns = null;
			rows.Dispose();
			rows = null;
			// The download is flushed only when open, fill and save all completed. The file name
			// comes from the title query value.
			if (sucess)
			{
				Excel.Flush(Page, DbName.FileName(Request.QueryString["title"], false) + ".xls", Conn);
			}
			Conn.Close();
			Conn.Dispose();
		}
	}
}
