using System;

namespace DravaTor.Finance
{
	/// <summary>
	/// Value added tax rates by country (CZ, SK) and date, for the script functions ngvat and
	/// ngvatRates and the dph formats of print templates.
	/// </summary>
	public class VAT
	{
		// From date, basic rate, reduced rate; newest last.
		private static readonly object[][] CZ = new object[][] {
			new object[] { new DateTime(1993, 1, 1), 23, 5 },
			new object[] { new DateTime(1995, 1, 1), 22, 5 },
			new object[] { new DateTime(2004, 5, 1), 19, 5 },
			new object[] { new DateTime(2008, 1, 1), 19, 9 },
			new object[] { new DateTime(2010, 1, 1), 20, 10 },
			new object[] { new DateTime(2012, 1, 1), 20, 14 },
			new object[] { new DateTime(2013, 1, 1), 21, 15 },
			new object[] { new DateTime(2024, 1, 1), 21, 12 }
		};
		private static readonly object[][] SK = new object[][] {
			new object[] { new DateTime(1993, 1, 1), 25, 6 },
			new object[] { new DateTime(1996, 1, 1), 23, 6 },
			new object[] { new DateTime(2000, 1, 1), 23, 10 },
			new object[] { new DateTime(2003, 1, 1), 20, 14 },
			new object[] { new DateTime(2004, 1, 1), 19, 19 },
			new object[] { new DateTime(2007, 1, 1), 19, 10 },
			new object[] { new DateTime(2011, 1, 1), 20, 10 },
			new object[] { new DateTime(2025, 1, 1), 23, 19 }
		};

		/// <summary>
		/// The basic and the reduced rate in percent of the country (code, CZ when empty) on the
		/// date; 0 and 0 for a country not known.
		/// </summary>
		public static int[] Rates(string country, DateTime date)
		{
			country = country == null || country.Trim().Length == 0 ? "CZ" : country.Trim().ToUpper();
			object[][] table = country == "CZ" ? CZ : country == "SK" ? SK : null;
			int[] rates = new int[] { 0, 0 };
			if (table != null)
				foreach (object[] row in table)
					if (date >= (DateTime)row[0])
						rates = new int[] { (int)row[1], (int)row[2] };
			return rates;
		}

		/// <summary>
		/// One rate: kind "1" the reduced rate, "2" the basic rate.
		/// </summary>
		public static int Rate(string country, string kind, DateTime date)
		{
			int[] rates = Rates(country, date);
			return kind.Trim() == "1" ? rates[1] : rates[0];
		}

		/// <summary>
		/// ngvat(country, kind[, date]): the rate of the kind ("1" reduced, "2" basic) in the
		/// country on the date (today when not given).
		/// </summary>
		public static string ngvat(params string[] values)
		{
			if (values.Length < 2) return "";
			DateTime date = values.Length > 2 && values[2].Length != 0 ? C.Parser.ToDateTime(values[2]) : DateTime.Today;
			return Rate(values[0], values[1], date).ToString();
		}
	}
}
