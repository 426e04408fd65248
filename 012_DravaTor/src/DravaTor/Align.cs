namespace DravaTor
{
	/// <summary>
	/// A column's alignment as stored in its settings (0 left, 1 center, 2 right).
	/// </summary>
	public enum Align
	{
		Left,
		Center,
		Right
	}
}
