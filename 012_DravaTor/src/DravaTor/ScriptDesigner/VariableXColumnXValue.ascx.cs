/*
 * Pairs a VariableXColumn picker with a text box, so an operand is either a variable or column
 * reference or a typed value. Update sizes and shows the two parts from the current choice.
 * FillControl runs Update once on the server and appends onchange and onkeyup scripts so the
 * browser does the same as the user edits. Page_Load reruns Update on postback from the posted
 * values. The total width is read from lWidth, so Width must be set before FillControl.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor.C;

namespace DravaTor.ScriptDesigner
{
	public class VariableXColumnXValue : UserControl
	{
		/// <summary>
		/// Pixels kept for the text box while nothing is chosen; the picker gets the rest of the
		/// width.
		/// </summary>
		private const int TextBoxWidth = 20;

		// EMEMS. Begin.
		protected TextBox tb;
		protected Literal lWidth;
		protected HtmlTable t;
		// EMEMS.

		protected VariableXColumn vxc;

		private void Page_Load(object sender, EventArgs e)
		{
			if (Page.IsPostBack) Update(Variable, Column, Column2, Value, Width);
		}

		/// <summary>
		/// The width is stored as the text of lWidth and parsed back, which is where Page_Load and
		/// FillControl read it.
		/// </summary>
		public int Width {get {return Parser.ToInt32(lWidth.Text);} set {lWidth.Text = value.ToString();}}
		public int MaxLength {get {return tb.MaxLength;} set {tb.MaxLength = value;}}

		public string ClientID_DropDownList {get {return vxc.ClientID;}}
		public string ClientID_TextBox {get {return tb.ClientID;}}
		public string ClientDisplay {get {return DravaTor.C.Client.ID(t) + ".style.display";}}
		public bool ServerDisplay {set {DravaTor.C.Controls.SetDisplay(t.Style, value);}}
		public string ClientVisibility {get {return DravaTor.C.Client.ID(t) + ".style.visibility";}}
		public bool ServerVisibility {set {t.Style["visibility"] = DravaTor.C.Controls.Visibility(value);}}

		private void Update(int variable, int column, int column2, string value, int width)
		{
			// With nothing chosen and no text, both parts show; for example, width 200 gives the
			// list 180px and the box 20px. A chosen reference shows only the list at full width.
			// Typed text alone shows only the box at full width.
			if (variable == 0 && column == 0 && column2 == 0 && value == "")
			{
				vxc.Width = width - TextBoxWidth; DravaTor.C.Controls.SetDisplay(vxc.Style, true);
				tb.Width = Unit.Pixel(TextBoxWidth); DravaTor.C.Controls.SetDisplay(tb.Style, true);
			}
			else if (variable != 0 || column != 0 || column2 != 0)
			{
				vxc.Width = width; DravaTor.C.Controls.SetDisplay(vxc.Style, true);
				DravaTor.C.Controls.SetDisplay(tb.Style, false);
			}
			else if (value != "")
			{
				DravaTor.C.Controls.SetDisplay(vxc.Style, false);
				tb.Width = Unit.Pixel(width); DravaTor.C.Controls.SetDisplay(tb.Style, true);
			}
		}

		public void FillControl(int variable, int column, string value, int form, int variableCount, DravaTor.C.User user, DbConnection conn)
		{
			// This overload builds the picker's options from form, user and connection, passes
			// column2 as 0, and adds no extra onchange script.
			vxc.FillControl(variable, column, form, true, variableCount, user, conn);
			FillControl(variable, column, 0, value, null);
		}

		public void FillControl(int variable, int column, int column2, string value, string onchange, Literal template, Literal l)
		{
			vxc.FillControl(variable, column, column2, template, l);
			FillControl(variable, column, column2, value, onchange);
		}

		private void FillControl(int variable, int column, int column2, string value, string onchange)
		{
			int i = Width;

			// tb.Text is assigned inside the call, so the box holds the value before Update
			// inspects it.
			Update(variable, column, column2, tb.Text = value, i);

			// The client script mirrors Update: choosing "0" splits the width between list and
			// box, and any other choice hides the box. The caller's onchange text is appended
			// last; a null onchange adds nothing.
			vxc.OnChange += "var tb = " + DravaTor.C.Client.ID(tb) + "; if (ddl_SelectedItem_Value(this) == '0') { this.style.width = '" + (i - TextBoxWidth) + "px'; tb.style.width = '" + TextBoxWidth + "px'; tb.style.display = ''; } else { this.style.width = '" + i + "px'; tb.style.display = 'none'; }" + onchange;
			// Typing mirrors the other direction: an empty box shrinks to 20px and shows the list
			// again, while any text widens the box to the full width and hides the list.
			tb.Attributes["onkeyup"] += "var ddl = " + DravaTor.C.Client.ID(vxc) + "; if (this.value == '') { this.style.width = '" + TextBoxWidth + "px'; ddl.style.width = '" + (i - TextBoxWidth) + "px'; ddl.style.display = ''; } else { this.style.width = '" + i + "px'; ddl.style.display = 'none'; }" + onchange;
		}

		public int Variable {get {return vxc.Variable;}}
		public int Column {get {return vxc.Column;}}
		public int Column2 {get {return vxc.Column2;}}
		public string Value {get {return tb.Text;}}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{    
			this.Load += new EventHandler(this.Page_Load);
		}
		#endregion
	}
}
