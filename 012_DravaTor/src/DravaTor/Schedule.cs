/*
 * Adds a ready-made group of columns to a form in one call: a space, a checkbox, a start and an
 * end date picker, and a JavaScript block, all with the form's rights. Each column is saved once
 * before its DbName is used. The checkbox and start picker are then saved again with client code
 * that refers to those names. The script hides the end picker while the checkbox is clear and
 * copies the start value into it when set. Afterwards each new column is registered with DragDrop
 * under ddmi on the same connection.
 */
namespace DravaTor
{
namespace C
{
namespace Columns
{
	internal class Schedule
	{
		public static void Create(int form, string ddmi)
		{
			User user = User.Current;
			DbConnection conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
			conn.Open();

			// Loaded once and shared by all five new columns.
			System.Collections.ArrayList rights = C.FormInfo.LoadRights(form, conn);
			
			DbCommand cmd = new DbCommand(conn);

			Space space = new Space(0, null);
			space.Form = form;
			space.Rights = rights;
			space.Save(cmd);

			#region checkbox "pre"
			CheckBox checkbox = new CheckBox(0, user.Dictionary, null);
			checkbox.Form = form;
			checkbox.Name = user.Dictionary[373] + '-' + user.Dictionary[985];
			checkbox.Rights = rights;
			checkbox.Value = user.Dictionary[1063];
			checkbox.MaxLength = 10;
			checkbox.Checked = false;
			// The client code below reads DbName only after each referenced column has been saved
			// once.
			checkbox.Save(null, cmd);
			#endregion checkbox

			#region datepicker "from"
			DatePicker from = new DatePicker(0, null);
			from.Form = form;
			from.Name = user.Dictionary[909];
			from.Time = true;
			from.DayPrefix = true;
			from.Rights = rights;
			from.Save(null, cmd);
			#endregion datepicker

			#region datepicker "to"
			DatePicker to = new DatePicker(0, null);
			to.Form = form;
			to.Name = user.Dictionary[987];
			to.Time = true;
			to.DayPrefix = true;
			to.Rights = rights;
			to.Save(null, cmd);
			#endregion datepicker

			#region checkbox updates
			// A second save stores an OnClick that calls a function defined in the JavaScript
			// column built below.
			checkbox.OnClick = Client.Try(checkbox.DbName + "_OnClick();");
			checkbox.Save(null, cmd);

			// When the checkbox is set and the start is later than the end, the end takes the
			// start value; for example, start 10:00 and end 09:00 set the end to 10:00.
			from.OnChange = Client.Try("if (#" + checkbox.DbName +
				"#.checked) { var from = Str2Date(control_GetValue(#" + from.DbName +
				"#)); if (from > Str2Date(control_GetValue(#" + to.DbName +
				"#))) control_SetValue(#" + to.DbName +
				"#, from); }");

			from.Save(null, cmd);
			#endregion checkbox updates

			#region java script
			JavaScript js = new JavaScript(0, null);
			js.Form = form;
			js.Name = "JavaScript";
			
			// OnLoad shows the end picker and switches the start label between dictionary entries
			// 910 and 909. When the checkbox is clear, it also hides and empties the end picker.
			// OnClick reruns OnLoad and, when the checkbox is set, initialises the end picker and
			// copies the start value into it. The last line calls OnLoad when the script runs.
			js.Text = "function " + checkbox.DbName + "_OnLoad() {\r\n" + 
				Client.Try("\r\n  if (#" + checkbox.DbName + "#.checked) {\r\n    #" + 
				to.DbName + ":Table#.style.display = '';\r\n    #" + 
				from.DbName + ":Name#.innerText = '" + user.Dictionary[910] + "'; }\r\n" +
				"  else {\r\n    #" + to.DbName + ":Table#.style.display = 'none';\r\n    #" + 
				from.DbName + ":Name#.innerText = '" + user.Dictionary[909] + "';\r\n    #" +
				to.DbName + "#.value = ''; }\r\n") + " }\r\n\r\n" + 
				"function " + checkbox.DbName + "_OnClick() {\r\n" + 
				checkbox.DbName + "_OnLoad();\r\n" + 
				Client.Try("\r\n  if (#" + checkbox.DbName + "#.checked) {\r\n    #" + 
				to.DbName + ":Id#_Init();\r\n    control_SetValue(#" + to.DbName +
				"#, Str2Date(control_GetValue(#" + from.DbName + "#))); }\r\n") + " }\r\n\r\n" +
				checkbox.DbName + "_OnLoad();";
			
			js.Rights = rights;
			js.Save(cmd);
			#endregion java script

			// The command is finished here; the DragDrop calls below receive the connection
			// itself.
			cmd.Dispose();

			// Registers the columns in creation order: space, checkbox, start, end, script.
			DragDrop.SaveNewColumn(space.ID, ddmi, user, conn);
			DragDrop.SaveNewColumn(checkbox.ID, ddmi, user, conn);
			DragDrop.SaveNewColumn(from.ID, ddmi, user, conn);
			DragDrop.SaveNewColumn(to.ID, ddmi, user, conn);
			DragDrop.SaveNewColumn(js.ID, ddmi, user, conn);

			conn.Close();
			conn.Dispose();
		}
	}
}
}
}
