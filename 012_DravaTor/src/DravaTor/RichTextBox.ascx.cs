/*
 * Builds a browser rich-text editor as a user control. The hidden text box `tb` carries the HTML
 * between server and client, `lbl` is the editable frame, and `ta` is a plain textarea used to
 * edit the source when `chb` is checked. Page_Load sizes these elements, attaches inline
 * JavaScript handlers that copy content between frame, textarea and `tb`, wires each toolbar image
 * to an editing command, and writes an init script into `lJavaScript`. Size, font and flag
 * settings live in ViewState and are read only in Page_Load, so values set after Load do not shape
 * the output.
 */
namespace DravaTor {

using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using C;

public class RichTextBox : UserControl {
	/// <summary>
	/// Receives the whole generated script string at the end of Page_Load.
	/// </summary>
	protected Literal lJavaScript;
	protected HtmlTable Table1;
	protected TextBox tb;
	protected RequiredFieldValidator rfv;
	protected HtmlTable Table2;
	protected CheckBox chb;
	protected DropDownList ddl2;
	protected HtmlImage b;
	protected HtmlImage i;
	protected HtmlImage u;
	protected HtmlImage lj;
	protected HtmlImage cj;
	protected HtmlImage rj;
	protected HtmlImage nl;
	protected HtmlImage bl;
	protected HtmlImage o;
	protected HtmlImage id;
	protected HtmlImage bc;
	protected HtmlImage fc;
	protected HtmlImage c;
	protected HtmlImage co;
	protected HtmlImage p;
	protected HtmlImage r;
	protected HtmlImage d;
	protected HtmlImage t;
	protected HtmlImage im;
	protected HtmlImage su;
	protected HtmlImage st;
	protected HtmlImage rf;
	protected HtmlImage s;
	protected DropDownList ddl;
	protected HtmlImage li;
	protected HtmlInputButton bt;
	protected TextBox ta;
	protected HtmlGenericControl lbl;
	protected HtmlImage rl;
	protected HtmlTable Table3;
	/// <summary>
	/// Assigned in OnInit from User.Current and used for dictionary lookups and for
	/// RemoveUnsafeTags in the Value getter, so reading Value before OnInit meets a null user.
	/// </summary>
	private User user;

	/// <summary>
	/// Stores the prefix only once in a `tb` attribute, so a prefix already present there is kept
	/// rather than overwritten.
	/// </summary>
	private void SetRelativePathPrefix() {
		if (tb.Attributes["rpp"] == null)
			tb.Attributes["rpp"] = Config.Dots2Root;
	}

	public string Value {
		set {
			SetRelativePathPrefix();
			// An empty prefix stores the text unchanged; otherwise every `"Download.aspx?` gets
			// the prefix inserted after the quote, e.g. with prefix "../" the text
			// href="Download.aspx?id=5" becomes href="../Download.aspx?id=5".
			tb.Text = tb.Attributes["rpp"] == "" ? value : value.Replace("\"Download.aspx?", "\"" + tb.Attributes["rpp"] + "Download.aspx?");
		}
		get {
			string res = tb.Text;
			// Sanitizes a local copy only; tb.Text itself is left as posted.
			user.RemoveUnsafeTags(ref res);
			// For each "/Download.aspx?" found, cuts everything between the nearest preceding
			// double quote and the slash, inclusive. Example: href="../Download.aspx?id=5" gives k
			// at the quote and i at the slash, leaving href="Download.aspx?id=5". Any path or host
			// before the slash is dropped the same way, and an occurrence with no quote before it
			// is left as is.
			for (int i = 0; i < res.Length && (i = res.IndexOf("/Download.aspx?", i)) != -1; i++) {
				int k;
				if ((k = res.LastIndexOf('\"', i)) != -1) res = res.Substring(0, k + 1) + res.Substring(i + 1);
			}
			// Only all-lowercase and all-uppercase strong/em tags are mapped to b/i; mixed-case
			// forms stay unchanged.
			res = res.Replace("<strong>", "<b>").Replace("</strong>", "</b>").Replace("<STRONG>", "<B>").Replace("</STRONG>", "</B>");
			res = res.Replace("<em>", "<i>").Replace("</em>", "</i>").Replace("<EM>", "<I>").Replace("</EM>", "</I>");
			while (res.EndsWith("<br>") || res.EndsWith("<BR>")) res = res.Substring(0, res.Length - 4);
			return res;
		}
	}

	/// <summary>
	/// The flag is kept as the string "True" or "False" in a `tb` attribute. Setting it also passes
	/// the value to SetDisplay for the toolbar's first row and for the second cell of Table3's
	/// first row.
	/// </summary>
	public bool ContentEditable {
		set {
			tb.Attributes["ce"] = value.ToString();
			C.Controls.SetDisplay(Table1.Rows[0].Style, value);
			C.Controls.SetDisplay(Table3.Rows[0].Cells[1].Style, value);
		}
		get { return Parser.ToBool(tb.Attributes["ce"]); }
	}

	/// <summary>
	/// Emitted into the init script as rtb.UpdateHeight.
	/// </summary>
	public bool UpdateHeight {
		set { ViewState["uh"] = value.ToString(); }
		get { return Parser.ToBool(ViewState["uh"]); }
	}

	/// <summary>
	/// Zero means unset, and Page_Load then uses a default width of 470.
	/// </summary>
	public int Width {
		set { ViewState["w"] = value.ToString(); }
		get { return Parser.ToInt32(ViewState["w"]); }
	}

	/// <summary>
	/// Zero means unset, and Page_Load then uses a default height of 200.
	/// </summary>
	public int Height {
		set { ViewState["h"] = value.ToString(); }
		get { return Parser.ToInt32(ViewState["h"]); }
	}

	/// <summary>
	/// An empty value leaves the textarea style alone and makes the frame use CSS.FontFamily().
	/// </summary>
	public string FontFamily {
		set { ViewState["ff"] = value; }
		get { return Parser.ToString(ViewState["ff"]); }
	}

	public string FontSize {
		set { ViewState["fs"] = value; }
		get { return Parser.ToString(ViewState["fs"]); }
	}

	/// <summary>
	/// When true, the link button opens TreePicker.aspx instead of a URL prompt.
	/// </summary>
	public bool TreePicker {
		set { ViewState["tp"] = value.ToString(); }
		get { return Parser.ToBool(ViewState["tp"]); }
	}

	public TextBox TextBox {
		get { return tb; }
	}

	public void EnableValidator(string errorMessage) {
		rfv.Enabled = rfv.Visible = true;
		C.Controls.Fill(rfv, errorMessage);
	}

	public HtmlTable Table {
		get { return Table1; }
	}

	/// <summary>
	/// Returns the frame's ID, so client script built from this control's ClientID addresses `lbl`.
	/// </summary>
	public override string ClientID {
		get { return lbl.ClientID; }
	}

	/// <summary>
	/// TabIndex is a counter shared by the caller. Example: with 1, the frame gets tabindex "1",
	/// the caller's value becomes 2, and a focus call is appended to the page's OnLoad script.
	/// </summary>
	public void SetTabIndex(ref short TabIndex, ClientEvents events) {
		if (TabIndex == 1) events.OnLoad.Append(ClientFocus(false));
		lbl.Attributes["tabindex"] = (TabIndex++).ToString();
	}

	private void Page_Load(object sender, EventArgs e) {
		if (!IsPostBack) {
			// On the first request the control defaults to editable unless ContentEditable was
			// already set.
			if (tb.Attributes["ce"] == null) ContentEditable = true;
			SetRelativePathPrefix();
			// A change to `tb` is pushed into the textarea when the source view is on, otherwise
			// into the frame body.
			tb.Attributes["onchange"] = "if (" + Client.ID(chb) + ".checked) " + Client.ID(ta) + ".value = this.value; else " + Client.ID(lbl) + ".contentWindow.document.body.innerHTML = this.value;";
		} else Value = Value;
		string rpp = Config.Dots2Root, hand = DomLib.Hand;
		bool ce = ContentEditable, isIE = DomLib.IsIE, isGecko = DomLib.IsGecko, isOpera = DomLib.IsOpera, isSafari = DomLib.IsSafari;
		int width = Width != 0 ? Width : 470, height = Height != 0 ? Height : 200;
		// The frame is drawn 2px smaller in IE and 6px smaller elsewhere, e.g. the default 470
		// gives 468 or 464; the textarea keeps the full size.
		lbl.Attributes["width"] = (width - (isIE ? 2 : 6)).ToString();
		ta.Width = Unit.Pixel(width);
		lbl.Attributes["height"] = (height - (isIE ? 2 : 6)).ToString();
		ta.Height = Unit.Pixel(height);
		if (FontFamily.Length != 0) ta.Style["font-family"] = FontFamily;
		if (FontSize.Length != 0) ta.Style["font-size"] = FontSize;
		// Shifts the textarea up 1px in IE and Gecko and trims its bottom margin.
		if (isIE || isGecko) {
			ta.Style["position"] = "relative";
			ta.Style["top"] = "-1px";
			ta.Style["margin-bottom"] = (isIE ? -2 : -1) + "px;";
		}
		if (ce) {
			// On blur, bodies that only hold an empty paragraph or a single break are cleared
			// before being copied to `tb`, so such markup is not stored as content.
			lbl.Attributes["onblur"] = "var s = this.contentWindow.document.body.innerHTML; if (s == '<p>&nbsp;</p>' || s == '<P>&nbsp;</P>' || s == '<br>' || s == '<BR>') this.contentWindow.document.body.innerHTML = s = ''; this.ownerDocument.getElementById('" + tb.ClientID + "').value = s;";
			ta.Attributes["onblur"] = Client.ID(tb) + ".value = this.value;";
			// Tab (keyCode 9) inserts four spaces through ta_Insert instead of moving focus.
			ta.Attributes["onkeydown"] = "if (event.keyCode == 9) { ta_Insert(this, '    '); return false; }";
		} else ta.ReadOnly = true;
		chb.Text = user.Dictionary[422];
		// Checking hides the toolbar row and `bt`, copies the frame HTML into the textarea and
		// matches its height. Unchecking reverses this and copies the textarea back into the
		// frame.
		chb.Attributes["onclick"] = "var rtb = " + Client.ID(lbl) + ", ta = " + Client.ID(ta) + "; if (this.checked) { " + Client.ID(Table1) + ".rows[0].style.visibility = " + Client.ID(bt) + ".style.visibility = 'hidden'; ta.value = rtb.contentWindow.document.body.innerHTML; ta.style.height = rtb.offsetHeight + 'px'; rtb.style.display = 'none'; ta.style.display = ''; ta.focus(); } else { " + Client.ID(Table1) + ".rows[0].style.visibility = " + Client.ID(bt) + ".style.visibility = 'visible'; ta.style.display = 'none'; rtb.style.display = ''; rtb.contentWindow.document.body.innerHTML = ta.value; rtb.contentWindow.focus(); }";
		if (isOpera || isSafari) {
			chb.Style["top"] = "0px";
			if (isSafari) chb.Style["margin-left"] = "-1px";
		}
		bt.EnableViewState = false;
		bt.Value = user.Dictionary[731];
		// Replaces both the frame body and `tb` with the result of innerText2 over the body, then
		// marks the frame for update.
		bt.Attributes["onclick"] = "var rtb = " + Client.ID(lbl) + "; rtb.contentWindow.document.body.innerHTML = " + Client.ID(tb) + ".value = innerText2(rtb.contentWindow.document.body); rtb.contentWindow.focus(); rtb.Update = true;";
		if (isSafari) bt.Style["margin-right"] = "0px";
		C.Controls.ddl_Init(ddl);
		ddl.Attributes["onchange"] = DravaTor.C.Controls.RichTextBox.Execute(lbl.ClientID, "fontname", "ddl_SelectedItem_Value(this)");
		C.Controls.ddl_Init(ddl2);
		ddl2.Attributes["onchange"] = DravaTor.C.Controls.RichTextBox.Execute(lbl.ClientID, "fontsize", "ddl_SelectedItem_Value(this)");
		StringBuilder sb = new StringBuilder();
		Client.JavaScript1(sb);
		// Only IE in editable mode gets a named KeyDown wrapper, later attached to the frame body.
		if (ce) {
			if (isIE) {
				sb.Append("function ");
				sb.Append(lbl.ClientID);
				sb.Append("_KeyDown(e) { return rtb_KeyDown('");
				sb.Append(lbl.ClientID);
				sb.Append("', e); } ");
			}
		}
		sb.Append("function ");
		sb.Append(lbl.ClientID);
		sb.Append("_Init() { ");
		// The body of _Init sits between Client.Try1 and Client.Try2b. A setTimeout that calls
		// _Init again after 1000 ms is emitted between Try2b and Try3.
		Client.Try1(sb);
		sb.Append("var rtb = ");
		sb.Append(Client.ID(lbl));
		// The writeOK flag ensures the initial `tb` content is written into the frame document
		// only once, even when _Init runs again.
		sb.Append(", doc = rtb.contentWindow.document; doc.designMode = 'on'; if (doc.writeOK == null) { doc.open(); doc.write(");
		sb.Append(Client.ID(tb));
		sb.Append(".value); doc.close(); doc.writeOK = true; } ");
		sb.Append(isIE ? "doc.body.leftMargin = doc.body.rightMargin = doc.body.topMargin = doc.body.bottomMargin = 0; " : "doc.body.style.marginLeft = doc.body.style.marginRight = doc.body.style.marginTop = doc.body.style.marginBottom = '0px'; ");
		sb.Append("doc.body.style.fontFamily = '");
		sb.Append(FontFamily.Length != 0 ? FontFamily : CSS.FontFamily());
		sb.Append("'; ");
		sb.Append("doc.body.style.fontSize = '");
		// The fallback size passed to CSS.FontSize is "10px" for Gecko and Safari and "xx-small"
		// otherwise.
		sb.Append(FontSize.Length != 0 ? FontSize : CSS.FontSize(isGecko || isSafari ? "10px" : "xx-small"));
		sb.Append("'; ");
		// Where createStyleSheet exists, the site stylesheet and link rule are added directly and
		// contentEditable carries the editable flag. Otherwise a head is created if missing, a
		// style element imports the stylesheet, and the link rule is added with addRule or
		// insertRule.
		sb.Append("if (doc.createStyleSheet) { var css = doc.createStyleSheet('");
		sb.Append(rpp);
		sb.Append(CSS.FileName);
		sb.Append("'); css.addRule('a', 'text-decoration: underline; color: #0000ee;'); doc.body.contentEditable = '");
		sb.Append(ce.ToString().ToLower());
		sb.Append("'; } else { var head = doc.getElementsByTagName('head')[0]; if (!head) { head = doc.createElement('head'); doc.firstChild.appendChild(head); } var ss = doc.createElement('style'); ss.setAttribute('type', 'text/css'); head.appendChild(ss); if (doc.styleSheets[0] != null) { doc.styleSheets[0].insertRule('@import url(\\'");
		sb.Append(rpp);
		sb.Append(CSS.FileName);
		sb.Append("\\');', 0); if (doc.styleSheets[0].addRule) doc.styleSheets[0].addRule('a', 'text-decoration: underline; color: #0000ee;'); else if (doc.styleSheets[0].insertRule) doc.styleSheets[0].insertRule('a { text-decoration: underline; color: #0000ee; }', doc.styleSheets[0].cssRules.length); } doc.execCommand('useCSS', false, true); ");
		// Emitted inside the non-createStyleSheet branch only, so that path switches design mode
		// off for read-only use after styling is done.
		if (!ce) sb.Append("doc.designMode = 'off'; ");
		sb.Append("} ");
		sb.Append("rtb.UpdateHeight = ");
		sb.Append(UpdateHeight.ToString().ToLower());
		// Pairs each toolbar element with its command name in rtb.ToolbarItems for the client-side
		// code.
		sb.Append("; rtb.Update = true; rtb.ToolbarItems = new Array(new Array(");
		sb.Append(Client.ID(ddl2));
		sb.Append(", 'fontsize'), new Array(");
		sb.Append(Client.ID(ddl));
		sb.Append(", 'fontname'), new Array(");
		sb.Append(Client.ID(b));
		sb.Append(", 'bold'), new Array(");
		sb.Append(Client.ID(i));
		sb.Append(", 'italic'), new Array(");
		sb.Append(Client.ID(u));
		sb.Append(", 'underline'), new Array(");
		sb.Append(Client.ID(lj));
		sb.Append(", 'justifyleft'), new Array(");
		sb.Append(Client.ID(cj));
		sb.Append(", 'justifycenter'), new Array(");
		sb.Append(Client.ID(rj));
		sb.Append(", 'justifyright'), new Array(");
		sb.Append(Client.ID(nl));
		sb.Append(", 'insertorderedlist'), new Array(");
		sb.Append(Client.ID(bl));
		sb.Append(", 'insertunorderedlist'), new Array(");
		sb.Append(Client.ID(s));
		sb.Append(", 'superscript'), new Array(");
		sb.Append(Client.ID(su));
		sb.Append(", 'subscript'), new Array(");
		sb.Append(Client.ID(st));
		sb.Append(", 'strikethrough')); ");
		// In IE, keyup and click mark the frame for update. Other browsers run the Update() script
		// on form submit, so the frame content is copied out before posting.
		if (ce) {
			if (isIE) {
				sb.Append("attachEvent2(doc.body, 'keydown', ");
				sb.Append(lbl.ClientID);
				sb.Append("_KeyDown); doc.body.onkeyup = doc.body.onclick = function() { ");
				sb.Append(Client.ID(lbl));
				sb.Append(".Update = true; }; ");
			} else {
				sb.Append("attachEvent2(document.forms[0], 'submit', function() { ");
				sb.Append(Update());
				sb.Append(" }); ");
			}
		}
		// Every second rtb_Update runs: in IE when the Update flag is set, elsewhere whenever the
		// source view is off.
		sb.Append("setInterval(function() { var rtb = ");
		sb.Append(Client.ID(lbl));
		sb.Append("; if (");
		if (isIE) sb.Append("rtb.Update");
		else {
			sb.Append("!");
			sb.Append(Client.ID(chb));
			sb.Append(".checked");
		}
		sb.Append(") rtb_Update(rtb); }, 1000);");
		Client.Try2b(sb);
		sb.Append("setTimeout('");
		sb.Append(lbl.ClientID);
		sb.Append("_Init();', 1000);");
		Client.Try3(sb);
		sb.Append(" } ");
		sb.Append(lbl.ClientID);
		sb.Append("_Init();");
		// Each toolbar image gets a localized title, a click command on the frame, a hand cursor,
		// and no view state, since all of these are reassigned on every load.
		b.Attributes["title"] = user.Dictionary[112];
		b.Attributes["onclick"] = DravaTor.C.Controls.RichTextBox.Execute(lbl.ClientID, "bold");
		b.Style["cursor"] = hand;
		b.EnableViewState = false;
		i.Attributes["title"] = user.Dictionary[494];
		i.Attributes["onclick"] = DravaTor.C.Controls.RichTextBox.Execute(lbl.ClientID, "italic");
		i.Style["cursor"] = hand;
		i.EnableViewState = false;
		u.Attributes["title"] = user.Dictionary[1005];
		u.Attributes["onclick"] = DravaTor.C.Controls.RichTextBox.Execute(lbl.ClientID, "underline");
		u.Style["cursor"] = hand;
		u.EnableViewState = false;
		lj.Attributes["title"] = user.Dictionary[519];
		lj.Attributes["onclick"] = DravaTor.C.Controls.RichTextBox.Execute(lbl.ClientID, "justifyleft");
		lj.Style["cursor"] = hand;
		lj.EnableViewState = false;
		cj.Attributes["title"] = user.Dictionary[135];
		cj.Attributes["onclick"] = DravaTor.C.Controls.RichTextBox.Execute(lbl.ClientID, "justifycenter");
		cj.Style["cursor"] = hand;
		cj.EnableViewState = false;
		rj.Attributes["title"] = user.Dictionary[805];
		rj.Attributes["onclick"] = DravaTor.C.Controls.RichTextBox.Execute(lbl.ClientID, "justifyright");
		rj.Style["cursor"] = hand;
		rj.EnableViewState = false;
		nl.Attributes["title"] = user.Dictionary[679];
		nl.Attributes["onclick"] = DravaTor.C.Controls.RichTextBox.Execute(lbl.ClientID, "insertorderedlist");
		nl.Style["cursor"] = hand;
		nl.EnableViewState = false;
		bl.Attributes["title"] = user.Dictionary[115];
		bl.Attributes["onclick"] = DravaTor.C.Controls.RichTextBox.Execute(lbl.ClientID, "insertunorderedlist");
		bl.Style["cursor"] = hand;
		bl.EnableViewState = false;
		o.Attributes["title"] = user.Dictionary[712];
		o.Attributes["onclick"] = DravaTor.C.Controls.RichTextBox.Execute(lbl.ClientID, "outdent");
		o.Style["cursor"] = hand;
		o.EnableViewState = false;
		id.Attributes["title"] = user.Dictionary[448];
		id.Attributes["onclick"] = DravaTor.C.Controls.RichTextBox.Execute(lbl.ClientID, "indent");
		id.Style["cursor"] = hand;
		id.EnableViewState = false;
		bc.Attributes["title"] = user.Dictionary[92];
		// Opens ColorPicker.aspx with the frame ID and the colour command to apply.
		bc.Attributes["onclick"] = Client.Open(rpp + "ColorPicker.aspx?lbl=" + lbl.ClientID + "&command=backcolor");
		bc.Style["cursor"] = hand;
		bc.EnableViewState = false;
		fc.Attributes["title"] = user.Dictionary[362];
		fc.Attributes["onclick"] = Client.Open(rpp + "ColorPicker.aspx?lbl=" + lbl.ClientID + "&command=forecolor");
		fc.Style["cursor"] = hand;
		fc.EnableViewState = false;
		c.Attributes["title"] = user.Dictionary[224];
		// Outside IE the command is wrapped so that, on failure, the user is told the clipboard
		// commands are disabled and offered a page about it.
		c.Attributes["onclick"] = isIE ? DravaTor.C.Controls.RichTextBox.Execute(lbl.ClientID, "cut") : Client.Try(DravaTor.C.Controls.RichTextBox.Execute(lbl.ClientID, "cut"), "if (confirm('The Cut, Copy, and Paste commands are disabled for security reasons.\\r\\nDo you want to see more on http://www.mozilla.org/editor/midasdemo/securityprefs.html?')) window.open('http://www.mozilla.org/editor/midasdemo/securityprefs.html', '_blank');");
		c.Style["cursor"] = hand;
		c.EnableViewState = false;
		co.Attributes["title"] = user.Dictionary[181];
		co.Attributes["onclick"] = isIE ? DravaTor.C.Controls.RichTextBox.Execute(lbl.ClientID, "copy") : Client.Try(DravaTor.C.Controls.RichTextBox.Execute(lbl.ClientID, "copy"), "if (confirm('The Cut, Copy, and Paste commands are disabled for security reasons.\\r\\nDo you want to see more on http://www.mozilla.org/editor/midasdemo/securityprefs.html?')) window.open('http://www.mozilla.org/editor/midasdemo/securityprefs.html', '_blank');");
		co.Style["cursor"] = hand;
		co.EnableViewState = false;
		p.Attributes["title"] = user.Dictionary[726];
		p.Attributes["onclick"] = isIE ? DravaTor.C.Controls.RichTextBox.Execute(lbl.ClientID, "paste") : Client.Try(DravaTor.C.Controls.RichTextBox.Execute(lbl.ClientID, "paste"), "if (confirm('The Cut, Copy, and Paste commands are disabled for security reasons.\\r\\nDo you want to see more on http://www.mozilla.org/editor/midasdemo/securityprefs.html?')) window.open('http://www.mozilla.org/editor/midasdemo/securityprefs.html', '_blank');");
		p.Style["cursor"] = hand;
		p.EnableViewState = false;
		r.Attributes["title"] = user.Dictionary[470];
		r.Attributes["onclick"] = DravaTor.C.Controls.RichTextBox.Execute(lbl.ClientID, "inserthorizontalrule");
		r.Style["cursor"] = hand;
		r.EnableViewState = false;
		d.Attributes["title"] = user.Dictionary[463];
		// Inserts the date formatted by the browser's locale.
		d.Attributes["onclick"] = "rtb_Insert(" + Client.ID(lbl) + ", new Date().toLocaleDateString());";
		d.Style["cursor"] = hand;
		d.EnableViewState = false;
		t.Attributes["title"] = user.Dictionary[464];
		t.Attributes["onclick"] = "rtb_Insert(" + Client.ID(lbl) + ", new Date().toLocaleTimeString());";
		t.Style["cursor"] = hand;
		t.EnableViewState = false;
		im.Attributes["title"] = user.Dictionary[466];
		// Passes the frame ID and the URL-encoded path prefix to the image page.
		im.Attributes["onclick"] = Client.Open(rpp + "RichTextBox_InsertImage.aspx?lbl=" + lbl.ClientID + "&rpp=" + HttpUtility.UrlEncode(tb.Attributes["rpp"]));
		im.Style["cursor"] = hand;
		im.EnableViewState = false;
		li.Attributes["title"] = user.Dictionary[467];
		li.Attributes["onclick"] = !TreePicker ? "var url = prompt('" + Client.Text(user.Dictionary[316]) + "', 'http://'); if (url != null && url != '') { " + DravaTor.C.Controls.RichTextBox.Execute(lbl.ClientID, "createlink", "url") + " }" : Client.Open(rpp + "TreePicker.aspx?lbl=" + lbl.ClientID + "&viewpage=" + QS.ViewPage);
		li.Style["cursor"] = hand;
		li.EnableViewState = false;
		rl.Attributes["title"] = user.Dictionary[780];
		// Passes two commands in one string, separated by a bar.
		rl.Attributes["onclick"] = DravaTor.C.Controls.RichTextBox.Execute(lbl.ClientID, "unlink|removeformat");
		rl.Style["cursor"] = hand;
		rl.EnableViewState = false;
		s.Attributes["title"] = user.Dictionary[942];
		s.Attributes["onclick"] = DravaTor.C.Controls.RichTextBox.Execute(lbl.ClientID, "superscript");
		s.Style["cursor"] = hand;
		s.EnableViewState = false;
		su.Attributes["title"] = user.Dictionary[938];
		su.Attributes["onclick"] = DravaTor.C.Controls.RichTextBox.Execute(lbl.ClientID, "subscript");
		su.Style["cursor"] = hand;
		su.EnableViewState = false;
		st.Attributes["title"] = user.Dictionary[933];
		st.Attributes["onclick"] = DravaTor.C.Controls.RichTextBox.Execute(lbl.ClientID, "strikethrough");
		st.Style["cursor"] = hand;
		st.EnableViewState = false;
		rf.Attributes["title"] = user.Dictionary[779];
		rf.Attributes["onclick"] = DravaTor.C.Controls.RichTextBox.Execute(lbl.ClientID, "removeformat");
		rf.Style["cursor"] = hand;
		rf.EnableViewState = false;
		// Closes the generated script before it is placed in the literal.
		Client.JavaScript2(sb);
		lJavaScript.Text = sb.ToString();
	}

	/// <summary>
	/// With onload false, returns only a guarded focus call on the frame. With true, it also
	/// attaches a load handler that repeats that focus call, recursing just one level.
	/// </summary>
	public string ClientFocus(bool onload) {
		StringBuilder sb = new StringBuilder();
		Client.Try1(sb);
		sb.Append(Client.ID(lbl));
		sb.Append(".contentWindow.focus();");
		if (onload) {
			Client.Try2b(sb);
			sb.Append("attachEvent2(window, 'load', function() { ");
			sb.Append(ClientFocus(false));
			sb.Append(" });");
			Client.Try3(sb);
		} else Client.Try2(sb);
		return sb.ToString();
	}

	/// <summary>
	/// Returns script built from the frame, textarea, hidden box and checkbox IDs; Page_Load
	/// attaches it to form submit outside IE.
	/// </summary>
	public string Update() {
		return DravaTor.C.Controls.RichTextBox.Update(lbl.ClientID, ta.ClientID, tb.ClientID, chb.ClientID);
	}

	/// <summary>
	/// Wires Load before base.OnInit runs, and sets `user` afterwards, so it is ready before
	/// Page_Load or the Value getter use it.
	/// </summary>
	protected override void OnInit(EventArgs e) {
		InitializeComponent();
		base.OnInit(e);
		user = User.Current;
	}

	private void InitializeComponent() {
		this.Load += new System.EventHandler(this.Page_Load);
	}
}

}
