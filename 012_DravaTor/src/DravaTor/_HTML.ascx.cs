/*
 * Writes an HTML fragment for either a view field or a column into the literal l. Each FillControl
 * shows the name header only in admin cases, then calls Update. Update resolves variables in both
 * the name and the content, and passes them to Fill. A name like TABLE(id,visible) or
 * DIV(id,visible) with empty content opens a wrapper, and a field named /TABLE or /DIV closes it.
 * Any other content is written as is and scanned for ngef.aspx and ngefx.aspx links.
 */
using System;

using DravaTor.C;

namespace DravaTor
{
	public class _HTML : System.Web.UI.UserControl
	{
		#region Controls
		protected System.Web.UI.WebControls.Literal lName, l;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.HtmlControls.HtmlAnchor a;
		#endregion

		#region Page events
		private void Page_Load(object sender, System.EventArgs e)
		{
		}
		#endregion

		#region internal void FillControl(ExtendedViewFieldInfo evi, int i)
		internal void FillControl(ExtendedViewFieldInfo evi, int i)
		{
			// Setup
			Table1.Visible = evi.user.AdministratorRights && !evi.user.Preview;

			if (Table1.Visible)
			{
				evi.SetupFirst(Table1, null, a, i);
				lName.Text = evi.user.Join(" ", evi.Name(i), "(HTML)");
				if (evi.Portlet(i))
				{
					lName.Text = "<i>" + evi.user.Join(" ", lName.Text, "(" + evi.user.Dictionary[741] + ")") + "</i>";
				}
			}

			// Update HTML
			Update(evi, i);
		}
		#endregion
		#region internal void FillControl(ExtendedColumnInfo eci, int i)
		internal void FillControl(ExtendedColumnInfo eci, int i)
		{
			// Setup
			Table1.Visible = eci.adminmode;
			if (Table1.Visible)
			{
				eci.SetupFirst(Table1, a, null, i);
				lName.Text = eci.user.Join(" ", eci.Name(i), "(HTML)");
			}

			// Update
			Update(eci, i);
		}
		#endregion

		#region internal void Update(ExtendedViewFieldInfo evi, int i)
		internal void Update(ExtendedViewFieldInfo evi, int i)
		{
			// Portlet fields are skipped in user mode, so l is left unchanged.
			if (!(evi.usermode && evi.Portlet(i)))
			{
				string s = evi.Default(i);
				evi.ReplaceVariables(ref s,false);
				Fill(evi.ReplaceVariables(evi.Name(i), false), ref s);
			}
		}
		#endregion
		#region internal void Update(ExtendedColumnInfo eci, int i)
		internal void Update(ExtendedColumnInfo eci, int i)
		{
			string s = eci.Values(i);
			eci.ReplaceVariables(ref s,true);

			Fill(eci.ReplaceVariables(eci.Name(i), false), ref s);
		}
		#endregion

		#region private void Fill(string name, ref string value)
		private void Fill(string name, ref string value)
		{
			// Example: "TABLE(box, 0)" with empty content splits into {"box", "0"}. This writes a
			// borderless table with id "box", hidden if Parser.ToBool reads "0" as false, and
			// leaves the cell open for the following fields.
			if (name.StartsWith("TABLE(") && name.EndsWith(")") && value.Length == 0)
			{
				string[] p = name.Substring(6, name.Length - 7).Split(',');
				for (int i = 0; i < p.Length; i++)
				{
					p[i] = p[i].Trim();
				}
				l.Text = "<table" + (p[0].Length != 0 ? " id=\"" + p[0] + "\"" : "") + " cellSpacing=\"0\" cellPadding=\"0\" border=\"0\"" + (p.Length == 2 && !Parser.ToBool(p[1]) ? " style=\"display:none\"" : "") + ">" + "<tr><td>";
			}
			else if (name == "/TABLE")
			{
				l.Text = "</td></tr></table>";
			}
			else if (name.StartsWith("DIV(") && name.EndsWith(")") && value.Length == 0)
			{
				string[] p = name.Substring(4, name.Length - 5).Split(',');
				for (int i = 0; i < p.Length; i++)
				{
					p[i] = p[i].Trim();
				}
				l.Text = "<div" + (p[0].Length != 0 ? " id=\"" + p[0] + "\"" : "") + (p.Length == 2 && !Parser.ToBool(p[1]) ? " style=\"display:none\"" : "") + ">";
			}
			else if (name == "/DIV")
			{
				l.Text = "</div>";
			}
			else
			{
				l.Text = value;

				// The offsets 11 and 12 skip a quote plus "ngef.aspx?" or "ngefx.aspx?".
				// Everything up to the next quote is registered as parameters. For example,
				// href="ngef.aspx?a=1" yields "a=1".
				string[] a = { "\"" };
				foreach (string s in a)
				{
					int j;
					for (int i = 0; i < value.Length && (i = value.IndexOf(s + "ngef.aspx?", i)) != -1; i++)
					{
						if ((j=value.IndexOf(s, i+11)) != -1)
						{
							Sys.AddExternalFunctionParameters(value.Substring(i+11, j-i-11));
						}
					}
					for (int i = 0; i < value.Length && (i = value.IndexOf(s + "ngefx.aspx?", i)) != -1; i++)
					{
						if ((j = value.IndexOf(s, i + 12)) != -1)
						{
							Sys.AddExternalFunctionParameters(value.Substring(i + 12, j - i - 12));
						}
					}
				}
			}
		}
		#endregion

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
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
