/*
 * A user control keeps a query id in the text box tb and shows a hyperlink that opens
 * QueryBuilder2.aspx for editing that query. The FillControl methods build the link's client
 * onclick for a view page, form, picker or script, passing the client ids of hl, tb and bt so the
 * popup can update them. Update then sets the link text and tooltip from the current id. Clicking
 * bt posts back and runs Update again with a connection it opens itself.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor
{
    public class QueryBuilder : System.Web.UI.UserControl
    {
        protected HyperLink hl;
        protected HtmlTable Table1;
        protected HtmlImage im;
        protected Button bt;
        protected HtmlGenericControl div;
        protected TextBox tb;

        private void Page_Load(object sender, System.EventArgs e)
        {
        }

        public Button Button
        {
            get
            {
                return bt;
            }
        }

        public HyperLink HyperLink
        {
            get
            {
                return hl;
            }
        }
        
        /// <summary>
        /// Returns a client-side expression for Table1's style.display, for use in generated
        /// script.
        /// </summary>
        public string ClientDisplay
        {
            get
            {
                return Client.ID(Table1) + ".style.display";
            }
        }

        /// <summary>
        /// Shows or hides Table1 through its style.
        /// </summary>
        public bool ServerDisplay
        {
            set
            {
                DravaTor.C.Controls.SetDisplay(Table1.Style, value);
            }
        }

        /// <summary>
        /// 0 means no default; FillControl_ViewPage adds app group and app ids only for a non-zero
        /// value. The value is stored as an attribute on hl.
        /// </summary>
        public int DefaultViewPage
        {
            get
            {
                return Parser.ToInt32(hl.Attributes["DefaultViewPage"]);
            }
            set
            {
                hl.Attributes["DefaultViewPage"] = value.ToString();
            }
        }

        public int DefaultForm
        {
            get
            {
                return Parser.ToInt32(hl.Attributes["DefaultForm"]);
            }
            set
            {
                hl.Attributes["DefaultForm"] = value.ToString();
            }
        }

        /// <summary>
        /// The ot attribute marks the text as overridden, so Update no longer replaces hl.Text.
        /// </summary>
        public string OverrideText
        {
            set
            {
                hl.Text = value;
                hl.Attributes["ot"] = "1";
            }
        }
        
        /// <summary>
        /// Leaves 20 pixels of margin, so a width of 300 sets the div to 280px.
        /// </summary>
        public int Width
        {
            set
            {
                div.Style["WIDTH"] = ( value - 20 ) + "px";
            }
        }

        public int Height
        {
            set
            {
                Table1.Height = value.ToString();
            }
        }

        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
            
            user = DravaTor.C.User.Current;
        }

        private void InitializeComponent()
        {
            this.bt.Click += new System.EventHandler(this.bt_Click);
            this.Load += new System.EventHandler(this.Page_Load);
        }

        DravaTor.C.User user;

        /// <summary>
        /// The query id is the text of tb; the getter goes through Parser.ToInt32, and Update
        /// treats 0 as no query.
        /// </summary>
        public int Query
        {
            get
            {
                return Parser.ToInt32(tb.Text);
            }
            set
            {
                tb.Text = value.ToString();
            }
        }

        public TextBox Query_TextBox
        {
            get
            {
                return tb;
            }
        }

        public void FillControl_ViewPage(string type, DbConnection conn)
        {
            // The pieces ' + id.value + ' are JavaScript concatenation inside a single-quoted
            // string, so the popup receives tb's value at click time rather than at render time.
            string s = Config.Dots2Root + "QueryBuilder2.aspx?query=' + " + Client.ID(tb) + ".value + '&type=" + type + "&hl=" + hl.ClientID + "&tb=" + tb.ClientID + "&update=" + bt.ClientID;

            // Adds the default view page's app group and app ids so the popup can start from them.
            if (DefaultViewPage != 0)
            {
                ViewPageInfo vpi = new ViewPageInfo(DefaultViewPage, conn);
                s += "&appgroup=" + vpi.AppInfo.AppGroupInfo.ID + "&app=" + vpi.AppInfo.ID;
            }

            hl.Attributes["onclick"] = Client.Open(s) + " return false;";
            // Turns off ASP.NET client-side validation for this click, so the postback from bt is
            // not stopped by other validators on the page.
            bt.Attributes["onclick"] = "Page_ValidationActive = false;";

            Update(conn);
        }
        public void FillControl_Form(string type, int form, DbConnection conn)
        {
            string s = Config.Dots2Root + "QueryBuilder2.aspx?query=' + " + Client.ID(tb) + ".value + '&type=" + type + "&hl=" + hl.ClientID + "&tb=" + tb.ClientID + "&update=" + bt.ClientID + "&form=" + form;

            // Same as the view page case, but the app group and app come from the default form.
            if (DefaultForm != 0)
            {
                FormInfo fi = new FormInfo(DefaultForm, conn);
                s += "&appgroup=" + fi.AppInfo.AppGroupInfo.ID + "&app=" + fi.AppInfo.ID;
            }

            hl.Attributes["onclick"] = Client.Open(s) + " return false;";
            bt.Attributes["onclick"] = "Page_ValidationActive = false;";

            Update(conn);
        }

        public void FillControl_Picker(int id, int form, DbConnection conn)
        {
            // Picker links always use type PickerQuery and pass the picker id and the form.
            hl.Attributes["onclick"] = Client.Open(Config.Dots2Root + "QueryBuilder2.aspx?query=' + " + Client.ID(tb) + ".value + '&type=PickerQuery&hl=" + hl.ClientID + "&tb=" + tb.ClientID + "&update=" + bt.ClientID + "&picker=" + id + "&form=" + form) + " return false;";
            bt.Attributes["onclick"] = "Page_ValidationActive = false;";

            Update(conn);
        }

        public void FillControl_Script(string type, int form, DbConnection conn)
        {
            hl.Attributes["onclick"] = Client.Open(Config.Dots2Root + "QueryBuilder2.aspx?query=' + " + Client.ID(tb) + ".value + '&type=" + type + "&hl=" + hl.ClientID + "&tb=" + tb.ClientID + "&update=" + bt.ClientID + "&form=" + form) + " return false;";
            bt.Attributes["onclick"] = "Page_ValidationActive = false;";

            Update(conn);
        }

        /// <summary>
        /// With id 0 it shows the dictionary placeholder text; otherwise it shows other text with
        /// the query's title as the tooltip. Text set through OverrideText is kept in both cases. A
        /// null conn is replaced by a connection opened and closed here.
        /// </summary>
        public void Update(DbConnection conn)
        {
            int queryid = Parser.ToInt32(tb.Text);

            if (queryid == 0)
            {
                if (hl.Attributes["ot"] == null)
                {
                    hl.Text = user.Dictionary[632];
                }
                hl.Attributes["onmouseover"] = ToolTip.OnMouseOver_Updatable(Html.InNobr(Parser.ToUpper(user.Dictionary[492], true)));
            }
            else
            {
                // Only a connection opened here is closed at the end; a caller's connection is
                // left open.
                bool mustClose = conn == null;

                if (mustClose)
                {
                    conn = new DbConnection(Conn.ConnectionString);
                    conn.Open();
                }

                DravaTor.C.QueryBuilder qb = new DravaTor.C.QueryBuilder(queryid, user, conn);

                if (hl.Attributes["ot"] == null)
                {
                    hl.Text = user.Dictionary[582];
                }
                hl.Attributes["onmouseover"] = ToolTip.OnMouseOver_Updatable(qb.Title());
                qb.Dispose();
                qb = null;

                if (mustClose)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Passes null, so Update opens its own connection to read the new query's title.
        /// </summary>
        private void bt_Click(object sender, System.EventArgs e)
        {
            Update(null);
        }
    }
}
