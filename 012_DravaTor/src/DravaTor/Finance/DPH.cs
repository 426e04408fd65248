using System;

namespace DravaTor.Finance
{
	/// <summary>
	/// The Czech rates (DPH) of VAT.
	/// </summary>
	public class DPH
	{
		/// <summary>
		/// ngdph(kind[, date]): the Czech rate of the kind ("1" reduced, "2" basic) on the date
		/// (today when not given).
		/// </summary>
		public static string ngdph(params string[] values)
		{
			if (values.Length < 1) return "";
			DateTime date = values.Length > 1 && values[1].Length != 0 ? C.Parser.ToDateTime(values[1]) : DateTime.Today;
			return VAT.Rate("CZ", values[0], date).ToString();
		}
	}
}
