using System;
using System.Collections;

namespace DravaTor.Web
{
	/// <summary>
	/// One name=value argument of a [[...|name=value|...]] tag.
	/// </summary>
	public class Argument
	{
		private string name, value;

		public Argument(string name, string value)
		{
			this.name = name;
			this.value = value;
		}

		public string Name { get { return name; } }
		public string Value { get { return value; } }
	}

	/// <summary>
	/// The arguments after the first '|' of a [[...]] tag: name=value pairs separated by '|', a
	/// value may be quoted.
	/// </summary>
	public class Arguments : CollectionBase
	{
		public Arguments()
		{
		}

		public Arguments(string value)
		{
			foreach (string s in value.Split('|'))
			{
				int i = s.IndexOf('=');
				if (i <= 0) continue;
				string v = s.Substring(i + 1).Trim();
				if (v.Length > 1 && v[0] == '"' && v[v.Length - 1] == '"') v = v.Substring(1, v.Length - 2);
				List.Add(new Argument(s.Substring(0, i).Trim().ToLower(), v));
			}
		}

		/// <summary>
		/// The value of the named argument, null when it is not given.
		/// </summary>
		public string Value(string name)
		{
			foreach (Argument arg in List)
				if (String.Compare(arg.Name, name, true) == 0)
					return arg.Value;
			return null;
		}
	}
}
