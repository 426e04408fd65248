/*
 * Hosts a combo box that edits one column described by an ExtendedColumnInfo. InitControl records
 * client ids and keeps eci and the column index, which Page_Load and bt_Click use later.
 * FillControl lays out the tables, appends client event scripts, sets up picker, button and help,
 * then calls Update. Update rebuilds the item list from a semicolon list or a query, may store a
 * first-item default into eci.ds, and selects the stored value through SetValue.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace DravaTor {
    public class _ComboBox : System.Web.UI.UserControl {
        protected System.Web.UI.WebControls.Button bt;
        protected System.Web.UI.WebControls.Literal lHelp, f0, f1;
        protected HtmlTable Table1, Table2;
        protected HtmlAnchor p;
        protected HtmlImage imp;
        protected ComboBox cb;
        protected HtmlGenericControl lbl;
        protected Literal snap, snap2, f2, js;
        protected HtmlAnchor a;
        /// <summary>
        /// Stays null and index stays 0 until InitControl runs.
        /// </summary>
        DravaTor.C.ExtendedColumnInfo eci = null;
        int index;

        private void Page_Load(object sender, EventArgs e) {
            // Skipped when InitControl was never called on this instance.
            if (eci != null) eci.SetupSnap(index, snap, snap2, Table1, f0, f1, lHelp);
        }

        public System.Web.UI.HtmlControls.HtmlTable _Table2 { get { return Table2; } }
        public System.Web.UI.WebControls.DropDownList DropDownList { get { return cb.DropDownList; } }

        internal void LoadDefaultValue(DravaTor.C.ExtendedColumnInfo eci, int i, int id) {
            // Writes the default only when id is 0 or Default_UseEver(i) holds; otherwise the
            // stored value is kept.
            if (id == 0 || eci.Default_UseEver(i)) eci.ds.Set(eci.DbName(i), eci.DefaultValue(i, null, null, null));
        }
        internal void SetValue(DravaTor.C.ExtendedColumnInfo eci, int i, String value) {
            // A non-empty value missing from the list is inserted at index 0 with translated text
            // so that cb.Value can select it; an empty value never adds an item.
            if (value.Length > 0 && cb.Items.FindByValue(value) == null) cb.Items.Insert(0, new ListItem(eci.user.Translate(value), value));
            cb.Value = value;
        }
        internal void SetValue(DravaTor.C.ExtendedColumnInfo eci, int i) {
            SetValue(eci, i, eci.ds.Get(eci.DbName(i)).ToString());
        }
        public String GetValue() {
            // Trimmed, so leading and trailing spaces are dropped.
            return cb.Value.Trim();
        }
        internal void InitControl(DravaTor.C.ExtendedColumnInfo eci, int i) {
            cb.EditMode = eci.EditMode(i);
            // Registers the client ids of cb, Table1 and lbl under column i.
            eci.SaveControl(i, cb.ClientID, Table1.ClientID, lbl.ClientID);
            this.eci = eci; index = i;
            // The validator is enabled only for required columns and is given Name(i).
            if (eci.RequiredField(i)) cb.EnableValidator(eci.Name(i));
        }

        internal void FillControl(DravaTor.C.ExtendedColumnInfo eci, int i, bool saveEnabled) {
            eci.SetupFirst(Table1, Table2, f0, f1, a, lbl, i);
            DravaTor.C.Controls.Fill(lbl, cb);
            cb.SetTabIndex(ref eci.TabIndex); cb.Width = eci.Width(i); cb.MaxLength = eci.MaxLength(i);
            String s;
            // Each script is appended only when its text is non-empty after variable replacement.
            if ((s = eci.ReplaceVariables(eci.OnBlur(i), true)).Length > 0) cb.OnBlur += s;
            if ((s = eci.ReplaceVariables(eci.OnChange(i), true)).Length > 0) cb.OnChange += s;
            if ((s = eci.ReplaceVariables(eci.OnClick(i), true)).Length > 0) cb.OnClick += s;
            if ((s = eci.ReplaceVariables(eci.OnFocus(i), true)).Length > 0) cb.OnFocus += s;
            eci.SetupPicker(cb, i, p, imp, Table2, 1, false);
            eci.SetupButton(i, bt, Table2, 2, js);
            eci.SetupHelp(i, lHelp, true, f2, false);
            // Cells 1 and 2 of the first row of Table2 are the positions handed to SetupPicker and
            // SetupButton, so both are hidden when saving is disabled.
            if (!saveEnabled) cb.Enabled = Table2.Rows[0].Cells[1].Visible = Table2.Rows[0].Cells[2].Visible = false;
            Update(eci, i, true);
        }

        internal void Update(DravaTor.C.ExtendedColumnInfo eci, int i, bool onload) {
            // The value is read before Items.Clear so the current selection survives the rebuild;
            // cb.Value is used when eci.ds is null.
            String value = eci.ds != null ? eci.ds.Get(eci.DbName(i)).ToString() : cb.Value;
            cb.Items.Clear();
            // A blank first entry is offered only when the column is neither in edit mode nor
            // required.
            if (!eci.EditMode(i) && !eci.RequiredField(i)) cb.Items.Add(String.Empty);
            String s, ss;
            switch (eci.ValuesType(i)) {
                // For type 0, "a;b" gives two items whose text is translated and whose value stays
                // raw; types other than 0 and 1 add nothing.
                case 0: s = eci.ReplaceVariables(eci.Values(i), false);
                    if (s.Length > 0) {
                        foreach (String ss1 in s.Split(';')) {
                            ss = ss1; cb.Items.Add(new ListItem(eci.user.Translate(ss), ss));
                        }
                    }
                    break;
                case 1: eci.SetQueryValues(i, cb.Items); break;
            }
            // Because required columns get no blank entry, item 0 here is a real choice, and it is
            // written back to eci.ds.
            if (onload && value.Length == 0 && eci.ds != null && !eci.EditMode(i) && eci.RequiredField(i) && cb.Items.Count > 0)
                eci.ds.Set(eci.DbName(i), value = cb.Items[0].Value);
            SetValue(eci, i, value);
        }

        protected override void OnInit(EventArgs e) {
            // Handlers are wired before base.OnInit, so Page_Load is attached before Load fires.
            InitializeComponent(); base.OnInit(e);
        }
        private void InitializeComponent() {
            bt.Click += new System.EventHandler(this.bt_Click);
            this.Load += new System.EventHandler(this.Page_Load);
        }
        private void bt_Click(object sender, System.EventArgs e) {
            // Uses the index kept by InitControl to select the column's ID.
            new DravaTor.C.PageInfo(this.Page).RunScript(eci.ID(index), false, false, true, null, true);
        }
    }
}
