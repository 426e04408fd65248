/*
 * Finds a control with a given ID anywhere beneath a parent control by recursively walking the
 * Controls collections.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace DravaTor.C
{
	/// <summary>
	/// Summary description for RecursiveSearch.
	/// </summary>
	public class RecursiveSearch
	{
        private string name;
        private Control parent, result;

		public RecursiveSearch(string name, Control parent)
		{
            this.name = name;
            this.parent = parent;
            result = null;
		}

        public Control Result()
        {
            Execute(parent);
            return result;
        }

        /// <summary>
        /// The parent itself is never compared. A match stops the loop at that level only, so the
        /// walk goes on above and a later match replaces result; result stays null when nothing
        /// matches.
        /// </summary>
        private void Execute(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                if (c.ID == name)
                {
                    result = c;
                    return;
                }
                Execute(c);
            }
        }
	}
}
