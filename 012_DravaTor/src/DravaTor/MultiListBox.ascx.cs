namespace DravaTor
{
	using System;
	using System.Collections;
	using System.Data;
	using System.ComponentModel;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Drawing;
	using System.Text;
	using DravaTor.C;

	/// <summary>
	///		Summary description for MultiListBox.
	/// </summary>
    public class MultiListBox : UserControl
	{
		/// <summary>
		///		Value Separator Format for Value
		/// </summary>
		public const string ValueSeparator = "[*VS*]";

		/// <summary>
		///		lblSelected
		/// </summary>
		protected Label lblSelected;

		/// <summary>
		///		lblAvailable
		/// </summary>
		protected Label lblAvailable;

		/// <summary>
		///		Table1
		/// </summary>
		protected HtmlTable Table1;

		/// <summary>
		///		Table3
		/// </summary>
		protected HtmlTable Table3;

		/// <summary>
		///		Table2
		/// </summary>
		protected HtmlTable Table2;

		/// <summary>
		///		tb
		/// </summary>
		protected TextBox tb;

		/// <summary>
		///		rfv
		/// </summary>
		protected RequiredFieldValidator rfv;

		/// <summary>
		///		lb
		/// </summary>
		protected ListBox lb;

		/// <summary>
		///		lb1
		/// </summary>
		protected HtmlSelect lb1;

		/// <summary>
		///		lb2
		/// </summary>
		protected HtmlSelect lb2;

		/// <summary>
		///		ims
		/// </summary>
		protected ImageButton ims;

		/// <summary>
		///		rightall
		/// </summary>
		protected HtmlAnchor rightall;

		/// <summary>
		///		imnp
		/// </summary>
		protected HtmlImage imnp;

		/// <summary>
		///		right
		/// </summary>
		protected HtmlAnchor right;

		/// <summary>
		///		imnr
		/// </summary>
		protected HtmlImage imnr;

		/// <summary>
		///		left
		/// </summary>
		protected HtmlAnchor left;

		/// <summary>
		///		impr
		/// </summary>
		protected HtmlImage impr;

		/// <summary>
		///		leftall
		/// </summary>
		protected HtmlAnchor leftall;

		/// <summary>
		///		impp
		/// </summary>
		protected HtmlImage impp;

		/// <summary>
		///		up
		/// </summary>
		protected HtmlAnchor up;

		/// <summary>
		///		imur
		/// </summary>
		protected HtmlImage imur;

		/// <summary>
		///		down
		/// </summary>
		protected HtmlAnchor down;

		/// <summary>
		///		imdr
		/// </summary>
		protected HtmlImage imdr;

		/// <summary>
		///		l2
		/// </summary>
		protected Literal l2;

		/// <summary>
		///		l
		/// </summary>
		protected Literal l;

		private C.User user;

		/// <summary>
		///		Control
		/// </summary>
		public HtmlTable Table
		{
			get {return Table1;}
		}

        /// <summary>
		///		Separator Button - move selected items
		/// </summary>
        public ImageButton Separator
		{
			get {return ims;}
		}

		/// <summary>
		///		Turn on a ReflieldValidator
		/// </summary>
		/// <param name="errorMessage">Error message</param>
		public void EnableValidator(string errorMessage)
		{
			rfv.Enabled = rfv.Visible = true;
			C.Controls.Fill(rfv, errorMessage);
		}

		/// <summary>
		///		ClientID adapter
		/// </summary>
		public override string ClientID {get {return tb.ClientID;}}

		/// <summary>
		///		Content of lblAvailable
		/// </summary>
		public string TitleAvailable {set {lblAvailable.Text = value;}}

		/// <summary>
		///		Content of lblSelected
		/// </summary>
		public string TitleSelected {set {lblSelected.Text = value;}}

		/// <summary>
		///		lblSelected: ToolTip and cursor=help
		/// </summary>
		public string ToolTipSelected
		{
			set
			{
                lblSelected.ToolTip = value;
				lblSelected.Style["cursor"] = "help";
			}
		}

		/// <summary>
		///		Available list of items to select (SetAvailable)
		/// </summary>
		public DataTable Available {set {SetAvailable(value);}}

		/// <summary>
		///		The validator of the selection (EnableValidator turns it on with a message)
		/// </summary>
		public RequiredFieldValidator RequiredFieldValidator {get {return rfv;}}

		/// <summary>
		///		Warns with the message when more than max items are selected
		/// </summary>
		public void SetMax(int max, string message)
		{
			// Replaces the whole change function, so a later OnChange assignment removes this
			// check. The alert only warns; it does not stop the selection.
			OnChange = "if (" + C.Client.ID(lb2) + ".options.length > " + max + ") alert('" + C.Client.Text(message) + "');";
		}

		/// <summary>
		///		Set available list of items to select
		/// </summary>
		public void SetAvailable(string[] value)
		{
			// Replaces the existing items. A null array throws.
			lb.Items.Clear();
			for (int i = 0; i < value.Length; i++)
				lb.Items.Add(value[i]);
		}

		/// <summary>
		///		Set available list of items to select
		/// </summary>
		public void SetAvailable(ArrayList value)
		{
			lb.Items.Clear();
			for (int i = 0; i < value.Count; i++)
				lb.Items.Add(value[i].ToString());
		}

		/// <summary>
		///		Set available list of items to select
		/// </summary>
		public void SetAvailable(DataTable value)
		{
			C.Controls.lb_Fill(lb, "", value);
		}

        /// <summary>
        ///		Insert (ID) to first position
        /// </summary>
		public void InsertInternalIDToAvailable()
		{
			// Always goes to index 0, ahead of the existing items.
			lb.Items.Insert(0, new ListItem("(ID)", "1"));
		}

        /// <summary>
        ///		Add '-'
        /// </summary>
		public void InsertSpaceToAvailable()
		{
			lb.Items.Add(new ListItem("-", "2"));
			// The Column2 flag is passed to every client script that loads or moves items.
			Column2 = true;
		}

		/// <summary>
		///		Select all items
		/// </summary>
		public void SelectAll()
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < lb.Items.Count; i++)
			{
				// Writes the separator only between values, never before the first.
				if (sb.Length != 0)
					sb.Append(ValueSeparator);
				sb.Append(lb.Items[i].Value);
			}
			tb.Text = sb.ToString();
		}

		/// <summary>
		///		Select item
		/// </summary>
		/// <param name="value">Value</param>
		public void SelectValue(string value)
		{
			// Character 9 (tab) is turned into the separator, so tab-separated input becomes a
			// selection.
			tb.Text = value.Replace(Convert.ToChar(9).ToString(), ValueSeparator);
		}

		/// <summary>
		///		Select items
		/// </summary>
		/// <param name="value">Values</param>
		public void SelectValue(ArrayList value)
		{
			tb.Text = Parser.Join(ValueSeparator, value);
		}

		/// <summary>
		///		Select items
		/// </summary>
		/// <param name="value">Values</param>
		/// <param name="dbname">DataBase name</param>
		public void SelectValue(DataTable value, string dbname)
		{
			StringBuilder sb = new StringBuilder();
			foreach (DataRow row in value.Rows)
			{
				if (sb.Length != 0)
					sb.Append(ValueSeparator);
				sb.Append(row[dbname]);
			}
			tb.Text = sb.ToString();
		}

		/// <summary>
		///		Select items
		/// </summary>
		/// <param name="value">Values</param>
		/// <param name="dbname">DataBase name</param>
		public void SelectValue(DataView value, string dbname)
		{
			StringBuilder sb = new StringBuilder();
			foreach (DataRowView row in value)
			{
				if (sb.Length != 0)
					sb.Append(ValueSeparator);
				sb.Append(row[dbname]);
			}
			tb.Text = sb.ToString();
		}

		/// <summary>
		///		Select items
		/// </summary>
		/// <param name="value">Values</param>
		/// <param name="dbname">DataBase name</param>
		public void SelectValue(ArrayList value, string dbname)
		{
			StringBuilder sb = new StringBuilder();
			// Null selects nothing. Each element must be a DataRow, or the foreach cast throws.
			if (value != null)
				foreach (DataRow row in value)
				{
					if (sb.Length != 0)
						sb.Append(ValueSeparator);
					sb.Append(row[dbname]);
				}
			tb.Text = sb.ToString();
		}

		/// <summary>
		///		DataBase
		/// </summary>
		public ArrayList Selected
		{
			get
			{
				ArrayList array = new ArrayList();
				// The separator contains regex metacharacters ([, * and ]), so it must be escaped
				// before splitting. Empty text yields an empty list, not a list holding one empty
				// string.
				string t = user.RemoveUnsafeTags(tb.Text);
				if (t.Length != 0)
					foreach (string s in System.Text.RegularExpressions.Regex.Split(t, System.Text.RegularExpressions.Regex.Escape(ValueSeparator)))
						array.Add(s);
				return array;
			}
			set
			{
				tb.Text = Parser.Join(ValueSeparator, value);
			}
		}

		/// <summary>
		///		AllowNonExistingItems
		/// </summary>
		public bool AllowNonExistingItems
		{
			get {return Parser.ToBool(ViewState["anei"]);}
			set {ViewState["anei"] = value.ToString();}
		}

		/// <summary>
		///		Enabled
		/// </summary>
		public bool Enabled
		{
			get {return lb.Enabled;}
			set {lb.Enabled = value;}
		}

		/// <summary>
		///		Rows
		/// </summary>
		public int Rows
		{
			get {return lb.Rows;}
			set {lb.Rows = value;}
		}

		/// <summary>
		///		Width of control
		/// </summary>
		public int Width
		{
			get
			{
				if (DenyMove)
					return (int)lb.Width.Value;
				else
					return (int)lb.Width.Value * 2 + 28;
			}
			// Splits the total width between the two lists and a 28 pixel gap. Setting 428 gives
			// each list 200, and the getter returns 200 * 2 + 28 = 428. An odd total loses a
			// pixel: 429 also gives 200. With DenyMove only one list shows, so it takes the whole
			// value.
			set {lb.Width = Unit.Pixel(DenyMove ? value : (value - 28) / 2);}
		}

		/// <summary>
		///		DenyMove
		/// </summary>
		public bool DenyMove
		{
			get {return Parser.ToBool(ViewState["dm"]);}
			set {ViewState["dm"] = value.ToString();}
		}

		/// <summary>
		///		DenySort
		/// </summary>
		public bool DenySort
		{
			get {return Parser.ToBool(ViewState["ds"]);}
			set {ViewState["ds"] = value.ToString();}
		}

		/// <summary>
		///		OnChange
		/// </summary>
		public string OnChange {set {l2.Text = Client.JavaScript("function " + tb.ClientID + "_ch() { " + value + " }");}}

		short TabIndex
		{
			get {return (short)Parser.ToInt32(ViewState["ti"]);}
			set {ViewState["ti"] = value.ToString();}
		}

		/// <summary>
		///		Set tabindex
		/// </summary>
		public void SetTabIndex(ref short TabIndex)
		{
			// Assigns the caller's counter and then increments it, so successive controls get
			// consecutive tab indexes. Index 1 also puts focus on lb2.
			this.TabIndex = TabIndex++;
		}

		/// <summary>
		///		Set Width of 2nd Column to 100%
		/// </summary>
		public void SetMaxWidth()
		{
			Table1.Width = Table1.Rows[1].Cells[2].Width = "100%";
		}

		bool Column2
		{
			get {return Parser.ToBool(ViewState["c2"]);}
			set {ViewState["c2"] = value.ToString();}
		}

		private void Page_Load(object sender, EventArgs e)
		{
			if (!Page.IsPostBack)
			{
				if (lblAvailable.Text.Length == 0)
					lblAvailable.Text = user.Dictionary[88];
				if (lblSelected.Text.Length == 0)
                    lblSelected.Text = user.Dictionary[850];
				// Defaults to true only while the ViewState entry is empty, so an explicit false
				// set before load is kept.
				if (Parser.ToString(ViewState["anei"]).Length == 0)
					AllowNonExistingItems = true;
				if (DenyMove)
				{
					Table1.Rows[0].Visible = Table1.Rows[1].Cells[0].Visible = Table1.Rows[1].Cells[1].Visible = false;
				}
				if (DenySort)
				{
					Table3.Visible = false;
				}
				// Reloads both lists from tb when its value changes. Empty strings are passed for
				// the posted lists, so tb is the only source.
				tb.Attributes["onchange"] = "lb_Items_Load(" + C.Client.ID(lb1) + ", '', " + C.Client.ID(lb2) + ", '', this, " + C.Client.ID(lb) + ", " + AllowNonExistingItems.ToString().ToLower() + ", " + Column2.ToString().ToLower() + ");";
				// The third row of Table3 follows the visibility of ims.
				Table3.Rows[2].Visible = ims.Visible;
				if (ims.Visible)
					ims.AlternateText = user.Dictionary[633];
			}

			// These attributes are rebuilt on every request, so storing them in view state is
			// unnecessary.
			left.EnableViewState = right.EnableViewState = leftall.EnableViewState = rightall.EnableViewState
			= up.EnableViewState = down.EnableViewState = imnp.EnableViewState = imnr.EnableViewState
			= impp.EnableViewState = impr.EnableViewState = imur.EnableViewState = imdr.EnableViewState = false;

			// The posted contents of lb1 and lb2 are written back into the load script, so moves
			// made in the browser survive a postback. When a field is absent from the form, null
			// is passed.
			string a = Request.Form[lb1.UniqueID], b = Request.Form[lb2.UniqueID];
			a = a == null ? "null" : "'" + Client.Text(a) + "'";
			b = b == null ? "null" : "'" + Client.Text(b) + "'";

			StringBuilder sb = new StringBuilder();
			Client.JavaScript1(sb);
			sb.Append("lb_Items_Load(" + C.Client.ID(lb1) + ", " + a + ", " + C.Client.ID(lb2) + ", " + b + ", " + C.Client.ID(tb) + ", " + C.Client.ID(lb) + ", " + AllowNonExistingItems.ToString().ToLower() + ", " + Column2.ToString().ToLower() + "); ");

			// On IE the second click of a fast double click arrives as dblclick, so this handler
			// makes it count as a click.
			if (DomLib.IsIE)
			{
				imnr.Attributes["ondblclick"] = "this.click();";
				imnp.Attributes["ondblclick"] = "this.click();";
				impr.Attributes["ondblclick"] = "this.click();";
				impp.Attributes["ondblclick"] = "this.click();";
				imur.Attributes["ondblclick"] = "this.click();";
				imdr.Attributes["ondblclick"] = "this.click();";
			}
			imnr.Style["cursor"] = DomLib.Hand;
			imnp.Style["cursor"] = DomLib.Hand;
			impr.Style["cursor"] = DomLib.Hand;
			impp.Style["cursor"] = DomLib.Hand;
			imur.Style["cursor"] = DomLib.Hand;
			imdr.Style["cursor"] = DomLib.Hand;
			// The move and sort scripts call the tb_ch function unconditionally, so an empty one
			// is always defined.
			if (l2.Text.Length == 0)
				OnChange = "";
			// The client script rebuilds these selects from the posted values, so they keep no
			// view state.
			lb2.EnableViewState = lb1.EnableViewState = false;
			if (!Enabled)
			{
				lb1.Disabled = lb2.Disabled = true;
				imnr.Style["visibility"] = imnp.Style["visibility"] = impr.Style["visibility"]
					= impp.Style["visibility"] = imur.Style["visibility"] = imdr.Style["visibility"] = C.Controls.Visibility(false);
			}
			if (TabIndex != 0)
			{
				if (TabIndex == 1)
				{
					sb.Append(Client.Focus(lb2));
				}
				lb2.Attributes["tabindex"] = TabIndex.ToString();
			}
			lb1.Size = lb2.Size = Rows;
			lb1.Style["WIDTH"] = lb2.Style["WIDTH"] = lb.Width.ToString();
			// SetMaxWidth sets Table1 to 100%, and lb2 then stretches with it.
			if (Table1.Width == "100%")
				lb2.Style["WIDTH"] = "100%";
			if (!DenyMove)
			{
				// _ri moves items into lb2 and _le moves them back, also passing lb. Both then
				// rewrite tb from lb2, so tb always mirrors the selected list. The change handler
				// fires only when the move reports a result.
				sb.Append("function " + Table1.ClientID + "_ri() { var result = lb_Items_Move(" + C.Client.ID(lb1) + ", " + C.Client.ID(lb2) + ", " + Column2.ToString().ToLower() + ", false, null); " + C.Client.ID(tb) + ".value = lb_Items_JoinValues(" + C.Client.ID(lb2) + "); if (result) " + tb.ClientID + "_ch(); return false; } function " + Table1.ClientID + "_le() { var result = lb_Items_Move(" + C.Client.ID(lb2) + ", " + C.Client.ID(lb1) + ", " + Column2.ToString().ToLower() + ", true, " + C.Client.ID(lb) + "); " + C.Client.ID(tb) + ".value = lb_Items_JoinValues(" + C.Client.ID(lb2) + "); if (result) " + tb.ClientID + "_ch(); return false; }");

				right.Attributes["onclick"] = lb1.Attributes["ondblclick"] = Table1.ClientID + "_ri(); return false;";
				right.Title = user.Dictionary[846];
				// Selects every option and then reuses the single-item move.
				rightall.Attributes["onclick"] = "for (var i = 0; i < " + C.Client.ID(lb1) + ".options.length; i++) " + C.Client.ID(lb1) + ".options[i].selected = true; " + Table1.ClientID + "_ri(); return false;";
				rightall.Title = user.Join(" ", new object[] {user.Dictionary[846], user.Dictionary[50]});
				left.Attributes["onclick"] = lb2.Attributes["ondblclick"] = Table1.ClientID + "_le(); return false;";
				left.Title = user.Dictionary[281];
				leftall.Attributes["onclick"] = "for (var i = 0; i < " + C.Client.ID(lb2) + ".options.length; i++) " + C.Client.ID(lb2) + ".options[i].selected = true; " + Table1.ClientID + "_le(); return false;";
				leftall.Title = user.Join(" ", new object[] {user.Dictionary[281], user.Dictionary[50]});
			}
			if (!DenySort)
			{
				// Takes a snapshot of tb before moving, so the change handler fires only when the
				// order actually changed. Moving the top item up does not fire it.
				sb.Append("function " + Table1.ClientID + "_up() { var tb = " + C.Client.ID(tb) + ", s = tb.value; lb_Items_MoveUp(" + C.Client.ID(lb2) + "); tb.value = lb_Items_JoinValues(" + C.Client.ID(lb2) + "); if (tb.value != s) " + tb.ClientID + "_ch(); return false; } function " + Table1.ClientID + "_do() { var tb = " + C.Client.ID(tb) + ", s = tb.value; lb_Items_MoveDown(" + C.Client.ID(lb2) + "); tb.value = lb_Items_JoinValues(" + C.Client.ID(lb2) + "); if (tb.value != s) " + tb.ClientID + "_ch(); return false; }");

				up.Attributes["onclick"] = "return " + Table1.ClientID + "_up();";
				up.Title = user.Dictionary[596];
				down.Attributes["onclick"] = "return " + Table1.ClientID + "_do();";
				down.Title = user.Dictionary[593];

				bool keyDown = DomLib.IsIE || DomLib.IsSafari;
				// Key codes 33 and 34 are Page Up and Page Down. IE and Safari handle them on
				// keydown, other browsers on keyup.
				lb2.Attributes[keyDown ? "onkeydown" : "onkeyup"] += "if (event.keyCode == 33) return " + Table1.ClientID + "_up(); if (event.keyCode == 34) return " + Table1.ClientID + "_do();";

				if (!keyDown)
					lb2.Attributes["onkeypress"] += "if (this.sI != null) return false; this.sI = this.selectedIndex;";
			}

			Client.JavaScript2(sb);
			l.Text = sb.ToString();
			rfv.EnableClientScript = DomLib.ClientValidation;
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
			// Page_Load reads user, so it must be set here in OnInit.
			user = C.User.Current;
		}
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
