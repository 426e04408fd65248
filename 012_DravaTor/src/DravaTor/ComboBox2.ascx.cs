/*
 * Pairs an HTML select with a text box and shows the select, the box, or both, depending on their
 * values. A select value of "0" with empty text shows both side by side, a select value other than
 * "0" hides the box, and text with "0" hides the select. FillControl sets the values, applies this
 * layout on the server and appends onchange and onkeyup scripts that apply the same rules in the
 * browser. On postbacks Page_Load applies the layout again from the posted values. The total width
 * is kept in the lWidth literal, so Width must be set before FillControl.
 */
namespace DravaTor
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using DravaTor.C;
	using DravaTor;

	public class ComboBox2 : System.Web.UI.UserControl
	{
		/// <summary>
		/// The width in pixels of the text box while both controls are shown.
		/// </summary>
		private const int TextBoxWidth = 20;

		protected System.Web.UI.WebControls.TextBox tb;
		protected System.Web.UI.WebControls.Literal lWidth;
		protected System.Web.UI.HtmlControls.HtmlTable t;
		protected System.Web.UI.HtmlControls.HtmlSelect ddl;

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (this.Page.IsPostBack)
			{
				// The posted selection is selected again so that the server-side select matches
				// what the browser sent.
				DravaTor.C.Controls.ddl_SelectValue(this.ddl, DravaTor.C.Controls.ddl_SelectedValue(this.ddl));
				Update(Value_DropDownList, Value_TextBox, Width);
			}
		}

		/// <summary>
		/// Width is kept as the text of lWidth and parsed back on each read.
		/// </summary>
		public int Width { get { return Parser.ToInt32(this.lWidth.Text); } set { this.lWidth.Text = value.ToString(); } }

		public string ClientDisplay { get { return Client.ID(this.t) + ".style.display"; } }
		public bool ServerDisplay { set { DravaTor.C.Controls.SetDisplay(this.t.Style, value); } }
		public string ClientVisibility { get { return Client.ID(this.t) + ".style.visibility"; } }
		public bool ServerVisibility { set { this.t.Style["visibility"] = DravaTor.C.Controls.Visibility(value); } }                    

		private void Update(string ddl_value, string tb_value, int width)
		{
			// For a width of 200, the select gets 180 and the text box 20.
			if (ddl_value == "0" && tb_value == "")
			{
				this.ddl.Style["WIDTH"] = Unit.Pixel(width - TextBoxWidth).ToString();
				DravaTor.C.Controls.SetDisplay(this.ddl.Style, true);
				
				this.tb.Width = Unit.Pixel(TextBoxWidth);
				DravaTor.C.Controls.SetDisplay(this.tb.Style, true);
			}
			else if (ddl_value != "0")
			{
				this.ddl.Style["WIDTH"] = Unit.Pixel(width).ToString();
				DravaTor.C.Controls.SetDisplay(this.ddl.Style, true);
				
				DravaTor.C.Controls.SetDisplay(this.tb.Style, false);
			}
			else if (tb_value != "")
			{
				DravaTor.C.Controls.SetDisplay(this.ddl.Style, false);
				
				this.tb.Width = Unit.Pixel(width);
				DravaTor.C.Controls.SetDisplay(this.tb.Style, true);
			}
		}

		public System.Web.UI.WebControls.ListItemCollection Items { get { return ddl.Items; } }

		public void FillControl(string ddl_value, string tb_value)
		{
			// "0.0" is treated as the empty choice "0".
			if (ddl_value == "0.0")
				ddl_value = "0";

			DravaTor.C.Controls.ddl_Init(this.ddl);

			if (ddl_value != "0")
				DravaTor.C.Controls.ddl_SelectValue(this.ddl, ddl_value);
			else
				DravaTor.C.Controls.ddl_SelectValue(this.ddl, "0");
			
			int width = Width;

			// The assignment sets the box text and passes the same value to Update.
			Update(ddl_value, this.tb.Text = tb_value, width);

			string lsc = this.ddl.Attributes["onchange"];
			// The widths are written into the script at this point; with a width of 200 the script
			// holds "180px", "20px" and "200px". The script is appended to any existing handler.
			this.ddl.Attributes["onchange"] = lsc + "var tb = " + Client.ID(this.tb) + "; if (ddl_SelectedItem_Value(this) == '0') { this.style.width = '" + (width - TextBoxWidth) + "px'; tb.style.width = '" + TextBoxWidth + "px'; tb.style.display = ''; } else { this.style.width = '" + width + "px'; tb.style.display = 'none'; }";

			string ot = tb.Attributes["onkeyup"];
			this.tb.Attributes["onkeyup"] = ot + "var ddl = " + Client.ID(this.ddl) + "; if (this.value == '') { this.style.width = '" + TextBoxWidth + "px'; ddl.style.width = '" + (width - TextBoxWidth) + "px'; ddl.style.display = ''; } else { this.style.width = '" + width + "px'; ddl.style.display = 'none'; }";
		}

		/// <summary>
		/// Same as the first overload except that the selection goes through the template and
		/// literal l.
		/// </summary>
		public void FillControl(string ddl_value, string tb_value, Literal template, Literal l)
		{
			if (ddl_value == "0.0")
				ddl_value = "0";

			DravaTor.C.Controls.ddl_Init(this.ddl);

			if (ddl_value != "0")
				DravaTor.C.Controls.ddl_SelectValue(this.ddl, ddl_value, template, l);
			else
				DravaTor.C.Controls.ddl_SelectValue(this.ddl, "0", template, l);
			
			int width = Width;

			Update(ddl_value, this.tb.Text = tb_value, width);

			string lsc = this.ddl.Attributes["onchange"];
			this.ddl.Attributes["onchange"] = lsc + "var tb = " + Client.ID(this.tb) + "; if (ddl_SelectedItem_Value(this) == '0') { this.style.width = '" + (width - TextBoxWidth) + "px'; tb.style.width = '" + TextBoxWidth + "px'; tb.style.display = ''; } else { this.style.width = '" + width + "px'; tb.style.display = 'none'; }";

			string ot = tb.Attributes["onkeyup"];
			this.tb.Attributes["onkeyup"] = ot + "var ddl = " + Client.ID(this.ddl) + "; if (this.value == '') { this.style.width = '" + TextBoxWidth + "px'; ddl.style.width = '" + (width - TextBoxWidth) + "px'; ddl.style.display = ''; } else { this.style.width = '" + width + "px'; ddl.style.display = 'none'; }";
		}

		public string Value_DropDownList { get { return DravaTor.C.Controls.ddl_SelectedValue(this.ddl); } }
		/// <summary>
		/// Typed text is passed through RemoveUnsafeTags before it is returned.
		/// </summary>
		public string Value_TextBox { get { return Html.RemoveUnsafeTags(this.tb.Text); } }

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		#region Web Form Designer generated code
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
