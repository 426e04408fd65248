using System;
using System.Data;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace DravaTor
{
	/// <summary>
	/// Carries a drag-and-drop move of the page back to the server. The client script fills the
	/// hidden fields (the command of the dragged row, the dragged item, the item it was dropped
	/// on; the ddid attributes of C.DragDrop.Setup) and clicks lbt (grids) or Button (tables of
	/// saved items).
	/// </summary>
	public class DragDrop : System.Web.UI.UserControl
	{
		public LinkButton lbt;
		public System.Web.UI.WebControls.Button Button;
		protected HtmlInputHidden hfCommand, hfMovingItem, hfActiveItem;

		/// <summary>
		/// The ID of the button named by the dragged row's Command attribute.
		/// </summary>
		public string Command { get { return hfCommand.Value; } }

		public string MovingItem { get { return hfMovingItem.Value; } }

		public string ActiveItem { get { return hfActiveItem.Value; } }

		/// <summary>
		/// A button that adds a line: its click takes the item marked on the client
		/// (document.ddmi) along, so the line goes in before it.
		/// </summary>
		public System.Web.UI.WebControls.Button InsertNewLineButton
		{
			set
			{
				value.Attributes["onclick"] = C.Client.ID(hfActiveItem) + ".value = document.ddmi != null ? document.ddmi : ''; " + value.Attributes["onclick"];
			}
		}

		/// <summary>
		/// Adds an empty row to the grid's rows: before the marked row (ddid, from 1), at the end
		/// when none of the grid's rows is marked. Returns the row.
		/// </summary>
		public DataRow InsertNewLine(DataTable t, DataGrid dg)
		{
			DataRow row = t.NewRow();
			int i = C.Parser.ToInt32(hfActiveItem.Value);
			if (i >= 1 && i <= t.Rows.Count && i <= dg.Items.Count)
				t.Rows.InsertAt(row, i - 1);
			else
				t.Rows.Add(row);
			hfActiveItem.Value = "";
			return row;
		}

		/// <summary>
		/// Moves the dragged row before the row it was dropped on (ddid, from 1); dropped after
		/// the last row (C.DragDrop.LastID) it goes to the end.
		/// </summary>
		public void Drag(DataTable t)
		{
			int from = C.Parser.ToInt32(hfMovingItem.Value) - 1;
			int to = C.Parser.ToInt32(hfActiveItem.Value) - 1;
			if (from < 0 || from >= t.Rows.Count || from == to)
				return;
			if (to < 0 || to > t.Rows.Count)
				to = t.Rows.Count;

			DataRow row = t.NewRow();
			row.ItemArray = t.Rows[from].ItemArray;
			t.Rows.RemoveAt(from);
			t.Rows.InsertAt(row, from < to ? to - 1 : to);
		}

		/// <summary>
		/// Saves the new order of the items of a table (ids in the ddid attributes).
		/// </summary>
		public void Save(string tabledbname, DataTable items, bool rememberPosition)
		{
			DbConnection conn = new DbConnection(C.Conn.ConnectionString);
			conn.Open();
			C.DragDrop.Save(MovingItem, ActiveItem, tabledbname, items, rememberPosition, conn);
			conn.Close();
			conn.Dispose();
		}
	}
}
