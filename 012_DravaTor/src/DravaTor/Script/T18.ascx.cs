/*
 * Server-side code for a family of user controls, each editing one line of a script on a hosting
 * page of type Script. The page calls FillControl with the script and a line index. FillControl
 * loads that line's stored values into the child controls and writes the line's record ID into the
 * lID literal. Save later parses lID back and writes the edited values into that sngscript row
 * through a DataSaver bound to the caller's SqlCommand. The delete button removes the line by the
 * same ID, then redirects through DragDrop.URL with the page's scroll offsets; controls with
 * nothing to edit have an empty Save.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor.Script
{
	/// <summary>
	/// Edits a line holding one target line number picked from a drop-down list and saved in the
	/// line column.
	/// </summary>
	public class T18 : System.Web.UI.UserControl
	{
		/// <summary>
		/// Keeps the record ID set by FillControl across postbacks, because a Literal stores its
		/// Text in view state; Save and the delete handler both depend on it.
		/// </summary>
		protected System.Web.UI.WebControls.Literal lID;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.ImageButton ibDelete;
		protected System.Web.UI.WebControls.Label lbl;
		protected System.Web.UI.WebControls.DropDownList ddl;
		/// <summary>
		/// Collects the client script produced when drop-downs are filled from template lists;
		/// FillControl wraps it with Client.JavaScript as its last step.
		/// </summary>
		protected System.Web.UI.WebControls.Literal l;
		protected System.Web.UI.WebControls.Literal lLine;

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (Page.IsPostBack)
			{
				// On postback the posted value is read and passed back to ddl_SelectValue, so the
				// user's choice stays selected for this request.
				DravaTor.C.Controls.ddl_SelectValue(ddl, DravaTor.C.Controls.ddl_SelectedValue(ddl));
			}

			lLine.Text = DravaTor.C.Dictionary.GotoLine;
		}

		public void FillControl(DravaTor.C.Script script, int i, System.Web.UI.WebControls.DropDownList ddlLine)
		{
			// SetupFirst receives the table, the line index, the label and the delete button for
			// this line.
			script.SetupFirst(Table1, i, lbl, ibDelete);

			DravaTor.C.Controls.ddl_Init(ddl);
			// The stored line number is selected as text against the page-wide ddlLine template,
			// and any script this produces goes into l.
			DravaTor.C.Controls.ddl_SelectValue(ddl, script.Line(i).ToString(), ddlLine, l);
			// Must stay after every call that writes into l, otherwise script added later would
			// sit outside the wrapper.
			l.Text = Client.JavaScript(l.Text);

			lID.Text = script.ID(i).ToString();
		}

		protected override void OnInit(EventArgs e)
		{
			// Handlers are attached before base.OnInit, so the Load handler is in place before the
			// Load event fires.
			InitializeComponent();
			
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{    
			this.ibDelete.Click += new System.Web.UI.ImageClickEventHandler(this.ibDelete_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		public void Save(SqlCommand cmd)
		{
			// Targets the sngscript row whose ID was kept in lID, and runs on the command passed
			// in by the caller.
			DataSaver sv = new DataSaver("sngscript", Parser.ToInt32(lID.Text), cmd);
			sv.Add("line", DravaTor.C.Controls.ddl_SelectedValue(ddl));
			sv.Execute();
		}

		private void ibDelete_Click(object sender, ImageClickEventArgs e)
		{
			Script2.DeleteLine(Parser.ToInt32(lID.Text));
			// The cast requires the hosting page to be a Script, or InvalidCastException is
			// thrown; Response.Redirect ends the request, and the URL carries the current scroll
			// offsets.
			Response.Redirect(C.DragDrop.URL(((Script) Page).ScrollX, ((Script) Page).ScrollY));
		}
	}

	/// <summary>
	/// Edits a line labelled with Dictionary.DeleteRecord: a condition of a variable or column, an
	/// operator and a second variable, column or typed value, plus a query from a QueryBuilder.
	/// </summary>
	public class T19 : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.Literal lID;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.ImageButton ibDelete;
		protected System.Web.UI.WebControls.Label lbl;
		protected System.Web.UI.WebControls.DropDownList ope1;
		protected DravaTor.Script.VariableXColumn vxc1;
		protected DravaTor.Script.VariableXColumnXValue vcv1;
		protected System.Web.UI.WebControls.Literal l;
		protected System.Web.UI.WebControls.Label lblText;
		protected DravaTor.QueryBuilder qb;

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (Page.IsPostBack)
			{
				DravaTor.C.Controls.ddl_SelectValue(ope1, DravaTor.C.Controls.ddl_SelectedValue(ope1));
			}

			// Cell 3 of the first row is hidden when the operator value is 9 or 10 and shown
			// otherwise; for example, operator 4 gives Visibility(true).
			int operator1 = Parser.ToInt32(DravaTor.C.Controls.ddl_SelectedValue(ope1));
			((HtmlControl) Table1.Rows[0].Cells[3]).Style["visibility"] =
				DravaTor.C.Controls.Visibility(operator1 != 9 && operator1 != 10);

			lblText.Text = "<nobr>" + Dictionary.DeleteRecord;
		}

		public void FillControl(DravaTor.C.Script script, int i, int form, System.Web.UI.WebControls.DropDownList ddlVXC, System.Web.UI.WebControls.DropDownList ddlOperator1, System.Web.UI.WebControls.DropDownList ddlVCV)
		{
			script.SetupFirst(Table1, i, lbl, ibDelete);
			// The left side is selected from Var1 or Col1 of line i against the ddlVXC template,
			// adding its script to l.
			vxc1.FillControl(script.Var1(i), script.Col1(i), ddlVXC, l);

			DravaTor.C.Controls.ddl_Init(ope1);
			DravaTor.C.Controls.ddl_SelectValue(ope1, script.Operator1(i).ToString(), ddlOperator1, l);
			// The client test uses selected indexes 8 and 9 while the server test uses values 9
			// and 10, so they agree only while each operator's value equals its index plus one; +=
			// appends to whatever onchange text is already there.
			ope1.Attributes["onchange"] += Table1.ClientID + ".rows(0).cells(3).style.visibility = jsVisibility(this.selectedIndex != 8 && this.selectedIndex != 9);";

			// The right side takes a variable, a column or the literal Value2, with its script
			// also going into l.
			vcv1.FillControl(script.Var2(i), script.Col2(i), script.Value2(i), ddlVCV, l);
			qb.Query = script.Query(i);
			qb.FillControl("DeleteQuery", form);
			qb.Width = 167;

			// Runs after vxc1, ope1 and vcv1 have all written into l.
			l.Text = Client.JavaScript(l.Text);
			lID.Text = script.ID(i).ToString();
		}

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{    
			this.ibDelete.Click += new System.Web.UI.ImageClickEventHandler(this.ibDelete_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		public void Save(SqlCommand cmd)
		{
			// For each side, var and col come from VariableXColumn's prefix parsing, so at most
			// one of the two is nonzero; value2 is stored as typed.
			DataSaver sv = new DataSaver("sngscript", Parser.ToInt32(lID.Text), cmd);
			sv.Add("var1", vxc1.Variable);
			sv.Add("col1", vxc1.Column);
			sv.Add("operator1", DravaTor.C.Controls.ddl_SelectedValue(ope1));
			sv.Add("var2", vcv1.Variable);
			sv.Add("col2", vcv1.Column);
			sv.Add("value2", vcv1.Value);
			sv.Add("query", qb.Query);
			sv.Execute();
		}

		private void ibDelete_Click(object sender, ImageClickEventArgs e)
		{
			Script2.DeleteLine(Parser.ToInt32(lID.Text));
			Response.Redirect(C.DragDrop.URL(((Script) Page).ScrollX, ((Script) Page).ScrollY));
		}
	}

	/// <summary>
	/// Like T19, but the condition is edited in an ExpressionBuilder filled from the line's ID and
	/// the script's connection; Save writes only the query column.
	/// </summary>
	public class T20 : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.Literal lID;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.ImageButton ibDelete;
		protected System.Web.UI.WebControls.Label lbl;
		protected DravaTor.Script.ExpressionBuilder eb;
		protected System.Web.UI.WebControls.Label lblText;
		protected DravaTor.QueryBuilder qb;

		private void Page_Load(object sender, System.EventArgs e)
		{
			lblText.Text = "<nobr>" + Dictionary.DeleteRecord;
		}

		public void FillControl(DravaTor.C.Script script, int i, int form)
		{
			script.SetupFirst(Table1, i, lbl, ibDelete);

			eb.FillControl(form, script.ID(i), script.conn);
			eb.Width = 452;

			qb.Query = script.Query(i);
			qb.FillControl("DeleteQuery", form);
			qb.Width = 167;

			lID.Text = script.ID(i).ToString();
		}

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{    
			this.ibDelete.Click += new System.Web.UI.ImageClickEventHandler(this.ibDelete_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		public void Save(SqlCommand cmd)
		{
			DataSaver sv = new DataSaver("sngscript", Parser.ToInt32(lID.Text), cmd);
			sv.Add("query", qb.Query);
			sv.Execute();
		}

		private void ibDelete_Click(object sender, ImageClickEventArgs e)
		{
			Script2.DeleteLine(Parser.ToInt32(lID.Text));
			Response.Redirect(C.DragDrop.URL(((Script) Page).ScrollX, ((Script) Page).ScrollY));
		}
	}

	/// <summary>
	/// Edits a "for each" line that names one variable, saved in var1.
	/// </summary>
	public class T21 : System.Web.UI.UserControl
	{
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Literal lID;
		protected System.Web.UI.WebControls.Label lbl;
		protected System.Web.UI.WebControls.DropDownList ddl;
		protected System.Web.UI.WebControls.Literal l;
		protected System.Web.UI.WebControls.Label lblText;
		protected System.Web.UI.WebControls.ImageButton ibDelete;

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (Page.IsPostBack)
			{
				DravaTor.C.Controls.ddl_SelectValue(ddl, DravaTor.C.Controls.ddl_SelectedValue(ddl));
			}

			lblText.Text = Dictionary.Get("Pro každé", "For each", "Für jede", "Pour chaque");
		}

		public void FillControl(DravaTor.C.Script script, int i, System.Web.UI.WebControls.DropDownList ddlVariable)
		{
			script.SetupFirst(Table1, i, lbl, ibDelete);

			DravaTor.C.Controls.ddl_Init(ddl);
			// List values carry a "V" prefix, so variable 7 is selected as "V7".
			DravaTor.C.Controls.ddl_SelectValue(ddl, "V" + script.Var1(i), ddlVariable, l);
			l.Text = Client.JavaScript(l.Text);

			lID.Text = script.ID(i).ToString();
		}

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{    
			this.ibDelete.Click += new System.Web.UI.ImageClickEventHandler(this.ibDelete_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		public void Save(SqlCommand cmd)
		{
			DataSaver sv = new DataSaver("sngscript", Parser.ToInt32(lID.Text), cmd);
			// Substring(1) strips the prefix, turning "V7" back into "7"; an empty selected value
			// would make Substring throw ArgumentOutOfRangeException.
			sv.Add("var1", DravaTor.C.Controls.ddl_SelectedValue(ddl).Substring(1));
			sv.Execute();
		}

		private void ibDelete_Click(object sender, ImageClickEventArgs e)
		{
			Script2.DeleteLine(Parser.ToInt32(lID.Text));
			Response.Redirect(C.DragDrop.URL(((Script) Page).ScrollX, ((Script) Page).ScrollY));
		}
	}

	/// <summary>
	/// Shows a fixed "Next..." line with no fields and no delete button, so SetupFirst gets null
	/// for the button and Save writes nothing.
	/// </summary>
	public class T22 : System.Web.UI.UserControl
	{
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Literal lID;
		protected System.Web.UI.WebControls.Label lblText;
		protected System.Web.UI.WebControls.Label lbl;

		private void Page_Load(object sender, System.EventArgs e)
		{
			lblText.Text = Dictionary.Get("Další...", "Next...", "Nächste...", "Ultérieur...");
		}

		public void FillControl(DravaTor.C.Script script, int i)
		{
			script.SetupFirst(Table1, i, lbl, null);

			lID.Text = script.ID(i).ToString();
		}

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}

		public void Save(SqlCommand cmd)
		{
		}
	}

	/// <summary>
	/// Edits a comment line and links to a query selection page for that line.
	/// </summary>
	public class T23 : System.Web.UI.UserControl
	{
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Literal lID;
		protected System.Web.UI.WebControls.ImageButton ibDelete;
		protected System.Web.UI.WebControls.Label lbl;
		protected DravaTor.Script.Comment c;
		protected System.Web.UI.WebControls.HyperLink hl;

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		public void FillControl(DravaTor.C.Script script, int i, int form)
		{
			script.SetupFirst(Table1, i, lbl, ibDelete);

			hl.Text = "A, B, C... = " + Dictionary.Query;
			// For line ID 42 in form 3, the address opened through Client.NewWindow is
			// "Select.aspx?line=42&form=3".
			hl.NavigateUrl = Client.NewWindow("Select.aspx?line=" + script.ID(i) + "&form=" + form);
			c.Value = script.Comment(i);
			c.Width = 505;

			lID.Text = script.ID(i).ToString();
		}

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{    
			this.ibDelete.Click += new System.Web.UI.ImageClickEventHandler(this.ibDelete_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		public void Save(SqlCommand cmd)
		{
			DataSaver sv = new DataSaver("sngscript", Parser.ToInt32(lID.Text), cmd);
			sv.Add("comment", c.Value);
			sv.Execute();
		}

		private void ibDelete_Click(object sender, ImageClickEventArgs e)
		{
			Script2.DeleteLine(Parser.ToInt32(lID.Text));
			Response.Redirect(C.DragDrop.URL(((Script) Page).ScrollX, ((Script) Page).ScrollY));
		}
	}

	/// <summary>
	/// Shows a fixed redirect-to-new-record line that can only be deleted; Save writes nothing.
	/// </summary>
	public class T24 : System.Web.UI.UserControl
	{
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Literal lID;
		protected System.Web.UI.WebControls.Label lblText;
		protected System.Web.UI.WebControls.Label lbl;
		protected System.Web.UI.WebControls.ImageButton ibDelete;

		private void Page_Load(object sender, System.EventArgs e)
		{
			lblText.Text = Dictionary.RedirectToNewRecord;
		}

		public void FillControl(DravaTor.C.Script script, int i)
		{
			script.SetupFirst(Table1, i, lbl, ibDelete);

			lID.Text = script.ID(i).ToString();
		}

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{    
			this.ibDelete.Click += new System.Web.UI.ImageClickEventHandler(this.ibDelete_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		public void Save(SqlCommand cmd)
		{
		}

		private void ibDelete_Click(object sender, ImageClickEventArgs e)
		{
			Script2.DeleteLine(Parser.ToInt32(lID.Text));
			Response.Redirect(C.DragDrop.URL(((Script) Page).ScrollX, ((Script) Page).ScrollY));
		}
	}

	/// <summary>
	/// Same condition editor as T19 under the redirect-to-new-record label, without a query
	/// builder.
	/// </summary>
	public class T25 : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.Literal lID;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.ImageButton ibDelete;
		protected System.Web.UI.WebControls.Label lbl;
		protected System.Web.UI.WebControls.DropDownList ope1;
		protected DravaTor.Script.VariableXColumn vxc1;
		protected DravaTor.Script.VariableXColumnXValue vcv1;
		protected System.Web.UI.WebControls.Literal l;
		protected System.Web.UI.WebControls.Label lblText;

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (Page.IsPostBack)
			{
				DravaTor.C.Controls.ddl_SelectValue(ope1, DravaTor.C.Controls.ddl_SelectedValue(ope1));
			}

			int operator1 = Parser.ToInt32(DravaTor.C.Controls.ddl_SelectedValue(ope1));
			((HtmlControl) Table1.Rows[0].Cells[3]).Style["visibility"] =
				DravaTor.C.Controls.Visibility(operator1 != 9 && operator1 != 10);

			lblText.Text = Dictionary.RedirectToNewRecord;
		}

		public void FillControl(DravaTor.C.Script script, int i, System.Web.UI.WebControls.DropDownList ddlVXC, System.Web.UI.WebControls.DropDownList ddlOperator1, System.Web.UI.WebControls.DropDownList ddlVCV)
		{
			script.SetupFirst(Table1, i, lbl, ibDelete);
			vxc1.FillControl(script.Var1(i), script.Col1(i), ddlVXC, l);

			DravaTor.C.Controls.ddl_Init(ope1);
			DravaTor.C.Controls.ddl_SelectValue(ope1, script.Operator1(i).ToString(), ddlOperator1, l);
			// Uses the same index-versus-value rule as T19: indexes 8 and 9 on the client, values
			// 9 and 10 on the server.
			ope1.Attributes["onchange"] += Table1.ClientID + ".rows(0).cells(3).style.visibility = jsVisibility(this.selectedIndex != 8 && this.selectedIndex != 9);";

			vcv1.FillControl(script.Var2(i), script.Col2(i), script.Value2(i), ddlVCV, l);
			l.Text = Client.JavaScript(l.Text);

			lID.Text = script.ID(i).ToString();
		}

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{    
			this.ibDelete.Click += new System.Web.UI.ImageClickEventHandler(this.ibDelete_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		public void Save(SqlCommand cmd)
		{
			DataSaver sv = new DataSaver("sngscript", Parser.ToInt32(lID.Text), cmd);
			sv.Add("var1", vxc1.Variable);
			sv.Add("col1", vxc1.Column);
			sv.Add("operator1", DravaTor.C.Controls.ddl_SelectedValue(ope1));
			sv.Add("var2", vcv1.Variable);
			sv.Add("col2", vcv1.Column);
			sv.Add("value2", vcv1.Value);
			sv.Execute();
		}

		private void ibDelete_Click(object sender, ImageClickEventArgs e)
		{
			Script2.DeleteLine(Parser.ToInt32(lID.Text));
			Response.Redirect(C.DragDrop.URL(((Script) Page).ScrollX, ((Script) Page).ScrollY));
		}
	}

	/// <summary>
	/// Shows an ExpressionBuilder under the redirect-to-new-record label; Save writes nothing.
	/// </summary>
	public class T26 : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.Literal lID;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.ImageButton ibDelete;
		protected System.Web.UI.WebControls.Label lbl;
		protected DravaTor.Script.ExpressionBuilder eb;
		protected System.Web.UI.WebControls.Label lblText;

		private void Page_Load(object sender, System.EventArgs e)
		{
			lblText.Text = Dictionary.RedirectToNewRecord;
		}

		public void FillControl(DravaTor.C.Script script, int i, int form)
		{
			script.SetupFirst(Table1, i, lbl, ibDelete);

			eb.FillControl(form, script.ID(i), script.conn);
			eb.Width = 452;

			lID.Text = script.ID(i).ToString();
		}

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{    
			this.ibDelete.Click += new System.Web.UI.ImageClickEventHandler(this.ibDelete_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		public void Save(SqlCommand cmd)
		{
		}

		private void ibDelete_Click(object sender, ImageClickEventArgs e)
		{
			Script2.DeleteLine(Parser.ToInt32(lID.Text));
			Response.Redirect(C.DragDrop.URL(((Script) Page).ScrollX, ((Script) Page).ScrollY));
		}
	}
}
