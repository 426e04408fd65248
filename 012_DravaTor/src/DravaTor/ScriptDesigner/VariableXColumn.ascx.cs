/*
 * Wraps one drop-down whose option values encode a choice as a letter prefix followed by a number:
 * V for Variable, C for Column, D for Column2, and "0" for nothing. One FillControl overload
 * builds the options through ExpressionBuilder.FillVariableXColumn and selects a V or C entry. The
 * other only initialises the list and selects through a shared template Literal, which also allows
 * D and "0". The three int properties decode the selection back, and Page_Load reselects the
 * posted value on postback.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor.C;

namespace DravaTor.ScriptDesigner
{
	public class VariableXColumn : UserControl
	{
		// EMEMS. Begin.
		protected HtmlSelect ddl;
		// EMEMS. End.

		private void Page_Load(object sender, EventArgs e)
		{
			if (Page.IsPostBack) DravaTor.C.Controls.ddl_SelectValue(ddl, SelectedValue);
		}

		public CssStyleCollection Style {get {return ddl.Style;}}
		public string OnChange {get {return ddl.Attributes["onchange"];} set {ddl.Attributes["onchange"] = value;}}
		/// <summary>
		/// ClientID returns the inner select's ID, so client script on a parent control addresses
		/// the list itself.
		/// </summary>
		public override string ClientID {get {return ddl.ClientID;}}
		public string SelectedValue {get {return DravaTor.C.Controls.ddl_SelectedValue(ddl);}}
		/// <summary>
		/// Write-only and in CSS pixels; for example, 180 becomes "180px".
		/// </summary>
		public int Width {set {ddl.Style["WIDTH"] = value.ToString() + "px";}}

		public void FillControl(int variable, int column, int form, bool allowBlank, int variableCount, DravaTor.C.User user, DbConnection conn)
		{
			DravaTor.C.Controls.ddl_Init(ddl); DravaTor.C.ExpressionBuilder.FillVariableXColumn(ddl, form, allowBlank, variableCount, user, conn);

			// Variable takes precedence: if both are non-zero only the V entry is selected, and if
			// both are zero nothing is selected here.
			if (variable != 0) DravaTor.C.Controls.ddl_SelectValue(ddl, "V" + variable); 
			else if (column != 0) DravaTor.C.Controls.ddl_SelectValue(ddl, "C" + column); 
		}
		public void FillControl(int variable, int column, int column2, Literal template, Literal l)
		{
			DravaTor.C.Controls.ddl_Init(ddl); 
			
			// Precedence is V, then C, then D; when all three are zero the "0" entry is chosen.
			if (variable != 0) DravaTor.C.Controls.ddl_SelectValue(ddl, "V" + variable, template, l); 
			else if (column != 0) DravaTor.C.Controls.ddl_SelectValue(ddl, "C" + column, template, l); 
			else if (column2 != 0) DravaTor.C.Controls.ddl_SelectValue(ddl, "D" + column2, template, l); 
			else DravaTor.C.Controls.ddl_SelectValue(ddl, "0", template, l); 
		}

		/// <summary>
		/// Each decoder returns the number after the prefix only when the prefix matches, else 0.
		/// For example, "V12" gives Variable 12 and Column 0, and an empty selection gives 0 for
		/// all three.
		/// </summary>
		public int Variable {get {string s = SelectedValue; if (s == "") return 0; return s[0] == 'V' ? Parser.ToInt32(s.Substring(1)) : 0;}}
		public int Column {get {string s = SelectedValue; if (s == "") return 0; return s[0] == 'C' ? Parser.ToInt32(s.Substring(1)) : 0;}}
		public int Column2 {get {string s = SelectedValue; if (s == "") return 0; return s[0] == 'D' ? Parser.ToInt32(s.Substring(1)) : 0;}}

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
