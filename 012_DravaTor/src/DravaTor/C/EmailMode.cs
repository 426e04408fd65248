namespace DravaTor.C
{
	/// <summary>
	/// The priority of a mail built by MailBuilder (the values of its priority list).
	/// </summary>
	public enum EmailMode
	{
		Normal = 0,
		HighPriority = 1,
		LowPriority = 2
	}
}
