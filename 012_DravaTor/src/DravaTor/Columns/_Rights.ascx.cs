/*
 * Edits which groups and users hold rights on a column, and a yes/no choice about showing the
 * value. FillControl loads the available groups and users into the multi-list box and decides
 * whether row 1 is shown, while Page_Load captions both parts.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;
using DravaTor;

namespace DravaTor.Columns
{
	public class _Rights : UserControl
	{
		#region Variables

		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblRights;
		protected RadioButtonList rbl;
		protected HtmlGenericControl lblShowValue;
		protected MultiListBox mlb;
		private User user;

		#endregion

		private void Page_Load(object sender, EventArgs e)
		{
			DravaTor.C.Controls.Fill(lblRights, user.Dictionary[807], mlb);
			DravaTor.C.Controls.Fill(lblShowValue, user.Dictionary[905], rbl);
		}

		#region - _Columns_Default -

		public HtmlTable Table { get { return Table1; } }

		public bool VisibleValue
		{
			// Items carry the bool.ToString values "True" and "False", which the getter parses
			// back.
			get { return Parser.ToBool(rbl.SelectedValue); }
			set
			{
				if (rbl.Items.Count == 0)
				{
					rbl.Items.Add(new ListItem(Html.InNobr(user.Dictionary[906]), true.ToString()));
					rbl.Items.Add(new ListItem(Html.InNobr(user.Dictionary[907]), false.ToString()));
				}
				DravaTor.C.Controls.rbl_SelectValue(rbl, value.ToString());
			}
		}

		public ArrayList Selected { get { return mlb.Selected; } set { mlb.Selected = value; } }

		public void FillControl(string type, DbConnection conn)
		{
			// Loads the choices into mlb and then forbids entries outside them; the table is
			// disposed at the end of the method.
			System.Data.DataTable dt = Rights.GroupsUsers(false, true, conn);
			mlb.SetAvailable(dt);
			mlb.AllowNonExistingItems = false;

			// Row 1 appears only when DbType.Get returns a non-empty string for this column type
			// and the connection's driver.
			Table1.Rows[1].Visible = DbType.Get(type, null, 0, conn.Driver).Length != 0;

			dt.Dispose();
			dt = null;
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
