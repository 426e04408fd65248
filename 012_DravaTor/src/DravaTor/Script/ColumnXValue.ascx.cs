/*
 * A user control that pairs a drop-down of columns with a text box for a literal value, both
 * sharing one total pixel width kept in lWidth. A selected value of "0" means no column, and in
 * that case the text box takes the space. UpdateWidth applies the split on the server, and
 * FillControl attaches matching scripts so the split follows edits in the browser. On postback
 * Page_Load reselects the posted column and reapplies the widths from Column, Value and Width.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor.Script
{
	public class ColumnXValue : System.Web.UI.UserControl
	{
		/// <summary>
		/// The pixel width the text box keeps while it is empty and no column is chosen.
		/// </summary>
		const int TextBoxWidth = 20;
		protected System.Web.UI.WebControls.TextBox tb;
		protected System.Web.UI.WebControls.Literal lWidth;
		protected System.Web.UI.WebControls.DropDownList ddl;
		
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Only postbacks need this step, because on first load FillControl sets the selection
			// and the widths.
			if (Page.IsPostBack)
			{
				DravaTor.C.Controls.ddl_SelectValue(ddl, DravaTor.C.Controls.ddl_SelectedValue(ddl));
				UpdateWidth(Column, Value, Width);
			}
		}

		public void ToolTip(string caption, string text)
		{
			tb.Attributes["onmouseover"] = DravaTor.C.ToolTip.OnMouseOver(caption, text);
		}

		public int Width
		{
			set
			{
				// The width is stored in a Literal so that it is available again on postback, when
				// Page_Load recomputes the widths.
				lWidth.Text = value.ToString();
			}
			get
			{
				return Parser.ToInt32(lWidth.Text);
			}
		}

		public string ClientDisplay
		{
			get
			{
				// Returns script that copies the text box's current display style onto the
				// drop-down.
				return "document.forms[0]." + ddl.ClientID + ".style.display = "
					+ "document.forms[0]." + tb.ClientID + ".style.display";
			}
		}

		public bool ServerDisplay
		{	set
			{
				ddl.Style["display"] = tb.Style["display"] = DravaTor.C.Controls.Display(value);
			}
		}

		public string ClientVisibility
		{
			get
			{
				return "document.forms[0]." + ddl.ClientID + ".style.visibility = "
					+ "document.forms[0]." + tb.ClientID + ".style.visibility";
			}
		}

		public bool ServerVisibility
		{	set
			{
				ddl.Style["visibility"] = tb.Style["visibility"] = DravaTor.C.Controls.Visibility(value);
			}
		}
	
		private void UpdateWidth(int column, string strValue, int width)
		{
			// With a width of 200: no column and empty text gives the drop-down 180 and the text
			// box 20; a chosen column gives 200 and 0; no column with text gives 0 and 200.
			if (column == 0 && strValue == "")
			{
				ddl.Width = Unit.Pixel(width - TextBoxWidth); 
				tb.Width = Unit.Pixel(TextBoxWidth); 
			}
			else if (column != 0)
			{
				ddl.Width = Unit.Pixel(width); 
				tb.Width = Unit.Pixel(0); 
			}
			else if (strValue != "")
			{
				ddl.Width = Unit.Pixel(0); 
				tb.Width = Unit.Pixel(width); 
			}
		}

		public ListItemCollection Items
		{
			get
			{
				return ddl.Items;
			}
		}

		public void FillControl(int column, string strValue)
		{
			DravaTor.C.Controls.ddl_Init(ddl);

			if (column != 0)
			{
				DravaTor.C.Controls.ddl_SelectValue(ddl, column.ToString());		
			} 
			else 
			{
				DravaTor.C.Controls.ddl_SelectValue(ddl, "0");
			} 

			int width = Width;
			// The text is assigned first, so the width split uses the new value.
			UpdateWidth(column, tb.Text = strValue, width);

			// The script is appended after any script already on the attribute. The change handler
			// looks only at the selected value, and the keyup handler looks only at the text.
			ddl.Attributes["onchange"] = ddl.Attributes["onchange"] + 
				"if (ddl_SelectedItem_Value(this) == '0') { " +
				"this.style.width = " + (width - TextBoxWidth) + "; " +
				"document.forms[0]." + tb.ClientID + ".style.width = " + TextBoxWidth + "; } "+
				"else { " + 
				"this.style.width = " + width + "; " +
				"document.forms[0]." + tb.ClientID + ".style.width = 0; }";
			
			tb.Attributes["onkeyup"] = tb.Attributes["onkeyup"] + 
				"if (this.value == '') { " +
				"this.style.width = " + TextBoxWidth + "; " +
				"document.forms[0]." + ddl.ClientID + ".style.width = " + (width - TextBoxWidth) + "; } "+
				"else { " + 
				"this.style.width = " + width + "; " +
				"document.forms[0]." + ddl.ClientID + ".style.width = 0; }";
		}

		/// <summary>
		/// This works like the two-argument overload, except that the selection goes through the
		/// ddl_SelectValue overload that also takes template and l.
		/// </summary>
		public void FillControl(int column, string strValue, DropDownList template, Literal l)
		{
			DravaTor.C.Controls.ddl_Init(ddl);

			if (column != 0)
			{
				DravaTor.C.Controls.ddl_SelectValue(ddl, column.ToString(), template, l);		
			} 
			else 
			{
				DravaTor.C.Controls.ddl_SelectValue(ddl, "0", template, l);
			} 

			int width = Width;
			UpdateWidth(column, tb.Text = strValue, width);

			ddl.Attributes["onchange"] = ddl.Attributes["onchange"] + 
				"if (ddl_SelectedItem_Value(this) == '0') { " +
				"this.style.width = " + (width - TextBoxWidth) + "; " +
				"document.forms[0]." + tb.ClientID + ".style.width = " + TextBoxWidth + "; } "+
				"else { " +
				"this.style.width = " + width + "; " +
				"document.forms[0]." + tb.ClientID + ".style.width = 0; }";

			tb.Attributes["onkeyup"] = tb.Attributes["onkeyup"] + 
				"if (this.value == '') { " +
				"this.style.width = " + TextBoxWidth + "; " +
				"document.forms[0]." + ddl.ClientID + ".style.width = " + (width - TextBoxWidth) + "; } "+
				"else { " +
				"this.style.width = " + width + "; " +
				"document.forms[0]." + ddl.ClientID + ".style.width = 0; }";
		}

		public int Column
		{
			get
			{
				// A result of 0 means no column is selected and Value applies instead.
				return Parser.ToInt32(DravaTor.C.Controls.ddl_SelectedValue(ddl));
			}
		}

		public string Value
		{
			get
			{
				return tb.Text;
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

	}
}
