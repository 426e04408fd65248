/*
 * Loads an XML file into a key/value table, where each text node becomes a row keyed by the
 * lowercased name of the element read just before it. A missing file leaves the table empty, and a
 * read error keeps the rows added so far. Lookups lowercase their key too, so they ignore case.
 */
using System;
using System.Data;
using System.Xml;
using System.IO;
using System.Collections;
using DravaTor;
using DravaTor.C;

namespace System {
    internal class XmlConfig {
		private DataTable data;

		public XmlConfig(string path) {
			data = new DataTable();
			data.Columns.Add("key");
			data.Columns.Add("value");
			if(File.Exists(path)) {
				try {
					string key = null;
					XmlTextReader reader = new XmlTextReader(path);
					// With no resolver, the reader does not fetch external DTDs or entities.
					reader.XmlResolver = null;
					while(reader.Read())
						switch(reader.NodeType) {
							case XmlNodeType.Element:
								key = reader.Name;
								break;
							case XmlNodeType.Text:
								data.Rows.Add(new object[] {key.ToLower(), reader.Value});
								break;
						}
					reader.Close();
				}catch{}
			}
		}

		public void Dispose() {
			data.Dispose();
			data = null;
		}

		public string this[string key] {
			get {
				key = key.ToLower();
				foreach(DataRow row in data.Rows)
					if(row["key"].ToString() == key)
						return row["value"].ToString();
				return null;
			}
		}

		public string[] this[string key, int max] {
			get {
				ArrayList list = null;
				key = key.ToLower();
				foreach(DataRow row in data.Rows)
					if(row["key"].ToString() == key) {
						if(list == null)
							list = new ArrayList();
						list.Add(row["value"].ToString());
						// Stops at the max-th match in file order. If max is zero or less, the
						// count never equals it, so every match is collected.
						if(list.Count == max)
							break;
					}
				return Parser.ToArray(list);
			}
		}
    }
}
