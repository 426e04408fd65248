/*
 * Moves a DataTable between a popup and its opener window through the hidden field hf, serialised
 * by C.SerializableDataTable. The opener page builds the popup link with URL, which adds hf's
 * client id under a query key. In the popup, GetFromOpener copies the opener field with that id
 * into hf and can click bt to post back. SendToOpener writes the serialised table back into that
 * field.
 */
namespace DravaTor
{
  using System;
  using System.Data;
  using System.Text;
  using System.Web;
  using System.Web.UI;
  using System.Web.UI.WebControls;
  using DravaTor.C;

  public class HfTable : UserControl
  {
    protected System.Web.UI.WebControls.Literal l;
    protected System.Web.UI.HtmlControls.HtmlInputHidden hf;
    protected System.Web.UI.WebControls.Button bt;

    private void Page_Load(object sender, System.EventArgs e)
    {
    }

    public System.Web.UI.WebControls.Button Button { get { return bt; } }

    public void GetFromOpener(bool confirm)
    {
      GetFromOpener("hftable", confirm);
    }

    public void GetFromOpener(string id, bool confirm)
    {
      StringBuilder sb = new StringBuilder();
      Client.JavaScript1(sb);
      Client.Try1(sb);
      // The element id comes from the query key that URL added, so both pages must use the same
      // key.
      sb.Append(Client.ID(hf)); sb.Append(".value = opener.document.getElementById('"); sb.Append(C.Client.Text(Request.QueryString[id])); sb.Append("').value;");
      if (confirm) { sb.Append(" "); sb.Append(Client.ClickButton(bt)); }
      Client.Try2(sb);
      Client.JavaScript2(sb);
      l.Text = sb.ToString();
    }

    public void SendToOpener(HttpResponse response, DataTable value, bool columnConditions, User user, DbConnection conn)
    {
      // Value is set first so that Value2 holds the serialised form written into the opener.
      Value = value;
      StringBuilder sb = new StringBuilder();
      Client.JavaScript1(sb);
      Client.Try1(sb);
      // This script goes straight into the given response rather than into l.
      sb.Append("opener.document.getElementById('"); sb.Append(C.Client.Text(Request.QueryString["hftable"])); sb.Append("').value = '"); sb.Append(C.Client.Text(Value2)); sb.Append("';");
      if (columnConditions) sb.Append(ToolTip.UpdateOpener(Request.QueryString["hl"], C.QueryBuilder.Title(value, user, conn)));
      Client.Try2(sb);
      Client.JavaScript2(sb);
      response.Write(sb.ToString());
    }

    public DataTable Value
    {
      get
      {
        return new C.SerializableDataTable(Value2).DataTable;
      }
      set
      {
        // A null table is stored as an empty string.
        Value2 = value == null ? "" : new C.SerializableDataTable(value).Hash;
      }
    }

    public string Value2
    {
      get
      {
        return Html.RemoveUnsafeTags(hf.Value);
      }
      set
      {
        hf.Value = value;
      }
    }

    public string URL(string url) { return URL(url, "hftable"); }
    /// <summary>
    /// Example: "Edit.aspx" becomes "Edit.aspx?hftable=" plus hf's client id, while "Edit.aspx?x=1"
    /// gets "&amp;hftable=" instead.
    /// </summary>
    public string URL(string url, string id) { return url + (url.IndexOf("?") == -1 ? "?" : "&") + id + "=" + hf.ClientID; }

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
