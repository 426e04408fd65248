using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor;
using DravaTor.C;

namespace DravaTor {
	public class FileLock : System.Web.UI.Page
{
	private void Page_Load(object sender, EventArgs e) 
	{
		// When the id is 0 nothing is written to the response at all, not even "OK".
		int id = QS.ID;
		if (id!=0) {
			User user = C.User.Current;
			DbConnection conn = new DbConnection(C.Conn.ConnectionString);
			conn.Open();
			string result = "OK";
			// Only a lock held by some other login counts. TOP 1 means only one such row is looked
			// at.
			using (DbCommand cmd = new DbCommand("SELECT " + Data.TOP(1, conn.Driver) + "date, loginname FROM sfiles_lock WHERE fid = " + id + " AND NOT loginname = " + ParserSql.ToString(user.LoginName, conn.Driver), conn)) {
				DbDataReader r = cmd.ExecuteReader();
				if (r.Read()) {
					DateTime date = (DateTime)r[0];
					// A lock only blocks for 8 hours after its date. An older row still answers
					// "OK".
					if (date.AddHours(8) > DateTime.Now)
						result = string.Format(user.Dictionary[1099],
							user.FormatDateTime(date, date.Date != DateTime.Today, true, true, true),
							"<b>" + r[1] + "</b>");
				}
				r.Close();
			}
			conn.Close();
			conn.Dispose();
			// The reply is "OK" when no blocking lock is found. Otherwise it is the localized
			// message with the lock time and the holder's login in bold.
			Html.FlushAjaxContent(result);
		}
	}

	#region Web Form Designer generated code
	override protected void OnInit(EventArgs e) {
		//
		// CODEGEN: This call is required by the ASP.NET Web Form Designer.
		//
		InitializeComponent();
		base.OnInit(e);
	}
		
	///<summary>
	///Required method for Designer support - do not modify
	///the contents of this method with the code editor.
	///</summary>
	private void InitializeComponent() {
		this.Load += new System.EventHandler(this.Page_Load);
	}
	#endregion
}
}
