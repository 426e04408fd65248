/*
 * Shows read-only rich text in a Literal, taken from a view field's Default or a column's Values
 * after variable replacement. Each FillControl overload lays out the table with SetupFirst, then
 * calls the matching Update.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor
{
	/// <summary>
	///		Summary description for _RichText.
	/// </summary>
	public class _RichText : System.Web.UI.UserControl
	{
		protected Literal l;
		protected HtmlTable Table1;
		protected HtmlAnchor a;
		
		private void Page_Load(object sender, EventArgs e)
		{

		}

		internal void FillControl(ExtendedViewFieldInfo evi, int i)
		{
			evi.SetupFirst(Table1, null, a, i);
			Update(evi,i);
		}

		internal void FillControl(ExtendedColumnInfo eci, int i)
		{
			eci.SetupFirst(Table1, a, null, i);
			Update(eci, i);
		}

		internal void Update(ExtendedViewFieldInfo evi, int i)
		{
			// In user mode a portlet field gets no text; in every other case it shows the default
			// with variables replaced.
			if (!evi.usermode || !evi.Portlet(i)) l.Text = evi.ReplaceVariables(evi.Default(i), false);
		}

		internal void Update(ExtendedColumnInfo eci, int i)
		{
			l.Text = eci.ReplaceVariables(eci.Values(i), true);
			// Extra left padding is applied only in user mode while a tab is open, a flag that
			// _Tab.Update switches.
			if (eci.usermode && eci.OpenTab) Table1.Rows[1].Cells[1].Style["padding-left"] = "8px";
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent() { this.Load += new EventHandler(this.Page_Load); }
		#endregion
	}
}
