using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using DravaTor.C;

namespace DravaTor
{
	public class AlertDiv : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.HtmlControls.HtmlImage im;
		protected System.Web.UI.WebControls.Button btOK;
		protected Div Div1;
		protected VScrollBar VScrollBar1;

		#region Page_Load
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Clears queued client events so only the handlers added below are written into
			// lJavaScript by RegisterEvents.
			Client.ResetEvents();

			btOK.Attributes[ "onclick" ] = "window.close(); return false;";


			Table1.Rows[ 1 ].Cells[ 0 ].Style[ "filter" ] = "progid:dximagetransform.microsoft.gradient(gradienttype=1,startcolorstr=#ece9d8,endcolorstr=#FFF9F1)";

			// The scroll bar is filled first because Div1's height is read from
			// VScrollBar1.OffsetHeight on the next line, after FillControl has run.
			VScrollBar1.FillControl( 0, 100, "tbl", Div1 );
			Div1.Height = VScrollBar1.OffsetHeight;
			Div1.FillControl();

			Client.OnLoad += Client.ResizeTo_Script( Table1, 0, 0, 0, 0, true, true );
			Client.RegisterEvents( lJavaScript );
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
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
