/*
 * Admin page for editing, creating, converting or deleting a date-picker column of a form. On
 * first load it opens a connection and loads the column named by the query-string ID, where 0
 * means a new column under the query-string form. It copies the column's settings into checkboxes,
 * text boxes and the query builder, events, help, filter and rights sub-controls. On every request
 * it rebuilds the localized labels and a client script that shows or hides rows to match the
 * checkboxes and the default-type list. Save copies the controls back into the column and writes
 * it inside a transaction; the save, convert and delete handlers then refresh the opener and close
 * the page.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor;
using C = DravaTor.C;
using DravaTor.C.Columns;
using DravaTor.C;

namespace DravaTor.Columns
{
	/// <summary>
	/// OnInit must run before everything else here, because it sets the shared user field that
	/// Page_Load, Save and every handler read.
	/// </summary>
	public class DatePicker_Control : System.Web.UI.Page
	{
		#region ViewState
		/// <summary>
		/// View state is read and written through a compress/decompress helper instead of the
		/// default hidden field, so this method and the one below must stay a matching pair.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium()
		{ return DravaTor.Web.ViewState.Decompress(Page); }
		protected override void SavePageStateToPersistenceMedium(object viewState)
		{ DravaTor.Web.ViewState.Compress(Page, viewState); }
		#endregion ViewState
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Non-administrators get the page closed before anything is loaded; Save and each
			// handler check the same right again on postback.
			if (!user.AdministratorRights) { C.Client.Close(Response); }
			if (!Page.IsPostBack)
			{
				#region Texts
				DbConnection Conn = new DbConnection(C.Conn.ConnectionString);
				Conn.Open();
				// The form info supplies the form's ID for filling the query builders and its
				// DbName for the full identifier shown below.
				C.FormInfo fi = new C.FormInfo(C.QS.Form, Conn);
					tbWidth2.ToolTip = user.Dictionary[716];
					chbTime.Text = user.Dictionary[981];
					chbActivateTime.Text = user.Dictionary[24];
					chbButtonNow.Text = user.Dictionary[879];
					chbDayPrefix.Text = user.Dictionary[882];
					chbWeek.Text = user.Dictionary[1107];
					C.ColumnInfo.FillSnap("DatePicker", chbSnapToPrevious, tbWidth, tbWidth2, user);
					btSave.Text = user.Dictionary[819];
					C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
					btDelete.Text = user.Dictionary[250];
					C.Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);
					// The stored values are 0, 3, 2, 4 and 5, with no 1, and the list order
					// differs from numeric order; the item is later chosen by value, and the
					// client script and server code below test the values 0, 3 and 5.
					ddlDefault_Type.Items.Add(new ListItem(user.Join(" ", user.Dictionary[988], user.Dictionary[1061]), "0"));
					ddlDefault_Type.Items.Add(new ListItem(user.Dictionary[1019], "3"));
					ddlDefault_Type.Items.Add(new ListItem(user.Dictionary[209], "2"));
					ddlDefault_Type.Items.Add(new ListItem(user.Dictionary[210], "4"));
					ddlDefault_Type.Items.Add(new ListItem(user.Dictionary[374], "5"));
					chbDefault_UseEver.Text = user.Dictionary[1014];
				#region Text: DatePicker_Control
				C.Columns.DatePicker dp = new C.Columns.DatePicker(C.QS.ID, Conn);
				// Delete is only activated for an existing, non-system column; hf is the hidden
				// field whose value btDelete_Click later reads as a boolean to choose between
				// error-tolerant and strict execution.
				if (dp.ID != 0 && !dp.System)
				{ C.Client.ActivateDelete_Ctrl(btDelete, user.Dictionary[177], hf, user); }
					tbName.Text = dp.Name;
					tbName2.Text = dp.Name2;
					tbWidth2.Text = dp.Width2;
					chbTime.Checked = dp.Time;
					chbActivateTime.Checked = dp.ActivateTime;
					chbButtonNow.Checked = dp.ButtonNow;
					chbDayPrefix.Checked = dp.DayPrefix;
					chbWeek.Checked = dp.WeekNumber;
					chbSnapToPrevious.Checked = dp.SnapToPrevious;
					C.Controls.ddl_SelectValue(ddlDefault_Type, dp.DefaultType.ToString());
					tbDefault.Text = dp.Default;
					QueryBuilder1.Query = dp.Query;
					chbDefault_UseEver.Checked = dp.UseEver;
					Events1.OnChange = dp.OnChange;
					Help1.Type = dp.HelpType;
					Help1.Text = dp.HelpText;
					Help1.QueryBuilder.Query = dp.HelpQuery;
					Filter1.Show = dp.ShowFilter;
					Filter1.Enabled_ComposedCondition = false;
					Filter1.MultipleAssignment = dp.MultipleAssignment;
					Filter1.RecordsPerPage = dp.FilterRpp;
					// A new column (ID 0) starts with the form's own rights preselected; an
					// existing column shows its stored rights.
					Rights1.Selected = dp.ID == 0 ? C.FormInfo.LoadRights(C.QS.Form, Conn) : dp.Rights;
					Rights1.VisibleValue = dp.Visible;
					// The identifier is shown wrapped in # marks and Save strips them again; a
					// DbName of col1 on a form named f1 gives "#col1#" here and "#f1#.#col1#" in
					// the full identifier.
					tbIdentifier.Text = "#" + dp.DbName + "#";
					tbIdentifier2.Text = "#" + fi.DbName + "#." + tbIdentifier.Text;
					chbIndex.Checked = dp.Index;
					tbIndex.Text = dp.IndexColumns;

					// These fill calls populate each sub-control's choices for this form, after
					// the values above were assigned to them.
					QueryBuilder1.FillControl_Form("DatePicker", fi.ID, Conn);
					Events1.Fill("DatePicker", Conn);
					Help1.QueryBuilder.FillControl_Form("HelpQuery", fi.ID, Conn);
					Filter1.QueryBuilder.FillControl_Form("FilterQuery", fi.ID, Conn);
					Rights1.FillControl("DatePicker", Conn);
					C.ColumnInfo.FillAdministration(chbSystemControl, btIdentifier, user, Conn);
					C.ColumnInfo.FillAdministration(dp.ID, dp.System, "DatePicker", null, lblNewType, ddlNewType, btGoType, ToolbarTable, 0, lblWait, user);
				#endregion Text: DatePicker_Control
				// The connection is closed here because nothing below in this block reads the
				// database.
				Conn.Close();
				Conn.Dispose();
				// The assignment sets the link's visibility to whether the column already exists
				// and then branches on that same value; a new column gets no config link and its
				// system checkbox gets the "chb" class instead.
				if (ap.Visible = (dp.ID != 0))
				{
					// The onclick opens Picker_Config for this column ID, and the trailing "return
					// false;" stops the anchor's own navigation.
					ap.Attributes["onclick"] = C.Client.Open("../Picker_Config.aspx?id=" + dp.ID, C.Client.OpenParameter_Scrollbars) + " return false;";
				}
				else
				{ chbSystemControl.CssClass = "chb"; }
				#endregion Texts
			}
			#region Texts for both Post and NPost

				// Everything from here runs on both the first load and postbacks, so labels and
				// the client script are rebuilt on every request.
				lTitle.Text = C.ViewFields.Title.Html("DatePicker", user);
			#region Text: DatePicker_Control
				C.Controls.Fill(lblName, C.Html.RequiredField(user.Dictionary[602]), tbName);
				C.Controls.Fill(rfvName, user.Dictionary[602]);
				C.ColumnInfo.FillName(user, tbName, tbName2, lName, tbWidth2, chbTime);
				C.Controls.Fill(lblWidth, user.Dictionary[1056], tbWidth);
				C.Controls.Fill(lblOptions1, user.Dictionary[705], null);
				C.Controls.Fill(lblOptions2, user.Dictionary[705], null);
				C.Controls.Fill(lblOptions3, user.Dictionary[705], null);
				// The day-prefix and week previews format the current date; for Arabic an LRE mark
				// is put before each space so the date keeps left-to-right order.
				lDayPrefix.Text = string.Format(user.Dictionary[307], user.FormatDateTime(DateTime.Now, false, Parser.Format.Mail, false));
				if (user.Language == "ar") { lDayPrefix.Text = lDayPrefix.Text.Replace(" ", DravaTorDictionary.Unicode_LRE + " "); }
				lWeek.Text = string.Format(user.Dictionary[307], user.FormatDate(DateTime.Now, true));
				C.Controls.Fill(lblDefault, user.Dictionary[247], ddlDefault_Type);
				lDefault.Text = user.Join("", string.Format(user.Dictionary[307], "#lastvalue#"), "...");
				// lblIdentifier.Text is assigned inside the argument list, so both identifier
				// labels get the same text.
				C.Controls.Fill(lblIdentifier2, lblIdentifier.Text = user.Dictionary[435], tbIdentifier);
				C.Controls.Fill(lblFullIdentifier, user.Dictionary[376], tbIdentifier2);
				lblIndex.Text = user.Dictionary[449];
				// The index checkbox text uses the translated value of tbName, which on a postback
				// is the name the user just submitted.
				chbIndex.Text = string.Format(user.Dictionary[451], user.Translate(tbName.Text));
				lIndex.Text = user.Dictionary[452];
				lblOther.Text = user.Dictionary[711];
				C.Validation.Setup(vs, user);
				// The client script is assembled between JavaScript1 and JavaScript2 and written
				// into lJavaScript; it defines lo(), which repeats the show/hide rules on the
				// client and then runs the help and filter setup and the resize of Table1.
				StringBuilder s = new StringBuilder();
				Client.JavaScript1(s);
				C.Client.Images(s, true, false, null, false, user);
				s.Append(Client.Focus(tbName));
				s.Append("function lo() { docready = true; var table2 = "); s.Append(C.Client.ID(Table2));
				// Rows 3 and 4 of Table2 are shown only while chbTime is checked, and tbWidth2
				// only while chbSnapToPrevious is checked.
				s.Append("; table2.rows[3].style.display = table2.rows[4].style.display = jsDisplay("); s.Append(C.Client.ID(chbTime)); s.Append(".checked); ");
				s.Append(C.Client.ID(tbWidth2)); s.Append(".style.display = jsDisplay("); s.Append(C.Client.ID(chbSnapToPrevious)); s.Append(".checked); ");
				s.Append("var d = new Number(ddl_SelectedItem_Value(");
				s.Append(C.Client.ID(ddlDefault_Type));
				s.Append(")); var table3 = ");
				s.Append(C.Client.ID(Table3));
				// Table3 row 1 is shown for default types 0 and 3 and row 2 only for 5; type 2 or
				// 4 hides both rows.
				s.Append("; table3.rows[1].style.display = jsDisplay(d == 0 || d == 3); table3.rows[2].style.display = jsDisplay(d == 5); ");
				s.Append(Help1.lo());
				s.Append(Filter1.lo("false"));
				s.Append(C.Client.Resize(Table1, false));
				s.Append(" } ");
				Client.JavaScript2(s);
				lJavaScript.Text = s.ToString();
				// The same rules are applied on the server so the first render already matches
				// before lo() runs; the row indexes here, in the script above and in the page
				// markup must stay in step.
				C.Controls.SetDisplay(Table2.Rows[3].Style, chbTime.Checked);
				C.Controls.SetDisplay(Table2.Rows[4].Style, chbTime.Checked);
				C.Controls.SetDisplay(tbWidth2.Style, chbSnapToPrevious.Checked);
				int d = Parser.ToInt32(ddlDefault_Type.SelectedValue);
				C.Controls.SetDisplay(Table3.Rows[1].Style, d == 0 || d == 3);
				C.Controls.SetDisplay(Table3.Rows[2].Style, d == 5);
				DomLib.Setup(Page);
			#endregion Text: DatePicker_Control
			#endregion Texts for both Post and NPost
		}
		/// <summary>
		/// InitializeComponent attaches the handlers, including Page_Load, before base.OnInit runs,
		/// and user is set here so it is ready before Load.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
			#region user, HeaderInfo
				user = C.User.Current;
				if (C.QS.ID == 0) { Table4.Visible = false; }	//Eltitkolja a megjelenést is és a postbackbe sem küldi el.
				// The seven header captions pair by position with the seven tables, so adding a
				// section means adding to both arrays in the same order.
				C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript,
					new string[] { user.Dictionary[385], user.Dictionary[247], user.Dictionary[322], user.Dictionary[409],
					user.Dictionary[351], user.Dictionary[807], user.Dictionary[45] },
					new HtmlTable[] { Table2, Table3, Events1.Table, Help1.Table, Filter1.Table, Rights1.Table, Table4 }, null);
			#endregion user,
		}
		/// <summary>
		/// Page_Load is attached to Load here along with the button handlers.
		/// </summary>
		private void InitializeComponent()
		{
			#region Events
			btSave.Click += new System.EventHandler(this.btSave_Click);
			btDelete.Click += new System.EventHandler(this.btDelete_Click);
			btIdentifier.Click += new System.EventHandler(this.btIdentifier_Click);
			btGoType.Click += new System.EventHandler(this.btGoType_Click);
			Load += new System.EventHandler(this.Page_Load);
			#endregion Events
		}
		# region Auxiliary variables
			/// <summary>
			/// Set once per request in OnInit and read by Page_Load, Save and every handler.
			/// </summary>
			DravaTor.C.User user;
		# endregion Auxiliary variables
		# region Save
			/// <summary>
			/// Non-administrators and demo mode get the query-string ID back with nothing written;
			/// a new column is given the query-string form before its fields are filled.
			/// </summary>
			int Save()	//Ha lesz hiba, Exception objektumot dobunk, amit az hívónak kell elkapnia és kezelnie. ID-t ad vissza.
			{
				int id = C.QS.ID;
				if (!user.AdministratorRights || C.Sys.Demo) { return id; }
				DbConnection Conn = new DbConnection(C.Conn.ConnectionString);
				Conn.Open();
				C.Columns.DatePicker dp = new C.Columns.DatePicker(id, Conn);
					if (id == 0) { dp.Form = C.QS.Form; }
					dp.Name = tbName.Text;
					dp.Name2 = tbName2.Text;
					dp.Width2 = tbWidth2.Text;
					dp.Time = chbTime.Checked;
					dp.ActivateTime = chbActivateTime.Checked;
					dp.ButtonNow = chbButtonNow.Checked;
					dp.DayPrefix = chbDayPrefix.Checked;
					dp.WeekNumber = chbWeek.Checked;
					dp.SnapToPrevious = chbSnapToPrevious.Checked;
					dp.DefaultType = Parser.ToInt32(ddlDefault_Type.SelectedValue);
					dp.Default = tbDefault.Text;
					dp.Query = QueryBuilder1.Query;
					dp.UseEver = chbDefault_UseEver.Checked;
					dp.OnChange = Events1.OnChange;
					dp.HelpType = Help1.Type;
					dp.HelpText = Help1.Text;
					dp.HelpQuery = Help1.QueryBuilder.Query;
					dp.ShowFilter = Filter1.Show;
					dp.MultipleAssignment = Filter1.MultipleAssignment;
					dp.FilterRpp = Filter1.RecordsPerPage;
					dp.SystemName = chbSystemControl.Checked;
					// Every # is removed, so "#col1#" becomes col1 and any # typed inside the name
					// is dropped as well.
					dp.NewDbName = tbIdentifier.Text.Replace("#", "");
					dp.Index = chbIndex.Checked;
					dp.IndexColumns = tbIndex.Text;
					// The old rights are captured before being overwritten, so that after saving
					// they can be compared with the new ones.
					System.Collections.ArrayList OldIds = dp.Rights;
					dp.Rights = Rights1.Selected;
					dp.Visible = Rights1.VisibleValue;
				DbCommand cmd = new DbCommand(Conn);
				// dp.Save runs on the command carrying this transaction; caches are cleared only
				// after the commit succeeds.
				cmd.Transaction = Conn.BeginTransaction();
				try
				{
					id = dp.Save(user.Language, cmd);
					cmd.Transaction.Commit();
					C.ColumnInfo.ClearCache(true, Conn);
					C.QueryBuilder.ClearCache(true, Conn);
					C.Script.ClearCache(true, Conn);	//A dinamikusan generált scriptek tömbjében megváltozott a tömb sorrendje.
				}
				catch (Exception ex) { cmd.Transaction.Rollback(); cmd.ThrowException(ex, Conn); }
				cmd.Dispose();

				// After the commit, a new column (query ID 0) is registered with SaveNewColumn
				// under its new ID, while an existing one rebuilds rights only when its rights ID
				// list changed.
				if (C.QS.ID == 0) { C.DragDrop.SaveNewColumn(id, user, Conn); }
				else if (C.Rights.Ids(OldIds) != C.Rights.Ids(dp.Rights)) { new C.ColumnInfo2().RebuildRights(); }
				Conn.Close();
				Conn.Dispose();
				return id;
			}
		# endregion Save
		# region Events
			private void btGoType_Click(object sender, System.EventArgs e)
			{
				// A failed validation returns early, leaving the page open with its messages.
				if (!C.Validation.Validate(Page, vs, vsjs)) { return; }
				if (user.AdministratorRights && !C.Sys.Demo)
				{
					try
					{
						// Pending edits are saved first so that Convert works on the stored
						// column, converting it to the type chosen in ddlNewType.
						Save();
						C.ColumnInfo.Convert(C.QS.ID, ddlNewType.SelectedValue, user);
						C.Client.RefreshOpener(Response, "main");
					}
					catch (Exception ex)
					{
						// On any error the message is shown and the page stays open instead of
						// closing.
						C.Client.Error(Page, ex.Message, lblMessage);
						return;
					}
				}
				C.Client.Close(Response);
			}
			private void btSave_Click(object sender, System.EventArgs e)
			{
				if (!C.Validation.Validate(Page, vs, vsjs)) { return; }
				if (user.AdministratorRights && !C.Sys.Demo)
				{ Save(); C.Client.RefreshOpener(Response, "main"); }
				C.Client.Close(Response);
			}
			private void btDelete_Click(object sender, System.EventArgs e)
			{
				if (user.AdministratorRights && !C.Sys.Demo)
				{
					DbConnection Conn;
					MultipleDataSaver mds;
					try
					{
						Conn = new DbConnection(C.Conn.ConnectionString);
						Conn.Open();
						mds = new MultipleDataSaver();
						// Delete only queues its statements into mds; nothing is written until one
						// of the Execute calls below.
						C.ColumnInfo.Delete(C.QS.ID, null, mds, false, true, user, Conn);
						// When hf holds true, errors are ignored and any error log is written to
						// the logs directory; otherwise execution is strict, and the log is
						// written before the exception is thrown again.
						if (Parser.ToBool(hf.Value))
						{
							mds.Execute_IgnoreErrors(Conn);
							if (mds.ErrorLog != null) { C.Log.WriteToLogsDirectory("System", "MultipleDataSaver ERROR\r\n" + mds.ErrorLog); }
						}
						else
						{
							try { mds.Execute(Conn); }
							catch (Exception ex) { C.Log.WriteToLogsDirectory("System", "MultipleDataSaver ERROR\r\n" + mds.ErrorLog); throw ex; }
						}
						// Assignments cache is cleared here too, unlike in Save, along with the
						// column, query builder and script caches.
						C.ColumnInfo.ClearCache(true, Conn);
						C.Assignments.ClearCache(true, Conn);
						C.QueryBuilder.ClearCache(true, Conn);
						C.Script.ClearCache(true, Conn);	//A dinamikusan generált scriptek tömbjében megváltozott a tömb sorrendje.
						Conn.Close();
						Conn.Dispose();
						C.Client.RefreshOpener(Response, "main");
					}
					catch (Exception ex)
					{
						C.Client.Error(Page, ex.Message, lblMessage);
						return;
					}
				}
				C.Client.Close(Response);
			}
			/// <summary>
			/// CorrectName rewrites both identifier boxes according to the system-control checkbox,
			/// without saving.
			/// </summary>
			private void btIdentifier_Click(object sender, System.EventArgs e)
			{ C.ColumnInfo.CorrectName(chbSystemControl, tbIdentifier, tbIdentifier2); }
		# endregion Events
		
		#region Controls created by ASP.NET
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvName;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.TextBox tbName;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblName;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected Help Help1;
		protected Events Events1;
		protected System.Web.UI.WebControls.CheckBox chbDayPrefix;
		protected System.Web.UI.WebControls.CheckBox chbTime;
		protected System.Web.UI.WebControls.CheckBox chbButtonNow;
		protected System.Web.UI.WebControls.Button btGoType;
		protected System.Web.UI.WebControls.DropDownList ddlNewType;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblNewType;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.WebControls.Button btDelete;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected _Rights Rights1;
		protected System.Web.UI.WebControls.Label lblMessage;
		protected System.Web.UI.HtmlControls.HtmlTable Table4;
		protected System.Web.UI.WebControls.TextBox tbDefault;
		protected System.Web.UI.WebControls.DropDownList ddlDefault_Type;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblDefault;
		protected System.Web.UI.HtmlControls.HtmlTable Table3;
		protected Filter Filter1;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions2;
		protected System.Web.UI.WebControls.CheckBox chbDefault_UseEver;
		protected System.Web.UI.WebControls.CheckBox chbActivateTime;
		protected System.Web.UI.WebControls.Literal lDayPrefix;
		protected System.Web.UI.WebControls.CheckBox chbSystemControl;
		protected System.Web.UI.WebControls.Label lblIdentifier;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblIdentifier2;
		protected System.Web.UI.WebControls.TextBox tbIdentifier;
		protected System.Web.UI.WebControls.Button btIdentifier;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblFullIdentifier;
		protected System.Web.UI.WebControls.TextBox tbIdentifier2;
		protected System.Web.UI.WebControls.Label lblOther;
		/// <summary>
		/// Hidden field set by the delete activation on first load and read as a boolean in
		/// btDelete_Click.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden hf;
		protected System.Web.UI.WebControls.CheckBox chbIndex;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions1;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions3;
		protected System.Web.UI.WebControls.Label lblIndex;
		protected System.Web.UI.WebControls.TextBox tbIndex;
		protected System.Web.UI.WebControls.Literal lIndex;
		/// <summary>
		/// Passed with vs to C.Validation.Validate by the save and convert handlers.
		/// </summary>
		protected System.Web.UI.WebControls.Literal vsjs;
		protected System.Web.UI.WebControls.ValidationSummary vs;
		protected System.Web.UI.HtmlControls.HtmlImage imp;
		protected System.Web.UI.WebControls.Literal lName;
		protected System.Web.UI.WebControls.TextBox tbName2;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblWidth;
		protected System.Web.UI.WebControls.TextBox tbWidth2;
		protected System.Web.UI.WebControls.TextBox tbWidth;
		protected System.Web.UI.WebControls.CheckBox chbSnapToPrevious;
		protected System.Web.UI.WebControls.Literal lDefault;
		/// <summary>
		/// Link to Picker_Config, visible only for an existing column and wired in Page_Load.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlAnchor ap;
		protected System.Web.UI.WebControls.CheckBox chbWeek;
		protected System.Web.UI.WebControls.Literal lWeek;
		protected QueryBuilder QueryBuilder1;
		#endregion Controls created by ASP.NET
	}
}
