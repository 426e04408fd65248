namespace DravaTor.C
{
	/// <summary>
	/// Types of a query's virtual columns: a descriptive (text) column shows a column's value as
	/// it is (QueryBuilder.tText); the others are computed numbers.
	/// </summary>
	public enum VirtualColumnType
	{
		Descriptive = QueryBuilder.tText
	}
}
