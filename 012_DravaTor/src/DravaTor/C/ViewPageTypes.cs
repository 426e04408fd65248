namespace DravaTor.C
{
	/// <summary>
	/// sviewpages.type, in the order ViewPage_Modify lists them: a page of view fields, a page going
	/// to an address, a page opening a form's record, a mail page.
	/// </summary>
	public enum ViewPageTypes
	{
		ListView = 0,
		DetailView = 1,
		View = 2,
		Mail = 3
	}
}
