/*
 * Lets the user pick a color and sends it back to the opener window. Page_Load builds a swatch
 * grid from DravaTor.C.ColorPicker.Colors() and three scroll bars for red, green and blue, and
 * each of them writes the current color into the hidden field hf. Swatches and the preview cell
 * then click the hidden button bt. bt_Click reads hf and emits script that fills the opener's text
 * box named by tb, runs a document command on the frame named by lbl, or does both, with JsString
 * escaping each value placed in that script.
 */
namespace DravaTor
{
	using System;
	using System.Drawing;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using DravaTor.C;
	using System.Text;
	using DravaTor.Web;

	public class ColorPicker : System.Web.UI.Page
	{
		// Form Web Controls
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblRed;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblGreen;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblBlue;
		protected HScrollBar HScrollBar1;
		protected HScrollBar HScrollBar2;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.HtmlControls.HtmlTable tbl;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hf;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblColor;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.HtmlControls.HtmlTable Table3;
		protected System.Web.UI.WebControls.Button bt;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected HScrollBar HScrollBar3;

		// User
		private User user;

		// Load Page State From Persistence Medium
		protected override object LoadPageStateFromPersistenceMedium()
		{
			// Load Page State
			return DravaTor.Web.ViewState.Decompress(this.Page);
		}

		// Save Page State To Persistence Medium
		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			// Save Page State
			DravaTor.Web.ViewState.Compress(this.Page, viewState);
		}
		
		// Page_Load
		private void Page_Load(object sender, System.EventArgs e)
		{
			// First Load
			if (!this.IsPostBack)
			{
				// Color
				Color c = Parser.ToColor(Request.QueryString["color"]);
				// hf starts as the query-string color, so bt_Click has a value even if the user
				// picks nothing.
				hf.Value = Parser.ToString(c);

				// Predefined Colors
				int count, num = 0;
				// count, the number of cells in the designed first row, sets how many swatches
				// each generated row holds.
				count = tbl.Rows[0].Cells.Count;
				tbl.EnableViewState = false;
				DataTable dt = DravaTor.C.ColorPicker.Colors();
				if (dt.Rows.Count != 0)
				{
					// Row
					HtmlTableRow row;
					// A row of count blank 14x15 cells is added ahead of the swatches, only when
					// there are colors.
					row = new HtmlTableRow();

					// Width Cells
					HtmlTableCell cell;
					for (int i = 0; i < count; i++) 
					{
						cell = new HtmlTableCell();
						cell.InnerHtml = "<img src=\"Images/1x1.gif\" width=\"14\" height=\"15\">";
						row.Cells.Add(cell);
					}
					tbl.Rows.Add(row);

					// Rows & Cells
					HtmlTableCell cell2;
					// Each pass fills one row of count cells starting at color index num, and
					// cells past the last color stay blank without the cp class; with count 8 and
					// 20 colors, rows hold colors 0–7, 8–15 and 16–19 plus four blanks, and the
					// loop stops at num 24.
					do
					{
						// Row
						row = new HtmlTableRow();

						// Cell
						for (int i = num; i < num + count; i++) 
						{
							cell2 = new HtmlTableCell();
							cell2.InnerHtml = "<img src=\"Images/1x1.gif\" width=\"14\" height=\"15\">";
							if (i < dt.Rows.Count) 
							{
								cell2.Attributes["class"] = "cp";
								cell2.Attributes["bgColor"] = Parser.ToString(Parser.ToColor(dt.Rows[i]["color"]));
							}
							row.Cells.Add(cell2);
						}
						tbl.Rows.Add(row);

						// Count
						num += count;
					}
					while (num < dt.Rows.Count);
				}
				// Only cp cells get the onclick that copies the cell's bgColor into hf and clicks
				// bt, and every row is scanned over its first count cells.
				for (int i = 0; i < tbl.Rows.Count; i++) 
					for (int j = 0; j < count; j++) 
						if (tbl.Rows[i].Cells[j].Attributes["class"] == "cp")
							tbl.Rows[i].Cells[j].Attributes["onclick"] = Client.ID(hf) + ".value = this.bgColor; " + Client.ClickButton(bt);

				// Scroll Bars
				string js = Client.ID(hf) + ".value = " + Client.ID(Table3) + ".rows[0].cells[0].style.backgroundColor = '#' + Hex(" + HScrollBar1.hf_ClientID + ") + Hex(" + HScrollBar2.hf_ClientID + ") + Hex(" + HScrollBar3.hf_ClientID + ");";
				// Bars start at the components of the query-string color, with 255 as the second
				// argument.
				HScrollBar1.FillControl(c.R, 255, js);
				HScrollBar2.FillControl(c.G, 255, js);
				HScrollBar3.FillControl(c.B, 255, js);
				Table3.Rows[0].Cells[0].Attributes["onclick"] = Client.ClickButton(bt);
				Table3.Rows[0].Cells[0].BgColor = Parser.ToString(c);
				dt.Dispose(); dt = null;
			}

			// HTML
			lTitle.Text = C.ViewFields.Title.Html(user.Dictionary[149], user);
			DravaTor.C.Controls.Fill(lblRed, user.Dictionary[769], null);
			DravaTor.C.Controls.Fill(lblGreen, user.Dictionary[395], null);
			DravaTor.C.Controls.Fill(lblBlue, user.Dictionary[110], null);
			DravaTor.C.Controls.Fill(lblColor, user.Dictionary[143], null);

			// JavaScript
			StringBuilder sb = new StringBuilder();
			Client.JavaScript1(sb);
			sb.Append("hsb_Images('");
			sb.Append(System.Config.Root);
			sb.Append("');");
			sb.Append("function lo() { docready = true; ");
			sb.Append(Client.Resize(Table1, false));
			sb.Append(" }");
			Client.JavaScript2(sb);
			lJavaScript.Text = sb.ToString();

			// Setup
			DomLib.Setup(this.Page);
		}

		// Init
		protected override void OnInit(EventArgs e)
		{
			// Initialize
			InitializeComponent();

			// Base
			base.OnInit(e);

			// User
			user = DravaTor.C.User.Current;

			// Setup
			DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { user.Dictionary[147], user.Dictionary[214] }, new HtmlTable[] { tbl, Table2 }, null);
		}

		//
		// Initialize Events
		//
		private void InitializeComponent()
		{
			// ButtonClick
			this.bt.Click += new System.EventHandler(this.bt_Click);

			// LoadEvent
			this.Load += new System.EventHandler(this.Page_Load);
		}

		// Button Click
		private void bt_Click(object sender, System.EventArgs e)
		{
			// JavaScript
			StringBuilder sb = new StringBuilder();
			Client.Scripts(sb);

			// Back
			bool close = false;
			if (Request.QueryString["tb"] != null)
			{
				// Convert Hex Value To Int
				int r = 255;
				int g = 255;
				int b = 255;
				if (hf.Value.StartsWith("#")) 
				{
					// A '#' value is split into three two-character pairs parsed as base 16, so
					// #1A2B3C gives 26, 43 and 60; any other value is read as a color name, and
					// both branches overwrite the 255 defaults.
					r = (Int32) Convert.ToInt64(hf.Value.Substring(1, 2), 16);
					g = (Int32) Convert.ToInt64(hf.Value.Substring(3, 2), 16);
					b = (Int32) Convert.ToInt64(hf.Value.Substring(5, 2), 16);
				} 
				else 
				{
					Color c = Color.FromName(hf.Value);
					r = c.R;
					g = c.G;
					b = c.B;
				}

				// JavaScript
				Client.JavaScript1(sb);
				Client.Try1(sb);
				sb.Append("var tb = opener.document.getElementById('");
				// tb selects the opener's text box, which gets an r,g,b string, the hf color as
				// background and a change event.
				sb.Append(JsString(Request.QueryString["tb"]));
				sb.Append("'); tb.value = '");
				sb.Append(r);
				sb.Append(",");
				sb.Append(g);
				sb.Append(",");
				sb.Append(b);
				sb.Append("'; tb.style.backgroundColor = '");
				sb.Append(JsString(hf.Value));
				sb.Append("'; fireEvent2(tb, 'change');");
				Client.Try2(sb);
				Client.JavaScript2(sb);
				close = true;
			}
			// lbl selects a frame in the opener, which is focused and gets execCommand with the
			// command value and the hf color, then a blur event; Client.Close runs only when tb or
			// lbl was given.
			if (Request.QueryString["lbl"] != null)
			{
				// JavaScript
				Client.JavaScript1(sb);
				Client.Try1(sb);
				sb.Append("var rtb = opener.document.getElementById('");
				sb.Append(JsString(Request.QueryString["lbl"]));
				sb.Append("'); rtb.contentWindow.focus(); rtb.contentWindow.document.execCommand('");
				sb.Append(JsString(Request.QueryString["command"]));
				sb.Append("', '', '");
				sb.Append(JsString(hf.Value));
				sb.Append("'); fireEvent2(rtb, 'blur');");
				Client.Try2(sb);
				Client.JavaScript2(sb);
				close = true;
			}

			// Write
			Response.Write(sb.ToString());

			//If Close
			if (close) Client.Close(Response);
		}

		// JavaScript String Literal Content
		private static string JsString(string s)
		{
			if (s == null) return string.Empty;
			StringBuilder sb = new StringBuilder(s.Length);
			foreach (char ch in s)
			{
				if (char.IsLetterOrDigit(ch) || ch == '#' || ch == '_' || ch == '-' || ch == ' ' || ch == '.' || ch == ',')
					sb.Append(ch);
				else
					sb.Append("\\u").Append(((int)ch).ToString("x4"));
			}
			return sb.ToString();
		}
	}
}
