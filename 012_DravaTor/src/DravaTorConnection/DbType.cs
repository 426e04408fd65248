using System;

namespace DravaTor
{
	/// <summary>
	/// Maps a column type (TextBox, ComboBox, DatePicker, ...) and its validation to the SQL type
	/// of its database column and to the data type the code works with ("String", "Integer",
	/// "Double", "Date"). Types without a database column (Title, Tab, Space, DataGrid, ...)
	/// give "" and null. Booleans are kept as the strings 'True'/'False'.
	/// </summary>
	public class DbType
	{
		/// <summary>
		/// The SQL type of a column of this type; a maxLength of 0 means 250 characters.
		/// </summary>
		public static string Get(string type, string validation, int maxLength, DbDriver driver)
		{
			switch (type)
			{
				case "TextBox":
					switch (validation)
					{
						case "Integer": return IntType(driver);
						case "Double":
						case "Currency": return DoubleType(driver);
						case "Date": return DateType(driver);
					}
					return StringType(maxLength, driver);
				case "ComboBox":
				case "ListBox":
				case "Radio":
				case "CheckBox":
					return StringType(maxLength, driver);
				case "TextArea":
				case "RichTextBox":
				case "MultiListBox":
					return TextType(driver);
				case "DatePicker":
					return DateType(driver);
				case "File":
				case "Image":
				case "ForeignKey":
					return IntType(driver);
				case "AutoSum":
					return DoubleType(driver);
			}
			return "";
		}

		/// <summary>
		/// "String", "Integer", "Double" or "Date"; null for types without data.
		/// </summary>
		public static string GetType(string type, string validation)
		{
			switch (type)
			{
				case "TextBox":
					switch (validation)
					{
						case "Integer": return "Integer";
						case "Double":
						case "Currency": return "Double";
						case "Date": return "Date";
					}
					return "String";
				case "AutoSum":
					return validation == "Integer" ? "Integer" : "Double";
				case "TextArea":
				case "RichTextBox":
				case "MultiListBox":
				case "ComboBox":
				case "ListBox":
				case "Radio":
				case "CheckBox":
					return "String";
				case "DatePicker":
					return "Date";
				case "File":
				case "Image":
				case "ForeignKey":
					return "Integer";
			}
			return null;
		}

		/// <summary>
		/// The same names for a .NET type; anything else is "String".
		/// </summary>
		public static string GetType(System.Type type)
		{
			if (type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(byte))
				return "Integer";
			if (type == typeof(double) || type == typeof(float) || type == typeof(decimal))
				return "Double";
			if (type == typeof(DateTime))
				return "Date";
			return "String";
		}

		/// <summary>
		/// The .NET type for one of the names GetType gives; string for anything else.
		/// </summary>
		public static System.Type GetSystemType(string type)
		{
			switch (type)
			{
				case "Integer": return typeof(int);
				case "Double": return typeof(double);
				case "Date": return typeof(DateTime);
			}
			return typeof(string);
		}

		internal static string IntType(DbDriver driver)
		{
			return driver == DbDriver.MySQL ? "INT" : "int";
		}

		internal static string DoubleType(DbDriver driver)
		{
			return driver == DbDriver.MySQL ? "DOUBLE" : "float";
		}

		internal static string DateType(DbDriver driver)
		{
			return driver == DbDriver.MySQL ? "DATETIME" : "datetime";
		}

		internal static string StringType(int maxLength, DbDriver driver)
		{
			if (maxLength <= 0) maxLength = 250;
			return (driver == DbDriver.MySQL ? "VARCHAR(" : "nvarchar(") + maxLength + ")";
		}

		internal static string TextType(DbDriver driver)
		{
			return driver == DbDriver.MySQL ? "LONGTEXT" : "ntext";
		}
	}
}
