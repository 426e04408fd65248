/*
 * Edits a column's filter settings: whether the filter is shown, multiple assignment, records per
 * page, grouping and a query builder, each exposed as a property. Page_Load captions the controls
 * from the user's dictionary and shows or hides every table row after the first according to the
 * server state. The lo method returns a JavaScript snippet that repeats the same toggle in the
 * browser. The RecordsPerPage and Group setters build their lists on first use, so those lists
 * stay empty until each setter has run once.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor.Columns
{
	public class Filter : UserControl
	{
		#region Variables

		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.CheckBox chbShow;
		protected System.Web.UI.WebControls.CheckBox chbMultipleAssignment;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblRpp;
		protected System.Web.UI.WebControls.DropDownList ddlRpp;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblGroup;
		protected System.Web.UI.WebControls.Literal lMultipleAssignment;
		protected System.Web.UI.WebControls.Literal lGroup;
		protected System.Web.UI.WebControls.Literal lRpp;
		protected System.Web.UI.WebControls.Literal lFilter;		
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions;
		protected System.Web.UI.WebControls.RadioButtonList rblGroup;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblItemUser;
		protected System.Web.UI.WebControls.Literal lItemUser;
		protected QueryBuilder qb;
		private User user;

		#endregion

		public HtmlTable Table { get { return Table1; } }

		public QueryBuilder QueryBuilder { get { return qb; } }

		#region Events

		private void Page_Load(object sender, EventArgs e)
		{
			// Checkbox captions are assigned on the first request only, while the other captions
			// below are written on every load.
			if (!Page.IsPostBack)
			{
				chbShow.Text = user.Dictionary[885];
				chbMultipleAssignment.Text = user.Dictionary[598];
			}

			DravaTor.C.Controls.Fill(lblOptions, user.Dictionary[705], null);
			
			lFilter.Text = string.Format(user.Dictionary[242], user.Dictionary[354]);
			lMultipleAssignment.Text = string.Format(user.Dictionary[599], user.Dictionary[74]);
			DravaTor.C.Controls.Fill(lblItemUser, user.Dictionary[495], qb);
			lItemUser.Text = user.Dictionary[496];
			DravaTor.C.Controls.Fill(lblRpp, user.Dictionary[767], ddlRpp);
			lRpp.Text = string.Format(user.Dictionary[768], user.Dictionary[1147]);			
			DravaTor.C.Controls.Fill(lblGroup, user.Dictionary[398], rblGroup);
			lGroup.Text = user.Dictionary[404];			
			// Rows stay visible only when chbShow is checked and the page is none of the five
			// listed control types; for example, a checked box on a File_Control page still hides
			// them all.
			bool b = chbShow.Checked && !(Page is TextArea_Control) && !(Page is RichTextBox_Control)
				&& !(Page is MultiListBox_Control) && !(Page is File_Control) && !(Page is Image_Control);
			// Starts at 1, so row 0 is never toggled; row 3 is also hidden whenever rblGroup has
			// no items, which is the case until Group has been set.
			for (int i = 1; i < Table1.Rows.Count; i++)
				DravaTor.C.Controls.SetDisplay(Table1.Rows[i].Style, b && !(i == 3 && rblGroup.Items.Count == 0));
		}

		#endregion

		public bool Enabled
		{
			set { chbShow.Enabled = chbMultipleAssignment.Enabled = ddlRpp.Enabled = value; }
		}

		/// <summary>
		/// Shows or hides row 4 on the server, separately from the display toggle that Page_Load
		/// applies to the same row.
		/// </summary>
		public bool Enabled_ComposedCondition
		{
			set { Table1.Rows[4].Visible = value; }
		}

		public bool Show
		{
			get { return chbShow.Checked; }
			set { chbShow.Checked = value; }
		}

		public bool MultipleAssignment
		{
			get { return chbMultipleAssignment.Checked; }
			set { chbMultipleAssignment.Checked = value; }
		}

		public CheckBox chbMA { get { return chbMultipleAssignment; } }

		public int RecordsPerPage
		{
			get { return Parser.ToInt32(ddlRpp.SelectedValue); }
			set
			{
				// Fills the list once: item 0 with a dictionary caption, then 10 to 100 in steps
				// of 10, then 200, 500 and 1000, for 14 items in all.
				if (ddlRpp.Items.Count == 0)
				{
					ddlRpp.Items.Add(new ListItem(user.Dictionary[245], 0.ToString()));
					for (int i = 1; i <= 10; i++)
						ddlRpp.Items.Add((i * 10).ToString());
					ddlRpp.Items.Add(200.ToString());
					ddlRpp.Items.Add(500.ToString());
					ddlRpp.Items.Add(1000.ToString());
				}
				DravaTor.C.Controls.ddl_SelectValue(ddlRpp, value.ToString());
			}
		}

		public int Group
		{
            get { return Parser.ToInt32(rblGroup.SelectedValue); }
			set
			{
				if (rblGroup.Items.Count == 0)
				{
					// Values 0, 1 and 2 are what the getter parses back through Parser.ToInt32.
					rblGroup.Items.Add(new ListItem(user.Dictionary[668], 0.ToString()));
					rblGroup.Items.Add(new ListItem(user.Dictionary[681], 1.ToString()));
					rblGroup.Items.Add(new ListItem(user.Dictionary[869], 2.ToString()));
				}
				DravaTor.C.Controls.rbl_SelectValue(rblGroup, value.ToString());
			}
		}

		/// <summary>
		/// Returns script that shows rows 1 onward when chbShow is checked, mirroring Page_Load;
		/// row 3 depends on groupCondition, a JavaScript expression supplied by the caller, in
		/// place of the server-side item count check.
		/// </summary>
		public string lo(string groupCondition)
		{
			return "var t = " + Client.ID(Table1) + "; for (var i = 1; i < t.rows.length; i++) t.rows[i].style.display = jsDisplay(" + Client.ID(chbShow)
				+ ".checked && !(i == 3 && !(" + groupCondition + ")));";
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
