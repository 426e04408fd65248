/*
 * Implements a two-list picker for choosing and ordering view pages, and on the first request it
 * loads its own data from the database. ListBox1 offers the available pages and ListBox2 holds the
 * chosen ones. Client script moves, deletes, reorders, renames and inserts separator entries, then
 * writes ListBox2's values and texts into tbValues and tbTexts, joined by "[*VS*]". Update runs on
 * every load, after any first-request fill, and rebuilds both lists from the lbAvailable snapshot
 * and those strings. Selected converts the strings to and from a table with a sort order.
 */
namespace DravaTor
{
    using System;
    using System.Data;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;


    using DravaTor.C;

    public class MultiListBox_ViewPage : UserControl
    {
        protected ListBox ListBox2;
        protected Label lblSelected;
        protected ListBox ListBox1;
        protected HtmlTable Table1;
        /// <summary>
        /// Snapshot of ListBox1 taken after the first-request fill; Update restores ListBox1 from
        /// it.
        /// </summary>
        protected ListBox lbAvailable;
        protected HtmlTable Table3;
        protected HtmlTable Table2;
        protected Label lblViewPage;
        protected Label lblAppGroup;
        protected Label lblApp;
        protected ListBox lbAppGroups, lbApps;
        protected TextBox tbValues, tbTexts;
        protected HtmlInputButton bt, btRename;
        protected HtmlImage imnr, impr, imur, imdr, ims;
        protected HtmlAnchor right, left, up, down, separator;
        protected Literal l;

        #region Properties

        public DataTable Selected
        {
            get
            {
                DataTable result = new DataTable();
                result.Columns.Add("sortid", typeof(int));
                result.Columns.Add("viewpage", typeof(int));
                result.Columns.Add("name");
                // The escaped separator is split literally; empty text yields no rows rather than
                // one empty row.
                string[] ss = tbValues.Text.Length != 0 ? Regex.Split(tbValues.Text, Regex.Escape("[*VS*]")) : new string[0], tt = tbTexts.Text.Length != 0 ? Regex.Split(tbTexts.Text, Regex.Escape("[*VS*]")) : new string[0];
                // Example: tbValues "4[*VS*]-1" gives rows (1, 4, …) and (2, -1, dashes), so
                // separators come back with viewpage -1.
                for (int i = 0; i < ss.Length; i++) result.Rows.Add(i + 1, ss[i], tt[i]);
                return result;
            }
            set
            {
                // Joins the viewpage and name columns row by row, separator between items; zero
                // rows leave both boxes empty.
                tbValues.Text = tbTexts.Text = "";
                for (int i = 0; i < value.Rows.Count; i++)
                {
                    if (tbValues.Text.Length != 0)
                    {
                        tbValues.Text += "[*VS*]";
                        tbTexts.Text += "[*VS*]";
                    }
                    tbValues.Text += value.Rows[i]["viewpage"].ToString();
                    tbTexts.Text += value.Rows[i]["name"].ToString();
                }
            }
        }

        #endregion

        private void Page_Load(object sender, System.EventArgs e)
        {
            User user = User.Current;
            // Filling and client wiring happen only on the first request; postbacks run only
            // Update and the label text.
            if (!Page.IsPostBack)
            {
                // Opened for the fill and closed at the end of this block.
                DbConnection conn = new DbConnection(Conn.ConnectionString);
                conn.Open();
                // The argument before user is true only for users without administrator rights.
                ViewPagePicker.FillControl_Favorites(false, lbAppGroups, lbApps, ListBox1, ListBox2, l, !(user.AdministratorRights), user, conn);
                lbAvailable.Items.Clear();
                for (int i = 0; i < ListBox1.Items.Count; i++) lbAvailable.Items.Add(ListBox1.Items[i]);

                btRename.Value = user.Dictionary[781];
                // Disables renaming when nothing is selected or the selected entry is a separator
                // with value -1.
                string enabled = C.Client.ID(btRename) + ".disabled = " + C.Client.ID(ListBox2) + ".selectedIndex == -1 || ddl_SelectedItem_Value(" + C.Client.ID(ListBox2) + ") == '-1';";
                btRename.Attributes["onclick"] = C.Client.Open("MultiListBox_RenameItem.aspx?title=" + user.Dictionary[344] + "&error=" + user.Dictionary[343] + "&lb=" + ListBox2.ClientID + "&bt=" + bt.ClientID);
                ListBox2.Attributes["onchange"] = enabled;
                if (DomLib.IsIE)
                {
                    imnr.Attributes["ondblclick"] = imdr.Attributes["ondblclick"] = imur.Attributes["ondblclick"] = impr.Attributes["ondblclick"] = ims.Attributes["ondblclick"] = "this.click();";
                }
                imnr.Style["cursor"] = impr.Style["cursor"] = imur.Style["cursor"] = imdr.Style["cursor"] = ims.Style["cursor"] = DomLib.Hand;

                StringBuilder sb = new StringBuilder();
                C.Client.JavaScript1(sb);
                sb.Append(enabled);
                C.Client.JavaScript2(sb);
                // Appended to l, which ViewPagePicker also received, so its existing text is kept.
                l.Text += sb.ToString();

                // Shared statement that rewrites tbValues and tbTexts from ListBox2, appended to
                // every action that changes the list.
                string update = C.Client.ID(tbValues) + ".value = lb_Items_JoinValues(" + C.Client.ID(ListBox2) + "); " + C.Client.ID(tbTexts) + ".value = lb_Items_JoinTexts(" + C.Client.ID(ListBox2) + "); ";
                right.Attributes["onclick"] = ListBox1.Attributes["ondblclick"] = "lb_Items_Move(" + C.Client.ID(ListBox1) + ", " + C.Client.ID(ListBox2) + ", false, false, null); " + update + "return false;";
                right.Title = user.Dictionary[846];
                // After deleting, a change event is fired on lbApps and the rename state is
                // rechecked.
                left.Attributes["onclick"] = ListBox2.Attributes["ondblclick"] = "lb_Items_Delete(" + C.Client.ID(ListBox2) + "); " + update + "fireEvent2(" + C.Client.ID(lbApps) + ", 'change'); " + enabled + " return false;";
                left.Title = user.Dictionary[281];
                bt.Attributes["onclick"] = C.Client.ID(tbTexts) + ".value = lb_Items_JoinTexts(" + C.Client.ID(ListBox2) + ");";
                up.Attributes["onclick"] = "lb_Items_MoveUp(" + C.Client.ID(ListBox2) + "); " + update + "return false;";
                up.Title = user.Dictionary[596];
                down.Attributes["onclick"] = "lb_Items_MoveDown(" + C.Client.ID(ListBox2) + "); " + update + "return false;";
                down.Title = user.Dictionary[593];

                bool keyDown = DomLib.IsIE || DomLib.IsSafari;
                ListBox2.Attributes[keyDown ? "onkeydown" : "onkeyup"] = "if (event.keyCode == 33) {" + up.Attributes["onclick"] + "} if (event.keyCode == 34) {" + down.Attributes["onclick"] + "}";
                if (!keyDown) ListBox2.Attributes["onkeypress"] = "if (this.sI != null) return false; this.sI = this.selectedIndex;";

                // Inserts an option with value -1 and dashed text at the selected position, or at
                // the end when nothing is selected, then rewrites the text boxes.
                separator.Attributes["onclick"] = "var lb = " + C.Client.ID(ListBox2) + ", index = lb.selectedIndex; if (index == -1) index = lb.options.length; var o = ddl_AddOption(lb, index); o.value = '-1'; innerText2(o, '-------------------------'); " + update + "return false;";
                separator.Title = user.Dictionary[633];

                conn.Close();
                conn.Dispose();
            }
            // Runs after the first-request fill, so values already in tbValues, for example from
            // the Selected setter, are moved into ListBox2.
            this.Update();

            this.lblAppGroup.Text = user.Dictionary[66];
            this.lblApp.Text = user.Dictionary[63];
            this.lblViewPage.Text = user.Dictionary[1038];
            this.lblSelected.Text = user.Dictionary[850];
        }

        /// <summary>
        /// Same rebuild as the view-field picker, except that separator entries are kept: available
        /// 3, 4 and tbValues "4[*VS*]-1[*VS*]9" leave ListBox1 with 3 and ListBox2 with 4 and the
        /// separator, while 9 is dropped.
        /// </summary>
        public void Update()
        {
            string[] ss = tbValues.Text.Length != 0 ? Regex.Split(tbValues.Text, Regex.Escape("[*VS*]")) : new string[0], tt = tbTexts.Text.Length != 0 ? Regex.Split(tbTexts.Text, Regex.Escape("[*VS*]")) : new string[0];
            string s1 = Request.Form[ListBox1.UniqueID];
            ListBox1.Items.Clear();
            for (int i = 0; i < lbAvailable.Items.Count; i++) ListBox1.Items.Add(lbAvailable.Items[i]);
            string s2 = Request.Form[ListBox2.UniqueID];
            ListBox2.Items.Clear();
            for (int i = 0; i < ss.Length; i++)
            {
                ListItem item = ListBox1.Items.FindByValue(ss[i]);
                // A value of -1 is a separator, kept although it is never in the available list;
                // for it item is null.
                if (item != null || ss[i] == "-1")
                {
                    ListBox2.Items.Add(new ListItem(tt[i], ss[i]));
                    ListBox1.Items.Remove(item);
                }
            }
            ListBox1.ClearSelection();
            C.Controls.lb_SelectValue(ListBox1, s1);
            ListBox2.ClearSelection();
            C.Controls.lb_SelectValue(ListBox2, s2);
        }

        public HtmlTable Table { get { return Table1; } }

        override protected void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        void InitializeComponent()
        {
            this.Load += new EventHandler(this.Page_Load);
        }
    }
}
