namespace DravaTor.C
{
	/// <summary>
	/// sviewpages.type: a page of view fields, a page showing an address (module), a page of one
	/// record's details, a mail page.
	/// </summary>
	public enum ViewPageTypes
	{
		ListView = 0,
		View = 1,
		DetailView = 2,
		Mail = 3
	}
}
