using System.Collections.Specialized;

namespace DravaTor.C
{
	/// <summary>
	/// The pages' asp:ListBox (Web.config's tagMapping). Mono's multi-select list box throws on a posted selection
	/// while it holds no items (a list its page's script fills); on .NET such a post selects nothing, as here.
	/// </summary>
	public class MultiSelectListBox : System.Web.UI.WebControls.ListBox
	{
		protected override bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			return Items.Count != 0 && base.LoadPostData(postDataKey, postCollection);
		}
	}
}
