using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor;
using DravaTor.ScriptDesigner;

namespace DravaTor.C
{
    /// <summary>
    /// Class containing functions to work with controls in client-side code.
    /// </summary>
    class Controls
    {
        /// <summary>
        /// Client-side condition that is used to validate a web page that have attached validation controls. Is the first part of the Validate function.
        /// </summary>
        public const string ValidationCondition = "(typeof(Page_ClientValidate) != 'function' || Page_ClientValidate())";

        /// <summary>
        /// Client-side code that is used to validate a web page that have attached validation controls.
        /// </summary>
        public const string Validation = "if (!" + Controls.ValidationCondition + ") return false; ";

        /// <summary>
        /// Assigns data to the RequiredFieldValidator.
        /// </summary>
        /// <param name="rfv">A RequiredFieldValidator control</param>
        /// <param name="value">A message raised by control</param>
        public static void Fill(RequiredFieldValidator rfv, string value)
        {
            rfv.EnableClientScript = DomLib.ClientValidation;
            rfv.ErrorMessage = value;
        }

        /// <summary>
        /// Assigns data to the RangeValidator.
        /// </summary>
        /// <param name="rv">A RangeValidator control</param>
        /// <param name="value">A message raised by control</param>
        public static void Fill(RangeValidator rv, string value)
        {
            rv.EnableClientScript = DomLib.ClientValidation;
            rv.ErrorMessage = value;
        }

        /// <summary>
        /// Assigns data to the RegularExpressionValidator.
        /// </summary>
        /// <param name="rev">A RegularExpressionValidator control</param>
        /// <param name="value">A message raised by control</param>
        public static void Fill(RegularExpressionValidator rev, string value)
        {
            rev.EnableClientScript = DomLib.ClientValidation;
            rev.ErrorMessage = value;
        }

        /// <summary>
        /// Assigns data to the HtmlGenericControl.
        /// </summary>
        /// <param name="lbl">A HtmlGenericControl control</param>
        /// <param name="value">HTML to be placed in the control</param>
        /// <param name="c">A control</param>
        public static void Fill(HtmlGenericControl lbl, string value, Control c)
        {
            lbl.EnableViewState = false;
            lbl.InnerHtml = value;
            Controls.Fill(lbl, c);
        }

        /// <summary>
        /// Assigns data to the HtmlGenericControl that labels no control.
        /// </summary>
        public static void Fill(HtmlGenericControl lbl, string value)
        {
            Controls.Fill(lbl, value, null);
        }

        /// <summary>
        /// Assigns data to the HtmlGenericControl.
        /// </summary>
        /// <param name="lbl">A HtmlGenericControl control</param>
        /// <param name="c">A control</param>
        public static void Fill(HtmlGenericControl lbl, Control c)
        {
            if (c == null || c is DropDownList || (c is ComboBox && !((ComboBox)c).EditMode) || c is ListBox || c is MultiListBox || c is RadioButtonList || c is File_Control)
                return;

            if (c is ColumnConditions)
            {
                lbl.Attributes["for"] = ((ColumnConditions)c).HyperLink.ClientID;
                return;
            }

            if (c is DravaTor.QueryBuilder)
            {
                lbl.Attributes["for"] = ((DravaTor.QueryBuilder)c).HyperLink.ClientID;
                return;
            }

            if (c is ScriptDesigner.ExpressionBuilder)
            {
                lbl.Attributes["for"] = ((ScriptDesigner.ExpressionBuilder)c).HyperLink.ClientID;
                return;
            }

            lbl.Attributes["for"] = c.ClientID;
        }

        /// <summary>
        /// Assigns data to the Literal.
        /// Fills the Literal with text of DropDownList using ddlt_ key.
        /// </summary>
        /// <param name="template">A Literal control</param>
        /// <param name="ddl">DropDownList text</param>
        public static void FillTemplate(Literal template, DropDownList ddl)
        {
            StringBuilder sb = new StringBuilder();
            Client.JavaScript1(sb);
            sb.Append("var ddlt_");
            sb.Append(template.ClientID);
            sb.Append(" = new Array(");
            for (int i = 0; i < ddl.Items.Count; i++)
            {
                if (i != 0)
                    sb.Append(", ");
                sb.Append("'");
                sb.Append(Client.Text(ddl.Items[i].Text));
                sb.Append("', '");
                sb.Append(Client.Text(ddl.Items[i].Value));
                sb.Append("'");
            }
            sb.Append(");");
            Client.JavaScript2(sb);
            template.Text = sb.ToString();
        }

        /// <summary>
        /// Displays the given value of the control.
        /// </summary>
        /// <param name="style">CSS properties of the control</param>
        /// <param name="value">Visibility of the control</param>
        public static void SetDisplay(CssStyleCollection style, bool value)
        {
            if (value)
                style.Remove("display");
            else
                style["display"] = "none";
        }

        /// <summary>
        /// The value for a control's CSS display property: "" shows it, "none" hides it.
        /// </summary>
        public static string Display(bool value)
        {
            return value ? "" : "none";
        }

        /// <summary>
        /// The control of the given ID in the header or footer row of the DataGrid (the filter
        /// lists "DropDownListN_H", check boxes "CheckBoxN", header links "LinkButtonN_H", footer
        /// totals "LiteralN_F"); null when the grid has no such control.
        /// </summary>
        private static Control Find(string id, DataGrid dg)
        {
            if (dg.Controls.Count == 0) return null;
            foreach (Control c in dg.Controls[0].Controls)
            {
                DataGridItem item = c as DataGridItem;
                if (item == null || (item.ItemType != ListItemType.Header && item.ItemType != ListItemType.Footer)) continue;
                Control found = item.FindControl(id);
                if (found != null) return found;
            }
            return null;
        }

        public static DropDownList ddl(string id, DataGrid dg)
        {
            return (DropDownList)Find(id, dg);
        }

        public static HtmlInputCheckBox chb_html(string id, DataGrid dg)
        {
            return (HtmlInputCheckBox)Find(id, dg);
        }

        public static Literal l(string id, DataGrid dg)
        {
            return (Literal)Find(id, dg);
        }

        public static LinkButton lbt(string id, DataGrid dg)
        {
            return (LinkButton)Find(id, dg);
        }

        /// <summary>
        /// Client script and file references of the rich-text editor (RichTextBox.ascx), whose
        /// frame is the element lbl.
        /// </summary>
        public class RichTextBox
        {
            public static string Execute(string lbl, string command)
            {
                return Execute(lbl, command, "null");
            }

            /// <summary>
            /// Script that runs the editing command(s) on the frame's document; commands joined
            /// with '|' run one after another. value is a client expression (a list's selected
            /// value, a prompted URL).
            /// </summary>
            public static string Execute(string lbl, string command, string value)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("var rtb = ");
                sb.Append(Client.ID(lbl));
                sb.Append("; rtb.contentWindow.focus(); ");
                foreach (string c in command.Split('|'))
                {
                    sb.Append("rtb.contentWindow.document.execCommand('");
                    sb.Append(c);
                    sb.Append("', false, ");
                    sb.Append(value);
                    sb.Append("); ");
                }
                sb.Append("rtb.Update = true;");
                return sb.ToString();
            }

            /// <summary>
            /// Script that copies the edited HTML into the hidden box tb: from the text area ta
            /// while the raw-HTML check box chb is checked, else from the frame.
            /// </summary>
            public static string Update(string lbl, string ta, string tb, string chb)
            {
                return Client.ID(tb) + ".value = " + Client.ID(chb) + ".checked ? " + Client.ID(ta) + ".value : " + Client.ID(lbl) + ".contentWindow.document.body.innerHTML;";
            }

            /// <summary>
            /// Appends to files the ids of the stored files that the quoted Download.aspx links of
            /// the HTML point to, joined with ','. Links that fail to decrypt are skipped.
            /// </summary>
            public static void GetFiles(string html, StringBuilder files)
            {
                int n = 0;
                while (n < html.Length && (n = html.IndexOf("Download.aspx?", n)) != -1)
                {
                    int m;
                    if ((m = html.IndexOf('"', n + 1)) != -1)
                    {
                        try
                        {
                            int id = Parser.ToInt32(DravaTor.Security.Decrypt(html.Substring(n + "Download.aspx?".Length, m - (n + "Download.aspx?".Length)), Security.key_File, Security.IV).Split(';')[0]);
                            if (id != 0)
                            {
                                if (files.Length != 0) files.Append(",");
                                files.Append(id);
                            }
                        }
                        catch { }
                    }
                    n++;
                }
            }
        }

        /// <summary>
        /// Shows the control.
        /// </summary>
        public static void SetDisplay(CssStyleCollection style)
        {
            Controls.SetDisplay(style, true);
        }

        /// <summary>
        /// Gets visibility of the control.
        /// </summary>
        /// <param name="value">Visibility of the control</param>
        /// <returns>Visibility of the control in string</returns>
        public static string Visibility(bool value)
        {
            if (value)
                return "visible";
            else
                return "hidden";
        }

        /// <summary>
        /// Adds a gradient to the control with default width.
        /// </summary>
        /// <param name="style">CCS properties of the control</param>
        public static void SetGradient(CssStyleCollection style)
        {
            Controls.SetGradient(style, 350);
        }

        /// <summary>
        /// Adds a gradient to the control with the given width.
        /// </summary>
        /// <param name="style">CCS properties of the control</param>
        /// <param name="width">Gradient width</param>
        public static void SetGradient(CssStyleCollection style, int width)
        {
            if (DomLib.IsIE)
            {
                style["filter"] = "progid:dximagetransform.microsoft.gradient(gradienttype=1,startcolorstr=#ece9d8,endcolorstr=#fff9f1)";
                return;
            }
            style["background-image"] = "url(" + Config.Dots2Root + "Images/Gradient" + width + ".bmp)";
            style["background-repeat"] = "repeat-y";
        }

        /// <summary>
        /// Adds extra client script to the LinkButton.
        /// </summary>
        /// <param name="lbt">A LinkButton control</param>
        /// <param name="onclick">Client-side script</param>
        public static void lbt_OnClick(LinkButton lbt, string onclick)
        {
            lbt.Attributes["onclick"] = (((lbt.CausesValidation && lbt.Page.Validators.Count != 0) && DomLib.ClientValidation) ? Controls.Validation : "") + onclick;
        }

        /// <summary>
        /// Adds extra client script to the ButtonControl.
        /// </summary>
        /// <param name="bt">A ButtonControl</param>
        /// <param name="onclick">Client-side script</param>
        public static void bt_OnClick(Button bt, string onclick)
        {
            if (bt.Attributes["cv"] == null)
                bt.Attributes["cv"] = bt.CausesValidation.ToString();
            if (Parser.ToBool(bt.Attributes["cv"]) != false)
            {
                bt.CausesValidation = false;
                bt.Attributes["onclick"] = ((bt.Page.Validators.Count != 0 && DomLib.ClientValidation) ? Controls.Validation : "") + onclick;
            }
            else
                bt.Attributes["onclick"] = onclick;
        }

        /// <summary>
        /// Gets the client-side expression that checks the state of the RadioButton in RadioButtonList.
        /// </summary>
        /// <param name="rbl">A RadioButtonList control</param>
        /// <param name="i">RadioButton index</param>
        /// <returns>Client-side expression that is true if the radiobutton is checked</returns>
        public static string rbl_Checked(RadioButtonList rbl, int i)
        {
            return Client.ID(rbl.ClientID + '_' + i) + ".checked";
        }

        /// <summary>
        /// Assigns data to the DropDownList.
        /// </summary>
        /// <param name="ddl">DropDownList control</param>
        /// <param name="filterSequences">Should be set as true if pressed key matches at least one item in the list</param>
        public static void ddl_Init(DropDownList ddl, bool filterSequences)
        {
            if (DomLib.IsIE)
            {
                ddl.Attributes["onactivate"] += "ddl_Init(this);";
                if (filterSequences || DomLib.IsIE56)
                {
                    ddl.Attributes["onkeypress"] += "return ddl_KeyPress(this, event);";
                }
            }
            else
            {
                ddl.Attributes["onfocus"] += "ddl_Init(this);";
                if (filterSequences)
                {
                    if (DomLib.IsGecko)
                    {
                        ddl.Attributes["onkeypress"] += "this.keyCode = event.which;";
                    }
                    ddl.Attributes["onkeyup"] += "return ddl_KeyPress(this, event);";
                }
            }
            ddl.Attributes["onmousedown"] = "cancelBubble2(event);";
        }

        /// <summary>
        /// Assigns data to the HtmlSelect.
        /// </summary>
        /// <param name="ddl">HtmlSelect control</param>
        public static void ddl_Init(HtmlSelect ddl)
        {
            Controls.ddl_Init(ddl, false);
        }

        /// <summary>
        /// Assigns data to the HtmlSelect.
        /// </summary>
        /// <param name="ddl">HtmlSelect control</param>
        /// <param name="filterSequences">Should be set as true if pressed key matches at least one item in the list</param>
        public static void ddl_Init(HtmlSelect ddl, bool filterSequences)
        {
            if (DomLib.IsIE)
            {
                ddl.Attributes["onactivate"] += "ddl_Init(this);";
                if (filterSequences || DomLib.IsIE56)
                {
                    ddl.Attributes["onkeypress"] += "return ddl_KeyPress(this, event);";
                }
            }
            else
            {
                ddl.Attributes["onfocus"] += "ddl_Init(this);";
                if (filterSequences)
                {
                    if (DomLib.IsGecko)
                    {
                        ddl.Attributes["onkeypress"] += "this.keyCode = event.which;";
                    }
                    ddl.Attributes["onkeyup"] += "return ddl_KeyPress(this, event);";
                }
            }
            ddl.Attributes["onmousedown"] = "cancelBubble2(event);";
        }

        /// <summary>
        /// Assigns data to the DropDownList.
        /// </summary>
        /// <param name="ddl">DropDownList control</param>
        public static void ddl_Init(DropDownList ddl)
        {
            Controls.ddl_Init(ddl, false);
        }

        /// <summary>
        /// Adds client script that manages the size of the DropDownList.
        /// </summary>
        /// <param name="ddl">DropDownList control</param>
        /// <param name="events">List of events on html page</param>
        /// <param name="firstCall">Should be set to true if the method is called the first time</param>
        public static void ddl_InitResizing(DropDownList ddl, ClientEvents events, bool firstCall)
        {
            if (firstCall && !ddl.Page.IsPostBack)
                events.Filters.Add(ddl.ClientID);
            if (Parser.ToString(ddl.Attributes["onchange"]).IndexOf("ddl_MinSize") == -1)
            {
                ddl.Attributes["onchange"] += "ddl_MinSize(this);";
                ddl.Attributes["onblur"] += "ddl_MinSize(this);";
            }
        }

        /// <summary>
        /// Marks the list item that is equal to the given value as selected.
        /// </summary>
        /// <param name="ddl">DropDownList control</param>
        /// <param name="value">A string value</param>
        /// <param name="caseSensitive">Should be set to true if search have to be case sensetive</param>
        public static void ddl_SelectText(DropDownList ddl, string value, bool caseSensitive)
        {
            if (ddl == null)
                return;
            if (!caseSensitive)
            {
                value = value.ToLower();
                for (int i = 0; i < ddl.Items.Count; i++)
                {
                    if (ddl.Items[i].Text.ToLower() == value)
                    {
                        ddl.ClearSelection();
                        ddl.Items[i].Selected = true;
                    }
                }
                return;
            }
            Client.SelectText(ddl, value);
        }

        /// <summary>
        /// Marks the list item that is equal to the given value as selected.
        /// </summary>
        /// <param name="ddl">DropDownList control</param>
        /// <param name="value">A string value</param>
        public static bool ddl_SelectValue(DropDownList ddl, string value)
        {
            if (ddl == null)
                return false;
            if (ddl.Items.Count == 0)
                ddl.Attributes["sv"] = value;
            else
            {
                ListItem li = ddl.Items.FindByValue(value);
                if (li != null)
                {
                    ddl.ClearSelection();
                    li.Selected = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Marks the list item that is equal to the given value as selected.
        /// </summary>
        /// <param name="ddl">DropDownList control</param>
        /// <param name="value">A string value</param>
        public static bool ddl_SelectValue(HtmlSelect ddl, string value)
        {
            if (ddl == null)
                return false;
            if (ddl.Items.Count == 0)
                ddl.Attributes["sv"] = value;
            else
            {
                ListItem li = ddl.Items.FindByValue(value);
                if (li != null)
                {
                    ddl.SelectedIndex = -1;
                    li.Selected = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Stores the value to be selected and adds client script that copies the template items into the list.
        /// </summary>
        /// <param name="ddl">HtmlSelect control</param>
        /// <param name="value">A value</param>
        /// <param name="template">Literal control with the list template</param>
        /// <param name="l">Literal control that receives the client script</param>
        /// <returns>The value as string</returns>
        public static string ddl_SelectValue(HtmlSelect ddl, object value, Literal template, Literal l)
        {
            string s = (l.Text);
            l.Text = s + ("ddl_Copy2(ddlt_" + template.ClientID + ", " + Client.ID(ddl) + ");");
            ddl.Attributes["sv"] = s = value.ToString();
            return s;
        }

        /// <summary>
        /// Returns the value of the currently selected item.
        /// </summary>
        /// <param name="ddl">DropDownList control</param>
        /// <returns>The value of the currently selected item</returns>
        public static string ddl_SelectedValue(DropDownList ddl)
        {
            if (ddl.SelectedIndex != -1)
                return ddl.SelectedValue;
            string s = HttpContext.Current.Request.Form[ddl.UniqueID];
            if (s == null)
                s = Parser.ToString(ddl.Attributes["sv"]);
            return s;
        }

        /// <summary>
        /// Returns the value of the currently selected item.
        /// </summary>
        /// <param name="ddl">HtmlSelect control</param>
        /// <returns>The value of the currently selected item</returns>
        public static string ddl_SelectedValue(HtmlSelect ddl)
        {
            if (ddl.Items.Count != 0 && ddl.SelectedIndex != -1)
                return ddl.Value;
            string s = HttpContext.Current.Request.Form[ddl.UniqueID];
            if (s == null)
                s = Parser.ToString(ddl.Attributes["sv"]);
            return s;
        }

        /// <summary>
        /// Fils the DropDownList with data.
        /// </summary>
        /// <param name="ddl">DropDownList control</param>
        /// <param name="value">Currently selected value</param>
        /// <param name="data">Table with the data that is used as the DropDownList DataSource</param>
        public static void ddl_Fill(DropDownList ddl, string value, DataTable data)
        {
            ddl.DataTextField = "name";
            ddl.DataValueField = "id";
            ddl.DataSource = data;
            ddl.DataBind();
            ddl_SelectValue(ddl, value);
        }

        /// <summary>
        /// Clears the templates when the DataGrid has no items.
        /// </summary>
        /// <param name="dg">DataGrid control</param>
        /// <param name="templates">Literal controls with the templates</param>
        public static void ddl_ReduceTemplates(DataGrid dg, params Literal[] templates)
        {
            if (dg.Items.Count == 0)
                foreach (Literal template in templates)
                    template.Text = "";
        }

        /// <summary>
        /// Stores the value to be selected and adds client script that copies the items of the
        /// template list into the list.
        /// </summary>
        /// <returns>The value as string</returns>
        public static string ddl_SelectValue(DropDownList ddl, object value, DropDownList template, Literal l)
        {
            l.Text += "ddl_Copy(" + Client.ID(template) + ", " + Client.ID(ddl) + ");";
            string s = value.ToString();
            ddl.Attributes["sv"] = s;
            return s;
        }

        /// <summary>
        /// Clears the template lists when the DataGrid has no items.
        /// </summary>
        public static void ddl_ReduceTemplates(DataGrid dg, params DropDownList[] templates)
        {
            if (dg.Items.Count == 0)
                foreach (DropDownList template in templates)
                    template.Items.Clear();
        }

        /// <summary>
        /// Marks the list item that is equal to the given value as selected.
        /// </summary>
        /// <param name="lb">ListBox control</param>
        /// <param name="value">A string value</param>
        public static void lb_SelectValue(ListBox lb, string value)
        {
            if (lb != null)
            {
                ListItem li = lb.Items.FindByValue(value);
                if (li != null)
                {
                    lb.ClearSelection();
                    li.Selected = true;
                }
            }
        }

        /// <summary>
        /// Fils the ListBox with data.
        /// </summary>
        /// <param name="lb">ListBox control</param>
        /// <param name="value">Currently selected value</param>
        /// <param name="data">Table with the data that is used as the ListBox DataSource</param>
        public static void lb_Fill(ListBox lb, string value, DataTable data)
        {
            lb.DataTextField = "name";
            lb.DataValueField = "id";
            lb.DataSource = data;
            lb.DataBind();
            Controls.lb_SelectValue(lb, value);
        }

        /// <summary>
        /// Marks the list item that is equal to the given value as selected.
        /// </summary>
        /// <param name="rbl">RadioButtonList control</param>
        /// <param name="value">A string value</param>
        public static void rbl_SelectValue(RadioButtonList rbl, string value)
        {
            if (rbl != null)
            {
                ListItem li = rbl.Items.FindByValue(value);
                if (li != null)
                {
                    rbl.ClearSelection();
                    li.Selected = true;
                }
            }
        }
    }
}
