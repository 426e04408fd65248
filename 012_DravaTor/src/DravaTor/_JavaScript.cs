/*
 * Emits a column's or view field's script text as a script block, after variable replacement and
 * wrapping by Client.JavaScript1/2. The surrounding table is shown only to administrators. Fill
 * scans the script for quoted "ngef.aspx?" and "ngefx.aspx?" URLs and registers their query
 * strings through Sys.AddExternalFunctionParameters. In admin mode it also lists the function
 * signatures it finds as the label's tooltip.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Text;
using System.Text.RegularExpressions;
using DravaTor;
using DravaTor.C;

namespace DravaTor{
	public class _JavaScript : System.Web.UI.UserControl{
		protected System.Web.UI.WebControls.Literal f0;
		protected System.Web.UI.WebControls.Literal f1;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.Literal l;
		protected System.Web.UI.WebControls.Literal lName;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lbl;
		protected System.Web.UI.HtmlControls.HtmlAnchor a;

		private void Page_Load(object sender, System.EventArgs e){
		}

		internal void FillControl(ExtendedViewFieldInfo evi, int i){
			// For a view field, the table appears only for administrators who are not in preview.
			// The cells in columns 1 and 2 are removed there.
			Table1.Visible=evi.user.AdministratorRights && !evi.user.Preview;
			if (evi.user.AdministratorRights && !evi.user.Preview){
				foreach (HtmlTableRow tr in Table1.Rows) tr.Cells[1].Visible=tr.Cells[2].Visible=false;
				evi.SetupFirst(Table1, null, a, i);
				lName.Text=evi.user.Join(" ", evi.Name(i), "(JavaScript)");
			}
			Update(evi, i);
		}

		internal void InitControl(ExtendedColumnInfo eci, int i){
			if (eci.adminmode) eci.SaveControl(i, Table1.ClientID);
		}

		internal void FillControl(ExtendedColumnInfo eci, int i){
			// The assignment in the condition makes the table visible exactly in admin mode.
			if (Table1.Visible=eci.adminmode){
				eci.SetupFirst(Table1, Table2, f0, f1, a, lbl, i);
			}
			Update(eci, i);
		}

		internal void Update(ExtendedViewFieldInfo evi, int i){
			StringBuilder b=new StringBuilder();
			Client.JavaScript1(b);
			b.Append("\r\n");
			// A view field takes its script from Default(i), while a column takes it from
			// Values(i).
			b.Append(evi.ReplaceVariables(evi.Default(i), true));
			b.Append("\r\n");
			Client.JavaScript2(b);
			Fill(b.ToString(), evi.adminmode, false);
		}

		internal void Update(ExtendedColumnInfo eci, int i){
			StringBuilder b=new StringBuilder();
			Client.JavaScript1(b);
			b.Append("\r\n");
			b.Append(eci.ReplaceVariables(eci.Values(i), true));
			b.Append("\r\n");
			Client.JavaScript2(b);
			// DisableJavaScript suppresses only the output. The URL scan and the tooltip in Fill
			// still run.
			Fill(b.ToString(), eci.adminmode, eci.ds.FormInfo.DisableJavaScript);
		}

		private void Fill(string value, bool tooltip, bool disablejavascript){
			if (!disablejavascript) l.Text=value;
			// Offset 11 is the length of a quote plus "ngef.aspx?", and 12 allows for the extra x.
			// For example, 'ngef.aspx?a=1' yields "a=1". A URL with no closing quote is skipped,
			// and i++ moves the search past each hit.
			foreach (string delimiter in new string[]{"\"", "'"}){
				int i=0;
				while (i<value.Length && (i=value.IndexOf(delimiter+"ngef.aspx?", i))!=-1){
					int j;
					if ((j=value.IndexOf(delimiter, i+11))!=-1){
						DravaTor.C.Sys.AddExternalFunctionParameters(value.Substring(i+11, j-i-11));
					}
					i++;
				}
				i=0;
				while (i<value.Length && (i=value.IndexOf(delimiter+"ngefx.aspx?", i))!=-1){
					int j;
					if ((j=value.IndexOf(delimiter, i+12))!=-1){
						DravaTor.C.Sys.AddExternalFunctionParameters(value.Substring(i+12, j-i-12));
					}
					i++;
				}
			}
			// Each lazy match runs from "function " to the first "{", even across lines. The brace
			// is dropped, line breaks become spaces and " ..." is added, so "function f(a) {"
			// becomes "function f(a) ...".
			if (tooltip){
				StringBuilder b=new StringBuilder();
				for (int i=0;i<value.Length;){
					Match m=r.Match(value, i);
					if (!m.Success) break;
					if (b.Length!=0) b.Append("\r\n");
					b.Append(m.Value.Substring(0, m.Value.Length-1).Trim().Replace("\r\n", " ")+" ...");
					i=m.Index+m.Length;
				}
				if (b.Length!=0) lbl.Attributes["title"]=b.ToString();
			}
		}

		private static Regex r=new Regex("function .+?{", RegexOptions.Singleline);
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e){
			InitializeComponent();
			base.OnInit(e);
		}
		// NOTE: The following procedure is required by the Web Form Designer
		// Do not modify it using the code editor.
		private void InitializeComponent(){   
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
