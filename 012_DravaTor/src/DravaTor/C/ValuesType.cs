namespace DravaTor.C
{
	/// <summary>
	/// Where a list column takes its items (ExtendedColumnInfo.ValuesType): the values typed in,
	/// separated by semicolons, or a query.
	/// </summary>
	public class ValuesType
	{
		public const int TextValues = 0;
		public const int QueryValues = 1;
	}
}
