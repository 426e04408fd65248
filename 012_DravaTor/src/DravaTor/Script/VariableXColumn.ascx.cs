/*
 * Wraps one drop-down list whose item values encode a choice as a prefix letter plus a number: "V"
 * for a variable, "C" for a column, "D" for a second kind of column, or "0" for none. The
 * FillControl overloads either fill the list from the database or select against a template list
 * while adding script to a literal. The Variable, Column and Column2 properties decode the
 * selection back into numbers. The remaining properties expose the list's client ID, its style,
 * and script expressions that address it as document.forms[0].
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DravaTor.C;

namespace DravaTor.Script
{
	public class VariableXColumn : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.DropDownList ddl;

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (Page.IsPostBack)
			{
				// Reselects the posted value on postback so it survives this request.
				DravaTor.C.Controls.ddl_SelectValue(ddl, SelectedValue);
			}
		}

		public string OnChange
		{
			get
			{
				return ddl.Attributes["onchange"];
			}
			set
			{
				ddl.Attributes["onchange"] = value;
			}
		}

		/// <summary>
		/// Returns the inner list's ID, so client script addressing this control reaches the
		/// drop-down itself.
		/// </summary>
		public override string ClientID
		{
			get
			{
				return ddl.ClientID;
			}
		}

		public string SelectedValue
		{
			get
			{
				return DravaTor.C.Controls.ddl_SelectedValue(ddl);
			}
		}

		public int Width
		{
			set
			{
				ddl.Width = value;
			}
		}

		public string ClientDisplay
		{
			get
			{
				// Yields a script expression, not a value, and it assumes the list sits in the
				// first form of the page.
				return "document.forms[0]." + ddl.ClientID + ".style.display";
			}
		}

		public bool ServerDisplay
		{
			set
			{
				ddl.Style["display"] = DravaTor.C.Controls.Display(value);
			}
		}

		public string ClientVisibility
		{
			get
			{
				return "document.forms[0]." + ddl.ClientID + ".style.visibility";
			}
		}

		public bool ServerVisibility
		{
			set
			{
				ddl.Style["visibility"] = DravaTor.C.Controls.Visibility(value);
			}
		}

		public void FillControl(int variable, int column, int form, bool allowBlank, int variableCount, DravaTor.C.User user, DbConnection conn)
		{
			DravaTor.C.Controls.ddl_Init(ddl);
			DravaTor.C.ExpressionBuilder.FillVariableXColumn(ddl, form, allowBlank, variableCount, user, conn);
			// A variable wins over a column when both are nonzero; with both zero nothing is
			// selected explicitly.
			if (variable != 0)
			{
				DravaTor.C.Controls.ddl_SelectValue(ddl, "V" + variable);
			}
			else if (column != 0)
			{
				DravaTor.C.Controls.ddl_SelectValue(ddl, "C" + column);
			}
		}

		public void FillControl(int variable, int column, System.Web.UI.WebControls.DropDownList template, Literal l)
		{
			DravaTor.C.Controls.ddl_Init(ddl);
			if (variable != 0)
			{
				DravaTor.C.Controls.ddl_SelectValue(ddl, "V" + variable, template, l);
			}
			else if (column != 0)
			{
				DravaTor.C.Controls.ddl_SelectValue(ddl, "C" + column, template, l);
			}
			else
			{
				// With neither set, "0" (the empty choice) is selected against the template.
				DravaTor.C.Controls.ddl_SelectValue(ddl, "0", template, l);
			}
		}

		public void FillControl2(int variable, int column, int column2, System.Web.UI.WebControls.DropDownList template, Literal l)
		{
			DravaTor.C.Controls.ddl_Init(ddl);
			if (variable != 0)
			{
				DravaTor.C.Controls.ddl_SelectValue(ddl, "V" + variable, template, l);
			}
			else if (column != 0)
			{
				DravaTor.C.Controls.ddl_SelectValue(ddl, "C" + column, template, l);
			}
			else if (column2 != 0)
			{
				// The "D" choice is selected with the two-argument overload, without the template
				// or the literal.
				DravaTor.C.Controls.ddl_SelectValue(ddl, "D" + column2);
			}
			else
			{
				DravaTor.C.Controls.ddl_SelectValue(ddl, "0", template, l);
			}
		}

		public int Variable
		{
			get
			{
				string value = SelectedValue;
				// An empty selection decodes to 0 before the first character is read, avoiding an
				// index error.
				if (value == "")
				{
					return 0;
				}
				// Only a "V" prefix yields a number; for example, "V12" gives 12, while "C12"
				// gives 0 here and 12 from Column.
				if (value[0] == 'V')
				{
					return Parser.ToInt32(value.Substring(1));
				}
				return 0;
			}
		}

		public int Column
		{
			get
			{
				string value = SelectedValue;
				if (value == "")
				{
					return 0;
				}
				if (value[0] == 'C')
				{
					return Parser.ToInt32(value.Substring(1));
				}
				return 0;
			}
		}

		public int Column2
		{
			get
			{
				string value = SelectedValue;
				if (value == "")
				{
					return 0;
				}
				if (value[0] == 'D')
				{
					return Parser.ToInt32(value.Substring(1));
				}
				return 0;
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
