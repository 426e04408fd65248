/*
 * Implements a two-list picker for choosing and ordering view fields: ListBox1 offers the
 * available fields and ListBox2 holds the chosen ones. Client script injected here moves, removes,
 * reorders and renames items in the browser, and after each change it writes ListBox2's values and
 * texts into tbValues and tbTexts, joined by "[*VS*]". A FillControl overload fills the lists and
 * copies ListBox1 into lbAvailable. On every load, Update rebuilds both lists from lbAvailable and
 * the two text boxes. The Selected property converts between those joined strings and rows that
 * carry a sort order.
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

    public class MultiListBox_ViewField : UserControl
    {
        protected ListBox ListBox2;
        protected Label lblSelected;
        protected ListBox ListBox1;
        protected HtmlTable Table1;
        /// <summary>
        /// Full set of available items, copied from ListBox1 in FillControl(User); Update restores
        /// ListBox1 from it on every load.
        /// </summary>
        protected ListBox lbAvailable;
        protected HtmlTable Table3;
        protected HtmlTable Table2;
        protected Label lblViewPage;
        protected Label lblApp;
        protected ListBox lbAppGroups, lbApps;
        /// <summary>
        /// These hold ListBox2's values and texts joined with "[*VS*]", rewritten by client script
        /// after each change; Update and Selected read the selection back from them.
        /// </summary>
        protected TextBox tbValues, tbTexts;
        protected HtmlInputButton bt, btRename;
        protected Label lblViewField;
        protected ListBox lbViewPages;
        protected Literal l2;
        protected HtmlImage imnr, impr, imur, imdr;
        protected HtmlAnchor right, left, up, down;
        protected Label lblAppGroup;
        protected Literal l;

        #region Properties

        public ListBox lb_AppGroups { get { return lbAppGroups; } }
        public ListBox lb_Apps { get { return lbApps; } }
        public ListBox lb_ViewPages { get { return lbViewPages; } }
        public ListBox lb_ViewFields { get { return ListBox1; } }

        public DataView Selected
        {
            get
            {
                DataTable result = new DataTable();
                result.Columns.Add("sortid", typeof(int));
                result.Columns.Add("viewfield", typeof(int));
                result.Columns.Add("name");
                // Regex.Escape is needed because "[" and "*" are regex metacharacters. Empty text
                // gives no rows instead of the single empty string that Regex.Split would return.
                // Example: tbValues "12[*VS*]7" with tbTexts "Name[*VS*]Date" gives rows (1, 12,
                // Name) and (2, 7, Date).
                string[] ss = tbValues.Text.Length != 0 ? Regex.Split(tbValues.Text, Regex.Escape("[*VS*]")) : new string[0], tt = tbTexts.Text.Length != 0 ? Regex.Split(tbTexts.Text, Regex.Escape("[*VS*]")) : new string[0];
                // sortid is the 1-based position in ListBox2; each value must convert to an
                // integer for the int-typed viewfield column.
                for (int i = 0; i < ss.Length; i++) result.Rows.Add(i + 1, ss[i], tt[i]);
                return result.DefaultView;
            }
            set
            {
                // Rebuilds both strings from the view's viewfield and name columns, putting the
                // separator before every item after the first; an empty view leaves both boxes
                // empty.
                tbValues.Text = tbTexts.Text = "";
                for (int i = 0; i < value.Count; i++)
                {
                    if (tbValues.Text.Length != 0)
                    {
                        tbValues.Text += "[*VS*]";
                        tbTexts.Text += "[*VS*]";
                    }
                    tbValues.Text += value[i]["viewfield"].ToString();
                    tbTexts.Text += value[i]["name"].ToString();
                }
            }
        }

        #endregion

        private void Page_Load(object sender, System.EventArgs e)
        {
            // Runs on every load so that moves made by client script, recorded only in tbValues
            // and tbTexts, show up in the server-side lists.
            this.Update();

            User user = User.Current;
            this.lblAppGroup.Text = user.Dictionary[66];
            this.lblApp.Text = user.Dictionary[63];
            this.lblViewPage.Text = user.Dictionary[1038];
            this.lblViewField.Text = user.Dictionary[176];
            this.lblSelected.Text = user.Dictionary[850];
        }

        /// <summary>
        /// Restores ListBox1 from lbAvailable, then moves each value listed in tbValues that is
        /// still available into ListBox2, in the listed order and with its text from tbTexts;
        /// unknown values are dropped. Example: available 5, 7, 9 and tbValues "7[*VS*]3" leave
        /// ListBox1 with 5 and 9 and ListBox2 with 7.
        /// </summary>
        void Update()
        {
            string[] ss = tbValues.Text.Length != 0 ? Regex.Split(tbValues.Text, Regex.Escape("[*VS*]")) : new string[0], tt = tbTexts.Text.Length != 0 ? Regex.Split(tbTexts.Text, Regex.Escape("[*VS*]")) : new string[0];
            // Posted selections are read before the lists are cleared and reapplied at the end, so
            // highlighted items survive the rebuild.
            string s1 = Request.Form[ListBox1.UniqueID];
            ListBox1.Items.Clear();
            for (int i = 0; i < lbAvailable.Items.Count; i++) ListBox1.Items.Add(lbAvailable.Items[i]);
            string s2 = Request.Form[ListBox2.UniqueID];
            ListBox2.Items.Clear();
            for (int i = 0; i < ss.Length; i++)
            {
                ListItem item = ListBox1.Items.FindByValue(ss[i]);
                if (item != null)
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

        /// <summary>
        /// Loads the lists from the database through ViewFieldPicker, then snapshots and wires them
        /// through FillControl(User).
        /// </summary>
        internal void FillControl(bool translate, User user, DbConnection conn)
        {
            ViewFieldPicker.FillControl(lbAppGroups, lbApps, lbViewPages, ListBox1, ListBox2, l, translate, user, conn);
            FillControl(user);
        }

        /// <summary>
        /// Fills the lists from another instance instead of the database; each of this control's
        /// lists is passed next to its counterpart in mlb.
        /// </summary>
        public void FillControl(MultiListBox_ViewField mlb, User user)
        {
            ViewFieldPicker.FillControl(lbAppGroups, mlb.lb_AppGroups, lbApps, mlb.lb_Apps, lbViewPages, mlb.lb_ViewPages, ListBox1, mlb.lb_ViewFields, ListBox2, l);
            FillControl(user);
        }

        /// <summary>
        /// Must follow the list filling in both public overloads, because it snapshots the filled
        /// ListBox1 into lbAvailable before attaching the client script.
        /// </summary>
        void FillControl(User user)
        {
            lbAvailable.Items.Clear();
            for (int i = 0; i < ListBox1.Items.Count; i++) lbAvailable.Items.Add(ListBox1.Items[i]);

            btRename.Value = user.Dictionary[781];
            // Script statement that disables the rename button while nothing in ListBox2 is
            // selected; it is reused in onchange, after deletions and in the startup script in l2.
            string enabled = C.Client.ID(btRename) + ".disabled = " + C.Client.ID(ListBox2) + ".selectedIndex == -1;";
            // The rename dialog receives the localized title and error text plus the client IDs of
            // ListBox2 and bt.
            btRename.Attributes["onclick"] = C.Client.Open("MultiListBox_RenameItem.aspx?title=" + user.Dictionary[741] + "&error=" + user.Dictionary[740] + "&lb=" + ListBox2.ClientID + "&bt=" + bt.ClientID);
            ListBox2.Attributes["onchange"] = enabled;
            if (DomLib.IsIE)
            {
                // In Internet Explorer a double-click on an arrow image also calls its click().
                imnr.Attributes["ondblclick"] = imdr.Attributes["ondblclick"] = imur.Attributes["ondblclick"] = impr.Attributes["ondblclick"] = "this.click();";
            }
            imnr.Style["cursor"] = impr.Style["cursor"] = imur.Style["cursor"] = imdr.Style["cursor"] = DomLib.Hand;

            StringBuilder sb = new StringBuilder();
            C.Client.JavaScript1(sb);
            sb.Append(enabled);
            C.Client.JavaScript2(sb);
            l2.Text = sb.ToString();

            // Moving right, by link or by double-click in ListBox1, is followed by rewriting
            // tbValues and tbTexts from ListBox2; the delete, up and down actions do the same, so
            // the text boxes mirror ListBox2.
            right.Attributes["onclick"] = ListBox1.Attributes["ondblclick"] = "lb_Items_Move(" + C.Client.ID(ListBox1) + ", " + C.Client.ID(ListBox2) + ", false, false, null); " + C.Client.ID(tbValues) + ".value = lb_Items_JoinValues(" + C.Client.ID(ListBox2) + "); " + C.Client.ID(tbTexts) + ".value = lb_Items_JoinTexts(" + C.Client.ID(ListBox2) + "); return false;";
            right.Title = user.Dictionary[846];
            // After deleting, a change event is fired on lbViewPages, and the rename state is
            // rechecked because the selection may be gone.
            left.Attributes["onclick"] = ListBox2.Attributes["ondblclick"] = "lb_Items_Delete(" + C.Client.ID(ListBox2) + "); " + C.Client.ID(tbValues) + ".value = lb_Items_JoinValues(" + C.Client.ID(ListBox2) + "); " + C.Client.ID(tbTexts) + ".value = lb_Items_JoinTexts(" + C.Client.ID(ListBox2) + "); fireEvent2(" + C.Client.ID(lbViewPages) + ", 'change'); " + enabled + " return false;";
            left.Title = user.Dictionary[281];
            // bt only refreshes tbTexts, since a rename changes an item's text but not its value.
            bt.Attributes["onclick"] = C.Client.ID(tbTexts) + ".value = lb_Items_JoinTexts(" + C.Client.ID(ListBox2) + ");";
            up.Attributes["onclick"] = "lb_Items_MoveUp(" + C.Client.ID(ListBox2) + "); " + C.Client.ID(tbValues) + ".value = lb_Items_JoinValues(" + C.Client.ID(ListBox2) + "); " + C.Client.ID(tbTexts) + ".value = lb_Items_JoinTexts(" + C.Client.ID(ListBox2) + "); return false;";
            up.Title = user.Dictionary[596];
            down.Attributes["onclick"] = "lb_Items_MoveDown(" + C.Client.ID(ListBox2) + "); " + C.Client.ID(tbValues) + ".value = lb_Items_JoinValues(" + C.Client.ID(ListBox2) + "); " + C.Client.ID(tbTexts) + ".value = lb_Items_JoinTexts(" + C.Client.ID(ListBox2) + "); return false;";
            down.Title = user.Dictionary[593];

            bool keyDown = DomLib.IsIE || DomLib.IsSafari;
            // Key codes 33 and 34 (Page Up, Page Down) reuse the up and down handlers; IE and
            // Safari handle them on keydown, other browsers on keyup.
            ListBox2.Attributes[keyDown ? "onkeydown" : "onkeyup"] = "if (event.keyCode == 33) {" + up.Attributes["onclick"] + "} if (event.keyCode == 34) {" + down.Attributes["onclick"] + "}";
            // Other browsers also get a keypress handler that stores selectedIndex in sI the first
            // time and cancels later keypresses while sI is set.
            if (!keyDown) ListBox2.Attributes["onkeypress"] = "if (this.sI != null) return false; this.sI = this.selectedIndex;";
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
