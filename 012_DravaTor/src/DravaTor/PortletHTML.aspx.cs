/*
 * Shows a portlet's HTML, taken from the view field's Default text. Update replaces the #viewpage#
 * placeholder in that text, runs C.StringAnalyzer.Eval on it and puts the result in a Literal. The
 * special value #usersonline# skips the placeholder step, and after evaluation the output is cut
 * down to an inner table. InitControl must run before FillControl, which calls Update.
 */
namespace DravaTor
{
    using System;
    using System.Data;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using Controls = DravaTor.C.Controls;
    using DravaTor.C;

    public class PortletHTML : UserControl
    {
        protected HtmlTable t0;
        protected HtmlTable t1;
        protected HtmlGenericControl h4;
        protected Literal l;

        private C.ViewFieldInfo vfi;
        private DbConnection conn;
        private C.User user;

        private void Page_Load(object sender, System.EventArgs e)
        {
			if (!this.Page.IsPostBack && C.Sys.FlatDesign) t0.Rows[0].Cells[1].Visible = t0.Rows[1].Visible = false;
        }
        #region Web Form Designer generated code

		internal void InitControl(DataRow portlet, C.ViewFieldInfo vfi, C.User user, DbConnection conn)
        {
            h4.EnableViewState = false;
            h4.InnerHtml = Html.InNobr(portlet["name"].ToString());
            this.vfi = vfi;
            this.conn = conn;
            this.user = user;
        }

		internal void FillControl()
        {
            if (!this.Page.IsPostBack)
            {
                C.Client.InitMenuTable(t1, conn);
            }
            // Any portlet other than the users-online one gets the gempty class on the first cell
            // of row 1 of the menu table.
            if (vfi.Default != "#usersonline#")
            {
                ((HtmlControl) t1.Rows[1].Cells[0]).Attributes["class"] = "gempty";
            }
            Update();
        }

		internal void Update()
		{
            // The marker is checked before Eval, because Eval rewrites vfi.Default in place. A
            // later Update call therefore sees the evaluated text, not the marker.
            bool usersOnline = vfi.Default == "#usersonline#";
            if (!usersOnline) vfi.Default = vfi.Default.Replace("#viewpage#", vfi.ViewPage.ToString());
            C.StringAnalyzer.Eval(ref vfi.Default, null, null, null, null, null, false, false, user, conn);
            if (usersOnline)
            {
                // The search starts at index 1, so a "<table" at index 0 is skipped. For
                // "<table><td><table a>..</table><table b>..</table></td></table>", tablePos finds
                // "<table a>", tablePos1 finds "<table b>", and the text kept runs from "<table
                // b>" up to the last "</td>".
                int tablePos = vfi.Default.IndexOf("<table", 1);
                	if (tablePos != -1)
                {
                    int tablePos1 = vfi.Default.IndexOf("<table", tablePos + 1);
                	if (tablePos1 != -1)
                	{
                        tablePos = vfi.Default.LastIndexOf("</td>");
                		if (tablePos != -1)
                		{
                            vfi.Default = vfi.Default.Substring(tablePos1, tablePos - tablePos1);
                		}
                	}
                }
            }
            // The text is assigned to the Literal as it is, without encoding.
            l.Text = vfi.Default;
		}

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{    
            this.Load += new System.EventHandler(this.Page_Load);
		}
		
		#endregion
	}
}
