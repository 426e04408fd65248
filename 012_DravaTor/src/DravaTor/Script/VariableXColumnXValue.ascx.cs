/*
 * Pairs a VariableXColumn drop-down with a text box so a value can be either a variable or column
 * reference or typed text, both sharing one total pixel width kept in lWidth. UpdateWidth splits
 * that width between the two on the server, and FillControl_ adds client handlers that repeat the
 * same split as the user changes either one. On postback the split is recomputed from the posted
 * values. FillTemplate2 builds the template list whose items the drop-downs copy.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DravaTor.C;

namespace DravaTor.Script
{
	public class VariableXColumnXValue : System.Web.UI.UserControl
	{
		/// <summary>
		/// Pixel width of the text box while it is empty and the drop-down shows the empty choice.
		/// </summary>
		private const int TextBoxWidth = 20;
		protected System.Web.UI.WebControls.TextBox tb;
		/// <summary>
		/// Holds the total width as text, so it survives postbacks and can be read back in
		/// Page_Load.
		/// </summary>
		protected System.Web.UI.WebControls.Literal lWidth;
		protected DravaTor.Script.VariableXColumn vxc;

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (Page.IsPostBack)
			{
				UpdateWidth(Variable, Column, Value, Width);
			}
		}

		public int Width
		{
			get
			{
				return Parser.ToInt32(lWidth.Text);
			}
			set
			{
				lWidth.Text = value.ToString();
			}
		}

		public int MaxLength
		{
			get
			{
				return tb.MaxLength;
			}
			set
			{
				tb.MaxLength = value;
			}
		}

		public string ClientDisplay
		{
			get
			{
				// Produces a chained script assignment, so appending " = 'none'" sets the display
				// of both the list and the box.
				return vxc.ClientDisplay + " = document.forms[0]." + tb.ClientID + ".style.display";
			}
		}

		public bool ServerDisplay
		{
			set
			{
				vxc.ServerDisplay = value;
				tb.Style["display"] = DravaTor.C.Controls.Display(value);
			}
		}

		public string ClientVisibility
		{
			get
			{
				return vxc.ClientVisibility + " = document.forms[0]." + tb.ClientID + ".style.visibility";
			}
		}

		public bool ServerVisibility
		{
			set
			{
				vxc.ServerVisibility = value;
				tb.Style["visibility"] = DravaTor.C.Controls.Visibility(value);
			}
		}

		private void UpdateWidth(int variable, int column, string strValue, int width)
		{
			// With total width 200: nothing chosen and empty text gives list 180 and box 20; a
			// variable or column gives list 200 and box 0; typed text alone gives list 0 and box
			// 200.
			if (variable == 0 && column == 0 && strValue == "")
			{
				vxc.Width = width - TextBoxWidth;
				tb.Width = Unit.Pixel(TextBoxWidth);
			}
			else if (variable != 0 || column != 0)
			{
				vxc.Width = width;
				tb.Width = Unit.Pixel(0);
			}
			else if (strValue != "")
			{
				vxc.Width = 0;
				tb.Width = Unit.Pixel(width);
			}
		}

		public void FillControl(int variable, int column, string strValue, int form, int variableCount, DravaTor.C.User user, DbConnection conn)
		{
			vxc.FillControl(variable, column, form, true, variableCount, user, conn);
			FillControl_(variable, column, strValue);
		}

		public void FillControl(int variable, int column, string strValue, System.Web.UI.WebControls.DropDownList template, Literal l)
		{
			vxc.FillControl(variable, column, template, l);
			FillControl_(variable, column, strValue);
		}

		public void FillControl2(int variable, int column, int column2, string strValue, System.Web.UI.WebControls.DropDownList template, Literal l)
		{
			vxc.FillControl2(variable, column, column2, template, l);
			FillControl_(variable, column, strValue);
		}

		private void FillControl_(int variable, int column, string strValue)
		{
			// Width must be set before FillControl, because its current value is baked into the
			// client script below.
			int width = Width;
			// The assignment stores strValue in the box and also passes it on to UpdateWidth.
			UpdateWidth(variable, column, tb.Text = strValue, width);

			// Appended to any existing onchange text; the value '0' gives the empty-choice split,
			// and any other choice gives the list the full width.
			vxc.OnChange = vxc.OnChange + "if (ddl_SelectedItem_Value(this) == '0') { this.style.width = " + (width - TextBoxWidth) + "; document.forms[0]." + tb.ClientID + ".style.width = " + TextBoxWidth + "; } else { this.style.width = " + width + "; document.forms[0]." + tb.ClientID + ".style.width = 0; }";

			// Typing mirrors the server split: empty text shrinks the box to 20 pixels, any text
			// collapses the list to zero width.
			tb.Attributes["onkeyup"] = tb.Attributes["onkeyup"] + "if (this.value == '') { this.style.width = " + TextBoxWidth + "; document.forms[0]." + vxc.ClientID + ".style.width = " + (width - TextBoxWidth) + "; } else { this.style.width = " + width + "; document.forms[0]." + vxc.ClientID + ".style.width = 0; }";
		}

		public int Variable
		{
			get
			{
				return vxc.Variable;
			}
		}

		public int Column
		{
			get
			{
				return vxc.Column;
			}
		}

		public int Column2
		{
			get
			{
				return vxc.Column2;
			}
		}

		public string Value
		{
			get
			{
				return tb.Text;
			}
		}

		public static void FillTemplate2(System.Web.UI.WebControls.DropDownList ddl, bool variables, int form, int form2, int variableCount, DravaTor.C.User user, DbConnection conn)
		{
			if (variables)
			{
				DravaTor.C.ExpressionBuilder.FillVariableXColumn(ddl, form, true, variableCount, user, conn);
			}
			else
			{
				DravaTor.C.ExpressionBuilder.FillColumn(ddl, form, 'C', true, user, conn);
			}

			// Columns of form2 whose type is File or Image are skipped; for example, a row with id
			// 5 becomes an item with value "D5".
			DataTable dt = ColumnInfo.Get(form2, true, true, false, user, conn);
			if (dt.Rows.Count != 0)
			{
				// The blank "0" separator is added only when form2 has columns, so an empty form2
				// leaves the list unchanged.
				ddl.Items.Add(new System.Web.UI.WebControls.ListItem("", "0"));
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					if (dt.Rows[i]["type"].ToString() != "File" && dt.Rows[i]["type"].ToString() != "Image")
					{
						ddl.Items.Add(new System.Web.UI.WebControls.ListItem(dt.Rows[i]["name"].ToString(), "D" + dt.Rows[i]["id"]));
					}
				}
			}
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
	}
}
