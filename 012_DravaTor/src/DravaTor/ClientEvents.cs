using System;
using System.Collections;
using System.Text;
using System.Web.UI.WebControls;
using DravaTor.C;

namespace DravaTor
{
	/// <summary>
	/// Client script a page collects while its controls are set up (one instance per connection,
	/// DbConnection.ClientEvents, or a page's own), written once by Register.
	/// </summary>
	public class ClientEvents
	{
		private StringBuilder script = new StringBuilder();
		private StringBuilder onLoad0 = new StringBuilder();
		private StringBuilder onLoad = new StringBuilder();
		private StringBuilder onScroll = new StringBuilder();
		private ArrayList filters = new ArrayList();
		private ArrayList dragDropObjects = new ArrayList();

		/// <summary>
		/// Script run by the window's load event; OnLoad_0 runs first (the layout that the other
		/// scripts measure).
		/// </summary>
		public StringBuilder OnLoad_0 { get { return onLoad0; } }
		public StringBuilder OnLoad { get { return onLoad; } }

		/// <summary>
		/// Script run by the window's scroll event.
		/// </summary>
		public StringBuilder OnScroll { get { return onScroll; } }

		/// <summary>
		/// Client IDs of the filter drop-downs that get their minimal size on load (ddl_MinSize).
		/// </summary>
		public ArrayList Filters { get { return filters; } }

		/// <summary>
		/// Client expressions of the drag-and-drop tables (C.DragDrop.Setup); they become the
		/// page's dd_objects array on load.
		/// </summary>
		public ArrayList DragDropObjects { get { return dragDropObjects; } }

		/// <summary>
		/// Appends script that runs while the page is read, before the load event.
		/// </summary>
		public void Append(string value)
		{
			script.Append(value);
		}

		/// <summary>
		/// Appends the collected script to the literal.
		/// </summary>
		public void Register(Literal l)
		{
			StringBuilder sb = new StringBuilder();
			Client.JavaScript1(sb);
			sb.Append(script.ToString());

			if (onLoad0.Length != 0 || onLoad.Length != 0 || filters.Count != 0 || dragDropObjects.Count != 0)
			{
				sb.Append(" attachEvent2(window, 'load', function() { ");
				sb.Append(onLoad0.ToString());
				sb.Append(" ");
				foreach (string id in filters)
				{
					sb.Append("ddl_MinSize(");
					sb.Append(Client.ID(id));
					sb.Append("); ");
				}
				if (dragDropObjects.Count != 0)
				{
					sb.Append("document.dd_objects = new Array(");
					for (int i = 0; i < dragDropObjects.Count; i++)
					{
						if (i != 0) sb.Append(", ");
						sb.Append(dragDropObjects[i]);
					}
					sb.Append("); ");
				}
				sb.Append(onLoad.ToString());
				sb.Append(" });");
			}

			if (onScroll.Length != 0)
			{
				sb.Append(" attachEvent2(window, 'scroll', function() { ");
				sb.Append(onScroll.ToString());
				sb.Append(" });");
			}

			Client.JavaScript2(sb);
			l.Text += sb.ToString();
		}
	}
}
