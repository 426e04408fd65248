/*
 * Draws a separator row whose line style is chosen while filling and rendered on load. FillControl
 * stores a style code in ViewState["line"], so the choice survives postbacks, and Page_Load maps
 * that code to markup for up to three literals. For view fields the default text alone chooses
 * between two codes; for columns the position relative to open tabs also counts.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor
{
	/// <summary>
	///		Summary description for _Space.
	/// </summary>
	public class _Space : System.Web.UI.UserControl
	{
        // CONTROLS/DESIGNER
        protected Literal f0, f1;
        protected HtmlTable Table1;
		protected Literal l2, l3;
		protected HtmlTable Table2;
		protected Literal l1;
		protected Literal f2;
		protected HtmlAnchor a;
		
		private void Page_Load(object sender, EventArgs e)
		{
			// Code 1 is a middle line, 2 a blank middle, 3 and 4 a left-middle-right line that
			// differ only in the right end; any other code leaves the literals unchanged.
			switch (Parser.ToInt32(ViewState["line"]))
			{
				case 1: l3.Text = C.Columns.Space.Middle(); break;
				case 2: l3.Text = C.Columns.Space.Middle_Blank(); break;
				case 3: l1.Text = C.Columns.Space.Left(); l2.Text = C.Columns.Space.Middle(); l3.Text = C.Columns.Space.Right(); break;
				case 4: l1.Text = C.Columns.Space.Left(); l2.Text = C.Columns.Space.Middle(); l3.Text = C.Columns.Space.Right_White(); break;
			}
		}

		public HtmlTable _Table1
		{
			get { return Table1; }
		}

		internal void FillControl(ExtendedViewFieldInfo evi, int i)
		{
			// View fields hide columns 1 and 2 of every row, leaving only the first cell.
			foreach (HtmlTableRow tr in Table1.Rows) tr.Cells[1].Visible = tr.Cells[2].Visible = false;
			evi.SetupFirst(Table1, null, a, i); 
			// A true default gives the middle line (1); otherwise the blank middle (2).
			ViewState["line"] = Parser.ToBool(evi.Default(i)) ? "1" : "2";
		}

		internal void InitControl(ExtendedColumnInfo eci, int i)
		{
			eci.SaveControl(i, Table1.ClientID);
		}

		internal void FillControl(ExtendedColumnInfo eci, int i)
		{
			eci.SetupFirst(Table1, Table2, f0, f1, a, null, i);
			// For a real column (i >= 0) the default decides, unless a tab is open and this is the
			// last column, or the second last with a History column last; then down stays false.
			// With i < 0, only the susers and susergroups forms force a line.
			bool down = false; if (i >= 0) { if (!eci.OpenTab || (i != eci.Count - 1 && !(i == eci.Count - 2 && eci.Type(eci.Count - 1) == "History"))) down = Parser.ToBool(eci.Default(i)); } else if (eci.ds.FormInfo.DbName == "susers" || eci.ds.FormInfo.DbName == "susergroups") down = true;
			// down with InfoColumn2 gives 3, down without it gives 4, and no line gives 2.
			ViewState["line"] = down ? eci.InfoColumn2(i) ? "3" : "4" : "2";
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
