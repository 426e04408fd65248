/*
 * Binds one column of a record to a web text box, with an optional second box for the time part of
 * a date and a label that shows the value when the box has zero width. For a form, InitControl
 * stores the column info, index and width, and adds validators. FillControl then sets up client
 * scripts, visibility and tab order. SetValue, GetValue and LoadDefaultValue convert between the
 * box text and the record's data set according to the column's Validation type. A second path for
 * ExtendedViewFieldInfo fills a read-only query field and collects its text into
 * evi.textboxvalues.
 */
using System;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor
{

	//- TextBox ---------------------------------------------------------------------------
	public class _TextBox : UserControl
	{
		protected Button bt;
		protected Literal lHelp;
		protected Literal f0;
		protected Literal f1;
		protected Literal lJavaScript;
		protected HtmlTable Table1;
		protected HtmlTable Table2;
		/// <summary>
		/// Visibility of this element marks whether the time box is in use; GetValue reads it to
		/// decide whether to append tb2's text to the date.
		/// </summary>
		protected HtmlGenericControl div;
		protected HtmlImage imcp;
		protected HtmlAnchor cp;
		protected HtmlImage imdp;
		protected HtmlAnchor p;
		protected HtmlImage imp;
		protected HtmlAnchor dp;
		protected TextBox tb;
		protected TextBox tb2;
		protected HtmlGenericControl lbl;
		/// <summary>
		/// Shows the value as text when width is zero and tb is hidden; UpdateValue and client
		/// onchange scripts keep it in step with tb.
		/// </summary>
		protected Label v;
		protected Label s;
		protected Literal snap2;
		protected Literal snap;
		protected Literal f2;
		protected Literal js;
		protected HtmlAnchor a;

		/// <summary>
		/// Column index stored by InitControl and later used by Page_Load, UpdateValue and
		/// bt_Click, which get no index argument.
		/// </summary>
		private int index;
		/// <summary>
		/// Taken from eci.Width in InitControl; zero hides tb behind v, and a positive value gates
		/// the date picker, focus, tab order and color picker, while above 50 it also triggers the
		/// tb_Load script.
		/// </summary>
		private int width;

		//- Page_Load -----------------------------------------------------------------
		private void Page_Load(object sender, System.EventArgs e)
		{
			// eci is set only by InitControl, so a control filled through the
			// ExtendedViewFieldInfo path skips this setup.
			if (eci != null)
			{
				eci.SetupSnap(index, snap, snap2, Table1, f0, f1, lHelp);

				if (width == 0) UpdateValue(); // funguje pro hiden atributy
			}
		}

		public HtmlTable _Table1
		{
			get { return Table1; }
		}

		public HtmlTable _Table2
		{
			get { return Table2; }
		}

		public TextBox TextBox
		{
			get { return tb; }
		}

		//- LoadDefaultValue ----------------------------------------------------------
		internal void LoadDefaultValue(ExtendedColumnInfo eci, int i, int id)
		{
			if (id == 0 || eci.Default_UseEver(i))
			{
				string stringValue = eci.DefaultValue(i, Table1, tb, lJavaScript);

				// The column is cleared first, so an empty default or a value that throws while
				// parsing ends as DBNull; the empty catch swallows the exception.
				try
				{
					// Default value can be empty (Null) or something wrong
					eci.ds.Set(eci.DbName(i), DBNull.Value);

					// Example: Integer with "12" stores 12, and Integer with "" keeps DBNull; the
					// default branch stores the string even when it is empty.
					switch (eci.Validation(i))
					{
						case "Integer":
							if (stringValue.Length != 0) eci.ds.Set(eci.DbName(i), Parser.ToInt32(stringValue));
							break;
						case "Double":
						case "Currency":									
							if (stringValue.Length != 0) eci.ds.Set(eci.DbName(i), Parser.ToDouble(stringValue));
							break;
						case "Date":
							if (stringValue.Length != 0) eci.ds.Set(eci.DbName(i), Parser.ToDateTime2(stringValue));
							break;
						default:											
							eci.ds.Set(eci.DbName(i), stringValue);
							break;
					}
				}
				catch { }
			}
		}
		
		//- SetValue ------------------------------------------------------------------
		internal void SetValue(ExtendedColumnInfo eci, int i, string value)
		{
			// Only Date columns are formatted for the user; tb2 gets the time part just when the
			// column carries a time.
			if (eci.Validation(i) == "Date")
			{
				tb.Text = Parser2.FormatDate(value, false, eci.user);
				if (eci.Time(i)) tb2.Text = Parser2.FormatTime(value);
			}
			else tb.Text = value;
		}

		internal void SetValue(ExtendedColumnInfo eci, int i)
		{
			// A DBNull field becomes an empty string here, which the password branch then skips
			// decrypting.
			string value = eci.ds.Get(eci.DbName(i)).ToString();

			if (eci.DbName(i) == "password")
			{
				if (value.Length != 0) try { value = Security.Decrypt(value, C.Security.key_Password, C.Security.IV); } catch { value = ""; } // Bad Security key												

				// The password is masked when a susers form shows another saved user, or when
				// another form's record has an ng_user matching neither the current login name nor
				// the current user ID.
				if ((eci.ds.FormInfo.DbName == "susers" && (eci.ds.nID(0) != 0 && eci.ds.nID(0) != eci.user.ID)) ||
					(eci.ds.FormInfo.DbName != "susers" && (eci.ds.Contains("ng_user") && eci.ds.Get("ng_user").ToString() != eci.user.LoginName && eci.ds.Get("ng_user").ToString() != eci.user.ID.ToString())))
				{
					value = "*****";
					// Editing stays allowed only for a user administrator, and even then not when
					// the target user has administrator rights the current user lacks.
					if (!eci.user.UserAdministrator || (new DravaTor.C.User(eci.ds.nID(0), eci.conn).AdministratorRights && !eci.user.AdministratorRights)) tb.Enabled = false;
				}
			}

			SetValue(eci, i, value);
		}

		//- GetValue ------------------------------------------------------------------
		//	Specifies value in TextBox, which will be used in Query
		internal void GetValue(ExtendedViewFieldInfo evi)
		{
            // The list is created on first use; each call appends one entry, so call order sets
            // the order of the values.
            if (evi.textboxvalues == null) evi.textboxvalues = new System.Collections.ArrayList();
            evi.textboxvalues.Add(evi.user.RemoveUnsafeTags(tb.Text));
		}

		internal object GetValue(ExtendedColumnInfo eci, int i)
		{
			// Text is cleaned and trimmed before any conversion, so " 42 " becomes "42".
			string value = eci.user.RemoveUnsafeTags(tb.Text).Trim();
			
			if (eci.DbName(i) == "password")
			{
				// A disabled box or the unchanged mask returns null rather than DBNull.Value; a
				// new password is encrypted with the same key and IV used to decrypt it in
				// SetValue.
				if (tb.Enabled && value != "*****")
				{
					if (Page is Form) ((Form)Page).ShowPassword = true;
					return Security.Encrypt(value, C.Security.key_Password, C.Security.IV);
				}
				else return null;
			}

			try
			{
				// Empty numeric and date text falls through to DBNull, as does any parse exception
				// caught below; eMail values have diacritics removed, and other types return the
				// text as is.
				switch (eci.Validation(i))
				{
					case "Integer":
						if (value != "") return Parser.ToInt32(value);
						break;
					case "Double":
					case "Currency":
						if (value != "") return Parser.ToDouble(value);
						break;
					case "Date":
						// The time is appended after a space only when the time box is shown, that
						// is, when FillControl enabled it.
						if (value != "") return Parser.ToDateTime2(div.Visible ? value + " " + eci.user.RemoveUnsafeTags(tb2.Text) : value);
						break;
					case "eMail":
						return DbName.RemoveDiacritics(value);
					default:
						return value;
				}
			}
			catch { }

			return DBNull.Value;
		}

		//- InitControl (Form) -------------------------------------------------------------
		internal void InitControl(ExtendedColumnInfo eci, int i)
		{
			// Must run before Page_Load and FillControl, which rely on width, eci and index set
			// here.
			width = eci.Width(i);
			
			eci.SaveControl(i, tb.ClientID, Table1.ClientID, lbl.ClientID);
			this.eci = eci;
			index = i;

			// Validators go into the first cell of Table2; with a time part, both boxes get their
			// own validators labelled with the column name joined to a dictionary entry.
			if (eci.Validation(i) == "Date")
			{
				if (eci.Time(i))
				{
					Table2.Rows[0].Cells[0].Controls.Add(Validation.Date(tb, eci.user.Join(": ", eci.Name(i), eci.user.Dictionary[235])));
					Table2.Rows[0].Cells[0].Controls.Add(Validation.Time(tb2, eci.user.Join(": ", eci.Name(i), eci.user.Dictionary[981])));

					if (eci.RequiredField(i))
					{
						Table2.Rows[0].Cells[0].Controls.Add(Validation.RequiredField(tb, eci.user.Join(": ", eci.Name(i), eci.user.Dictionary[235])));
						Table2.Rows[0].Cells[0].Controls.Add(Validation.RequiredField(tb2, eci.user.Join(": ", eci.Name(i), eci.user.Dictionary[981])));
					}
				}
				else
				{
					Table2.Rows[0].Cells[0].Controls.Add(Validation.Date(tb, eci.Name(i)));

					if (eci.RequiredField(i)) Table2.Rows[0].Cells[0].Controls.Add(Validation.RequiredField(tb, eci.Name(i)));
				}
			}
			else if (eci.RequiredField(i)) Table2.Rows[0].Cells[0].Controls.Add(Validation.RequiredField(tb, eci.Name(i)));

			// Date is absent here, so its validation comes only from the block above; a Time
			// column validates tb itself.
			switch (eci.Validation(i))
			{
				case "Integer":
					Table2.Rows[0].Cells[0].Controls.Add(Validation.Integer(tb, eci.Name(i)));
					break;
				case "Double":
				case "Currency":
					Table2.Rows[0].Cells[0].Controls.Add(Validation.Double(tb, eci.Name(i)));
					break;
				case "Time":
					Table2.Rows[0].Cells[0].Controls.Add(Validation.Time(tb, eci.Name(i)));
					break;
				case "eMail":
					Table2.Rows[0].Cells[0].Controls.Add(Validation.Email(tb, eci.Name(i)));
					break;
			}
		}

		//- FillControl (Form) -------------------------------------------------------------
		internal void FillControl(ExtendedViewFieldInfo evi, int i)
		{
			// For an existing record the box is read-only, and the time box and cells 2 to 5 are
			// hidden; Update then applies any query value, and GetValue records the final text.
			evi.SetupFirst(Table1, Table2, f0, f1, a, lbl, i);
			DravaTor.C.Controls.Fill(lbl, tb);			
			if (!evi.NewRecord(i)) tb.ReadOnly = true; // To avoid empty value in edit mode
			div.Visible = false; // Default value
			tb.Width = evi.Width(i);
			// The assignment inside the condition sets cell 1's visibility to whether a symbol
			// exists; the text is written only in that case.
			if (Table2.Rows[0].Cells[1].Visible = evi.Symbol(i).Length != 0) s.Text = "&nbsp;" + evi.Symbol(i);
			// Post-increment shares one running tab counter across all fields of the view.
			tb.TabIndex = evi.TabIndex++;
			v.Visible = Table2.Rows[0].Cells[2].Visible = Table2.Rows[0].Cells[3].Visible = Table2.Rows[0].Cells[4].Visible = Table2.Rows[0].Cells[5].Visible = false;

			Update(evi, i);
			GetValue(evi);
		}

		//- UpdateValue ---------------------------------------------------------------
		internal void UpdateValue()
		{
			v.Text = eci.user.RemoveUnsafeTags(eci.Validation(index) == "Date" && eci.Time(index) ? tb.Text + " " + tb2.Text : tb.Text);
		}

		//- Update (Form) -----------------------------------------------------------------
		internal void Update(ExtendedViewFieldInfo evi, int i)
		{
			// A nonzero Query replaces the text with the query value.
			if (evi.Query(i) != 0) tb.Text = evi.QueryValue(i);

			if (evi.Width(i) == 0) v.Text = evi.user.RemoveUnsafeTags(tb.Text);
		}

		//- FillControl (Form) --------------------------------------------------------
		internal void FillControl(ExtendedColumnInfo eci, int i, bool saveEnabled)
		{
			eci.SetupFirst(Table1, Table2, f0, f1, a, lbl, i);
			DravaTor.C.Controls.Fill(lbl, tb);
            
			// Handlers are appended with +=, so scripts added here and later pile up in one
			// attribute.
			switch (eci.Validation(i))
			{
				case "String":
					// The tb_PSC handler is added when the name is PSČ with a maximum length above
					// 5; otherwise, when the length is exactly 6, it is added if the name matches
					// dictionary entry 1069 in any configured language, and the loop stops at the
					// first match.
					if (eci.Name(i) == "PSČ" && eci.MaxLength(i) > 5) tb.Attributes["onchange"] += "tb_PSC(this);";
					else if (eci.MaxLength(i) == 6)
					{
						foreach (string _language in Language.Get(Config.RootPath))
						{
							DravaTorDictionary2 Dictionary = new DravaTorDictionary2(_language);
							if (eci.Name(i) == Dictionary[1069]) // PSČ
							{
								tb.Attributes["onchange"] += "tb_PSC(this);";
								break;
							}
						}
					}
					
					s.Visible = false;
					break;
				case "Double":
				case "Currency":
					// On blur the other separator is swapped for the culture's; a JavaScript
					// replace with a string changes only the first occurrence, so under ',' "1.5"
					// becomes "1,5".
					switch (System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator[0])
					{
						case '.':
							tb.Attributes["onblur"] += "this.value = this.value.replace(',', '.');";
							break;
						case ',':
							tb.Attributes["onblur"] += "this.value = this.value.replace('.', ',');";
							break;
					}

					switch (eci.Alignment(i))
					{
						// Alignment 1 centres the text and 2 right-aligns it; any other value
						// leaves the default.
						case 1: tb.Style["text-align"] = "center"; break;
						case 2: tb.Style["text-align"] = "right"; break;
					}
					
					if (s.Visible = eci.Symbol(i).Length != 0) s.Text = "&nbsp;" + eci.Symbol(i);
					break;
				case "URL":
					tb.Attributes["onchange"] += "tb_Url(this);";
					s.Visible = false;
					break;
				default:
					s.Visible = false;
					break;
			}
			
			// When the time box is used, its client ID is added to the comma-separated
			// relativecontrols list.
			bool time = div.Visible = eci.Validation(i) == "Date" && eci.Time(i);
			if (time)
			{
				if (eci.relativecontrols.Length != 0) eci.relativecontrols.Append(", ");
				eci.relativecontrols.Append(Client.ID(tb2));

				if (Page is Form2) tb2.Text = "00:00"; // Zabrání zobrazení e-mailů

				if (!DomLib.IsIE) tb2.Style["top"] = "0px";
			}

			// The date picker cell shows only for editable Date columns with a positive width;
			// tb_Date receives the server's current month and year.
			if (Table2.Rows[0].Cells[2].Visible = eci.Validation(i) == "Date" && !eci.ReadOnly(i) && width > 0)
			{
				tb.Attributes["onchange"] += "tb_Date(this, " + DateTime.Now.Month + ", " + DateTime.Now.Year + ");";
				if (time) tb2.Attributes["onchange"] += "tb_Time(this);";
				dp.Attributes["onclick"] = Client.OpenXY("DatePicker2.aspx?tb=" + tb.ClientID + (time ? "&tb2=" + tb2.ClientID : "")) + " return false;";
				dp.Title	= eci.user.Join("", eci.user.Dictionary[235], "...");
			}
			else
			{
				// Outside the date picker case, ShowDetails upper-cases the first character on
				// change and ShowToolTip strips spaces.
				if (eci.ShowDetails(i)) tb.Attributes["onchange"] += "if (this.value.length != '') this.value = this.value.substr(0, 1).toUpperCase() + this.value.substr(1);";
				if (eci.ShowToolTip(i)) tb.Attributes["onchange"] += "this.value = replaceAll(this.value, ' ', '');";
			}

			// A zero width hides tb through its style and shows v, and onchange copies the value
			// into v, including the time when present.
			if (v.Visible = (tb.Width = width) == 0)
			{				
				DravaTor.C.Controls.SetDisplay(tb.Style, false);
				tb.Attributes["onchange"] += time ?
						Client.ID(v) + ".innerHTML = this.value + ' ' + " + Client.ID(tb2) + ".value;" : Client.ID(v) + ".innerHTML = this.value;";
				tb.Attributes["vid"] = v.ClientID;
			}

			// Builds a script that stores tb2 on tb and calls tb_Load after 100 ms with both IDs,
			// the width and, when both are set, the font family and size.
			if (time && width > 50)
			{
				StringBuilder sb = new StringBuilder();

				Client.JavaScript1(sb);
				sb.Append(Client.ID(tb));
				sb.Append(".tb2 = ");
				sb.Append(Client.ID(tb2));
				sb.Append("; setTimeout(function() { tb_Load('");
				sb.Append(tb.ClientID);
				sb.Append("', '");
				sb.Append(tb2.ClientID);
				sb.Append("', ");
				sb.Append(width);
				if (eci.FontFamily != null && eci.FontSize != null)
				{
					sb.Append(", '");
					sb.Append(eci.FontFamily);
					sb.Append("', '");
					sb.Append(eci.FontSize);
					sb.Append("'");
				}
				sb.Append("); }, 100);");
				Client.JavaScript2(sb);
				lJavaScript.Text += sb.ToString();
			}

			// -1 leaves the box's own MaxLength unchanged.
			if (eci.MaxLength(i) != -1) tb.MaxLength = eci.MaxLength(i);			
			if (eci.ReadOnly(i))
			{
				tb.Enabled = false;
				if (time) tb2.Enabled = false;
			}

			bool hidden = false;
			if (eci.Hidden(i))
			{
				// In admin mode a hidden column stays visible with an italic label; otherwise the
				// whole table is hidden.
				if (eci.adminmode) lbl.InnerHtml = "<i>" + lbl.InnerHtml + "</i>";
				else
				{
					DravaTor.C.Controls.SetDisplay(Table1.Style, false);
					hidden = true; // Do not setup "FirstFocus" for Hidden attribute
				}
			}
			
			// Only a visible, enabled field with a positive width gets a tab index, and the first
			// such field (index 1) also gets initial focus; tb2 takes the next index.
			if (tb.Enabled && width > 0 && Table1.Style["display"] != "none")
			{
				if (eci.TabIndex == 1) eci.conn.ClientEvents.OnLoad.Append(Client.Focus(tb));
				tb.TabIndex = eci.TabIndex++;
				if (div.Visible) tb2.TabIndex = eci.TabIndex++;
			}
			
			Table2.Rows[0].Cells[3].Visible = eci.ColorPicker(i) && width > 0;
			if (Table2.Rows[0].Cells[3].Visible)
			{
				DravaTor.C.ColorPicker.SetupTextBox(tb, cp, imcp, lJavaScript, Page.IsPostBack, eci.user);
			}

			string value;

			// Column-defined scripts, after variable replacement, go to both boxes when a time
			// part exists.
			if ((value = eci.ReplaceVariables(eci.OnBlur(i), true)).Length != 0)
			{
				tb.Attributes["onblur"] += value;
				if (time) tb2.Attributes["onblur"] += value;
			}

			if ((value = eci.ReplaceVariables(eci.OnChange(i), true)).Length != 0)
			{
				tb.Attributes["onchange"] += value;
				if (time) tb2.Attributes["onchange"] += value;
			}

			if ((value = eci.ReplaceVariables(eci.OnClick(i), true)).Length != 0)
			{
				tb.Attributes["onclick"] += value;
				if (time) tb2.Attributes["onclick"] += value;
			}

            if ((value = eci.ReplaceVariables(eci.OnFocus(i), true)).Length != 0)
			{
				tb.Attributes["onfocus"] += value;
				if (time) tb2.Attributes["onfocus"] += value;
			}

			// Picker
			eci.SetupPicker(tb, i, p, imp, Table2, 4, hidden);

			// Button
			eci.SetupButton(i, bt, Table2, 5, js);

			// Help
			eci.SetupHelp(i, lHelp, true, f2, hidden);

			// This overrides the earlier setting of cell 1: it shows whenever the value label or
			// symbol is visible.
			Table2.Rows[0].Cells[1].Visible = v.Visible || s.Visible; // ReadOnly
			
			// Runs after all setup, so with saving disabled both boxes and cells 2 to 5 end
			// disabled or hidden whatever was set above.
			if (!saveEnabled)
			{
				tb.Enabled = tb2.Enabled = Table2.Rows[0].Cells[2].Visible = Table2.Rows[0].Cells[3].Visible = Table2.Rows[0].Cells[4].Visible = Table2.Rows[0].Cells[5].Visible = false;
			}

			Update(eci, i);
		}

		//- Update -----------------------------------------------------------------
		internal void Update(ExtendedColumnInfo eci, int i)
		{
			if (width == 0) UpdateValue(); // funguje pro hiden atributy
		}

		//- FillPicker ----------------------------------------------------------
		public void FillPicker(ExtendedColumnInfo eci, int i, string url)
		{
			// Shows the picker cell and its link, whose click opens the given URL.
			Table2.Rows[0].Cells[4].Visible = p.Visible = imp.Visible = true;
			p.Attributes["onclick"] = "jsOpen('" + url + "'); return false;";
			p.Title = eci.PickerToolTip(i);
		}

		#region Web Form Designer generated code
		/// <summary>
		/// Handlers are wired before base.OnInit so Load and the button click reach this control.
		/// </summary>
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
			bt.Click += new System.EventHandler(this.bt_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		//--------------------------------------------------------------------------

		private ExtendedColumnInfo eci = null;

		//- bt_Click ------------------------------------------------------------------
		private void bt_Click(object sender, EventArgs e)
		{
			// Runs the script of the column stored by InitControl, so it depends on eci and index
			// having been set.
			new PageInfo(Page).RunScript(eci.ID(index), false, false, true, null, true);
		}
	}
}
