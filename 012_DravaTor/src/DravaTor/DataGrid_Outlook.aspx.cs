/*
 * Exports rows of query qid as an .eml file. When OK is clicked, AppInfo2 supplies the columns and
 * rows, chosen by the two checkboxes and by the value HfValue1 holds. Each row becomes label/value
 * pairs in an HTML DetailTable, and temporary copies of referenced files and images become
 * attachments of a CDO message. The message is written through its ADODB stream to a temp file and
 * sent to the browser, named after the title query string.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using ADODB;
using DravaTor.C;

namespace DravaTor
{
	public class DataGrid_Outlook : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Label lblMessage;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.Button btOK;
		protected System.Web.UI.WebControls.Label lblOptions;
		protected System.Web.UI.WebControls.CheckBox chbAllData;
		protected System.Web.UI.WebControls.CheckBox chbAllColumns;
		protected DravaTor.HfValue HfValue1;

		private int nQID
		{
			get
			{
				return Parser.ToInt32(Request.QueryString["qid"]);
			}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!Page.IsPostBack)
			{
				// HfValue1 copies the opener's value itself on the first load (its Page_Load).

				chbAllData.Text = Dictionary.AllData;
				chbAllColumns.Text = Dictionary.AllColumns;
				Client.SetWaitButton(ToolbarTable, 0, btOK, lblWait);
			}

			lTitle.Text = C.ViewFields.Title.Html("Outlook Express Export", C.User.Current);
			lblOptions.Text = Dictionary.Options;
		}

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);

			DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { Dictionary.General }, new HtmlTable[] { Table2 }, null);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btOK.Click += new System.EventHandler(this.btOK_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		private void btOK_Click(object sender, System.EventArgs e)
		{
			// Without "all data" the export relies on HfValue1's value; when C.HfValue.Kept
			// returns false, the click returns before any connection or message is created.
			if (!chbAllData.Checked && !C.HfValue.Kept(HfValue1.Value)) return;
			CDO.Message m = new CDO.MessageClass();
			SqlConnection conn = new SqlConnection(Conn.ConnectionString);
			conn.Open();
			DravaTor.C.User user = DravaTor.C.User.Current;
			C.QueryBuilder qb = new C.QueryBuilder(nQID, false, conn);
			
			//Columns
			DataTable dtColumns = AppInfo2.ExportColumns(qb, chbAllColumns.Checked, user, conn);

			//Data
			DataTable dtData = AppInfo2.ExportData(qb, HfValue1.Value, chbAllData.Checked, conn, dtColumns);

			//Body
			DetailTable dt = new DetailTable();
			// empty is true at the start and after a Space row is added. A Space column then gets
			// an empty value and is skipped, so separators never stack. For example, columns Name,
			// Space, Space, Phone add Name and one blank row, then skip the second Space.
			bool empty = true;
			ArrayList tempFiles = new ArrayList();
			for (int i = 0; i < dtData.Rows.Count; i++)
			{
				// No-argument AddRow is called before every record after the first one that added
				// content; empty is not reset here, so it carries over between records.
				if (!dt.Empty)
				{
					dt.AddRow();
				}
				for (int j = 0; j < dtColumns.Rows.Count; j++)
				{
					string label;
					string value;
					string sType = dtColumns.Rows[j]["type"].ToString();
					if (sType == "Space")
					{
						label = "&nbsp;";
						if (empty)
						{
							value = "";
						}
						else
						{
							value = "&nbsp;";
						}
					}
					else
					{
						label = dtColumns.Rows[j]["name"].ToString();
						value = Parser.FormatValue_Detail(dtData.Rows[i], dtColumns.DefaultView[j], qb.FormInfo.AllowModify, true, user, conn);
						if (sType == "File" || sType == "Image")
						{
							// The column's dbname names the data field that holds the attachment
							// id; 0 means no attachment, and the blank value is skipped below.
							int nFID = Parser.ToInt32(dtData.Rows[i][dtColumns.Rows[j]["dbname"].ToString()]);
							if (nFID != 0)
							{
								if (sType == "File")
								{
									value = Dictionary.File;
								}
								else
								{
									value = Dictionary.Image;
								}
								value += " (" + Attachment.FileName(nFID, conn) + ")";

								// Each attachment is copied under a unique temp name, overwriting
								// an existing file of that name. The path is kept in tempFiles so
								// the copy can be deleted after the message has been written.
								tempFiles.Add(Files.UniqueName2(Path.GetTempPath() + Attachment.FileName(nFID, conn)));
								File.Copy(Attachment.FilePath(nFID, global::System.Config.RootPath, conn), tempFiles[tempFiles.Count - 1].ToString(), true);
								m.AddAttachment(tempFiles[tempFiles.Count - 1].ToString(), null, null);
							}
							else
							{
								value = "";
							}
						}
					}
					// Empty values and the exact markup "<span id=0></span>" are left out, and
					// only rows that are actually added update empty.
					if (value != "" && value != "<span id=0></span>")
					{
						dt.AddRow(label, value);
						empty = sType == "Space";
					}
				}
			}
			m.Subject = Request.QueryString["title"];
			m.HTMLBody = dt.ToString();
			
			//Close Connection
			conn.Close();
			conn.Dispose();

			//Save + Close
			string sPath = Path.GetTempFileName();
			// The stream holds the whole message, attachments included, and is saved over the temp
			// file before the COM object is released.
			_Stream s = m.GetStream();
			s.SaveToFile(sPath, SaveOptionsEnum.adSaveCreateOverWrite);
			System.Runtime.InteropServices.Marshal.ReleaseComObject(m);
			m = null;

			Attachment.Flush(sPath, Request.QueryString["title"] + ".eml");

			Client.CloseWindow();

			// The temporary attachment copies are deleted only after the message has been flushed.
			for (int i = 0; i < tempFiles.Count; i++)
			{
				File.Delete(tempFiles[i].ToString());
			}
		}
	}
}
