/*
 * Two pages that evaluate a function call given in the raw query string and write the result into
 * a literal. Each page runs only if the session holds an ArrayList under ngef.aspx and the
 * undecoded query string starts with one of its entries. The decoded string is then split on
 * commas into a trimmed name followed by parameters. ngef_Page passes these to
 * ExternalFunctions.ngef and ngefx_Page passes them to C.StringAnalyzer.ngefx, each with a
 * registered connection and the thread culture set to Parser.DateCulture.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor;
using DravaTor.C;

namespace DravaTor
{
	public class ngef_Page : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Literal l;
	
		private void Page_Load(object sender, System.EventArgs e)
		{
			if (Session["ngef.aspx"] == null) return;
			string qs = Request.ServerVariables["QUERY_STRING"];
			if (qs == null || qs.Length == 0) return;

			bool ok = false;
			// The prefix check runs on the query string before URL decoding, so session entries
			// must match the encoded form.
			foreach (string v in (ArrayList) Session["ngef.aspx"])
			{
				if (qs.StartsWith(v))
				{
					ok = true;
					break;
				}
			}
			if (!ok) return;

			string q = HttpUtility.UrlDecode(qs);
			// For example, "f, a , b" splits and trims to all = {f, a, b}, giving the name f and
			// pars = {a, b}; a query with no comma gives an empty pars.
			string[] all = q.Split(new char[]{','});
			for (int i=0;i<all.Length;i++)
				all[i] = all[i].Trim();

			string[] pars = new string[all.Length-1];
			for (int i=1;i<all.Length;i++)
				pars[i-1] = all[i].ToString();

			DbConnection conn = new DbConnection(C.Conn.ConnectionString);
			conn.Open();
			conn.Register(null, null, this.Page, null, C.User.Current);
			// The culture is set on the current thread before the call, so the evaluation runs
			// under Parser.DateCulture.
			Thread.CurrentThread.CurrentCulture = Parser.DateCulture;
			l.Text = ExternalFunctions.ngef(all[0], pars, false, null, conn);
			conn.Close();
			conn.Dispose();
		}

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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		
	}

	public class ngefx_Page : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Literal l;

		/// <summary>
		/// Same session check, prefix match and comma parsing as ngef_Page; only the evaluating
		/// function differs.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			if (Session["ngef.aspx"] == null) return;
			string qs = Request.ServerVariables["QUERY_STRING"];
			if (qs == null || qs.Length == 0) return;

			bool ok = false;
			foreach (string v in (ArrayList) Session["ngef.aspx"])
			{
				if (qs.StartsWith(v))
				{
					ok = true;
					break;
				}
			}
			if (!ok) return;

			string q = HttpUtility.UrlDecode(qs);
			string[] all = q.Split(new char[]{','});
			for (int i=0;i<all.Length;i++)
				all[i] = all[i].Trim();

			string[] pars = new string[all.Length-1];
			for (int i=1;i<all.Length;i++)
				pars[i-1] = all[i].ToString();

			DbConnection conn = new DbConnection(C.Conn.ConnectionString);
			conn.Open();
			conn.Register(null, null, this.Page, null, C.User.Current);
			Thread.CurrentThread.CurrentCulture = Parser.DateCulture;
			l.Text = C.StringAnalyzer.ngefx(all[0], pars, false, null, conn);
			conn.Close();
			conn.Dispose();
		}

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
