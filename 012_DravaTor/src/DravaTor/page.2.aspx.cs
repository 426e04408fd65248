/*
 * A page shell that sets up the header with one caption over Table2 and wires a save button. The
 * button's handler only closes the window in demo mode and otherwise does nothing; Page_Load is
 * empty.
 */
namespace DravaTor
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	/// <summary>
	/// Because this class is itself named Page, the base is written fully qualified; a bare Page
	/// here would resolve to this class.
	/// </summary>
	public class Page : System.Web.UI.Page
	{ 
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;


		private void Page_Load(object sender, System.EventArgs e)
		{ }


		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
			C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new String[] {C.Dictionary.General}, new HtmlTable[] {Table2}, null ); 
		}
		
		
		private void InitializeComponent()
		{    
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}


		private void btSave_Click(object sender, System.EventArgs e)
		{ 
			// stránka se nemá ukládat
			if (C.Sys.WebDemo) { C.Client.CloseWindow(); return; }
		}
	}
}
