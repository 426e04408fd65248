using System.Collections;

namespace DravaTor
{
	/// <summary>
	/// Name maps the pages build on first use and share from then on: ViewPage.Update's view-field
	/// type names (numbered as ViewFieldType) and _Chart's palette names.
	/// </summary>
	internal class NameMaps
	{
		internal static Hashtable ViewFieldTypes;
		internal static Hashtable ChartPalettes;

		/// <summary>
		/// The view-field types in the numbering of ViewPage.Update's map.
		/// </summary>
		internal enum ViewFieldType
		{
			TextBox,
			Title,
			Tab,
			RichText,
			History,
			DataGrid,
			LiteDataGrid,
			DataSet,
			Calendar,
			TimeTable,
			Planner,
			Chart,
			Map,
			Tree,
			HTML,
			JavaScript
		}
	}
}
