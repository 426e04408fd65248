/*
 * Marks where a tab starts (DefaultType 0) or finishes (DefaultType 1) in a form or view. In user
 * mode InitControl builds the header strip once, at the first start tab, and hides it on every
 * other Tab control. FillControl shows a titled bar in admin mode; otherwise it hides that bar and
 * emits the start or finish markup. For columns, Update switches eci.OpenTab as tabs open and
 * close, but only when not called from FillControl.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor
{
	/// <summary>
	/// Implements a Global Tab
	/// </summary>
	public class _Tab : System.Web.UI.UserControl
	{
		protected HtmlTable Table1;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.WebControls.Literal l;
		protected HtmlTable Table2;
		protected HtmlAnchor a2;
		protected System.Web.UI.WebControls.Literal l1, l2, l3;
		protected HtmlAnchor a;
		protected HtmlTable Table3;
        protected System.Web.UI.WebControls.Literal f0, f1;
        protected HtmlTable Table4;
		protected System.Web.UI.WebControls.Literal tab2;
		protected System.Web.UI.WebControls.Literal tab;

		#region Page_Panel(Load)
		private void Page_Load(object sender, EventArgs e)
		{
			l3.Text = C.Columns.Space.Middle_Blank();
		}

		internal void InitControl(ExtendedViewFieldInfo evi, int i)
		{
			if (evi.usermode && evi.DefaultType(i) == 0)
			{
				// Every start tab in user mode increments the shared tab counter, even when it
				// does not build the header.
				evi.Tab++;
				bool tabFound = true;
				// Any earlier start tab means this is not the first one, so it will not build the
				// header.
				for (int j = 0; j < i; j++)
				{
					if (evi.Type(j) == "Tab" && evi.DefaultType(j) == 0) { tabFound = false; break; }
				}
				if (tabFound) // Checking whether it is the first tab control
				{
					ArrayList captions = new ArrayList();
					ArrayList ids = new ArrayList();
					// Collects the caption of every start tab from here to the end; ids run
					// divTab_0, divTab_1, and so on in the same order.
					for (int j = i; j < evi.Count; j++)
					{
						if (evi.Type(j) == "Tab" && evi.DefaultType(j) == 0) { captions.Add(evi.user.Translate(evi.ReplaceVariables(evi.Default(j), false))); ids.Add("divTab_" + ids.Count); }
					}
					// The header table is also stored on evi so later code can reach the one
					// shared strip.
					C.HeaderTable.Init(evi.HeaderTable = HeaderTable, evi.hfTab, evi.jstab, Parser.ToArray(captions), null, Parser.ToArray(ids), true, evi.conn);
					return;
				}
			}
			// Reached by non-first tabs, finish tabs and admin mode, all of which show no header
			// strip.
			HeaderTable.Visible = false;
		}

		internal void InitControl(ExtendedColumnInfo eci, int i)
		{
			if (eci.usermode && eci.DefaultType(i) == 0)
			{
				eci.Tab++;
				bool tabFound = true;
				for (int j = 0; j < i; j++)
				{
					if (eci.Type(j) == "Tab" && eci.DefaultType(j) == 0) { tabFound = false; break; }
				}
				if (tabFound) // Checking whether it is the first tab control
				{
					ArrayList captions = new ArrayList();
					ArrayList ids = new ArrayList();
					for (int j = i; j < eci.Count; j++)
					{
						// Same as the view-field version, but variable replacement is called with
						// true and the header is built with false.
						if (eci.Type(j) == "Tab" && eci.DefaultType(j) == 0) { captions.Add(eci.user.Translate(eci.ReplaceVariables(eci.Default(j), true))); ids.Add("divTab_" + ids.Count); }
					}
					C.HeaderTable.Init(eci.HeaderTable = HeaderTable, eci.hfTab, eci.jstab, Parser.ToArray(captions), null, Parser.ToArray(ids), false, eci.conn);
					return;
				}
			}
			HeaderTable.Visible = false;
		}

		internal void FillControl(ExtendedViewFieldInfo evi, int i)
		{
			evi.SetupFirst(Table1, null, a, i);
			Update(evi, i);
			if (evi.adminmode)
			{
				// Admin mode shows only the title bar, coloured like the form title, with the
				// translated caption.
				Table2.Rows[0].Cells[0].Style["background-color"] = Parser.ToString(Parser.ToColor(evi.css.Form_Title_BackColor));
				l.Text = evi.user.Translate(evi.ReplaceVariables(evi.Default(i), false));
				Table3.Visible = false;
				return;
			}
			else
			{
				Table1.Visible = false;				
				if (evi.DefaultType(i) == 0) tab.Text = evi.StartTab();
				else if (evi.DefaultType(i) == 1)
				{
					// The finish markup is emitted only when the list holds at least one start tab
					// and then exactly one finish tab. For example, start, start, finish gives
					// startTabFound true and finishTabs 1, so it is emitted; start, finish, start
					// resets startTabFound, and a leading finish breaks at once, so neither emits
					// anything.
					bool startTabFound = false; int finishTabs = 0;
					for (int j = 0; j < evi.Count; j++)
					{
						if (evi.Type(j) == "Tab")
						{
							if (evi.DefaultType(j) == 0) { if (finishTabs != 0) { startTabFound = false; break; } startTabFound = true; }
							else if (evi.DefaultType(j) == 1) { if (!startTabFound) break; finishTabs++; }
						}
					}
					if (startTabFound && finishTabs == 1) tab2.Text = evi.FinishTab();
				}
			}
			// View fields style the first cell of each Table3 row and hide its other two cells.
			foreach (HtmlTableRow tr in Table3.Rows) { tr.Cells[0].Attributes["class"] = "ft"; tr.Cells[1].Visible = tr.Cells[2].Visible = false; }
		}

		internal void FillControl(ExtendedColumnInfo eci, int i)
		{
			eci.SetupFirst(Table1, a, null, i);
			// true marks the call as coming from FillControl, so OpenTab is left unchanged here.
			Update(eci, i, true);
			if (eci.adminmode)
			{
				Table2.Rows[0].Cells[0].Style["background-color"] = Parser.ToString(Parser.ToColor(eci.css.Form_Title_BackColor));
				l.Text = eci.user.Translate(eci.ReplaceVariables(eci.Default(i), true));
				Table3.Visible = false;
				return;
			}
			else				
			{
				Table1.Visible = false;				
				if (eci.DefaultType(i) == 0) tab.Text = eci.StartTab();
				else if (eci.DefaultType(i) == 1)
				{
					bool startTabFound = false; int finishTabs = 0;
					for (int j = 0; j < eci.Count; j++)
					{
						if (eci.Type(j) == "Tab")
						{
							if (eci.DefaultType(j) == 0) { if (finishTabs != 0) { startTabFound = false; break; } startTabFound = true; }
							else if (eci.DefaultType(j) == 1) { if (!startTabFound) break; finishTabs++; }
						}
					}
					if (startTabFound && finishTabs == 1) tab2.Text = eci.FinishTab();
				}
			}
			// Columns lay out Table3 through SetupFirst instead of hiding its cells.
			eci.SetupFirst(Table3, Table4, f0, f1, a2, null, i);
			foreach (HtmlTableRow tr in Table3.Rows) tr.Cells[0].Attributes["class"] = "ft";
		}

		internal void Update(ExtendedViewFieldInfo evi, int i)
		{
			if (evi.adminmode) l.Text = evi.user.Translate(evi.ReplaceVariables(evi.Default(i), false));
		}

		internal void Update(ExtendedColumnInfo eci, int i, bool fillControl)
		{
			if (eci.adminmode) l.Text = eci.user.Translate(eci.ReplaceVariables(eci.Default(i), true));
			else if (!fillControl)
			{
				// A start tab opens the tab state and a finish tab closes it; _Space and _RichText
				// read this flag.
				if (eci.DefaultType(i) == 0) eci.OpenTab = true; else if (eci.DefaultType(i) == 1) eci.OpenTab = false;
			}
		}
		#endregion

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent() { this.Load += new System.EventHandler(this.Page_Load); }
		#endregion
	}
}
