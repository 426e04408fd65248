namespace DravaTor.C
{
	/// <summary>
	/// The look of a separator among the applications (sapps.style): no line, line A, line B.
	/// </summary>
	public class Separator
	{
		public enum Style
		{
			Normal = 0,
			Bold = 1,
			Small = 2
		}

		/// <summary>
		/// The same values as named by the older separator page.
		/// </summary>
		public enum DistanceStyle
		{
			Free = 0,
			A = 1,
			B = 2
		}
	}
}
