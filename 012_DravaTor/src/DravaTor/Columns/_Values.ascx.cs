/*
 * Edits how a column gets its list of values and its default value, each chosen by a radio list
 * with matching table rows shown for the choice. Page_Load captions the controls and sets row
 * display from the server selections. The lo method returns script that repeats that display logic
 * in the browser. The ValuesType and DefaultType setters build their radio lists on first use.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor.Columns
{
	public class _Values : UserControl
	{
		#region Variables

		protected System.Web.UI.HtmlControls.HtmlGenericControl lblValues;
		protected System.Web.UI.WebControls.TextBox tbDefault;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblDefault;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.TextBox tbValues;
		protected RadioButtonList rblValues;
		protected RadioButtonList rblDefault;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions;
		protected System.Web.UI.WebControls.CheckBox chbUseEver;
		protected System.Web.UI.WebControls.Literal lSearch;
		protected QueryBuilder qb1;
		protected System.Web.UI.WebControls.Literal lDefault;
		protected System.Web.UI.WebControls.Literal lValues;
		protected QueryBuilder qb2;
		private User user;

		#endregion

		public QueryBuilder QueryBuilder1 { get { return qb1; } }
		public QueryBuilder QueryBuilder { get { return qb2; } }

		#region - _Columns_Default -

		public HtmlTable Table { get { return Table1; } }

		#region Events

		private void Page_Load(object sender, EventArgs e)
		{
			if (!Page.IsPostBack)
			    chbUseEver.Text = user.Dictionary[1014];
			
			DravaTor.C.Controls.Fill(lblValues, user.Dictionary[1029], rblValues);
			// The search caption is written only when the ComboBox.aspx page is active in the
			// configuration.
			if (Config.Page_IsActive("ComboBox.aspx"))
				lSearch.Text = string.Format(user.Dictionary[242], user.Dictionary[176]);
			DravaTor.C.Controls.Fill(lblDefault, user.Dictionary[247], rblDefault);
			DravaTor.C.Controls.Fill(lblOptions, user.Dictionary[705], null);

			// Appends a sample of the expected values format after the dictionary caption, joined
			// by " - ".
			lValues.Text = user.Join(" - ", user.Dictionary[597], "Monday#cs:Pondělí#de:Montag#fr:Lundi;<br>Tuesday#cs:Úterý#de:Dienstag#fr:Mardi...");
			// The #lastvalue# token is passed through string.Format into the caption as literal
			// text.
			lDefault.Text = user.Join("", string.Format(user.Dictionary[307], "#lastvalue#"), "...");
			
			// Rows 1 and 2 follow rblValues index 0 and 1, and rows 5 and 6 follow rblDefault
			// index 0 and 2, so rblDefault index 1 leaves both of those rows hidden.
			DravaTor.C.Controls.SetDisplay(Table1.Rows[1].Style, rblValues.SelectedIndex == 0);
			DravaTor.C.Controls.SetDisplay(Table1.Rows[2].Style, rblValues.SelectedIndex == 1);
			DravaTor.C.Controls.SetDisplay(Table1.Rows[5].Style, rblDefault.SelectedIndex == 0);
			DravaTor.C.Controls.SetDisplay(Table1.Rows[6].Style, rblDefault.SelectedIndex == 2);
		}

		#endregion

		public int ValuesType
		{
			get { return Parser.ToInt32(rblValues.SelectedValue); }
			set
			{
				if (rblValues.Items.Count == 0)
				{
					rblValues.Items.Add(new ListItem(user.Dictionary[866], 0.ToString()));
					// Preselects the first item when the list is built, before the requested value
					// is selected.
					rblValues.Items[0].Selected = true;
					rblValues.Items.Add(new ListItem(user.Dictionary[374], 1.ToString()));
				}
				DravaTor.C.Controls.rbl_SelectValue(rblValues, value.ToString());
			}
		}

		public string Values
		{
			get { return tbValues.Text; }
			set { tbValues.Text = value; }
		}

		public int DefaultType
		{
			get { return Parser.ToInt32(rblDefault.SelectedValue); }
			set
			{
				if (rblDefault.Items.Count == 0)
				{
					rblDefault.Items.Add(new ListItem(user.Dictionary[1019], 0.ToString()));
					rblDefault.Items[0].Selected = true;
					rblDefault.Items.Add(new ListItem(user.Dictionary[212], 1.ToString()));
					// Index 2 carries value 5, so setting DefaultType to 5 selects the third item,
					// and Page_Load then shows row 6 and hides row 5.
					rblDefault.Items.Add(new ListItem(user.Dictionary[374], 5.ToString()));
				}
				DravaTor.C.Controls.rbl_SelectValue(rblDefault, value.ToString());
			}
		}

		public string Default
		{
			get { return tbDefault.Text; }
			set { tbDefault.Text = value; }
		}

		public bool UseEver { get { return chbUseEver.Checked;  } set { chbUseEver.Checked = value;  } }

		/// <summary>
		/// Uses the same row and index pairs as Page_Load, so both must change together whenever
		/// items are added or reordered.
		/// </summary>
		public string lo()
		{
			return "var t = " + Client.ID(Table1) + "; t.rows[1].style.display = jsDisplay(" + DravaTor.C.Controls.rbl_Checked(rblValues, 0)
				+ "); t.rows[2].style.display = jsDisplay(" + DravaTor.C.Controls.rbl_Checked(rblValues, 1)
				+ "); t.rows[5].style.display = jsDisplay(" + DravaTor.C.Controls.rbl_Checked(rblDefault, 0)
				+ "); t.rows[6].style.display = jsDisplay(" + DravaTor.C.Controls.rbl_Checked(rblDefault, 2) + "); ";
		}

		#endregion
		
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
