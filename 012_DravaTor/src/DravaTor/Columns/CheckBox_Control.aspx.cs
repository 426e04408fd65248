/*
 * An ASP.NET page for editing the settings of a check-box column on a form, meant for users with
 * administrator rights. On the first request Page_Load loads the column named by QS.ID, and its
 * form, from the database and copies each setting into the controls. On every request it sets the
 * localized labels and builds client script that shows or hides the dependent rows. Save copies
 * the controls back into a column object and writes it in a transaction. The save, change-type and
 * delete handlers then refresh the opener window and close. OnInit has to run first, because it
 * sets the user field that every other method reads.
 */
#region

using System;
using System.Collections;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;

using System.Web.UI.WebControls;
using DravaTor;
using DravaTor.C;
using DravaTor.C.Columns;
using Button = System.Web.UI.WebControls.Button;
using TextBox = System.Web.UI.WebControls.TextBox;

using System.Web.UI.WebControls.WebParts;

using CheckBox = System.Web.UI.WebControls.CheckBox;

#endregion

namespace DravaTor.Columns
{
	public class CheckBox_Control : Page
	{
		protected TextBox		tbName, tbWidth, tbValue, tbIdentifier, tbWidth2, tbIndex, tbIdentifier2, tbName2, tbMaxLength;
		protected HtmlGenericControl	lblName,lblValue,lblWidth,lblMaxLength,lblOptions1,lblOptions2,lblOptions3,lblDefault,lblIdentifier2,lblNewType, lblFullIdentifier;
		protected CheckBox		chbChecked, chbReadOnly, chbDefault_UseEver, chbSystemControl, chbIndex, chbSnapToPrevious, chbHidden, chbAllowChanges, chbShowCheckBoxInDataGrid;
		protected RequiredFieldValidator	rfvName,rfvValue,rfvMaxLength;
		protected RangeValidator		 rvMaxLength;
		protected HtmlTable			Table1,Table2,Table3,Table4,ToolbarTable;
		protected Literal			lTitle, lJavaScript, lName, lValue, lMaxLength, lIndex, vsjs;
		protected Label			lblIdentifier,lblWait,lblOther,lblLetters,lblIndex,lblMessage,lblHeaderJavaScript;
		protected Table			HeaderTable;
		protected Button			btIdentifier,btDelete,btSave,btGoType;
		protected DropDownList		ddlDefault_Type,ddlNewType;
		protected HtmlInputHidden		hfHeader,hf;
		protected Events			Events1;
		protected Help			Help1;
		protected HtmlAnchor	ap;
		protected _Button_Control	Button1;
		protected _Rights			Rights1;
		protected QueryBuilder		QueryBuilder1;
		protected Filter			Filter1;
		protected HtmlImage		imp;
		protected ValidationSummary	vs;
		/// <summary>
		/// Set in OnInit from User.Current and read by every later method, so it is null until
		/// OnInit has run.
		/// </summary>
		private DravaTor.C.User user;
		#region Overrides

		/// <summary>
		/// Page state is read and written through the Web.ViewState pair, so the two overrides must
		/// stay matched: one reads what the other writes.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium( ) { return Web.ViewState.Decompress(Page); }
		protected override void SavePageStateToPersistenceMedium(object viewState) { Web.ViewState.Compress(Page, viewState); }
		#endregion

		#region Event Handlers

		private void Page_Load(object sender, EventArgs e)
		{
			// This rights check runs on every request, postback or not, before any control is
			// filled.
			if (!user.AdministratorRights) DravaTor.C.Client.Close(Response);

			// Controls are filled from the database only on the first request. On postback their
			// values come from view state and the form, and overwriting them here would lose the
			// user's edits before the click handlers read them.
			if (!Page.IsPostBack)
			{
				DbConnection db = new DbConnection(Conn.ConnectionString);
				db.Open();

				FormInfo fi = new FormInfo(QS.Form, db);

				tbValue.Text				= user.Dictionary[1063];
				tbWidth2.ToolTip			= user.Dictionary[716];

				chbChecked.Text			 = user.Dictionary[431];
				chbReadOnly.Text			= user.Dictionary[762];
				chbHidden.Text			  = user.Dictionary[410];
				chbShowCheckBoxInDataGrid.Text			  = user.Dictionary[889];
				chbAllowChanges.Text			= user.Dictionary[598];
				ColumnInfo.FillSnap("CheckBox", chbSnapToPrevious, tbWidth, tbWidth2, user);

				btSave.Text				 = user.Dictionary[819];
				DravaTor.C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);

				btDelete.Text			   = user.Dictionary[250];
				DravaTor.C.Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);

				ddlDefault_Type.Items.Add(new ListItem(user.Dictionary[1019], ((int)DefaultType.Empty).ToString()));
				ddlDefault_Type.Items.Add(new ListItem(user.Dictionary[374],  ((int)DefaultType.Formula).ToString()));

				chbDefault_UseEver.Text	= user.Dictionary[1014];

				// With QS.ID 0 this builds a new, unsaved column. Delete is activated only for a
				// saved column that is not a system column.
				DravaTor.C.Columns.CheckBox column = new DravaTor.C.Columns.CheckBox(QS.ID, user.Dictionary, db);
				if (column.ID != 0 && !column.System)
				{
					DravaTor.C.Client.ActivateDelete_Ctrl(btDelete, user.Dictionary[177], hf, user);
				}
				tbName.Text				 = column.Name;
				tbName2.Text			   = column.Name2;
				tbValue.Text			   = column.Value;
				tbWidth2.Text			   = column.Width2;
				tbMaxLength.Text			= column.MaxLength.ToString();
				ColumnInfo.FillMaxLength(tbMaxLength, lMaxLength, rvMaxLength, fi, column.DbName, "CheckBox", null, column.MaxLength, user, db);
				chbChecked.Checked			= column.Checked;
				chbReadOnly.Checked		   = column.ReadOnly;
				chbHidden.Checked			 = column.Hidden;
				chbShowCheckBoxInDataGrid.Checked			 = column.ShowCheckBoxInDataGrid;
				chbAllowChanges.Checked	   = column.AllowChanges;
				chbSnapToPrevious.Checked	 = column.SnapToPrevious;

				// The stored default type is matched by its integer string, the same form used for
				// the list item values added above.
				DravaTor.C.Controls.ddl_SelectValue(ddlDefault_Type, column.DefaultType.ToString());
				QueryBuilder1.Query		   = column.Query;
				chbDefault_UseEver.Checked	= column.UseEver;

				Events1.OnClick			 = column.OnClick;

				Help1.Type				  = column.HelpType;
				Help1.Text				  = column.HelpText;
				Help1.QueryBuilder.Query	= column.HelpQuery;

				Button1.FillControl(QS.Form, column.ID, db);
				Button1.Title			   = column.ButtonTitle;
				Button1.OnClick			 = column.ButtonOnClick;
				Button1.Width			   = column.ButtonWidth;

				Filter1.Show				= column.ShowFilter;
				Filter1.QueryBuilder.Query  = column.FilterQuery;
				Filter1.MultipleAssignment  = column.MultipleAssignment;
				Filter1.RecordsPerPage	   = column.FilterRpp;

				// A new column (ID 0) starts with the rights loaded for its form, while an
				// existing column shows its own saved rights.
				Rights1.Selected			= column.ID == 0 ? FormInfo.LoadRights(QS.Form, db) : column.Rights;
				Rights1.VisibleValue		= column.Visible;

				// For example, a column DbName "Active" on a form DbName "Orders" gives "#Active#"
				// and "#Orders#.#Active#". Save strips every '#' to get NewDbName.
				tbIdentifier.Text				   = "#" + column.DbName + "#";
				tbIdentifier2.Text				  = "#" + fi.DbName + "#." + tbIdentifier.Text;

				chbIndex.Checked				= column.Index;
				tbIndex.Text					= column.IndexColumns;

				QueryBuilder1.FillControl_Form("CheckBox", fi.ID, db);
				Events1.Fill("CheckBox", db);
				Help1.QueryBuilder.FillControl_Form("HelpQuery", fi.ID, db);
				Filter1.QueryBuilder.FillControl_Form("FilterQuery", fi.ID, db);
				Rights1.FillControl("CheckBox", db);

				ColumnInfo.FillAdministration(chbSystemControl, btIdentifier, user, db);
				ColumnInfo.FillAdministration(column.ID, column.System, "CheckBox", null, lblNewType, ddlNewType, btGoType, ToolbarTable, 0, lblWait, user);

				db.Close();
				db.Dispose();

				// The assignment sets the anchor's visibility and also picks the branch. The
				// picker link appears only for a saved column, whose ID goes into the URL; for a
				// new column the system-control check box gets the "chb" class instead.
				if (ap.Visible		 = (column.ID != 0))
				{
					ap.Attributes["onclick"] = DravaTor.C.Client.Open("../Picker_Config.aspx?id=" + column.ID, DravaTor.C.Client.OpenParameter_Scrollbars) + " return false;";
				}
				else
				{
					chbSystemControl.CssClass	= "chb";
				}
			}

			// Everything from here on runs on postbacks too, so labels, validators and script
			// always follow the current user's dictionary.
			lTitle.Text = C.ViewFields.Title.Html("CheckBox", user);
			DravaTor.C.Controls.Fill(lblName, Html.RequiredField(user.Dictionary[602]), tbName);	DravaTor.C.Controls.Fill(rfvName, user.Dictionary[602]);
			ColumnInfo.FillName(user, tbName, tbName2, lName, tbValue);
			DravaTor.C.Controls.Fill(lblValue, Html.RequiredField(user.Dictionary[1028]), tbValue);   DravaTor.C.Controls.Fill(rfvValue, user.Dictionary[1028]);	lValue.Text		= user.Dictionary[430];
			DravaTor.C.Controls.Fill(lblWidth, user.Dictionary[1056], tbWidth);
			DravaTor.C.Controls.Fill(lblMaxLength, Html.RequiredField(user.Dictionary[559]), tbMaxLength);   DravaTor.C.Controls.Fill(rfvMaxLength, user.Dictionary[559]);  DravaTor.C.Controls.Fill(rvMaxLength, user.Dictionary[559]);	lblLetters.Text	= user.Dictionary[525];
			DravaTor.C.Controls.Fill(lblOptions1, user.Dictionary[705], null);
			DravaTor.C.Controls.Fill(lblOptions2, user.Dictionary[705], null);
			DravaTor.C.Controls.Fill(lblOptions3, user.Dictionary[705], null);
			DravaTor.C.Controls.Fill(lblDefault, user.Dictionary[247], ddlDefault_Type);
			DravaTor.C.Controls.Fill(lblIdentifier2, lblIdentifier.Text = user.Dictionary[435], tbIdentifier);
			DravaTor.C.Controls.Fill(lblFullIdentifier, user.Dictionary[376], tbIdentifier2);

			lblIndex.Text			   = user.Dictionary[449];
			// The index caption is formatted with the translated current name, so after a postback
			// it uses the posted tbName value.
			chbIndex.Text				= string.Format(user.Dictionary[451], user.Translate(tbName.Text));
			lIndex.Text				 = user.Dictionary[452];
			lblOther.Text			   = user.Dictionary[711];

			Validation.Setup(vs, user);

			// The script defines lo(). It hides tbWidth2 unless snap-to-previous is checked, shows
			// row 7 of Table2 only when the grid check box is checked, and shows row 1 or 2 of
			// Table3 by default type. It disables and unticks the filter's multiple-assignment box
			// when read-only is checked, then runs the help, filter and resize setup.
			StringBuilder sb = new StringBuilder();
			Client.JavaScript1(sb);
			DravaTor.C.Client.Images(sb, true, false, null, false, user);
			sb.Append(Client.Focus(tbName));
			sb.Append("function lo() { docready = true; ");
			sb.Append(DravaTor.C.Client.ID(tbWidth2));			  sb.Append(".style.display = jsDisplay(");		sb.Append(DravaTor.C.Client.ID(chbSnapToPrevious));			sb.Append(".checked); var d = new Number(ddl_SelectedItem_Value(");	sb.Append(DravaTor.C.Client.ID(ddlDefault_Type));			sb.Append(")); var t = ");
			sb.Append(DravaTor.C.Client.ID(Table2));		 sb.Append(";t.rows[7].style.display = jsDisplay(");   sb.Append(DravaTor.C.Client.ID(chbShowCheckBoxInDataGrid));		   sb.Append(".checked); t = ");
			// The default-type numbers are written from the DefaultType enum, so they match the
			// list values. For example, with Formula selected, row 2 is shown and row 1 is hidden.
			sb.Append(DravaTor.C.Client.ID(Table3));		 sb.Append("; t.rows[1].style.display = jsDisplay(d == "); sb.Append((int)DefaultType.Empty);    sb.Append("); t.rows[2].style.display = jsDisplay(d == ");  sb.Append((int)DefaultType.Formula);  sb.Append("); if (");
			sb.Append(DravaTor.C.Client.ID(Filter1.chbMA));   sb.Append(".disabled = ");   sb.Append(DravaTor.C.Client.ID(chbReadOnly));   sb.Append(".checked) ");	sb.Append(DravaTor.C.Client.ID(Filter1.chbMA));   sb.Append(".checked = false; "); 	  sb.Append(Help1.lo());				  sb.Append(Filter1.lo("false"));		  sb.Append(DravaTor.C.Client.Resize(Table1, false)); sb.Append(" } ");

			Client.JavaScript2(sb);

			lJavaScript.Text			= sb.ToString();

			// These server-side calls mirror the script, so the page renders in the right state
			// before lo() runs. The row indexes 7, 1 and 2 must match both the markup and the
			// script above.
			DravaTor.C.Controls.SetDisplay(tbWidth2.Style,		  chbSnapToPrevious.Checked);
			DravaTor.C.Controls.SetDisplay(Table2.Rows[7].Style,		chbShowCheckBoxInDataGrid.Checked);
			int dt					  = Parser.ToInt32(ddlDefault_Type.SelectedValue);
			DravaTor.C.Controls.SetDisplay(Table3.Rows[1].Style, (dt == (int)DefaultType.Empty));
			DravaTor.C.Controls.SetDisplay(Table3.Rows[2].Style, (dt == (int)DefaultType.Formula));

			DomLib.Setup(Page);
		}

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			// The user is set after base.OnInit, and everything read from the dictionary below
			// depends on it.
			base.OnInit(e);

			user = DravaTor.C.User.Current;

			// Table4, the last section in the header list, is hidden while the column is new.
			if (QS.ID == 0)
			{
				Table4.Visible = false;
			}

			// Labels and tables are paired by position, eight of each, so adding or moving a
			// section means changing both arrays together.
			DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript,
				new string[] { user.Dictionary[385], user.Dictionary[247], user.Dictionary[322], user.Dictionary[116], user.Dictionary[409], user.Dictionary[351], user.Dictionary[807], user.Dictionary[45] },
				new HtmlTable[] { Table2, Table3, Events1.Table, Button1.Table, Help1.Table, Filter1.Table, Rights1.Table, Table4 },
				null);
		}
		/// <summary>
		/// Page_Load is wired here, so the page's load logic depends on this registration.
		/// </summary>
		private void InitializeComponent()
		{
			btSave.Click				+= new EventHandler(btSave_Click);
			btDelete.Click			  += new EventHandler(btDelete_Click);
			btIdentifier.Click		  += new EventHandler(btIdentifier_Click);
			btGoType.Click			  += new EventHandler(btGoType_Click);
			Load						+= new EventHandler(Page_Load);
		}
		#endregion

		#region Methods

		/// <summary>
		/// Returns the column id: QS.ID unchanged, with no database work, when the user lacks
		/// administrator rights or in demo mode; otherwise the id returned by column.Save, which is
		/// the new id for a new column.
		/// </summary>
		private int Save()
		{
			int id					  = QS.ID;

			if (!user.AdministratorRights || Sys.Demo) return id;

			DbConnection db = new DbConnection(Conn.ConnectionString);
			db.Open();

			DravaTor.C.Columns.CheckBox column			  = new DravaTor.C.Columns.CheckBox(id, user.Dictionary, db);

			if (id == 0)
			{
				// The form is assigned only to a new column, so an existing column stays on its
				// form.
				column.Form				= QS.Form;
			}

			column.Name					= tbName.Text;
			column.Name2				   = tbName2.Text;
			column.Value				   = tbValue.Text;

			column.Width2				  = tbWidth2.Text;
			column.MaxLength			   = Parser.ToInt32(tbMaxLength.Text);
			column.Checked				 = chbChecked.Checked;
			column.ReadOnly				= chbReadOnly.Checked;
			column.Hidden				  = chbHidden.Checked;
			column.ShowCheckBoxInDataGrid  = chbShowCheckBoxInDataGrid.Checked;
			column.AllowChanges			= chbAllowChanges.Checked;
			column.SnapToPrevious		  = chbSnapToPrevious.Checked;

			column.DefaultType			 = Parser.ToInt32(ddlDefault_Type.SelectedValue);
			column.Query				   = QueryBuilder1.Query;
			column.UseEver				 = chbDefault_UseEver.Checked;

			column.OnClick				 = Events1.OnClick;

			column.HelpType				= Help1.Type;
			column.HelpText				= Help1.Text;
			column.HelpQuery			   = Help1.QueryBuilder.Query;

			column.ButtonTitle			 = Button1.Title;
			column.ButtonOnClick		   = Button1.OnClick;
			column.ButtonWidth			 = Button1.Width;

			column.ShowFilter			  = Filter1.Show;
			column.FilterQuery			 = Filter1.QueryBuilder.Query;
			column.MultipleAssignment	  = Filter1.MultipleAssignment;
			column.FilterRpp			   = Filter1.RecordsPerPage;

			column.SystemName				 = chbSystemControl.Checked;
			// For example, "#Active#" becomes "Active". btIdentifier_Click can rewrite this text
			// box before the save.
			column.NewDbName			   = tbIdentifier.Text.Replace("#", "");

			column.Index				   = chbIndex.Checked;
			column.IndexColumns			= tbIndex.Text;

			// The old rights are kept so they can be compared after the save and decide whether a
			// rebuild is needed.
			ArrayList oldR			  = column.Rights;
			column.Rights				  = Rights1.Selected;
			column.Visible				 = Rights1.VisibleValue;

			DbCommand cmd			   = new DbCommand(db);
			// The caches are cleared only after the commit succeeds. On failure the transaction is
			// rolled back before ThrowException receives the exception and the connection.
			cmd.Transaction = db.BeginTransaction();
			try
			{
				id						  = column.Save(user.Language, cmd);
				cmd.Transaction.Commit();
				ColumnInfo.ClearCache(true, db);
				DravaTor.C.QueryBuilder.ClearCache(true, db);
				C.Script.ClearCache(true, db);
			}
			catch (Exception ex)
			{
				cmd.Transaction.Rollback();
				cmd.ThrowException(ex, db);
			}
			cmd.Dispose();

			// A new column is passed to DragDrop.SaveNewColumn with its new id. An existing column
			// triggers a rights rebuild only when the id lists of the old and new rights differ.
			if (QS.ID == 0)
			{
				C.DragDrop.SaveNewColumn(id, user, db);
			} else
			{
				if (Rights.Ids(oldR) != Rights.Ids(column.Rights))
				{
					new ColumnInfo2().RebuildRights();
				}
			}

			db.Close();
			db.Dispose();

			return id;
		}
		#endregion

		#region Event Handlers

		private void btGoType_Click(object sender, EventArgs e)
		{
			// Server-side validation runs first. On failure the handler returns and leaves the
			// page open with the validation summary.
			if (!Validation.Validate(this.Page, vs, vsjs))
			{
				return;
			}

			if (user.AdministratorRights && !Sys.Demo)
			{
				try
				{
					// The settings are saved before Convert, so the type conversion works on the
					// edited values.
					Save();
					ColumnInfo.Convert(QS.ID, ddlNewType.SelectedValue, user);
					DravaTor.C.Client.RefreshOpener(Response, "main");
				} catch (Exception ex)
				{
					// On any error the message goes to lblMessage, and the return keeps the window
					// open so the user can correct the input.
					DravaTor.C.Client.Error(this.Page, ex.Message, lblMessage);
				return;
				}
			}

			// This point is also reached without rights or in demo mode, so the window closes with
			// nothing saved.
			DravaTor.C.Client.Close(Response);
		}
		private void btSave_Click(object sender, EventArgs e)
		{
			if (!Validation.Validate(this.Page, vs, vsjs))
			{
				return;
			}

			if (user.AdministratorRights && !Sys.Demo)
			{
				try
				{
					Save();
					DravaTor.C.Client.RefreshOpener(Response, "main");
				} catch (Exception ex)
				{
					DravaTor.C.Client.Error(this.Page, ex.Message, lblMessage);
					return;
				}
			}

			DravaTor.C.Client.Close(Response);
		}
		private void btDelete_Click(object sender, EventArgs e)
		{
			// Delete skips validation, because it uses none of the entered values.
			if (user.AdministratorRights && !Sys.Demo)
			{
				try
				{
					DbConnection db		 = new DbConnection(Conn.ConnectionString);
					db.Open();

					MultipleDataSaver mds   = new MultipleDataSaver();
					// Delete queues its work into mds; nothing runs until Execute or
					// Execute_IgnoreErrors is called.
					ColumnInfo.Delete(QS.ID, null, mds, false, true, user, db);
					// hf holds the choice made through the delete confirmation set up in
					// Page_Load. When true, errors are ignored and only logged; otherwise the
					// error log is written and the exception is rethrown to the outer catch, which
					// shows it and keeps the window open.
					if (Parser.ToBool(hf.Value))
					{
						mds.Execute_IgnoreErrors(db);
						if (mds.ErrorLog != null) Log.WriteToLogsDirectory("System", "MultipleDataSaver ERROR\r\n" + mds.ErrorLog);
					} else
					{
						try
						{
							mds.Execute(db);
						} catch (Exception ex)
						{
							Log.WriteToLogsDirectory("System", "MultipleDataSaver ERROR\r\n" + mds.ErrorLog);
							throw ex;
						}
					}

					// After a delete the Assignments cache is also cleared, which Save does not
					// do.
					ColumnInfo.ClearCache(true, db);
					Assignments.ClearCache(true, db);
					DravaTor.C.QueryBuilder.ClearCache(true, db);
					C.Script.ClearCache(true, db);

					db.Close();
					db.Dispose();

					DravaTor.C.Client.RefreshOpener(Response, "main");
				} catch (Exception ex)
				{
					DravaTor.C.Client.Error(this.Page, ex.Message, lblMessage);
					return;
				}
			}

			DravaTor.C.Client.Close(Response);
		}
		private void btIdentifier_Click(object sender, EventArgs e)
		{
			// Only the identifier text boxes are corrected here; nothing is saved until Save runs.
			ColumnInfo.CorrectName(chbSystemControl, tbIdentifier, tbIdentifier2);
		}
		#endregion
	}
}
