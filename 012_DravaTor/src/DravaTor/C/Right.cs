namespace DravaTor.C
{
	/// <summary>
	/// The column sets a user keeps per query (susers_vfc.type, the type argument of
	/// ColumnInfo.Columns): Manage is the set shown in the grid, which exports and filters take
	/// their columns from.
	/// </summary>
	public class Right
	{
		public const int Manage = 1;
	}
}
