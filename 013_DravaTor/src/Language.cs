using System.Web;
namespace DravaTor
{
	/// <summary>
	/// konstanty jazyku
	/// </summary>
	public class Language
	{
		/// <summary>
		/// konstanta krajiny CZ
		/// </summary>
		public const string cz = "cz";

		/// <summary>
		/// konstanta kraje en
		/// </summary>
		public const string en = "en";

		/// <summary>
		/// konstanta kraje de
		/// </summary>
		public const string de = "de";

		/// <summary>
		/// konstanta kraje fr
		/// </summary>
		public const string fr = "fr";
	}
}
