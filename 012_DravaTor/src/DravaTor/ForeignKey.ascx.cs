/*
 * A form field for a foreign key, working in one of two modes set by the column width. With width
 * 0 the user types a record id into a text box, and a label shows text looked up from the
 * referenced form. Otherwise a drop-down list is filled from the values query, as a flat list or
 * as a tree. The host calls InitControl first, because it stores the column info, index and width
 * that every later method reads. FillControl then lays out the control and loads its values
 * through Update. On later loads, Page_Load refreshes the looked-up text in text-box mode.
 */
using System;
using System.Data;
using System.Text;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;


using System.Data.Odbc;
using DravaTor.C;

namespace DravaTor
{
	/// <summary>
	///		Summary description for ForeignKey.
	/// </summary>
	public class _ForeignKey : System.Web.UI.UserControl
	{
		
		

		protected System.Web.UI.WebControls.Button bt;
		protected System.Web.UI.WebControls.Literal lHelp;
		protected System.Web.UI.WebControls.Literal f0;
		protected System.Web.UI.WebControls.Literal f1;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;

		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.HtmlControls.HtmlAnchor p;
		protected System.Web.UI.HtmlControls.HtmlImage imp;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lbl;
		protected System.Web.UI.WebControls.DropDownList ddl;
		protected System.Web.UI.WebControls.Literal snap;
		protected System.Web.UI.WebControls.Literal snap2;
		protected System.Web.UI.WebControls.Literal f2;
		/// <summary>
		/// Receives the HTML built by UpdateValue in text-box mode. The text box records this
		/// label's client id in its "vid" attribute.
		/// </summary>
		protected System.Web.UI.WebControls.Label v;
		protected System.Web.UI.WebControls.TextBox tb;

		protected System.Web.UI.WebControls.Literal js;
		protected System.Web.UI.HtmlControls.HtmlAnchor a;

		/// <summary>
		/// Id of the form the values query reads from, kept in ViewState as a string so it survives
		/// postbacks. Parser.ToInt32 turns it back into a number.
		/// </summary>
		public int Form
		{
			get
			{
				return Parser.ToInt32(ViewState["form"]);
			}
			set
			{
				ViewState["form"] = value.ToString();
			}
		}

		/// <summary>
		/// eci is null until InitControl has run, so nothing is set up on a load before the host
		/// initialises the control.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			if(eci != null)
			{
				eci.SetupSnap(index, snap, snap2, this.Table1, f0, f1, lHelp);
				if(width == 0)
				{
					UpdateValue();
				} 
			}
		}

		public HtmlTable _Table2 { get { return Table2; } }

		/// <summary>
		/// Set by InitControl. Width 0 selects text-box mode; any other value is the drop-down
		/// width in pixels.
		/// </summary>
		DravaTor.C.ExtendedColumnInfo eci = null;
		int index, width;


		/// <summary>
		/// The default is written only for a new record (id 0) or when the column says to always
		/// use its default. It is stored as an integer.
		/// </summary>
		internal void LoadDefaultValue(C.ExtendedColumnInfo eci, int i, int id) {
			if(id == 0 || eci.Default_UseEver(i)) {
				eci.ds.Set(eci.DbName(i), Parser.ToInt32(eci.DefaultValue(i, null, null, null)));
			}
		}

		/// <summary>
		/// In drop-down mode, a nonzero value missing from the list is inserted at the top as its
		/// own text. This keeps a stored key selectable even when the query no longer returns it.
		/// </summary>
		internal void SetValue(C.ExtendedColumnInfo eci, int i, string value) {

			if(width == 0) {
				tb.Text = Parser.ToInt32(value).ToString();
			} else {
				if(value.Length != 0 && value != "0" && ddl.Items.FindByValue(value) == null) {
					ddl.Items.Insert(0, value);
				}
				C.Controls.ddl_SelectValue(ddl, value);
			}

		}
		internal void SetValue(C.ExtendedColumnInfo eci, int i) {
			SetValue(eci, i, eci.ds.Get(eci.DbName(i)).ToString());
		}

		/// <summary>
		/// Reads the text box or the selected item depending on the mode, strips tags through the
		/// user object, then parses the result as an integer.
		/// </summary>
		public int GetValue() {
			return Parser.ToInt32(eci.user.RemoveUnsafeTags(width == 0 ? tb.Text : ddl.SelectedValue));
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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.bt.Click += new System.EventHandler(this.bt_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// Must run before FillControl, Update and GetValue, which all rely on width, eci and index
		/// being set here. The validator added depends on the mode: an integer check on the text
		/// box, or a required-field check on the drop-down.
		/// </summary>
		internal void InitControl(C.ExtendedColumnInfo eci, int i) {

			width = eci.Width(i);

			eci.SaveControl(i, width == 0 ? tb.ClientID : ddl.ClientID, this.Table1.ClientID, this.lbl.ClientID);

			this.eci = eci;
			index = i;

			if(eci.RequiredField(i)) {
				if(width == 0) {
					this.Table2.Rows[0].Cells[0].Controls.Add(C.Validation.Integer(tb, 1, eci.Name(i)));
				} else {
					this.Table2.Rows[0].Cells[0].Controls.Add(C.Validation.RequiredField(ddl, eci.Name(i)));
				}
			}
		}



		/// <summary>
		/// Id whose text was last resolved by UpdateValue. It starts at -1 so the first call always
		/// queries. It is updated only when a row is found, so a missing id is queried again on
		/// every call.
		/// </summary>
		private int lastId = -1;

		internal void FillControl(C.ExtendedColumnInfo eci, int i, bool saveEnabled) {

			eci.SetupFirst(this.Table1, this.Table2, f0, f1, a, lbl, i);

			if(width == 0) {
				C.Controls.Fill(lbl, tb);
				ddl.Visible = false;
				tb.Attributes["vid"] = v.ClientID;
			} else {
				C.Controls.Fill(lbl, ddl);
				C.Controls.ddl_Init(ddl);
			}

			bool hidden = false;
			// Hidden columns stay visible but italic for admins; for everyone else the table is
			// hidden. The hidden flag is then passed to the picker and help setup.
			if(eci.Hidden(i)) {
				if(eci.adminmode) {
					lbl.InnerHtml = "<i>" + lbl.InnerHtml + "</i>";
				} else {
					C.Controls.SetDisplay(Table1.Style, false);
					hidden = true;
				}
			}

			if(width == 0) {
				// TabIndex is shared on eci and incremented here, so the fields get consecutive
				// tab stops in the order they are filled.
				tb.TabIndex = eci.TabIndex++;
			} else {
				ddl.TabIndex = eci.TabIndex++;
				ddl.Width = width;
			}

			string onchange1;
			if((onchange1 = eci.ReplaceVariables(eci.OnChange(i), true)).Length != 0) {
				System.Web.UI.AttributeCollection attributes;
				if(width == 0) {
					attributes = tb.Attributes; attributes["onchange"] = attributes["onchange"] + onchange1;
				} else {
					attributes = ddl.Attributes; attributes["onchange"] = attributes["onchange"] + onchange1;
				}
			}

			if(width == 0) {
				eci.SetupPicker(tb, i, p, imp, Table2, 2, hidden);
			} else {
				eci.SetupPicker(ddl, i, p, imp, Table2, 2, hidden);
			}

			eci.SetupButton(i, bt, Table2, 3, js);

			eci.SetupHelp(i, lHelp, true, f2, hidden);

			// With saving disabled, the drop-down is disabled and the picker and button cells (2
			// and 3) are hidden. The text box itself is left editable.
			if(!saveEnabled) {
				ddl.Enabled = Table2.Rows[0].Cells[2].Visible = Table2.Rows[0].Cells[3].Visible = false;
			}
			Update(eci, i, true);
		}


		#region JOIN UPDATE VALUE

		/// <summary>
		/// Turns the id in the text box into display HTML: the main column of the referenced record
		/// plus any default columns. If the records may be edited, the HTML is wrapped in a link
		/// that saves the form and opens the record.
		/// </summary>
		internal void UpdateValue() {
			int id = Parser.ToInt32(tb.Text);
			if(id == lastId) return;

			

			string result = "";
			string sql = "";

			if(eci.ValuesQuery(index) != 0) {
				DravaTor.C.QueryBuilder qb = new DravaTor.C.QueryBuilder(eci.ValuesQuery(index), eci.user, eci.conn);

				if(qb.ID != 0) {

					try {
						Form = qb.FormInfo.ID;
						// Without a color column and with id 0 there is nothing to look up, so the
						// result stays empty.
						if(qb.ColorColumnInfo.ID > 1 || id != 0) {

							qb.IncludeIds(); qb.IncludeOwners(); qb.Include(qb.ColumnInfo);

							DataTable dt_columns = DravaTor.C.DefaultColumns.Get(qb, eci.user, eci.conn);
							foreach(DataRow drc in dt_columns.Rows) {
								qb.Include(drc["dbname2"].ToString(), drc["alias"].ToString());
							}

							// The row is matched on the form's own id column, or on the color
							// column when its id is above 1.
							sql = "SELECT " + qb.GetColumns() + " FROM " + qb.FormInfo.DbName + qb.Join + " WHERE " + (qb.ColorColumnInfo.ID <= 1 ? qb.FormInfo.DbName + ".id" : qb.ColorColumnInfo.DbName2(qb, false)) + " = " + id;

							DataTable dt = Data.Get(sql, eci.conn);
							if(dt.Rows.Count != 0) {

								StringBuilder sb = new StringBuilder();

								if(eci.PickerEditRecords(index)) {
									sb.Append("<a href=\"javascript:\" class=\"lf\" onclick=\"cancelBubble2(event); return jsSaveForm('");
									sb.Append(C.FormPath.Url(qb.FormInfo.ID, dt.Rows[0]["id"]));
									sb.Append("' + scrollUrl2(), event);\" title=\"");
									sb.Append(string.Format(eci.user.Dictionary[1074], dt.Rows[0]["id"]));
									sb.Append("\">");
								}

								DravaTor.C.Parser2.Info info = DravaTor.C.Parser2.GetInfo(qb, dt.Rows[0], qb.ColumnInfo);

								sb.Append(DravaTor.C.Parser2.FormatValue(DravaTor.C.Parser2.ValueStyle.Detail, dt.Rows[0][qb.ColumnInfo.Alias].ToString(), info.Form, info.ID, info.Owner, qb.ColumnInfo.ID, eci.user.Translate(qb.ColumnInfo.Name), qb.ColumnInfo.DbName, qb.ColumnInfo.Type, qb.ColumnInfo.Validation, qb.ColumnInfo.Symbol, qb.ColumnInfo.ReadOnly, qb.ColumnInfo.Hidden, qb.ColumnInfo.DayPrefix, qb.ColumnInfo.Time, qb.ColumnInfo.WeekNumber, qb.ColumnInfo.EditMode, qb.ColumnInfo.Default, qb.ColumnInfo.Visible, info.AllowModify, true, false, false, false, false, null, qb.ColumnInfo.AllowChanges, eci.user, eci.conn));

								if(dt_columns.Rows.Count != 0) {

									// Separator rules: after an Integer main column, the first
									// extra value gets " - ", giving for example "15 -
									// Name<br>City". A CZK, EUR or USD value after a Double or
									// AutoSum column gets a space, so amount and currency stay on
									// one line. Anything else starts a new line.
									bool first = qb.ColumnInfo.DbType == "Integer";
									bool double_or_autosum = qb.ColumnInfo.DbType == "Double" || qb.ColumnInfo.Type == "AutoSum";

									foreach(DataRow drc in dt_columns.Rows) {


										string value = DravaTor.C.Parser2.FormatValue(DravaTor.C.Parser2.ValueStyle.Detail, qb, dt.Rows[0], drc, eci.user, eci.conn);

										// Empty values and the empty span are skipped, so they do
										// not change the separator state.
										if(value.Length != 0 && value != "<span id=0></span>") {
											sb.Append(first ? " - " : (double_or_autosum && value.Length == 3 && (value == "CZK" || value == "EUR" || value == "USD") ? " " : "<br>"));
											sb.Append(value);
											first = false;
											double_or_autosum = DbType.GetType(drc["type"].ToString(), drc["validation"].ToString()) == "Double" || drc["type"].ToString() == "AutoSum";
										}
									}
								}

								if(eci.PickerEditRecords(index)) {
									sb.Append("</a>");
								}

								result = sb.ToString();
								lastId = id;

							} else {
								// An unknown nonzero id shows a dictionary message instead of
								// blank text.
								if(id != 0) result = eci.user.Dictionary[975];
							}

							dt.Dispose(); dt = null;
							dt_columns.Dispose(); dt_columns = null;
						}

					} catch(Exception e) {
						DravaTor.C.Log.WriteToLogsDirectory("System", "Read ForeignKey Value * " + sql + " ERROR " + e.Message);
					}

				}

				qb.Dispose(); qb = null;
			}

			v.Text = result;

		}






		#endregion

		#region TREE

		/// <summary>
		/// In text-box mode this only refreshes the looked-up text. In drop-down mode it rebuilds
		/// the list and then reselects the current value.
		/// </summary>
		internal void Update(C.ExtendedColumnInfo eci, int i, bool onload) {
			if(width == 0) {
				UpdateValue();
				return;
			}

			// The value is captured before the items are cleared, because without a data source it
			// comes from the current selection.
			string value = eci.ds != null ? eci.ds.Get(eci.DbName(i)).ToString() : ddl.SelectedValue;
			

			string sql = "";

			ddl.Items.Clear();
			// Optional fields get an empty entry with value 0, so "no selection" stays possible.
			if(!eci.RequiredField(i)) {
				ddl.Items.Add(new ListItem("", "0"));
			}


			if(eci.ValuesQuery(i) != 0) {
				C.QueryBuilder qb = new DravaTor.C.QueryBuilder(eci.ValuesQuery(i), eci, eci.user, eci.conn, false);

				if(qb.ID != 0) {

					try {

						bool list = true;

						// Only a query with no condition and no color column can be shown as a
						// tree over pid and pform.
						bool foreign_key_query = qb.DbCondition.Length == 0 && !(qb.ColorColumnInfo.ID > 1);
						string column_dbname2 = qb.ColorColumnInfo.ID <= 1 ? "id" : qb.ColorColumnInfo.Alias;

						Form = qb.FormInfo.ID;

						// Records listed in ssynchronization with beforeid 0 are left out of the
						// list.
						qb.DbCondition.Append(" AND " + qb.FormInfo.DbName + ".id NOT IN (SELECT currentid FROM ssynchronization WHERE form = " + qb.FormInfo.ID + " AND beforeid = 0)");

						qb.ExcludeAllColumns(); qb.Include(qb.ColumnInfo);

						qb.Include(qb.FormInfo.DbName + ".id", "id");

						if(qb.ColorColumnInfo.ID <= 1) {
							qb.Include(qb.FormInfo.DbName + ".pid", "pid");
							qb.Include(qb.FormInfo.DbName + ".pform", "pform");
						} else {
							qb.Include(qb.ColorColumnInfo);
						}

						DataTable dt = Data.Get(sql = qb.GetQuery(0), eci.conn);

						if(qb.Distinct) {
							if(column_dbname2 == "id") {
								DravaTor.C.DataSaverSynchro.DistinctEntries(dt);
							} else {
								DravaTor.C.DataSaverSynchro.DistinctEntries(dt, column_dbname2);
							}
						}

						// A tree is built only if some row's pform equals the form itself, meaning
						// records point to parents in the same form. It starts from the rows whose
						// pid is 0. If there are none, list stays true and a flat list is shown
						// instead.
						if(foreign_key_query) {
							foreach(DataRow dr in dt.Rows) {
								if(Parser.ToInt32(dr["pform"]) == qb.FormInfo.ID) {

									Hashtable hash2 = Data.Hashtable(dt, "pid", true);

									ArrayList row2 = Data.ArrayList(hash2, 0);
									if(row2 == null) break;
									if(list) Tree(hash2, row2, "", new ArrayList(), column_dbname2);
									list = false;
									break;
									
								}
							}
						}
						
						if(list) {
							foreach(DataRow dr in dt.Rows) {
								ddl.Items.Add(new ListItem(eci.user.Translate(dr[0]), dr[column_dbname2].ToString()));
							}
						}


						dt.Dispose(); dt = null;


					} catch(Exception e) {
						DravaTor.C.Log.WriteToLogsDirectory("System", "Read ForeignKey Values * " + sql + " ERROR " + e.Message);
						// On a query error, optional fields get an error entry with value 0 so the
						// failure shows in the list.
						if(!eci.RequiredField(i)) ddl.Items.Add(new ListItem(eci.user.Join("", eci.user.Dictionary[318], "!"), "0")); // SQL error
					} finally {
						qb.Dispose(); qb = null;
					}

				}

			}
			
			if(onload) {
				// On first load, an empty required value takes the first item and is written back
				// to the data source. This keeps the stored value in step with what is shown.
				if(value == null || value.Length == 0 || value == "0") {
					if(eci.RequiredField(i)) {
						if(ddl.Items.Count > 0) {
							value = ddl.Items[0].Value;
							if(eci.ds != null) eci.ds.Set(eci.DbName(i), Parser.ToInt32(value));
						}
					}
				}
			}

			SetValue(eci, i, value);
		}

		

		/// <summary>
		/// Adds each row, then recurses into its children with the row's text plus " / " as prefix.
		/// For example, root A (id 1) with child B (pid 1) gives "A" and "A / B". The ids list
		/// stops a cycle in pid links from recursing forever.
		/// </summary>
		private void Tree(Hashtable hash2, ArrayList rows, string prefix, ArrayList ids, string id_dbname) {
			foreach(DataRow dr in rows) {
				int id = (int)dr["id"];
				ddl.Items.Add(new ListItem(prefix + eci.user.Translate(dr[0]), dr[id_dbname].ToString()));

				ArrayList rows2;
				if((rows2 = Data.ArrayList(hash2, id)) != null && !ids.Contains(id)) {
					ids.Add(id);
					Tree(hash2, rows2, prefix + eci.user.Translate(dr[0]) + " / ", ids, id_dbname);
				}
			}
		}

		#endregion


		private void bt_Click(object sender, System.EventArgs e) { // EDIT
			new DravaTor.C.PageInfo(Page).RunScript(eci.ID(index), false, false, true, null, true);
		}






	}
}
