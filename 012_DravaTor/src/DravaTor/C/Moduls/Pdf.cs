namespace DravaTor.C.Moduls
{
	/// <summary>
	/// This class represents NGOFFICEPDF.LIC.
	/// </summary>
	public class Pdf
	{
		/// <summary>
		/// Reads the OfficePdf entry through C.Licence.Get on every access, with no caching.
		/// </summary>
		public static bool Licence
		{
			get { return C.Licence.Get("OfficePdf"); }
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public Pdf()
		{

		}
	}
}
