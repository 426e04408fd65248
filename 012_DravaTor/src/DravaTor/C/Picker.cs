using System;
using System.Text;
using System.Web;
using DravaTor.C;

namespace DravaTor.C
{
	/// <summary>
	/// Static helpers for popup windows that push values and events back into the page that opened
	/// them via the opener window.
	/// </summary>
	public class Picker
	{
		/// <summary>
		/// Return id from querystring param "picker"
		/// </summary>
		public static int ID
		{
			get { return Parser.ToInt32(System.Config.QueryString("picker")); }
		}

		#region UpdateOpener
		/// <summary>
		/// A JavaScript is generated containing opener.document.getElementById('bt').click();
		/// </summary>
		/// <param name="response">Active Response</param>
		/// <param name="bt">Button ID</param>
		public static void UpdateOpener(HttpResponse response, string bt)
		{
			// The whole script is buffered first so it is written to the response in one piece.
			StringBuilder js = new StringBuilder();
	
			Client.JavaScript1(js);//--> <script type="text/javascript" language="JavaScript">
			// The call is wrapped in try/catch so a closed opener or a missing button does not
			// raise a script error in the popup.
			Client.Try1(js);//--> try{
			js.Append("opener.document.getElementById('");
			js.Append(bt);
			js.Append("').click();");
			Client.Try2(js);//--> }catch(e){}
			Client.JavaScript2(js);//--> </script>
	
			response.Write(js.ToString()); //--> Write all Javascript to response
		}

		/// <summary>
		/// A JavaScript is generated containing opener.document.getElementById('bt').click();
		/// </summary>
		/// <param name="page">Active Page</param>
		/// <param name="bt">Button ID</param>
		public static void UpdateOpener(System.Web.UI.Page page, string bt)
		{
			// The key "UpdateOpener" means that when this is called more than once on a page only
			// the first block is registered.
			page.RegisterClientScriptBlock("UpdateOpener", 
				Client.JavaScript(Client.Try("opener.document.getElementById('" + bt + "').click();")));
		}

		#endregion

		#region UpdateValue
		/// <summary>
		/// A JavaScript is generated to update the value of an input
		/// </summary>
		/// <param name="ClientID">ID of the input control</param>
		/// <param name="value">New value</param>
		/// <param name="addValue">Append the value to the existing</param>
		/// <param name="js">StringBuilder to append JavaScript</param>
		public static void UpdateValue(string ClientID, string value, bool addValue, System.Text.StringBuilder js)
		{
			Client.Try1(js);//--> try{
			js.Append("opener.document.getElementById('");
			js.Append(ClientID);
			js.Append("').value ");
			// When appending, a ", " separator is added only if the target already holds text, so
			// "" plus "a" gives "a" and "a" plus "b" gives "a, b".
			if(addValue)
			{														
				js.Append("+= (opener.document.getElementById('");
				js.Append(ClientID);
				js.Append("').value == '' ? '' : ', ') + '");
			}	
			else
			{
				js.Append("= '");
			}	
			// The value sits inside a single-quoted JavaScript string, so it goes through
			// Client.Text, while ClientID is inserted as given.
			js.Append(Client.Text(value));
			js.Append("';");
			Client.Try2(js);//--> }catch(e){}
		}
		#endregion

		#region FireEvent
		/// <summary>
		/// A JavaScript is generated to fire an event on an input
		/// </summary>
		public static void FireEvent(string ClientID, string eventname, System.Text.StringBuilder js)
		{
			Client.Try1(js);//--> try{
			// fireEvent2 must already be defined in the popup page; if it is not, the surrounding
			// try/catch swallows the error.
			js.Append("fireEvent2(opener.document.getElementById('");
			js.Append(ClientID);
			js.Append("'), '");
			js.Append(eventname);			
			js.Append("');");
			Client.Try2(js);//--> }catch(e){}
		}
		#endregion

		#region DecodeValue
		/// <summary>
		/// Decode a value to be pasted in an application
		/// </summary>
		public static string DecodeValue(string value, string type, string validation, string symbol, bool dayprefix, bool weekNumber, User user)
		{
			// The outer nobr wrapper is removed first: 6 is the length of "<nobr>" and 7 of
			// "</nobr>", so "<nobr>12</nobr>" becomes "12".
			if(value.StartsWith("<nobr>") && value.EndsWith("</nobr>"))
				value = value.Substring(6, value.Length - 6 - 7);	
				
			// Empty input is returned at once, so no parsing is attempted on it.
			if(value.Length == 0) return value;

			switch(type)
			{
				case "TextBox":
					switch(validation)
					{
						case "Double":
						case "Currency":
							// The currency symbol and all whitespace are removed before parsing,
							// and the number is then rewritten using the server's current culture.
							if(symbol != "")
								value = value.Replace(symbol, "");

							if((value = RemoveWhiteSpaces(value)) != "")
								value = double.Parse(value, user.Culture).ToString();
							break;
						case "Date":						
							// If "</span>" is missing, IndexOf returns -1 and the +7 skips the
							// first 6 characters.
							if(dayprefix)
								value = value.Substring(value.IndexOf("</span>") + 7);

							if(weekNumber)
							{
								int i = value.IndexOf('('), j = value.IndexOf(')');
								if(i != -1 && j != -1 && j > i)
									value = (value.Substring(0, i) + value.Substring(j + 1)).Trim();								
							}
							break;
						case "Time":
							value = value.Replace("<nobr><span style=\"visibility:hidden\">-</span>", "");
							break;
					}
					break;
				case "TextArea": 
					value = value.Replace("<br>", "\r\n");
					break;						
				case "DatePicker":					
					if(dayprefix)
						value = value.Substring(value.IndexOf("</span>") + 7);

					if(weekNumber)
					{
						int i = value.IndexOf('('), j = value.IndexOf(')');
						if(i != -1 && j != -1 && j > i) 
							value = (value.Substring(0, i) + value.Substring(j + 1)).Trim();							
					}
					break;

				case "AutoSum":
					if(symbol != "") value = value.Replace(symbol, "");
					if((value = RemoveWhiteSpaces(value)) != "") value = double.Parse(value, user.Culture).ToString();
					break;					
			}

			// Rich text keeps &nbsp; as markup, while every other type turns it into a plain
			// space.
			if(type != "RichTextBox")
				value = value.Replace("&nbsp;", " ");
			return value;
		}
		#endregion

		#region RemoveWhiteSpace
		/// <summary>
		/// Remove all whitespaces in a string and return result
		/// </summary>
		/// <param name="value">Any string</param>
		public static string RemoveWhiteSpaces(string value)
		{
			System.Text.StringBuilder sb = new StringBuilder();
			foreach(char p in value) if(!char.IsWhiteSpace(p)) sb.Append(p);
			return sb.ToString();	
		}
		#endregion
	}
}
