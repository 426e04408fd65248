/*
 * Renders a horizontal slider: the position is kept in the hidden field hf, and the thumb image im
 * is moved by its left and right margins. Page_Load emits a client function named "_" plus hf's
 * client id. That function steps the value, clamps it to the max attribute on hf, updates hf, lbl
 * and the margins, and then runs hf's onchange script. The server-side Max and Value write the
 * same attribute and margins, so FillControl must set Max before Value.
 */
namespace DravaTor
{
  using System;
  using System.Text;
  using System.Web;
  using System.Web.UI.WebControls;
  using System.Web.UI.HtmlControls;
  using DravaTor.C;

  public class HScrollBar : System.Web.UI.UserControl
  {
    protected System.Web.UI.HtmlControls.HtmlTable Table1;
    protected System.Web.UI.HtmlControls.HtmlInputHidden hf;
    protected System.Web.UI.HtmlControls.HtmlImage im;
    protected System.Web.UI.HtmlControls.HtmlAnchor l;
    protected System.Web.UI.HtmlControls.HtmlImage iml;
    protected System.Web.UI.HtmlControls.HtmlImage imr;
    protected System.Web.UI.HtmlControls.HtmlAnchor r;
    protected System.Web.UI.WebControls.Literal lJavaScript;
    protected System.Web.UI.WebControls.Label lbl;

    private void Page_Load(object sender, System.EventArgs e)
    {
      // These controls drop their view state, so their styles and handlers are rebuilt on every
      // request. hf and lbl are not in the list, which is why the thumb margins are restored from
      // hf further down.
      Table1.EnableViewState = l.EnableViewState = iml.EnableViewState = im.EnableViewState = r.EnableViewState = imr.EnableViewState = false;

      StringBuilder sb = new StringBuilder();
      C.Client.JavaScript1(sb);
      sb.Append("function _"); sb.Append(hf.ClientID); sb.Append("(inc) { if (domLib_isGecko || domLib_isOpera) window.getSelection().removeAllRanges(); else if (domLib_isSafari) window.getSelection().collapse(); var im = "); sb.Append(C.Client.ID(im)); sb.Append(", n = jsN(im.hf.value) + inc, max = im.hf.getAttribute('max'); if (n < 0) n = 0; if (n > max) n = max; im.hf.value = n; innerText2(im.lbl, n); im.style.marginLeft = n + 'px'; im.style.marginRight = (max - n) + 'px'; "); sb.Append(hf.Attributes["onchange"]); sb.Append(" return false; } ");
      // The expandos im.hf and im.lbl let the client function reach the hidden field and the label
      // through the image alone.
      sb.Append(C.Client.ID(im)); sb.Append(".hf = "); sb.Append(C.Client.ID(hf)); sb.Append("; "); sb.Append(C.Client.ID(im)); sb.Append(".lbl = "); sb.Append(C.Client.ID(lbl)); sb.Append(";");
      C.Client.JavaScript2(sb);
      lJavaScript.Text = sb.ToString();
      iml.Style["cursor"] = DomLib.Hand;
      imr.Style["cursor"] = DomLib.Hand;
      l.Attributes["onclick"] = "return _" + hf.ClientID + "(-1);";
      // IE reports a quick second click as a double click, so binding both handlers makes every
      // click a step.
      if (DomLib.IsIE) l.Attributes["ondblclick"] = l.Attributes["onclick"];
      r.Attributes["onclick"] = "return _" + hf.ClientID + "(1);";
      if (DomLib.IsIE) r.Attributes["ondblclick"] = r.Attributes["onclick"];
      // A click on the track left of the thumb pages back 30, and any other click pages forward
      // 30, still clamped to 0..max. The thumb's left edge is the cell's offset plus the current
      // value in pixels.
      Table1.Rows[0].Cells[1].Attributes["onclick"] = "return _" + hf.ClientID + "(event.clientX < offsetLeft2(this) + jsN(" + C.Client.ID(hf) + ".value) ? -30 : 30);";
      if (DomLib.IsIE) Table1.Rows[0].Cells[1].Attributes["ondblclick"] = Table1.Rows[0].Cells[1].Attributes["onclick"];

      if (Page.IsPostBack) Value = Value; // Without this, the dragged position of the image cannot be retained after page is reloaded by the ajax clientscript.
    }

    private int Max { get { return Parser.ToInt32(hf.Attributes["max"]); } set { hf.Attributes["max"] = value.ToString(); } }
    /// <summary>
    /// The thumb's two margins always add up to Max, so the full width is both arrow images, the
    /// thumb and Max pixels.
    /// </summary>
    public int OffsetWidth { get { return iml.Width + im.Width + Max + imr.Width; } }
    public void FillControl(int value, int max, string onchange) { Max = max; Value = value; hf.Attributes["onchange"] = onchange; }
    public int Value
    {
      get
      {
        return Parser.ToInt32(Html.RemoveUnsafeTags(hf.Value));
      }
      set
      {
        // Example: with Max 100 and value 30, the thumb gets margin-left 30px and margin-right
        // 70px. The value is not clamped here.
        hf.Value = lbl.Text = value.ToString();
        im.Style["margin-left"] = value + "px";
        im.Style["margin-right"] = (Max - value) + "px";
      }
    }
    public string hf_ClientID { get { return C.Client.ID(hf) + ".value"; } }

    #region Web Form Designer generated code

    override protected void OnInit(EventArgs e)
    {
      InitializeComponent();
      base.OnInit(e);
    }

    private void InitializeComponent()
    {
      this.Load += new System.EventHandler(Page_Load);
    }
    #endregion
  }
}
