using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DravaTor.C
{
	/// <summary>
	/// The pages' asp:TextBox (Web.config's tagMapping). Mono writes a multi-line box's leading newline apart
	/// from its text, so the writer's indentation lands in the value; here both go in one write, as on .NET.
	/// </summary>
	public class MultiLineTextBox : System.Web.UI.WebControls.TextBox
	{
		protected override void Render(HtmlTextWriter writer)
		{
			if (TextMode != TextBoxMode.MultiLine) { base.Render(writer); return; }
			RenderBeginTag(writer);
			HttpUtility.HtmlEncode(Environment.NewLine + Text, writer);
			RenderEndTag(writer);
		}
	}
}
