namespace System
{
	/// <summary>
	/// Rounding as on paper: halves away from zero (Math.Round rounds them to even).
	/// </summary>
	public class MathExt
	{
		public static double Round(double value)
		{
			return Math.Round(value, MidpointRounding.AwayFromZero);
		}

		public static double Round(double value, int decimals)
		{
			return Math.Round(value, decimals, MidpointRounding.AwayFromZero);
		}

		public static decimal Round(decimal value, int decimals)
		{
			return Math.Round(value, decimals, MidpointRounding.AwayFromZero);
		}
	}
}
