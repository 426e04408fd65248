/*
 * Renders one form column as a radio-button list and reads the chosen value back. InitControl
 * registers the client IDs and keeps eci and the column index, which Page_Load (snap setup) and
 * bt_Click later use. FillControl lays out the row, sets tab order, the client click script,
 * picker, button and help, then calls Update. Update rebuilds the items from a semicolon list or a
 * query and reselects the stored value through SetValue. GetValue returns the selected value after
 * RemoveUnsafeTags.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor.C;

namespace DravaTor
{
	/// <summary>
	/// Summary description for _Radio.
	/// </summary>
	public class _Radio : UserControl
	{
		// CONTROLS/DESIGNER
		protected Button bt;
		protected RadioButtonList rbl;
		protected Literal lHelp, f0, f1;
		protected HtmlTable Table1, Table2;
		protected HtmlAnchor p;
        protected HtmlImage imp;
		protected HtmlGenericControl lbl;
		protected Literal snap, snap2;
		protected Literal f2, js;
		protected HtmlAnchor a;
		
		// INSTANCE MEMBERS
		private ExtendedColumnInfo eci = null;
		/// <summary>
		/// Column position inside eci, stored by InitControl so Page_Load and bt_Click can address
		/// the same column later.
		/// </summary>
		private int index;

		private void Page_Load(object sender, EventArgs e)
		{
			// eci is only set by InitControl, so a control that was never initialised skips snap
			// setup.
			if (eci != null)
			{
				eci.SetupSnap(index, snap, snap2, Table1, f0, f1, lHelp);
			}
		}

		public HtmlTable _Table2
		{
			get { return Table2; }
		}

		internal void LoadDefaultValue(ExtendedColumnInfo eci, int i, int id)
		{
			// The default is written into the data source only for a new record (id 0) or when the
			// column's default must always apply.
			if (id == 0 || eci.Default_UseEver(i)) eci.ds.Set(eci.DbName(i), eci.DefaultValue(i, null, null, null));
		}

		internal void SetValue(ExtendedColumnInfo eci, int i, string value)
		{
			// A stored value that is not among the items is inserted at the top with translated
			// text, so it can still show as selected; an empty value adds nothing.
			if (value.Length != 0 && rbl.Items.FindByValue(value) == null)
			{ // Additional values: save & reload
				rbl.Items.Insert(0, new ListItem(eci.user.Translate(value), value));
			}
			C.Controls.rbl_SelectValue(rbl, value);
		}

		internal void SetValue(ExtendedColumnInfo eci, int i)
		{
			SetValue(eci, i, eci.ds.Get(eci.DbName(i)).ToString());
		}

		public string GetValue()
		{
			return eci.user.RemoveUnsafeTags(rbl.SelectedValue);
		}

		internal void InitControl(ExtendedColumnInfo eci, int i)
		{
			eci.SaveControl(i, rbl.ClientID, Table1.ClientID, lbl.ClientID);
			this.eci = eci; index = i;
			if (eci.RequiredField(i)) Table2.Rows[0].Cells[0].Controls.Add(Validation.RequiredField(rbl, eci.Name(i)));
		}

		internal void FillControl(ExtendedColumnInfo eci, int i, bool saveEnabled)
		{
			eci.SetupFirst(Table1, Table2, f0, f1, a, lbl, i);
			C.Controls.Fill(lbl, rbl);
			// Only the first control in tab order (index 1) gets client focus on load; the
			// post-increment then hands the next index to the following control.
			if (eci.TabIndex == 1) eci.conn.ClientEvents.OnLoad.Append(Client.Focus(rbl));
			rbl.TabIndex = eci.TabIndex++;
			rbl.Style["margin-top"] = DomLib.IsOpera ? "4px" : DomLib.IsSafari ? "1px" : "0px";
			if (eci.Alignment(i) == 1) rbl.RepeatDirection = RepeatDirection.Horizontal;
            string onclick = eci.ReplaceVariables(eci.OnClick(i), true);
			// The script runs only when the click target is an INPUT, that is the radio button
			// itself, so clicks on the surrounding list markup do not fire it.
			if (onclick.Length != 0) rbl.Attributes["onclick"] = "if (srcElement2(event).tagName == 'INPUT') { " + onclick + " }";
			eci.SetupPicker(null, i, p, imp, Table2, 1, false);
			eci.SetupButton(i, bt, Table2, 2, js);
			eci.SetupHelp(i, lHelp, true, f2, false);			
			// The chained assignment disables the list and hides Table2 cells 1 and 2, the cells
			// given to SetupPicker and SetupButton above.
			if (!saveEnabled) rbl.Enabled = Table2.Rows[0].Cells[1].Visible = Table2.Rows[0].Cells[2].Visible = false;
			Update(eci, i);
		}

		internal void Update(ExtendedColumnInfo eci, int i)
		{
			// The current value is read before Items.Clear so it can be reselected after the
			// rebuild; without a data source the existing selection is kept.
			string value = eci.ds != null ? eci.ds.Get(eci.DbName(i)).ToString() : rbl.SelectedValue;
			rbl.Items.Clear();
			string values;
			switch (eci.ValuesType(i))
			{
				case 0: // custom
					values = eci.ReplaceVariables(eci.Values(i), false);
					if (values.Length != 0)
					{
						// For example "Yes;No" gives two items whose values stay "Yes" and "No"
						// while their display text is translated.
						foreach (string value1 in values.Split(';'))
						{
							rbl.Items.Add(new ListItem(eci.user.Translate(value1), value1));
						}
					}
					break;
				case 1: // query
                    eci.SetQueryValues(i, rbl.Items);
					break;
			}
			SetValue(eci, i, value);
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{
			bt.Click += new EventHandler(bt_Click);
			this.Load += new EventHandler(this.Page_Load);
		}
		#endregion

		private void bt_Click(object sender, EventArgs e)
		{
			// Runs the script of the column saved by InitControl.
			new PageInfo(Page).RunScript(eci.ID(index), false, false, true, null, true);
		}
	}
}
