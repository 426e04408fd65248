namespace DravaTor
{
	/// <summary>
	/// The database server a connection talks to, plus the literal formats the code writes
	/// conditions in: Access (Access databases and DataView row filters), Text (in-memory row
	/// filters built beside the SQL) and DataView.
	/// </summary>
	public enum DbDriver
	{
		SqlServer,
		Firebird,
		MySQL,
		Access,
		Text,
		DataView
	}

	/// <summary>
	/// Named locks of stables_lock beside the per-form ones (a lock id is a form id or one of
	/// these).
	/// </summary>
	public enum LockedType
	{
		/// <summary>
		/// New ids are being reserved ("Reserving ID in progress..."); the synchronization thread
		/// holds the same lock as -2.
		/// </summary>
		NoIDs = -2
	}
}
