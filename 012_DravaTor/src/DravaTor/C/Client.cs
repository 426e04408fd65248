/*
 * Builds JavaScript snippets and script elements as strings for Web Forms pages, and attaches them
 * to control attributes, registered script blocks or the response. Most methods are built from a
 * few helpers: ID for the el(...) lookup of a control, Text for escaping a value placed inside a
 * quoted script string, Try for try/catch wrappers, and JavaScript or JavaScript1/JavaScript2 for
 * the script element. Browser differences are chosen on the server through the DomLib flags. The
 * emitted code calls client functions such as alert2, confirm2, jsOpen and jsRefresh, which the
 * page must provide, for example through the files that Scripts links. The only state read is the
 * current request, response and session.
 */
using System;

namespace DravaTor.C
{
	internal class Client
	{
		public static string ID(System.Web.UI.Control value)
		{
			return ID(value.ClientID);
		}
		public static string ID(System.Web.UI.Control value, bool maskQuotes)
		{
			return ID(value.ClientID, maskQuotes);
		}
		public static string ID(string clientID)
		{
			return ID(clientID, false);
		}
		/// <summary>
		/// Builds the el('id') expression. With maskQuotes the single quotes become \' so the
		/// result can sit inside another single-quoted script string: "ctl1" gives el(\'ctl1\'), as
		/// Resize and Busy need.
		/// </summary>
		public static string ID(string clientID, bool maskQuotes)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append("el('");
			sb.Append(clientID);
			sb.Append("')");
			if (maskQuotes == false) return sb.ToString();
			return sb.ToString().Replace("'", @"\'");
		}
		/// <summary>
		/// Links the three script files from System.Config.Dots2Root in a fixed order: domLib.js,
		/// then domTT.js, then DravaTor.js.
		/// </summary>
		public static void Scripts(System.Text.StringBuilder sb)
		{
			string dots2root = System.Config.Dots2Root;
			sb.Append("<script type=\"text/javascript\" src=\"");
			sb.Append(dots2root);
			sb.Append("domLib.js\"></script>");
			sb.Append("<script type=\"text/javascript\" src=\"");
			sb.Append(dots2root);
			sb.Append("domTT.js\"></script>");
			sb.Append("<script type=\"text/javascript\" src=\"");
			sb.Append(dots2root);
			sb.Append("DravaTor.js\"></script>");
		}
		public static string Scripts()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			DravaTor.C.Client.Scripts(sb);
			return sb.ToString();
		}

		/// <summary>
		/// Puts value in a function that attachEvent2 registers for the window load event, so the
		/// code runs after the page has loaded. The result is wrapped in a complete script element.
		/// </summary>
		public static string JavaScript_OnLoad(string value)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			DravaTor.C.Client.JavaScript1(sb);

			sb.Append("attachEvent2(window, 'load', function() { ");
			sb.Append(value);
			sb.Append(" });");

			DravaTor.C.Client.JavaScript2(sb);

			return sb.ToString();
		}
		/// <summary>
		/// Icon.Info adds a second 'info' argument, and Icon.Alert adds none. For example,
		/// Alert("It's", Icon.Info) gives alert2('It\'s', 'info'); because Text escapes the quote.
		/// </summary>
		public static string Alert(string value, Icon icon)
		{
			return "alert2('" + DravaTor.C.Client.Text(value) + "'" + (icon == Icon.Info ? ", 'info'" : "") + ");";
		}
		public static string Alert(string value)
		{
			return Alert(value, Icon.Alert);
		}

		public enum Event { Set, Add }
		public enum Icon { Alert, Info }
		/// <summary>
		/// The "DateSeparator" key makes ASP.NET register this block only once per page, even on
		/// repeated calls.
		/// </summary>
		public static void RegisterDateSeparator(System.Web.UI.Page page, User user)
		{
			page.RegisterClientScriptBlock("DateSeparator", DravaTor.C.Client.JavaScript("var dateSeparator = '" + user.DateSeparator + "';"));
		}
		/// <summary>
		/// Appends one script statement and a var declaration. With root "../", formControls true,
		/// selectedTable false, mbbc null and exitFormQuestion false, it appends form_Images('../',
		/// true); var menuId, mbbc = null;. The bool.ToString().ToLower() call turns True/False
		/// into the script literals true/false.
		/// </summary>
		public static void Images(System.Text.StringBuilder sb, bool formControls, bool selectedTable, string mbbc, bool exitFormQuestion, User user)
		{
			sb.Append("form_Images('");
			sb.Append(System.Config.Dots2Root);
			sb.Append("', ");
			sb.Append(formControls.ToString().ToLower());
			sb.Append("); var menuId");
			if (selectedTable)
			{
				sb.Append(", selectedTable = null");
			}
			sb.Append(", mbbc = ");
			if (mbbc != null)
			{
				sb.Append("'");
				sb.Append(mbbc);
				sb.Append("'");
			}
			else
			{
				sb.Append("null");
			}
			// The question comes from entry 327 of user.Dictionary. Text escapes it so that it
			// fits inside the single quotes.
			if (exitFormQuestion)
			{
				sb.Append(", exitFormQuestion = '");
				sb.Append(DravaTor.C.Client.Text(user.Dictionary[327]));
				sb.Append("'");
			}
			sb.Append(";");
		}
		public static void Images_RichTextBox(System.Text.StringBuilder sb)
		{
			sb.Append("rtb_Images('");
			sb.Append(System.Config.Dots2Root);
			sb.Append("');");
		}
		/// <summary>
		/// Appends the listener only when DomLib.IsGecko is set. For any other browser nothing is
		/// appended.
		/// </summary>
		public static void OnMouseWheel(System.Text.StringBuilder sb)
		{
			if (DomLib.IsGecko) sb.Append("window.addEventListener('DOMMouseScroll', ms, false);");
		}
		public static string ClickButton(System.Web.UI.WebControls.Button value)
		{
			return ClickButton(value.ClientID);
		}
		public static string ClickButton(System.Web.UI.WebControls.ImageButton value)
		{
			return ClickButton(value.ClientID);
		}
		public static string ClickButton(string clientID)
		{
			return ID(clientID) + ".click();";
		}
		/// <summary>
		/// Adds this.blur() before the click, except when DomLib.IsIE56 is set.
		/// </summary>
		public static string ddl_ClickButton(System.Web.UI.WebControls.Button value)
		{
			return (DomLib.IsIE56 ? "" : "this.blur(); ") + ClickButton(value);
		}
		public static string ClickHtml(System.Web.UI.HtmlControls.HtmlTable value)
		{
			return ID(value.ClientID) + DomLib.Click;
		}
		/// <summary>
		/// Script alerts cannot show &lt;br&gt;, so each &lt;br&gt; becomes CRLF for the alert. The
		/// label keeps the original markup. The "Error" key lets only the first registered error
		/// block per page take effect.
		/// </summary>
		public static void Error(System.Web.UI.Page page, string message, string onclickmessage, System.Web.UI.WebControls.Label lbl)
		{
			page.RegisterClientScriptBlock("Error", DravaTor.C.Client.JavaScript_OnLoad(DravaTor.C.Client.Alert(message.Replace("<br>", "\r\n"))));
			if (lbl != null)
			{
				lbl.Text = message;
				// Only when onclickmessage is not "" does the label get a default cursor and
				// repeat that message in an alert when clicked.
				if (onclickmessage != "")
				{
					lbl.Style["cursor"] = "default";
					lbl.Attributes["onclick"] = DravaTor.C.Client.Alert(onclickmessage);
				}
			}
		}
		public static void Error(System.Web.UI.Page page, string message, System.Web.UI.WebControls.Label lbl)
		{
			DravaTor.C.Client.Error(page, message, "", lbl);
		}
		/// <summary>
		/// Adds the exception message to whatever the label already holds, HTML-encoded and
		/// separated by &lt;br&gt;, so several errors build up in one label.
		/// </summary>
		public static void Error(System.Exception ex, System.Web.UI.WebControls.Label lbl)
		{
			if (lbl != null)
			{
				if (lbl.Text.Length != 0) lbl.Text += "<br>";

				lbl.Text += System.Web.HttpUtility.HtmlEncode(ex.Message);
			}
		}
		/// <summary>
		/// A null or empty stacktrace returns the message unchanged. Otherwise the alert script
		/// goes inside a double-quoted onclick attribute, so it is attribute-encoded.
		/// </summary>
		public static string ErrorLabel(string message, string stacktrace)
		{
			return stacktrace != null && stacktrace != "" ? "<label onclick=\"" + System.Web.HttpUtility.HtmlAttributeEncode(DravaTor.C.Client.Alert(stacktrace)) + "\">" + message + "</label>" : message;
		}

		public static string OpenParameter_Scrollbars
		{
			get
			{
				return !DomLib.IsIE ? "scrollbars=yes" : "";
			}
		}
		/// <summary>
		/// The Replace drops empty concatenations when url is itself a script expression. For url
		/// "a.aspx?id=' + id + '" the raw text jsOpen('a.aspx?id=' + id + ''); becomes
		/// jsOpen('a.aspx?id=' + id);. Open with p2 passes null as the second argument and p2 as
		/// the third.
		/// </summary>
		public static string Open(string url)
		{
			return ("jsOpen('" + url + "');").Replace(" + ''", "");
		}
		public static string Open(string url, string p2)
		{
			return ("jsOpen('" + url + "', null, '" + p2 + "');").Replace(" + ''", "");
		}
		/// <summary>
		/// Reads event.screenX and event.screenY, so the result only works inside an event
		/// attribute. The window opens 18 px to the right of and 100 px above the pointer.
		/// </summary>
		public static string OpenXY(string url)
		{
			return ("jsOpen('" + url + "', null, 'left = ' + (event.screenX + 18) + ', top = ' + (event.screenY - 100));").Replace(" + ''", "");
		}
		/// <summary>
		/// The features go in as the second argument. Status is off and resizing is on, and
		/// scrollbars are added only when the browser is not IE.
		/// </summary>
		public static string OpenResizable(string url, int width, int height)
		{
			return ("jsOpen('" + url + "', 'width = " + width + ", height = " + height + ", status = no, resizable = yes" + (DomLib.IsIE ? "" : ", scrollbars = yes") + "');").Replace(" + ''", "");
		}
		/// <summary>
		/// An empty Sys.Name2 result falls back to a fixed name. A non-empty value is joined to the
		/// title through user.Join with " - ". The assignment to parent.document.title sits inside
		/// try/catch, so any error it throws is swallowed.
		/// </summary>
		public static void Title(System.Text.StringBuilder sb, string value, User user)
		{
			string title = Sys.Name2(user);
			if (title.Length == 0) title = "NET Genium";
			if (value != null && value.Length != 0) title = user.Join(" - ", title, value);

			DravaTor.C.Client.Try1(sb);
			sb.Append("parent.document.title = '");
			sb.Append(DravaTor.C.Client.Text(title));
			sb.Append("';");
			DravaTor.C.Client.Try2(sb);
		}
		/// <summary>
		/// response.End stops the request, so nothing else from the page is written after the close
		/// script.
		/// </summary>
		public static void Close(System.Web.HttpResponse response)
		{
			response.Write(DravaTor.C.Client.JavaScript("window.close();"));
			response.End();
		}
		public static void Close(System.Web.HttpResponse response, string vsname)
		{
			// The session entry is cleared before Close, because no code after response.End runs.
			System.Web.HttpContext.Current.Session[vsname] = null;
			DravaTor.C.Client.Close(response);
		}
		/// <summary>
		/// Replaces the top window's unload handler with an empty function. Gecko uses
		/// top.onunload, other browsers top.document.body.onunload. RedirectTop puts this before
		/// changing top.location, so the old handler does not run on that navigation.
		/// </summary>
		public static string ResetTopUnload()
		{
			return DravaTor.C.Client.Try(DomLib.IsGecko ? "top.onunload = function() {};" : "top.document.body.onunload = function() {};");
		}
		/// <summary>
		/// A null url reloads the frame by assigning its location to itself. The key includes the
		/// frame name, so redirects of different frames can all be registered on one page.
		/// </summary>
		public static void Redirect(System.Web.UI.Page page, string frame, string url)
		{
			page.RegisterClientScriptBlock("Redirect" + frame, DravaTor.C.Client.JavaScript(DravaTor.C.Client.Try((url != null) ? "parent." + frame + ".location = '" + url + "';" : "parent." + frame + ".location = parent." + frame + ".location;")));
		}
		public static void Redirect(System.Web.HttpResponse response, string frame, string url)
		{
			response.Write(DravaTor.C.Client.JavaScript(DravaTor.C.Client.Try((url != null) ? "parent." + frame + ".location = '" + url + "';" : "parent." + frame + ".location = parent." + frame + ".location;")));
		}
		public static void RedirectTop(System.Web.HttpResponse response, string url, bool resetTopUnload)
		{
			response.Write(DravaTor.C.Client.JavaScript((resetTopUnload ? ResetTopUnload() : "") + "top.location = '" + url + "';"));
		}
		public static void RedirectOpener(System.Web.HttpResponse response, string url)
		{
			response.Write(DravaTor.C.Client.JavaScript("opener.location = '" + url + "';"));
		}
		public static void RedirectOpener(System.Web.HttpResponse response, string frame, string url)
		{
			response.Write(DravaTor.C.Client.JavaScript("opener.parent." + frame + ".location = '" + url + "';"));
		}
		/// <summary>
		/// Navigates only when the frame's current location does not already contain url. If
		/// reading the location throws, the catch navigates anyway, inside its own try.
		/// </summary>
		public static void RedirectIfNeeded(System.Web.UI.Page page, string frame, string url)
		{
			page.RegisterClientScriptBlock("RedirectIfNeeded" + frame, DravaTor.C.Client.JavaScript(DravaTor.C.Client.Try("if (parent." + frame + ".location.toString().indexOf('" + url + "') == -1) parent." + frame + ".location = '" + url + "';", DravaTor.C.Client.Try("parent." + frame + ".location = '" + url + "';"))));
		}
		public static void Refresh(System.Web.UI.Page page, string frame)
		{
			page.RegisterClientScriptBlock("Refresh" + frame, DravaTor.C.Client.JavaScript("jsRefresh(parent." + frame + ");"));
		}
		public static void RefreshOpener(System.Web.UI.Page page, string frame, bool refresh)
		{
			page.RegisterClientScriptBlock("RefreshOpener" + frame, DravaTor.C.Client.JavaScript("jsRefresh(opener" + (frame == null ? "" : ".parent." + frame) + ", " + refresh.ToString().ToLower() + ");"));
		}
		/// <summary>
		/// Writes the script file links before the call, so the written output has the library
		/// files ahead of jsRefresh. A null frame targets the opener window itself, not one of its
		/// parent's frames.
		/// </summary>
		public static void RefreshOpener(System.Web.HttpResponse response, string frame, bool refresh)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
		
			Scripts(sb);
			DravaTor.C.Client.JavaScript1(sb);
			sb.Append("jsRefresh(opener");
			if (frame != null)
			{
				sb.Append(".parent.");
				sb.Append(frame);
			}
			sb.Append(", ");
			sb.Append(refresh.ToString().ToLower());
			sb.Append(");");
			DravaTor.C.Client.JavaScript2(sb);
		
			response.Write(sb.ToString());
		}
		public static void RefreshOpener(System.Web.HttpResponse response)
		{
			DravaTor.C.Client.RefreshOpener(response, null, false);
		}
		public static void RefreshOpener(System.Web.HttpResponse response, string frame)
		{
			DravaTor.C.Client.RefreshOpener(response, frame, false);
		}
		public static string Resize(System.Web.UI.HtmlControls.HtmlTable table)
		{
			return Resize(table, false);
		}
		/// <summary>
		/// A null table gives "", so callers can concatenate the result without checking. This
		/// overload fixes all four margins at 8, and center and dialog at false.
		/// </summary>
		public static string Resize(System.Web.UI.HtmlControls.HtmlTable table, bool maskQuotes)
		{
			return table != null ? "jsResizeWindow(" + ID(table, maskQuotes) + ".offsetWidth, " + ID(table, maskQuotes) + ".offsetHeight, 8, 8, 8, 8, false, false);" : "";
		}
		public static string Resize(System.Web.UI.HtmlControls.HtmlTable table, int left, int right, int top, int bottom, bool center, bool dialog)
		{
			return table != null ? "jsResizeWindow(" + ID(table) + ".offsetWidth, " + ID(table) + ".offsetHeight, " + left + ", " + right + ", " + top + ", " + bottom + ", " + center.ToString().ToLower() + ", " + dialog.ToString().ToLower() + ");" : "";
		}
		/// <summary>
		/// The guard and confirmation go in front of the existing onclick, so that handler runs
		/// only after the user agrees. The item fills the {0} place of entry 266 of
		/// user.Dictionary, or entry 267 in ActivateDelete2.
		/// </summary>
		public static void ActivateDelete(System.Web.UI.WebControls.ImageButton ib, string item, User user)
		{
			ib.Enabled = true;
			ib.Attributes["onclick"] = "if (this.disabled) return false; if (!confirm2('" + DravaTor.C.Client.Text(string.Format(user.Dictionary[266], item)) + "', 'delete')) return false;" + ib.Attributes["onclick"];
		}
		public static void ActivateDelete2(System.Web.UI.WebControls.ImageButton ib, string item, User user)
		{
			ib.Enabled = true;
			ib.Attributes["onclick"] = "if (this.disabled) return false; if (!confirm2('" + DravaTor.C.Client.Text(string.Format(user.Dictionary[267], item)) + "', 'delete')) return false;" + ib.Attributes["onclick"];
		}
		public static void ActivateDelete(System.Web.UI.WebControls.Button bt, string item, User user)
		{
			bt.Enabled = true;
			bt.Attributes["onclick"] = "if (this.disabled) return false; if (!confirm2('" + DravaTor.C.Client.Text(string.Format(user.Dictionary[266], item)) + "', 'delete')) return false;" + bt.Attributes["onclick"];
		}
		/// <summary>
		/// Here js is a whole script expression. If it evaluates to false, the click stops before
		/// the existing handler.
		/// </summary>
		public static void ActivateDelete2(System.Web.UI.WebControls.Button bt, string js, User user)
		{
			bt.Enabled = true;
			bt.Attributes["onclick"] = "if (this.disabled) return false; if (!" + js + ") return false;" + bt.Attributes["onclick"];
		}
		/// <summary>
		/// After confirmation, event.ctrlKey goes into the hidden field's value, so the server can
		/// see whether Ctrl was held during the click.
		/// </summary>
		public static void ActivateDelete_Ctrl(System.Web.UI.WebControls.Button bt, string item, System.Web.UI.HtmlControls.HtmlInputHidden hf, User user)
		{
			bt.Enabled = true;
			bt.Attributes["onclick"] = "if (this.disabled) return false; if (!confirm2('" + DravaTor.C.Client.Text(string.Format(user.Dictionary[266], item)) + "', 'delete')) return false; " + ID(hf) + ".value = event.ctrlKey;" + bt.Attributes["onclick"];
		}
		/// <summary>
		/// On Enter (keyCode 13) it runs onclick if given, then clicks the button. It returns false
		/// so the key does nothing else. Event.Set replaces the onkeypress handler, and Event.Add
		/// appends to it.
		/// </summary>
		public static void ActivateClick(Event e, System.Web.UI.WebControls.TextBox tb, string onclick, System.Web.UI.WebControls.Button bt)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append("if (this.disabled) return false; if (event.keyCode == 13) { ");
			if (onclick != null && onclick.Length != 0) sb.Append(onclick);
			sb.Append(DravaTor.C.Client.ClickButton(bt));
			sb.Append(" return false; }");

			if (e == Event.Set) tb.Attributes["onkeypress"] = sb.ToString();
			if (e == Event.Add) tb.Attributes["onkeypress"] += sb.ToString();
		}
		/// <summary>
		/// A link has no disabled property, so the attribute is read with getAttribute. After
		/// confirmation a span with entry 734 of user.Dictionary goes in front of the link and the
		/// link text is emptied, so the link cannot be clicked again.
		/// </summary>
		public static void ConfirmClick(System.Web.UI.WebControls.LinkButton lbt, string question, User user)
		{
			lbt.Attributes["onclick"] = "var d = this.getAttribute('disabled'); if (d || d == 'disabled') return false; if (!confirm2('" + DravaTor.C.Client.Text(question) + "')) return false; var lbl = document.createElement('span'); lbl.innerHTML = '" + user.Dictionary[734] + "'; this.parentNode.insertBefore(lbl, this); this.innerHTML = '';" + lbt.Attributes["onclick"];
		}
		public static void ConfirmClick(System.Web.UI.WebControls.ImageButton bt, string question, User user)
		{
			bt.Attributes["onclick"] = "var d = this.getAttribute('disabled'); if (d || d == 'disabled') return false; if (!confirm2('" + DravaTor.C.Client.Text(question) + "')) return false; this.style.display = 'none';" + bt.Attributes["onclick"];
		}
		/// <summary>
		/// After confirmation the existing onclick runs, then bt2 is clicked. The trailing return
		/// false keeps bt itself from posting.
		/// </summary>
		public static void ConfirmClick(System.Web.UI.WebControls.ImageButton bt, System.Web.UI.WebControls.Button bt2, string question, User user)
		{
			bt.Attributes["onclick"] = "var d = this.getAttribute('disabled'); if (d || d == 'disabled') return false; if (!confirm2('" + DravaTor.C.Client.Text(question) + "')) return false; this.style.display = 'none'; " + bt.Attributes["onclick"] + DravaTor.C.Client.ClickButton(bt2) + " return false;";
		}
		/// <summary>
		/// On Tab (keyCode 9) it focuses the first control in c2 whose style.display is ''. The
		/// chain reads if (el('a').style.display == '') el('a').focus(); else if (...) for c2 = {a,
		/// b}. With an empty c2 the handler only returns false, so Tab is blocked.
		/// </summary>
		public static void NextTab(Event e, System.Web.UI.WebControls.TextBox tb, params System.Web.UI.Control[] c2)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			System.Text.StringBuilder sb2 = new System.Text.StringBuilder();
			for (int i = 0; i < c2.Length; i++)
			{
				if (sb.Length != 0) sb.Append(" else ");
				sb.Append("if (");
				sb.Append(ID(c2[i]));
				sb.Append(".style.display == '') ");
				sb.Append(ID(c2[i]));
				sb.Append(".focus();");
			}
			sb2.Append("if (event.keyCode == 9) { ");
			sb2.Append(sb.ToString());
			// For DomLib.IsOpera the same chain runs again after 100 ms. Its quotes are escaped
			// because it becomes a setTimeout string.
			if (DomLib.IsOpera)
			{
				sb2.Append(" setTimeout('" + sb.ToString().Replace("'", @"\'") + "', 100);");
			}
			sb2.Append(" return false; }");

			// IE and Opera get the handler on onkeydown, other browsers on onkeypress. Event.Set
			// replaces the handler and Event.Add appends to it.
			if (e == Event.Set) tb.Attributes[DomLib.IsIE || DomLib.IsOpera ? "onkeydown" : "onkeypress"] = sb2.ToString();
			if (e == Event.Add) tb.Attributes[DomLib.IsIE || DomLib.IsOpera ? "onkeydown" : "onkeypress"] += sb2.ToString();
		}
		/// <summary>
		/// After 500 ms it centres the image in the window, using 32 as the image size: a window
		/// 800 px wide gives a left margin of (800 - 32) / 2 = 384 px. The doubled backslashes
		/// become \' inside the setTimeout string.
		/// </summary>
		public static void Busy(System.Text.StringBuilder sb, System.Web.UI.HtmlControls.HtmlGenericControl div, System.Web.UI.HtmlControls.HtmlImage im)
		{
			sb.Append("setTimeout('var im = " + ID(im, true) + ", width = innerWidth2(), height = innerHeight2(); im.style.marginLeft = ((width - 32) / 2) + \\'px\\'; im.style.marginTop = ((height - 32) / 2) + \\'px\\'; im.style.display = \\'\\';', 500);");
		}
		/// <summary>
		/// Only when DomLib.IsIE56 is set does it walk the control tree. It hides each visible
		/// DropDownList and marks it with sol="1". It does not go inside a DropDownList.
		/// Busy_OnLoad shows the marked lists again, so the two are used as a pair.
		/// </summary>
		public static void SetupBusy(System.Web.UI.Control value)
		{
			if (DomLib.IsIE56)
			{
				foreach (System.Web.UI.Control control in value.Controls)
				{
					if (control is System.Web.UI.WebControls.DropDownList)
					{
						System.Web.UI.WebControls.DropDownList ddl = (System.Web.UI.WebControls.DropDownList)control;

						if (ddl.Style["visibility"] == null || ddl.Style["visibility"] == "" || ddl.Style["visibility"] == "visible")
						{
							ddl.Style["visibility"] = "hidden";
							ddl.Attributes["sol"] = "1";
						}
					}
					else
					{
						DravaTor.C.Client.SetupBusy(control);
					}
				}
			}
		}
		/// <summary>
		/// On load this hides the div and restores page scrolling. For IE56 it also shows the
		/// select elements that SetupBusy marked with sol="1".
		/// </summary>
		public static void Busy_OnLoad(ClientEvents events, System.Web.UI.HtmlControls.HtmlGenericControl div)
		{
			events.OnLoad.Append(ID(div));
			events.OnLoad.Append(".style.display = 'none'; document.body.style.overflow = 'auto';");
			if (DomLib.IsIE56) events.OnLoad.Append("var ddls = document.getElementsByTagName('select'); for (var i = 0; i < ddls.length; i++) if (ddls[i].getAttribute('sol') == '1') ddls[i].style.visibility = 'visible';");
		}
		/// <summary>
		/// Hides the given row and puts entry 734 of user.Dictionary into the label. Callers pass
		/// the row after the button row.
		/// </summary>
		private static void WaitButton_Init(System.Web.UI.HtmlControls.HtmlTable table, int nRow, System.Web.UI.WebControls.Label lbl, User user)
		{
			table.Rows[nRow].Attributes["style"] =  "display:none";
			lbl.Text = user.Dictionary[734];
		}
		/// <summary>
		/// Row nRow holds the control and row nRow+1 the waiting label. The click shows nRow+1 and
		/// hides nRow. The text is added after any existing onclick.
		/// </summary>
		public static void SetWaitButton(System.Web.UI.HtmlControls.HtmlTable table, int nRow, System.Web.UI.WebControls.CheckBox chb, System.Web.UI.WebControls.Label lbl, User user)
		{
			WaitButton_Init(table, nRow + 1, lbl, user);

			chb.Attributes["onclick"] = chb.Attributes["onclick"] + ID(table) + ".rows[" + (nRow + 1) + "].style.display = ''; " + ID(table) + ".rows[" + nRow + "].style.display = 'none';";
		}
		public static void SetWaitButton(System.Web.UI.HtmlControls.HtmlTable table, int nRow, System.Web.UI.WebControls.LinkButton lbt, System.Web.UI.WebControls.Label lbl, User user)
		{
			WaitButton_Init(table, nRow + 1, lbl, user);

			Controls.lbt_OnClick(lbt, lbt.Attributes["onclick"] + "var d = this.getAttribute('disabled'); if (d || d == 'disabled') return false; " + ID(table) + ".rows[" + (nRow + 1) + "].style.display = ''; " + ID(table) + ".rows[" + nRow + "].style.display = 'none';");
		}
		public static void SetWaitButton(System.Web.UI.HtmlControls.HtmlTable table, int nRow, System.Web.UI.WebControls.Button bt, System.Web.UI.WebControls.Label lbl, User user)
		{
			WaitButton_Init(table, nRow + 1, lbl, user);
			
			Controls.bt_OnClick(bt, bt.Attributes["onclick"] + "if (this.disabled) return false; " + ID(table) + ".rows[" + (nRow + 1) + "].style.display = ''; " + ID(table) + ".rows[" + nRow + "].style.display = 'none';");
		}
		/// <summary>
		/// The table width is fixed at its current offsetWidth before the rows change, so the table
		/// does not shrink. Rows nRow1 and nRow2 are both hidden, and row nRow2+1 is shown.
		/// </summary>
		public static void SetWaitButton(System.Web.UI.HtmlControls.HtmlTable table, int nRow1, int nRow2, System.Web.UI.WebControls.Button bt, System.Web.UI.WebControls.Label lbl, User user)
		{
			WaitButton_Init(table, nRow2 + 1, lbl, user);
			
			Controls.bt_OnClick(bt, bt.Attributes["onclick"] + "if (this.disabled) return false; var table = " + ID(table) + "; table.style.width = table.offsetWidth + 'px'; table.rows[" + (nRow2 + 1) + "].style.display = ''; table.rows[" + nRow1 + "].style.display = table.rows[" + nRow2 + "].style.display = 'none';");
		}
		public static void SetWaitButton(System.Web.UI.HtmlControls.HtmlTable table, int nRow, System.Web.UI.WebControls.Button bt, System.Web.UI.WebControls.Label lbl, string question, User user)
		{
			WaitButton_Init(table, nRow + 1, lbl, user);

			Controls.bt_OnClick(bt, bt.Attributes["onclick"] + "if (this.disabled || !confirm2('" + DravaTor.C.Client.Text(question) + "')) return false; " + ID(table) + ".rows[" + (nRow + 1) + "].style.display = ''; " + ID(table) + ".rows[" + nRow + "].style.display = 'none';");
		}
		/// <summary>
		/// SetupFile runs first, because in its fallback branch it sets btUpload's onclick to the
		/// empty-file check. The += in the last branch then adds the row swap after that check. IE
		/// reacts on onpropertychange, and Gecko, Safari and Opera on onchange. Each of these swaps
		/// the rows and clicks the upload button itself.
		/// </summary>
		public static void SetWaitButton(System.Web.UI.HtmlControls.HtmlTable table, int nRow, System.Web.UI.HtmlControls.HtmlInputFile file, System.Web.UI.WebControls.Literal lUpload, System.Web.UI.WebControls.Button btUpload, System.Web.UI.WebControls.Label lbl, User user)
		{
			WaitButton_Init(table, nRow + 1, lbl, user);

			string eventHandlers = ID(table) + ".rows[" + (nRow + 1) + "].style.display = ''; " + ID(table) + ".rows[" + nRow + "].style.display = 'none';";

			SetupFile(file, lUpload, btUpload, null, false, null, user);

			if (DomLib.IsIE)
			{
				file.Attributes["onpropertychange"] = eventHandlers + Client.ClickButton(btUpload);
			}
			else if (DomLib.IsGecko || DomLib.IsSafari || DomLib.IsOpera)
			{
				file.Attributes["onchange"] = eventHandlers + Client.ClickButton(btUpload);
			}
			else btUpload.Attributes["onclick"] += eventHandlers;
		}
		/// <summary>
		/// IE gets the class btf on the file input, hides the upload button (class h) and its
		/// literal, and hides btNew only when hidenew is set. Other browsers get an inline font and
		/// margin, and btNew is always hidden.
		/// </summary>
		public static void SetupFile(System.Web.UI.HtmlControls.HtmlInputFile file, System.Web.UI.WebControls.Literal lUpload, System.Web.UI.WebControls.Button btUpload, System.Web.UI.WebControls.Button btNew, bool hidenew, System.Web.UI.WebControls.Button btDelete, User user)
		{
			if (DomLib.IsIE)
			{
				file.Attributes["class"] = "btf";
				btUpload.CssClass = "h";
				lUpload.Visible = false;
				if (btNew != null)
				{
					if (hidenew) btNew.Visible = false;
				}
			}
			else
			{
				file.Style["font-family"] = "Tahoma,Helvetica,Arial";
				file.Style["font-size"] = "11px";
				file.Style["margin-left"] = "0px";

				// Gecko, Safari and Opera hide the upload button, because the file input's change
				// event clicks it. Other browsers keep the button and check for an empty file,
				// using entry 733 of user.Dictionary.
				if (DomLib.IsGecko || DomLib.IsSafari || DomLib.IsOpera)
				{
					btUpload.CssClass = "h";
					lUpload.Visible = false;
				}
				else
				{
					btUpload.Attributes["onclick"] = "if (" + ID(file) + ".value == '') { " + Client.Alert(user.Dictionary[733]) + " return false; }";
					btUpload.Style["margin-bottom"] = "4px";
					btUpload.Style["margin-left"] = "0px";
				}

				if (btNew != null)
				{
					btNew.Visible = false;
				}
				if (btDelete != null)
				{
					btDelete.Style["margin-bottom"] = "4px";
				}
			}
		}
		/// <summary>
		/// Radio buttons in a RadioButtonList are rendered with the id ClientID_index, which is the
		/// element this points to.
		/// </summary>
		public static string rbl_Checked(System.Web.UI.WebControls.RadioButtonList rbl, int i)
		{
			return ID(rbl.ClientID + "_" + i) + ".checked";
		}
		public static string rbl_Value(System.Web.UI.WebControls.RadioButtonList rbl, int i)
		{
			return ID(rbl.ClientID + "_" + i) + ".value";
		}
		/// <summary>
		/// The cell height grows by 2 px for each font size step above 10. If FontSize2 gives 12,
		/// the height is 19 + (12 - 10) * 2 = 23. This overload needs row 0, and the next one needs
		/// rows 0 and 1.
		/// </summary>
		public static void InitMenuTable(System.Web.UI.HtmlControls.HtmlTable table, DbConnection conn)
		{
			int height = 19 + (DravaTor.CSS.FontSize2(DravaTor.CSS.FontSize(conn)) - 10) * 2;
			foreach (System.Web.UI.HtmlControls.HtmlTableCell td in table.Rows[0].Cells)
			{
				td.Height = height.ToString();
			}
		}
		public static void InitMenuTable(System.Web.UI.HtmlControls.HtmlTable table, System.Web.UI.HtmlControls.HtmlTable tableToResizeTo, bool active, DbConnection conn)
		{
			int height = 19 + (DravaTor.CSS.FontSize2(DravaTor.CSS.FontSize(conn)) - 10) * 2;
			foreach (System.Web.UI.HtmlControls.HtmlTableCell td in table.Rows[0].Cells)
			{
				td.Height = height.ToString();
			}
			foreach (System.Web.UI.HtmlControls.HtmlTableCell td in table.Rows[1].Cells)
			{
				td.Height = height.ToString();
			}
			table.Rows[1].Cells[0].Style["padding-left"] = "2px";

			// When Sys.BlindFriendly and active are both set, row 1 stays visible with class gfc
			// and a bottom border. Otherwise row 1 is hidden, and active tables get hover
			// handlers.
			if (Sys.BlindFriendly && active)
			{
				table.Rows[1].Attributes["class"] = "gfc";
				foreach (System.Web.UI.HtmlControls.HtmlTableCell td in table.Rows[1].Cells)
				{
					td.Style["border-bottom"] = "#f7f7f7 1px solid";
				}
			}
			else
			{
				Controls.SetDisplay(table.Rows[1].Style, false);

				if (active)
				{
					if (tableToResizeTo != null)
					{
						// The resize script sits inside single-quoted mtov/mtou arguments, so
						// Resize is called with maskQuotes, and the script is wrapped in Try.
						string resize = DravaTor.C.Client.Try(DravaTor.C.Client.Resize(tableToResizeTo, true));
						table.Attributes["onmouseover"] = "mtov(this, '" + resize + "');";
						table.Attributes["onmouseout"] = "mtou(this, event, '" + resize + "');";
					}
					else
					{
						table.Attributes["onmouseover"] = "mtov(this);";
						table.Attributes["onmouseout"] = "mtou(this, event);";
					}
				}
			}
		}

		/// <summary>
		/// Sets both hover handlers to "", which undoes what InitMenuTable attached.
		/// </summary>
		public static void DeactivateMenuTable(System.Web.UI.HtmlControls.HtmlTable table)
		{
			table.Attributes["onmouseover"] = table.Attributes["onmouseout"] = "";
		}

		/// <summary>
		/// Opens and closes a script element.
		/// </summary>
		public static void JavaScript1(System.Text.StringBuilder sb)
		{
			sb.Append("<script type=\"text/javascript\">");
		}
		public static void JavaScript2(System.Text.StringBuilder sb)
		{
			sb.Append("</script>");
		}
		public static string JavaScript(string value)
		{
			return "<script type=\"text/javascript\">" + value + "</script>";
		}

		/// <summary>
		/// The text as the content of a JavaScript string in single or double quotes, in a script
		/// element or an event attribute (a double quote becomes \x22).
		/// </summary>
		public static string Text(string value)
		{
			if (value == null) return "";
			return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\x22").Replace("\r", "\\r").Replace("\n", "\\n").Replace("</", "<\\/");
		}

		/// <summary>
		/// Script that focuses the control; it does nothing where the control cannot take focus.
		/// </summary>
		public static string Focus(System.Web.UI.Control value)
		{
			return Try(ID(value) + ".focus();");
		}

		/// <summary>
		/// try { ... } catch (e) { } around script: Try1 and Try2 around what is appended between
		/// them, or Try1, Try2b (the catch block opens) ... Try3.
		/// </summary>
		public static void Try1(System.Text.StringBuilder sb)
		{
			sb.Append("try { ");
		}
		public static void Try2(System.Text.StringBuilder sb)
		{
			sb.Append(" } catch (e) { }");
		}
		public static void Try2b(System.Text.StringBuilder sb)
		{
			sb.Append(" } catch (e) { ");
		}
		public static void Try3(System.Text.StringBuilder sb)
		{
			sb.Append(" }");
		}
		public static string Try(string value)
		{
			return "try { " + value + " } catch (e) { }";
		}
		public static string Try(string value, string onError)
		{
			return "try { " + value + " } catch (e) { " + onError + " }";
		}

		/// <summary>
		/// Stops the event from reaching the elements around (in an event attribute).
		/// </summary>
		public static string CancelBubble()
		{
			return "cancelBubble2(event);";
		}

		/// <summary>
		/// The target and the argument of the __doPostBack that posted the page.
		/// </summary>
		public static string EventTarget { get { return Parser.ToString(System.Web.HttpContext.Current.Request.Form["__EVENTTARGET"]); } }
		public static string EventArgument { get { return Parser.ToString(System.Web.HttpContext.Current.Request.Form["__EVENTARGUMENT"]); } }

		/// <summary>
		/// Whether the control posted the page: a button by its posted name, any other control
		/// (auto post back) as the event target.
		/// </summary>
		public static bool IsPostBack(System.Web.UI.Control value)
		{
			System.Collections.Specialized.NameValueCollection form = System.Web.HttpContext.Current.Request.Form;
			if (value is System.Web.UI.WebControls.IButtonControl)
				return form[value.UniqueID] != null || form[value.UniqueID + ".x"] != null;
			return EventTarget == value.UniqueID;
		}

		/// <summary>
		/// Selects the item whose text is the value (case-sensitive); nothing changes when none
		/// has it.
		/// </summary>
		public static void SelectText(System.Web.UI.WebControls.DropDownList ddl, string value)
		{
			System.Web.UI.WebControls.ListItem li = ddl.Items.FindByText(value);
			if (li == null) return;
			// ClearSelection comes first because a DropDownList cannot render with more than one
			// selected item. This leaves only the found item selected.
			ddl.ClearSelection();
			li.Selected = true;
		}
	}
}
