using System;
using DravaTor.C;
namespace DravaTor
{
	/// <summary>
	/// trida reprezentujici cas
	/// </summary>
	public class Time
	{
		/// <summary>
		/// trida reprezentujici cas
		/// </summary>
		/// <param name="o">vstup HH MM</param>
		public Time(object o)
		{
			// Splitting "8:30" gives parts "8" and "30".
			this.s = Parser.ToString(o).Split(':');
		}

		private string[] s;

		/// <summary>
		/// hodiny
		/// </summary>
		public int Hour
		{
			// Hour is parsed again on every read from part 0.
			get
			{
				return Parser.ToInt32(Parser.ToString(s,0));
			}
		}

		/// <summary>
		/// minuty
		/// </summary>
		public int Minute
		{
			// Minute comes from part 1, the text after the first colon.
			get
			{
				return Parser.ToInt32(Parser.ToString(s,1));
			}
		}

	}
}
