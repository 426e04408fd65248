namespace DravaTor
{
	/// <summary>
	/// The name DravaTor.Html that pages outside DravaTor.C use; everything is in C.Html.
	/// </summary>
	internal class Html : C.Html
	{
	}
}
