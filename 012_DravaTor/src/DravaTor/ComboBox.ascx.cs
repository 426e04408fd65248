/*
 * Renders a drop-down that works in one of two modes: a plain list (ddl), or, in edit mode, a text
 * box paired with a second list (ddl2) whose choice is copied into the text box. EditMode is
 * stored only as div's visibility, and nearly every member sends its work to tb and ddl2 or to ddl
 * according to it, so EditMode must be set before Value, Width, DataSource, the event handlers or
 * the validator. Page_Load attaches list scripts on first load, or on each request when view state
 * is off, and in edit mode writes focus and layout script into the literal l.
 */
namespace DravaTor
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using DravaTor.C;
	using DravaTor;

	public class ComboBox : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.DropDownList ddl2;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfv;
		protected System.Web.UI.WebControls.TextBox tb;
		protected System.Web.UI.WebControls.DropDownList ddl;
		protected System.Web.UI.WebControls.Literal l;
		protected System.Web.UI.HtmlControls.HtmlImage im;
		protected System.Web.UI.HtmlControls.HtmlGenericControl div;

		/// <summary>
		/// Page_Load makes im visible only when this attribute is absent.
		/// </summary>
		public void DisableImage() { this.tb.Attributes["di"] = "1"; }

		/// <summary>
		/// In edit mode both the text box and its helper list are enabled or disabled together.
		/// </summary>
		public bool Enabled { set { if (this.EditMode) this.tb.Enabled = this.ddl2.Enabled = value; else this.ddl.Enabled = value; } }
		public bool EditMode { 
			set
			{ 
				if (value)
				{
					this.ddl.Visible = false;
					this.tb.Visible = this.div.Visible = true;
				} 
				else
				{
					this.ddl.Visible = true;
					this.tb.Visible = this.div.Visible = false;
				}
			} 
			get { return div.Visible; } }
		public string Value { 
			set { if (this.EditMode) this.tb.Text = value; else DravaTor.C.Controls.ddl_SelectValue(this.ddl, value); } 
			// Either source is passed through RemoveUnsafeTags before it is returned.
			get { return Html.RemoveUnsafeTags(this.EditMode ? this.tb.Text : this.ddl.SelectedValue); } }

		/// <summary>
		/// The control takes the caller's current index and advances the counter; a counter of 5
		/// gives this control 5 and leaves 6 for the next. An index of 1 makes Page_Load focus the
		/// text box.
		/// </summary>
		public void SetTabIndex(ref short TabIndex)
		{
			if (EditMode) 
				this.tb.TabIndex = TabIndex++;
			else 
				this.ddl.TabIndex = TabIndex++;
		}


		/// <summary>
		/// In edit mode items bind to the helper list ddl2, not to the text box.
		/// </summary>
		public object DataSource { set { (this.EditMode ? (ListControl)this.ddl2 : this.ddl).DataSource = value; } }
		public string DataValueField { set { (this.EditMode ? (ListControl)this.ddl2 : this.ddl).DataValueField = value; } }

		public override void DataBind() { (this.EditMode ? (System.Web.UI.Control)this.ddl2 : (System.Web.UI.Control) this.ddl).DataBind(); }

		public System.Web.UI.WebControls.ListItemCollection Items { get { return (this.EditMode ? (ListControl)this.ddl2 : this.ddl).Items; } }

		/// <summary>
		/// Client script that targets this control reaches whichever inner control is visible.
		/// </summary>
		public override string ClientID { get { return (this.EditMode ? this.tb.ClientID : this.ddl.ClientID); } }
		public TextBox TextBox { get { return this.tb; } }
		public DropDownList DropDownList { get { return (this.EditMode ? this.ddl2 : this.ddl); } }

		public void EnableValidator(string errorMessage) 
		{
			// The validator is tied to the control of the current mode, so EditMode has to be set
			// first.
			this.rfv.ControlToValidate = (this.EditMode ? this.tb.ID : this.ddl.ID); 
			this.rfv.Enabled = rfv.Visible = true; 

			DravaTor.C.Controls.Fill(this.rfv, errorMessage);
		}

		public int Width
		{
			set
			{
				if (this.EditMode)
				{
					// For a width of 200 the text box gets 182 and ddl2 200; Page_Load then clips
					// ddl2 from 180px, so only its rightmost 20 pixels show beside the box.
					this.tb.Width = Unit.Pixel(value - 18);
					this.ddl2.Width = Unit.Pixel(value);
				}
				else
					this.ddl.Width = Unit.Pixel(value);
			}
		}

		public int Columns 
		{
			// Outside edit mode Columns and MaxLength are ignored.
			set { if (this.EditMode) this.tb.Columns = value; }
		}

		public int MaxLength
		{
			set { if (this.EditMode) this.tb.MaxLength = value; }
		}

		public string OnBlur
		{
			set { if (this.EditMode) this.tb.Attributes["onblur"] = value; else this.ddl.Attributes["onblur"] = value; }
			get { return (this.EditMode ? this.tb.Attributes["onblur"] : this.ddl.Attributes["onblur"]); }
		}

		public string OnChange
		{
			set { if (this.EditMode) this.tb.Attributes["onchange"] = value; else this.ddl.Attributes["onchange"] = value; }
			get { return (this.EditMode ? this.tb.Attributes["onchange"] : this.ddl.Attributes["onchange"]); }
		}

		public string OnClick
		{
			set { if (this.EditMode) this.tb.Attributes["onclick"] = value; else this.ddl.Attributes["onclick"] = value; }
			get { return (this.EditMode ? this.tb.Attributes["onclick"] : this.ddl.Attributes["onclick"]); }
		}

		public string OnFocus
		{
			set { if (this.EditMode) this.tb.Attributes["onfocus"] = value; else this.ddl.Attributes["onfocus"] = value; }
			get { return (this.EditMode ? this.tb.Attributes["onfocus"] : this.ddl.Attributes["onfocus"]); }
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// The attribute changes below persist through view state, so they are redone on every
			// request when view state is off.
			if (!this.Page.IsPostBack || !this.EnableViewState)
			{
				if (this.EditMode)
				{
					if (DomLib.IsGecko || DomLib.IsOpera)
						this.ddl2.Style["margin-top"] = "1px";

					System.Web.UI.AttributeCollection ac;
					if (DomLib.IsSafari)
					{
						ac = this.ddl2.Attributes;
						// On Safari the selection is also cleared on focus.
						ac["onfocus"] = ac["onfocus"] + "this.selectedIndex = -1;";
					}
					ac = this.ddl2.Attributes;
					// Clearing the selection on click lets picking the same item again still count
					// as a change. The script is appended, so handlers already set are kept.
					ac["onclick"] = ac["onclick"] + "this.selectedIndex = -1;";
					ac = this.ddl2.Attributes;
					// A choice is copied into the text box, selected there and raised as a change
					// event on it.
					ac["onchange"] = ac["onchange"] + "var tb = " + Client.ID(this.tb) + "; tb.value = ddl_SelectedItem_Value(this); tb.select(); fireEvent2(tb, 'change');";
				}
				else
					DravaTor.C.Controls.ddl_Init(ddl);
			}

			if (this.EditMode)
			{
				// The flag turns false once script worth emitting has been added, and only then is
				// l filled.
				bool focuser = true;
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				Client.JavaScript1(sb);

				if (this.EditMode && this.tb.TabIndex == 1)
				{
					sb.Append(Client.Focus(this.tb));
					focuser = false;
				}
				if (this.tb.Attributes["di"] == null)
				{
					this.im.EnableViewState = false;
					this.im.Visible = true;
				}
				int width = (int) this.ddl2.Width.Value;
				// With no width set, ddl2 is hidden and cb_Load is called 100 ms after the page
				// loads with both client IDs.
				if (width != 0)
					this.ddl2.Style["clip"] = @"rect(auto auto auto " + (width - 20) + "px)";
				else
				{
					DravaTor.C.Controls.SetDisplay(this.ddl2.Style, false);
					sb.Append(@"setTimeout(function() { cb_Load('" + this.tb.ClientID + "', '" + this.ddl2.ClientID + @"'); }, 100);");
					focuser = false;
				}
				if (!focuser)
				{
					Client.JavaScript2(sb);
					this.l.Text = sb.ToString();
				}
			}
		}

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		#region Web Form Designer generated code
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
