/*
 * Holds a form number and a view page number, both set by the constructor.
 */
namespace DravaTor
{
	namespace C
	{
		public class TreePickerInfo
		{
			public int Form;
			public int ViewPage;

			public TreePickerInfo(int form, int viewpage)
			{
				this.Form = form;
				this.ViewPage = viewpage;
			}
		}
	}
}
