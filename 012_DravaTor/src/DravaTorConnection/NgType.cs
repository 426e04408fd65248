namespace DravaTor
{
	/// <summary>
	/// Groups of column types.
	/// </summary>
	public class NgType
	{
		/// <summary>
		/// File and image fields: the column holds an sfiles id.
		/// </summary>
		public static bool IsAttachment(string type)
		{
			return type == "File" || type == "Image";
		}

		/// <summary>
		/// Long text fields, without a length limit.
		/// </summary>
		public static bool IsBlob(string type)
		{
			return type == "TextArea" || type == "RichTextBox" || type == "MultiListBox";
		}

		/// <summary>
		/// Fields that choose from a list of values.
		/// </summary>
		public static bool IsList(string type)
		{
			return type == "ComboBox" || type == "ListBox" || type == "Radio" || type == "MultiListBox";
		}
	}
}
