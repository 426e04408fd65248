/*
 * Shows one company row from a DataTable and lets the user make that company the active portal.
 * Fill must run before rendering: it sets the name, wires a client-side toggle for a hidden menu
 * table, and stores the company id in the activate link. Clicking the link saves that id as the
 * active portal (except in demo mode) and then redirects to Header.aspx.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor
{
	public class App_Companies : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.Label lblCompany;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.HtmlControls.HtmlImage imPlus;
		protected System.Web.UI.HtmlControls.HtmlTable TableMenu;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.LinkButton lbtActivate;

		#region Page_Load
		private void Page_Load(object sender, System.EventArgs e)
		{
			
		}
		#endregion


		#region Fill
		/// <summary>
		/// index must point at an existing row, and the "id" column must hold a boxed int, because
		/// the direct cast throws on any other type.
		/// </summary>
		public void Fill( int index, DataTable companies )
		{
			int id = (int)companies.Rows[ index ][ "id" ];

			// The submenu starts hidden. Clicking the menu table runs the miclt script with the
			// submenu and the plus image.
			Table2.Style[ "display" ] = "none";
			lblCompany.Text = companies.Rows[ index ][ "name" ].ToString();
			// The += appends to any onclick script already on the menu table instead of replacing
			// it.
			TableMenu.Attributes[ "onclick" ] += "miclt(" + Table2.ClientID + ", " + imPlus.ClientID + ");";
			// Clicking the plus image forwards to the menu table's click, so both elements use the
			// same toggle.
			imPlus.Attributes[ "onclick" ] = TableMenu.ClientID + ".click();";

			// The link is disabled for the company that is already the active portal.
			lbtActivate.Enabled = ( id != Sys.ActivePortal );
			lbtActivate.Text = Dictionary.Activate;
			// The id goes into the link's CommandArgument so the click handler can read it back on
			// postback.
			lbtActivate.CommandArgument = id.ToString();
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
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.lbtActivate.Click += new System.EventHandler(this.lbtActivate_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		#region lbtActivate_Click
		/// <summary>
		/// In demo mode no database write happens, but the redirect still runs.
		/// </summary>
		private void lbtActivate_Click(object sender, System.EventArgs e)
		{
			if ( !Sys.WebDemo )
			{
				DbConnection conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
				Sys.SetActivePortal( Parser.ToInt32( lbtActivate.CommandArgument ), conn );
				conn.Close();
			}

			Client.Redirect( Page, "header", "Header.aspx" );
		}
		#endregion
	}
}
