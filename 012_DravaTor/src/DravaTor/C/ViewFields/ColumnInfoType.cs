namespace DravaTor.C.ViewFields
{
	/// <summary>
	/// sdefaultcolumns.type of a calendar's columns: the from and to columns, the columns of its
	/// table and of its list, the from-to column.
	/// </summary>
	public enum ColumnInfoType
	{
		CalendarFrom = 0,
		CalendarTo = 1,
		TableColumn = 2,
		ListColumn = 3,
		CalendarFromTo = 7
	}
}
