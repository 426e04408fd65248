/*
 * Edits a column's help through a two-choice radio list, showing table row 1 for the first choice
 * and row 2 for the second. Page_Load sets the rows from the server selection, and lo returns
 * script that does the same in the browser.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor.Columns
{
	public class Help : UserControl
	{
		#region Variables

		protected HtmlTable Table1;
		protected TextBox tb;
		protected RadioButtonList rbl;
		protected HtmlGenericControl lbl;
		protected QueryBuilder qb;
		private User user;

		#endregion

		public HtmlTable Table { get { return Table1; } }

		public QueryBuilder QueryBuilder { get { return qb; } }

		#region Events

		/// <summary>
		/// Row 1 follows value 0 and row 2 follows value 1, matching the order in which the setter
		/// adds items; with no item selected, neither row gets a true argument.
		/// </summary>
		private void Page_Load(object sender, EventArgs e)
		{
			DravaTor.C.Controls.Fill(lbl, user.Dictionary[409], rbl);
			DravaTor.C.Controls.SetDisplay(Table1.Rows[1].Style, rbl.SelectedIndex == 0);
			DravaTor.C.Controls.SetDisplay(Table1.Rows[2].Style, rbl.SelectedIndex == 1);
		}

		#endregion

		public int Type
		{
			get { return Parser.ToInt32(rbl.SelectedValue); }
			set
			{
				if (rbl.Items.Count == 0)
				{
					rbl.Items.Add(new ListItem(user.Dictionary[971], 0.ToString()));
					// Preselects the first item when the list is built, before the requested value
					// is selected.
					rbl.Items[0].Selected = true;
					rbl.Items.Add(new ListItem(user.Dictionary[374], 1.ToString()));
				}
				DravaTor.C.Controls.rbl_SelectValue(rbl, value.ToString());
			}
		}

		public string Text
		{
			get { return tb.Text; }
			set { tb.Text = value; }
		}

		/// <summary>
		/// Keep these row and index pairs in step with Page_Load so that server and browser display
		/// agree.
		/// </summary>
		public string lo()
		{
			return "var t = " + Client.ID(Table1) + "; t.rows[1].style.display = jsDisplay(" + DravaTor.C.Controls.rbl_Checked(rbl, 0)
				+ "); t.rows[2].style.display = jsDisplay(" + DravaTor.C.Controls.rbl_Checked(rbl, 1) + "); ";
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);

			user = User.Current;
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
