namespace DravaTor.C.Moduls
{
	/// <summary>
	/// This class represents NGOFFICECHART.LIC.
	/// </summary>
	public class Chart
	{
		/// <summary>
		/// Reads the OfficeChart entry through C.Licence.Get on every access, with no caching.
		/// </summary>
		public static bool Licence
		{
			get { return C.Licence.Get("OfficeChart"); }
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public Chart()
		{
		    
		}
	}
}
