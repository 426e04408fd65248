namespace DravaTor.C
{
	/// <summary>
	/// Kinds of a column's default value (scolumns default type, as ExtendedColumnInfo.DefaultValue
	/// reads it): none, or the value of a query (a formula for check boxes).
	/// </summary>
	public enum DefaultType
	{
		Blank = 0,
		Empty = 0,
		Query = 5,
		Formula = 5
	}
}
