/*
 * A title user control that shows its text as a plain label, a label with right-aligned extra
 * text, or an h2/h3 heading. Column and view-field descriptors first set up the outer table and
 * anchor, then Update picks the text and passes it to the three-argument FillControl. That
 * FillControl hides Table3 for plain labels, or Table2 for headings. On first load, Page_Load
 * trims Table2 when flat design is on.
 */
namespace DravaTor
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using DravaTor.C;

	public class _Title : System.Web.UI.UserControl
	{
		protected HtmlTable Table1;
		protected HtmlTable Table2;
		protected Literal lA;
		protected HtmlTable Table3;
		protected HtmlAnchor a;
		protected Literal lA2;
		protected HtmlGenericControl h1;
		protected HtmlImage imtb;
		protected HtmlImage imstr;
		protected HtmlImage imsbl;
		protected HtmlImage imsbr;
		protected Literal lB;

		private void Page_Load(object sender, EventArgs e)
		{
			if (! Page.IsPostBack && C.Sys.FlatDesign)
				Table2.Rows[0].Cells[1].Visible = Table2.Rows[1].Visible = false;
		}

		public HtmlTable _Table1
		{
			get { return Table1; }
		}

		internal void FillControl(string value, int type, int tab)
		{
			// Type 0 fills lA; types 1 and 2 fill lB as h2 or h3. A nonzero tab adds a leading
			// space, so "Name" with tab 1 gives "<h2>&nbsp;Name</h2>". Any other type leaves the
			// control unchanged.
			switch (type)
			{
				case 0: lA.Text = value; Table3.Visible = false; break;
				case 1: lB.Text = string.Concat("<h2>", tab == 0 ? "" : "&nbsp;", value, "</h2>"); Table2.Visible = false; break;
				case 2: lB.Text = string.Concat("<h3>", tab == 0 ? "" : "&nbsp;", value, "</h3>"); Table2.Visible = false; break;
			}
		}

		internal void SetUserMode()
		{
			Table1.Rows[1].Cells[0].Attributes.Remove("style");
		}
	

		internal void FillControl(string value, string value2)
		{
			lA.Text = value;
			lA2.Text = string.Concat("<div align=right>", value2, "&nbsp;</div>");
			Table3.Visible = false;
		}

		internal void FillControl(C.ExtendedViewFieldInfo evi, int i)
		{
			// View fields pass the anchor as the fourth argument, while columns pass it as the
			// third.
			evi.SetupFirst(Table1, null, a, i);
			Update(evi, i);
		}

		internal void FillControl(C.ExtendedColumnInfo eci, int i)
		{
			eci.SetupFirst(Table1, a, null, i);
			Update(eci, i);
			// Type 2 is the h3 case, which hides Table2, so Table3 stays visible and takes its
			// colour and width here.
			if (eci.DefaultType(i) == 2)
			{
				Table3.Rows[0].Cells[0].Style["background-color"] = Parser.ToString(Parser.ToColor(eci.css.Form_Title_BackColor));
				Table3.Width = eci.max[0].ToString();
			}
		}

		internal void Update(C.ExtendedViewFieldInfo evi, int i)
		{
			switch (evi.TextType(i))
			{
				// Type 0 translates the default text after replacing variables, with false here
				// and true for columns. Type 1 HTML-encodes the query value because Literal writes
				// its text unescaped.
				case 0: FillControl(evi.user.Translate(evi.ReplaceVariables(evi.Default(i), false)), evi.DefaultType(i), evi.Tab); break;
				case 1: FillControl(HttpUtility.HtmlEncode(evi.QueryValue(i)), evi.DefaultType(i), evi.Tab); break;
			}
		}

		internal void Update(C.ExtendedColumnInfo eci, int i)
		{
			switch (eci.TextType(i))
			{
				case 0: FillControl(eci.user.Translate(eci.ReplaceVariables(eci.Default(i), true)), eci.DefaultType(i), eci.Tab); break;
				case 1: FillControl(HttpUtility.HtmlEncode(eci.QueryValue(i)), eci.DefaultType(i), eci.Tab); break;
			}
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
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

}
}
