/*
 * Holds string names for control types, value types and two further names, and converts between
 * them. The string GetType reduces a control type plus validation to Integer, Double, Date, File,
 * Image or String. The other GetType and GetSystemType convert between those names and CLR types.
 */
using System;

namespace DravaTor.C
{
	public class Type
	{
		public const string TextBox = "TextBox";
		public const string TextArea = "TextArea";
		public const string RichTextBox = "RichTextBox";
		public const string ComboBox = "ComboBox";
		public const string ListBox = "ListBox";
		public const string MultiListBox = "MultiListBox";
		public const string Radio = "Radio";
		public const string CheckBox = "CheckBox";
		public const string File = "File";
		public const string Image = "Image";
		public const string DatePicker = "DatePicker";
		public const string AutoSum = "AutoSum";
		public const string History = "History";
		public const string Title = "Title";
		public const string RichText = "RichText";
		public const string DataGrid = "DataGrid";
		public const string DataSet = "DataSet";
		public const string Calendar = "Calendar";
		public const string Chart = "Chart";
		public const string Button = "Button";
		public const string HTML = "HTML";
		public const string JavaScript = "JavaScript";
		public const string Space = "Space";
		public const string News = "News";
		public const string Tree = "Tree";

		/// <summary>
		/// Value-type names; Email's value is spelled "eMail" and Url's is "URL", and comparisons
		/// are case-sensitive.
		/// </summary>
		public const string String = "String";
		public const string Integer = "Integer";
		public const string Double = "Double";
		public const string Date = "Date";
		public const string Currency = "Currency";
		public const string Time = "Time";
		public const string Email = "eMail";
		public const string Url = "URL";

		public const string NewRecord = "NewRecord";
		public const string Select = "Select";

		/// <summary>
		/// Checks run in order and the first match wins. E.g. TextBox with Currency gives Double,
		/// AutoSum with Date gives String because only TextBox and DatePicker reach Date, and any
		/// other control, such as ComboBox, gives String.
		/// </summary>
		public static string GetType( string type , string validation )
		{
			if ( type == Type.TextBox || 
				type == Type.AutoSum )
			{
				if ( validation == Type.Integer ) return Type.Integer;
			}

			if ( type == Type.TextBox ||
				type == Type.AutoSum )
			{
				if ( validation == Type.Double ||
					validation == Type.Currency ) return Type.Double;
			}

			if ( type == Type.TextBox && validation == Type.Date ||
				type == Type.DatePicker )
			{
				return Type.Date;
			}

			if ( type == Type.File ) return Type.File;

			if ( type == Type.Image ) return Type.Image;

			return Type.String;
		}


		/// <summary>
		/// Int16 and Int32 give Integer, Double and Decimal give Double, and DateTime gives Date;
		/// every other type, e.g. Int64 or Boolean, falls back to String.
		/// </summary>
		public static string GetType( System.Type type )
		{
			if ( type == System.Type.GetType( "System.Int16" ) ||
				type == System.Type.GetType( "System.Int32" ) ) return Type.Integer;

			if ( type == System.Type.GetType( "System.Double" ) ||
				type == System.Type.GetType( "System.Decimal" ) ) return Type.Double;

			if ( type == System.Type.GetType( "System.DateTime" ) ) return Type.Date;

			return Type.String;
		}

		/// <summary>
		/// File and Image map to Int32 like Integer. Any other name, including Currency and Time,
		/// gives String, so Currency does not round-trip to Double here.
		/// </summary>
		public static System.Type GetSystemType( string type )
		{
			switch( type )
			{
				case Type.Integer :
				case Type.File :
				case Type.Image :
				return System.Type.GetType( "System.Int32" );

				case Type.Double :
				return System.Type.GetType( "System.Double" );

				case Type.Date :
				return System.Type.GetType( "System.DateTime" );

				default :
				return System.Type.GetType( "System.String" );
			}
		}
	}
}
