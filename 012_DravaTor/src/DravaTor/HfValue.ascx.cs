/*
 * Fills the hidden field hf with text taken from the opener window and decodes it for the server.
 * On first load, it copies in the query attribute of the opener element named by the hfvalue key.
 * PickerPostBack instead gathers several opener controls into one string and clicks bt to post
 * back.
 */
namespace DravaTor
{
  using System;
  using System.Web;
  using System.Web.UI;
  using System.Web.UI.WebControls;
  using DravaTor.C;

  public class HfValue : UserControl
  {
    protected System.Web.UI.WebControls.Literal l;
    protected System.Web.UI.WebControls.Literal l2;
    protected System.Web.UI.WebControls.Button bt;
    protected System.Web.UI.HtmlControls.HtmlInputHidden hf;

    private void Page_Load(object sender, System.EventArgs e)
    {
      if (!Page.IsPostBack && Request.QueryString["hfvalue"] != null)
        l.Text = C.Client.JavaScript(C.Client.Try(C.Client.ID(hf) + ".value = opener.document.getElementById('" + C.Client.Text(Request.QueryString["hfvalue"]) + "').getAttribute('query');"));
    }

    public Button Button { get { return bt; } }

    public void PickerPostBack()
    {
      // Each ';' entry of the client's ids list is split on ':', and its second part is the
      // element id. The values are joined by [*8*], which Decode turns into character 8.
      l2.Text = C.Client.JavaScript(C.Client.Try("var values = ids.split(';'), value = '', s; for (var i = 0; i < values.length; i++) { s = values[i].split(':'); if (i != 0) value += '[*8*]'; value += control_GetValue(opener.document.getElementById(s[1]), values, s[2]); } " + C.Client.ID(hf) + ".value = value; " + C.Client.ClickButton(bt)));
    }

    public string Value
    {
      get { return Decode(Html.RemoveUnsafeTags(hf.Value)); }
    }

    public static string Encode(string value)
    {
      // Tabs and double spaces get markers, so "a\tb" becomes "a[*9*]b". The markers hold no HTML
      // characters, so Decode can still replace them after HtmlDecode.
      return HttpUtility.HtmlEncode(value).Replace(Convert.ToChar(9).ToString(), "[*9*]").Replace("  ", "[*32*]");
    }

    public static string Decode(string value)
    {
      // Null and empty strings come back unchanged.
      if (value == null || value == "") return value;
      return HttpUtility.HtmlDecode(value).Replace("[*8*]", Convert.ToChar(8).ToString()).Replace("[*9*]", Convert.ToChar(9).ToString()).Replace("[*32*]", "  ");
    }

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
