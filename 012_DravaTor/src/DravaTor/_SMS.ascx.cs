/*
 * Shows an SMS form with a drop-down, a combo box and a message box, filled and sent through
 * MobileNumber. InitControl must run before Page_Load, because the labels and button caption come
 * from user.Dictionary. FillControl lays out the table and fills the inputs, and the send button
 * passes those inputs and the message label to MobileNumber.Send.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;
using DravaTor;

namespace DravaTor
{	
	/// <summary>
	///		Summary description for _SMS.
	/// </summary>
	public class _SMS : UserControl
	{
        protected HtmlTable Table1;
        protected Label message;
        protected Button bt;
        protected TextBox tb;
        protected DropDownList ddl;
        protected HtmlGenericControl s, r, m;
        protected HtmlAnchor a;
		protected ComboBox cb;
	
		/// <summary>
		/// Set only by InitControl, from either a view field or a column.
		/// </summary>
		private DbConnection conn;
		private User user;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Fixed width for the recipient combo box.
			cb.Width = 122;
			C.Controls.Fill(s, user.Dictionary[863], ddl);
			C.Controls.Fill(r, user.Dictionary[763], cb);
			C.Controls.Fill(m, user.Dictionary[566], tb);
			bt.Text = user.Dictionary[859];
		}

		internal void InitControl(ExtendedViewFieldInfo evi, int i)
		{
			conn = evi.conn; user = evi.user;
		}

		internal void FillControl(ExtendedViewFieldInfo evi, int i)
		{
			evi.SetupFirst(Table1, null, a, i);
            Update(); 
		}

		internal void InitControl(ExtendedColumnInfo eci, int i)
		{
			conn = eci.conn; user = eci.user; 
		}

		internal void FillControl(ExtendedColumnInfo eci, int i)
		{
			eci.SetupFirst(Table1, a, null, i);
			Update();
		}

		internal void Update()
		{
			// Repopulates all three inputs from the user and connection stored by InitControl.
			MobileNumber.FillControl(ddl, cb, tb, user, conn);
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			this.InitializeComponent(); 
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{    
			this.bt.Click += new System.EventHandler(this.bt_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void bt_Click(object sender, EventArgs e)
		{
			// The message label is passed in so Send can report its result on the page.
			MobileNumber.Send(ddl, cb, tb, message, user);
		}
	}
}
