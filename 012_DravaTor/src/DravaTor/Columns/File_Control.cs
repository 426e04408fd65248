/*
 * An administration page that edits or creates one C.Columns.File record, chosen by the
 * query-string ID and form. It saves the record in a transaction and can delete it. OnInit takes
 * the current user and groups seven tables under a tabbed header before Load runs. On first
 * request Page_Load copies the record's fields into the controls; on every request it sets
 * captions and client script. btSave_Click validates and then Save writes the controls back, while
 * btDelete_Click queues the deletion in a MultipleDataSaver. View state round-trips through
 * DravaTor.Web.ViewState, whose Compress and Decompress must stay paired.
 */
using System;
using System.Text;
using System.Collections;
using System.Web.UI;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.SessionState;
using System.Web.UI.HtmlControls;
using DravaTor.C.Columns;
using DravaTor.C;

namespace DravaTor.Columns
{
	// ================================== class File_Control ==================================
	public class File_Control : Page
	{

		protected System.Web.UI.WebControls.TextBox tbName;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblName;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvName;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected Help Help1;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.WebControls.Button btDelete;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblTemplates;
		protected System.Web.UI.HtmlControls.HtmlTable Table3;
		protected _Rights Rights1;
		protected System.Web.UI.WebControls.CheckBox chbByValues;
		protected System.Web.UI.WebControls.CheckBox chbAlternateColor;
		protected System.Web.UI.WebControls.CheckBox chbRunScript;
		protected System.Web.UI.WebControls.RadioButtonList rblCopyRows;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblRows;
		protected System.Web.UI.WebControls.Literal lScript;
		protected System.Web.UI.WebControls.HyperLink hlScript;
		protected System.Web.UI.HtmlControls.HtmlTable Table4;
		protected System.Web.UI.WebControls.CheckBox chbPdf;
		protected System.Web.UI.WebControls.CheckBox chbSystemControl;
		protected System.Web.UI.WebControls.Button btIdentifier;
		protected System.Web.UI.WebControls.TextBox tbIdentifier;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblIdentifier2;
		protected System.Web.UI.WebControls.Label lblIdentifier;
		protected System.Web.UI.HtmlControls.HtmlTable Table5;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hf;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions2;
		protected System.Web.UI.WebControls.CheckBox chbIndex;
		protected System.Web.UI.WebControls.Label lblIndex;
		protected System.Web.UI.WebControls.TextBox tbIndex;
		protected System.Web.UI.WebControls.Literal lIndex;
		protected System.Web.UI.WebControls.Label lblMessage;
		protected System.Web.UI.WebControls.CheckBox chbHideEdit;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions3;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions1;
		protected System.Web.UI.WebControls.Literal vsjs;
		protected System.Web.UI.WebControls.ValidationSummary vs;
		protected System.Web.UI.HtmlControls.HtmlImage imp;
		protected System.Web.UI.WebControls.Literal lName;
		protected System.Web.UI.WebControls.TextBox tbName2;
		protected System.Web.UI.HtmlControls.HtmlAnchor ap;

		protected MultiListBox mlb;
		protected System.Web.UI.WebControls.CheckBox chbHideNew;
		protected System.Web.UI.WebControls.CheckBox chbHideDelete;
		protected Filter Filter1;

		C.User user;

		protected override object LoadPageStateFromPersistenceMedium()
		{
			return DravaTor.Web.ViewState.Decompress(Page);
		}

		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			DravaTor.Web.ViewState.Compress(Page,viewState);
		}

		// ================================== Page_Load ==================================
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Users without administrator rights reach C.Client.Close before anything is loaded;
			// user is already set because OnInit runs before Load.
			if(!user.AdministratorRights){C.Client.Close(Response);}
			// Controls are filled from the database only on the first request; on postback the
			// posted values must survive, or Save would store the old ones.
			if(!Page.IsPostBack)
			{
				DbConnection conn = new DbConnection(C.Conn.ConnectionString);
				conn.Open();
				C.FormInfo fi = new C.FormInfo(C.QS.Form,conn);

				chbRunScript.Text = user.Dictionary[815];
				rblCopyRows.Items.Add(user.Dictionary[468]);
				rblCopyRows.Items.Add(user.Dictionary[714]);
				chbAlternateColor.Text = user.Dictionary[60];
				chbByValues.Text = user.Dictionary[118];
				chbPdf.Text = user.Dictionary[540];
				chbHideNew.Text = string.Format(user.Dictionary[412],user.Join("",user.Dictionary[617],"..."));
				chbHideDelete.Text = string.Format(user.Dictionary[412],user.Join("",user.Dictionary[778],"..."));
				chbHideEdit.Text = string.Format(user.Dictionary[412],user.Join("",user.Dictionary[576],"..."));
				btSave.Text = user.Dictionary[819];
				C.Client.SetWaitButton(ToolbarTable,0,btSave,lblWait,user);
				btDelete.Text = user.Dictionary[250];
				C.Client.SetWaitButton(ToolbarTable,0,btDelete,lblWait,user);

				// A query ID of 0 yields a new record with ID 0, so the delete button is activated
				// only for an existing record that is not marked System.
				C.Columns.File f = new C.Columns.File(C.QS.ID,conn);
				if(f.ID!=0 && !f.System)
				{
					C.Client.ActivateDelete_Ctrl(btDelete,user.Dictionary[177],hf,user);
				}
				tbName.Text = f.Name;
				tbName2.Text = f.Name2;
				chbHideNew.Checked = f.HideNew;
				chbHideDelete.Checked = f.HideDelete;
				chbHideEdit.Checked = f.HideEdit;
				mlb.SetAvailable(C.Template.Get());
				// An empty template string leaves the list with nothing selected.
				if(f.Templates.Length>0){mlb.SelectValue(f.Templates);}
				chbRunScript.Checked = f.RunScript;
				// The two items added above map by position: index 0 means CopyRows true, index 1
				// false, matching the SelectedIndex==0 test in Save.
				if(f.CopyRows)
				{
					rblCopyRows.SelectedIndex = 0;
				}else{
					rblCopyRows.SelectedIndex = 1;
				}
				chbAlternateColor.Checked = f.AlternateColor;
				chbByValues.Checked = f.ByValues;
				chbPdf.Checked = f.Pdf;
				Help1.Type = f.HelpType;
				Help1.Text = f.HelpText;
				Help1.QueryBuilder.Query = f.HelpQuery;
				Filter1.Show = f.ShowFilter;
				// A new record starts with the form's rights; an existing one shows its own.
				Rights1.Selected = (f.ID==0 ? C.FormInfo.LoadRights(C.QS.Form,conn) : f.Rights);
				Rights1.VisibleValue = f.Visible;
				// The DbName is wrapped in '#' for display; Save removes every '#', so "#Amount#"
				// is stored as "Amount".
				tbIdentifier.Text = "#"+f.DbName+"#";
				chbIndex.Checked = f.Index;
				tbIndex.Text = f.IndexColumns;

				Help1.QueryBuilder.FillControl_Form("HelpQuery",fi.ID,conn);
				Rights1.FillControl("File",conn);
				C.ColumnInfo.FillAdministration(chbSystemControl,btIdentifier,user,conn);
				C.Script2.FillScript(hlScript,false,C.QS.Form,f.ID,user,conn);
				hlScript.Style["margin-left"] = "16px";
				// The connection is released here; the rest of this block uses only the loaded
				// record.
				conn.Close();
				conn.Dispose();

				// The assignment makes the picker link visible only for an existing record and
				// drives the branch, e.g. ID 25 opens Picker_Config.aspx?id=25.
				if(ap.Visible = (f.ID!=0))
				{
					ap.Attributes["onclick"] = C.Client.Open("../Picker_Config.aspx?id="+f.ID,C.Client.OpenParameter_Scrollbars)+" return false;";
				}else{
					chbSystemControl.CssClass = "chb";
				}
			}

			// Everything from here runs on postbacks too, filling captions and script from the
			// user's dictionary.
			lTitle.Text = C.ViewFields.Title.Html("File",user);

			C.Controls.Fill(lblName,C.Html.RequiredField(user.Dictionary[602]),tbName);
			C.Controls.Fill(rfvName,user.Dictionary[602]);
			C.ColumnInfo.FillName(user,tbName,tbName2,lName,chbHideNew);
			C.Controls.Fill(lblTemplates,user.Dictionary[969],mlb);
			if(!hlScript.Enabled)
			{
				lScript.Text = user.Dictionary[841];
			}
			C.Controls.Fill(lblRows,user.Dictionary[615],rblCopyRows);

			C.Controls.Fill(lblOptions1,user.Dictionary[705],null);
			C.Controls.Fill(lblOptions2,user.Dictionary[705],null);
			C.Controls.Fill(lblOptions3,user.Dictionary[705],null);

			// lblIdentifier gets the caption text in the same call that passes it on to
			// lblIdentifier2.
			C.Controls.Fill(lblIdentifier2,lblIdentifier.Text=user.Dictionary[435],tbIdentifier);

			lblIndex.Text = user.Dictionary[449];
			// The caption uses the name currently in tbName, so after a postback it reflects the
			// name just typed.
			chbIndex.Text = string.Format(user.Dictionary[451],user.Translate(tbName.Text));
			lIndex.Text = user.Dictionary[452];

			C.Validation.Setup(vs,user);

			StringBuilder sb = new StringBuilder();
			Client.JavaScript1(sb);
			C.Client.Images(sb,true,false,null,false,user);
			sb.Append(Client.Focus(tbName));
			// The client function lo shows or hides rows 3 and 5 of Table4 from the two
			// checkboxes; those row indexes must match the server-side SetDisplay calls below.
			sb.Append("function lo() { docready = true; var t = ");
			sb.Append(C.Client.ID(Table4));
			sb.Append("; t.rows[3].style.display = jsDisplay(");
			sb.Append(C.Client.ID(chbRunScript));
			sb.Append(".checked); t.rows[5].style.display = jsDisplay(");
			sb.Append(C.Client.ID(chbAlternateColor));
			sb.Append(".checked); ");
			sb.Append(Help1.lo());
			sb.Append(C.Client.Resize(Table1,false));
			sb.Append(" } ");
			Client.JavaScript2(sb);
			lJavaScript.Text = sb.ToString();

			// The same rows are set on the server so the first render already matches the checkbox
			// states.
			C.Controls.SetDisplay(Table4.Rows[3].Style,chbRunScript.Checked);
			C.Controls.SetDisplay(Table4.Rows[5].Style,chbAlternateColor.Checked);

			DomLib.Setup(Page);
		}

		// ================================== OnInit ==================================
		protected override void OnInit(EventArgs e)
		{
			// Handlers are wired before base.OnInit, and user is set here so Page_Load can use it.
			InitializeComponent();
			base.OnInit(e);

			user = C.User.Current;
			// With no record ID the last tab, Table5, is hidden.
			if(C.QS.ID==0){Table5.Visible = false;}

			// Captions and tables pair by position, seven each, so a new tab needs an entry in
			// both arrays at the same index.
			C.HeaderTable.Init(
				Table1,
				HeaderTable,
				hfHeader,
				lblHeaderJavaScript,
				new string[]{
					user.Dictionary[385],
					user.Dictionary[969],
					user.Dictionary[755],
					user.Dictionary[409],
					user.Dictionary[351],
					user.Dictionary[807],
					user.Dictionary[45]
				},
				new HtmlTable[]{
					Table2,
					Table3,
					Table4,
					Help1.Table,
					Filter1.Table,
					Rights1.Table,
					Table5
				},
				null);
		}

		// ================================== InitializeComponent ==================================
		private void InitializeComponent()
		{
			btSave.Click += new EventHandler(btSave_Click);
			btDelete.Click += new EventHandler(btDelete_Click);
			btIdentifier.Click += new EventHandler(btIdentifier_Click);
			Load += new EventHandler(Page_Load);
		}

		// ================================== Save ==================================
		private int Save()
		{
			// id starts as the query ID and is returned unchanged when the user is not an
			// administrator or the system is in demo mode.
			int id = C.QS.ID;
			if(!user.AdministratorRights || C.Sys.Demo){return id;}
			DbConnection conn = new DbConnection(C.Conn.ConnectionString);
			conn.Open();
			C.Columns.File f = new C.Columns.File(id,conn);
			// Only a new record takes its form from the query string; an existing one keeps its
			// own.
			if(id==0){f.Form = C.QS.Form;}
			f.Name = tbName.Text;
			f.Name2 = tbName2.Text;
			f.HideNew = chbHideNew.Checked;
			f.HideDelete = chbHideDelete.Checked;
			f.HideEdit = chbHideEdit.Checked;

			f.Index = chbIndex.Checked;
			f.IndexColumns = tbIndex.Text;

			f.SystemName = chbSystemControl.Checked;
			f.NewDbName = tbIdentifier.Text.Replace("#","");
			// Selected templates are joined with a tab character, the string Page_Load later hands
			// to SelectValue.
			f.Templates = Parser.Join(Convert.ToChar(9).ToString(),mlb.Selected);
			f.RunScript = chbRunScript.Checked;
			f.CopyRows = rblCopyRows.SelectedIndex==0;
			f.AlternateColor = chbAlternateColor.Checked;
			f.ByValues = chbByValues.Checked;
			f.Pdf = chbPdf.Checked;
			f.HelpType = Help1.Type;
			f.HelpText = Help1.Text;
			f.HelpQuery = Help1.QueryBuilder.Query;
			f.ShowFilter = Filter1.Show;
			// The previous rights are kept so they can be compared after saving.
			ArrayList ar = f.Rights;
			f.Rights = Rights1.Selected;
			f.Visible = Rights1.VisibleValue;
			DbCommand cmd = new DbCommand(conn);
			// Only f.Save runs inside the transaction; the caches are cleared only after a
			// successful commit.
			cmd.Transaction = conn.BeginTransaction();
			try
			{
				id = f.Save(user.Language,cmd);
				cmd.Transaction.Commit();
				C.ColumnInfo.ClearCache(true,conn);
				C.QueryBuilder.ClearCache(true,conn);
				C.Script.ClearCache(true,conn);
			}catch(Exception ex)
			{
				// On failure the transaction is rolled back and the exception goes to
				// cmd.ThrowException together with the connection.
				cmd.Transaction.Rollback();
				cmd.ThrowException(ex,conn);
			}
			cmd.Dispose();
			// The query ID is tested rather than id, which now holds the saved record's ID: a new
			// record is passed to SaveNewColumn, while an existing one rebuilds rights only when
			// the rights IDs changed.
			if(C.QS.ID==0)
			{
				C.DragDrop.SaveNewColumn(id,user,conn);
			}else if(C.Rights.Ids(ar)!=C.Rights.Ids(f.Rights))
			{
				new C.ColumnInfo2().RebuildRights();
			}
			conn.Close();
			conn.Dispose();
			return id;
		}
		
		// ================================== btSave_Click ==================================
		private void btSave_Click(object sender, System.EventArgs e)
		{
			// Failed validation returns without closing, so the page is shown again with the
			// summary.
			if(!C.Validation.Validate(Page,vs,vsjs))
			{
				return;
			}
			// Without rights, or in demo mode, the window is closed without saving.
			if(user.AdministratorRights && !C.Sys.Demo)
			{
				Save();
				C.Client.RefreshOpener(Response,"main");
			}
			C.Client.Close(Response);
		}
		
		// ================================== btDelete_Click ==================================
		private void btDelete_Click(object sender, System.EventArgs e)
		{
			if(user.AdministratorRights && !C.Sys.Demo)
			{
				try
				{
					DbConnection conn = new DbConnection(C.Conn.ConnectionString);
					conn.Open();
					MultipleDataSaver mds = new MultipleDataSaver();
					// Delete only queues its work in mds; it is executed below on the same
					// connection.
					C.ColumnInfo.Delete(C.QS.ID,null,mds,false,true,user,conn);
					// hf.Value, read as a boolean, picks the mode: run with errors ignored and log
					// any ErrorLog, or run strictly, log and rethrow.
					if(Parser.ToBool(hf.Value))
					{
						mds.Execute_IgnoreErrors(conn);
						if(mds.ErrorLog!=null)
						{
							C.Log.WriteToLogsDirectory("System","MultipleDataSaver ERROR\r\n"+mds.ErrorLog);
						}
					}else{
						try
						{
							mds.Execute(conn);
						}catch(Exception ex)
						{
							C.Log.WriteToLogsDirectory("System","MultipleDataSaver ERROR\r\n"+mds.ErrorLog);
							throw ex;
						}
					}
					C.ColumnInfo.ClearCache(true,conn);
					C.Assignments.ClearCache(true,conn);
					C.QueryBuilder.ClearCache(true,conn);
					C.Script.ClearCache(true,conn);
					conn.Close();
					conn.Dispose();
					C.Client.RefreshOpener(Response,"main");
				}catch(Exception ex)
				{
					// Any failure is shown in lblMessage and returns before Close, so the window
					// stays open.
					C.Client.Error(Page,ex.Message,lblMessage);
					return;
				}
			}
			C.Client.Close(Response);
		}

		// ================================== btIdentifier_Click ==================================
		private void btIdentifier_Click(object sender, System.EventArgs e)
		{
			// The identifier text is corrected by CorrectName using the system-control checkbox,
			// with null as the third argument.
			DravaTor.C.ColumnInfo.CorrectName(chbSystemControl,tbIdentifier,null);
		}
	}
}
