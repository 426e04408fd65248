/*
 * Holds three record actions, a delete, an insert and an update of one form row, each keeping the
 * data a script step gathered and applying it through Execute on the caller's DbCommand. Each
 * Execute first updates the export when export.ID is nonzero, then writes the row. It then saves
 * history and synchronizes links through Synchronization, using the script's user and conn2.
 * Dispose releases the export and the tables each action holds.
 */
using System;
using System.Collections;
using System.Data;

namespace DravaTor.C.ScriptActions {

	internal class Delete {

		private FormInfo fi;

		private ArrayList links;
		private Export export;
		private DataTable history;
		private int id;
		private int id2;

		/// <summary>
		/// id must box an int, or the cast throws. id2 is parsed with Parser.ToInt32 and is the key
		/// handed to export.Delete.
		/// </summary>
		public Delete(FormInfo fi, ArrayList links, Export export, DataTable history, object id, object id2) {
			this.fi = fi;

			this.links = links;
			this.export = export;
			this.history = history;
			this.id = (int)id;
			this.id2 = Parser.ToInt32(id2);
		}

		public FormInfo FormInfo {
			get {
				return fi;
			}
		}

		public int ID {
			get {
				return id;
			}
		}

		public void Execute(Script script, DbCommand cmd) {
			// export is read even when no export applies, so it must not be null.
			if (export.ID != 0) export.Delete(id2);

			cmd.CommandText = "DELETE FROM " + fi.DbName + " WHERE id = " + id;
			cmd.ExecuteNonQuery();

			Synchronization.SaveDeleteHistoryAndSynchronize(fi, id, links, history, cmd, script.user, script.conn2);
		}

		public void Dispose() {
			if (export != null) {
				export.Dispose();
				export = null;
			}
			if (history != null) {
				history.Dispose();
				history = null;
			}
		}
	}

	internal class Insert {

		private FormInfo fi;

		private ArrayList links;
		private Export export;
		private DataTable newdata;

		public Insert(FormInfo fi, ArrayList links, Export export, DataTable newdata) {
			this.fi = fi;

			this.links = links;
			this.export = export;
			this.newdata = newdata;
		}

		/// <summary>
		/// Returns the id that DataSaver.Execute yields. temphistory is an empty clone of newdata
		/// with one blank row, and it serves as the previous state for both the export and the
		/// history.
		/// </summary>
		public int Execute(Script script, DbCommand cmd) {
			DataTable temphistory = newdata.Clone();
			temphistory.Rows.Add(temphistory.NewRow());
			if (export.ID != 0) export.Save(temphistory, newdata, script.conn2);

			int id = 0;
			// provede se zapis
			DataSaver saver = new DataSaver(fi.DbName, id, cmd);
			try {
				saver.Add(newdata.Rows[0]);
				id = saver.Execute();
			}
			catch (Exception e) {
				DravaTor.C.FormInfo.AnalyzeMaxLengthError(e, fi.ID, fi.DbName, newdata, script.user, script.conn2, true);
				throw e;
			}

			// Insert passes 0 as the first id where Update passes the row id twice. pform and pid
			// are read from the new row and parsed to ints.
			Synchronization.SaveHistoryAndSynchronize(fi.DbName, fi.DenyHistory, links, 0, id, Parser.ToInt32(newdata.Rows[0]["pform"]), Parser.ToInt32(newdata.Rows[0]["pid"]), temphistory, newdata, false, null, cmd, script.user, script.conn2);
			return id;
		}

		public void Dispose() {
			if (export != null) {
				export.Dispose();
				export = null;
			}
			if (newdata != null) {
				newdata.Dispose();
				newdata = null;
			}
		}
	}

	internal class Update {

		private FormInfo fi;

		private ArrayList links;
		private Export export;
		private DataTable history;
		private DataTable newdata;
		private string[] dbnames;
		private string[] aliases;

		/// <summary>
		/// dbnames and aliases are split on semicolons. Each dbnames entry must name a column of
		/// newdata, because Execute copies only those columns.
		/// </summary>
		public Update(FormInfo fi, ArrayList links, Export export, DataTable history, DataTable newdata, string dbnames, string aliases) {
			this.fi = fi;

			this.links = links;
			this.export = export;
			this.history = history;
			this.newdata = newdata;
			this.dbnames = dbnames.Split(';');
			this.aliases = aliases.Split(';');
		}

		public FormInfo FormInfo {
			get {
				return fi;
			}
		}

		public object this[string columnName] {
			get {
				return newdata.Rows[0][columnName];
			}
		}
		
		public string[] DbNames {
			get {
				return dbnames;
			}
		}
		
		public string[] Aliases {
			get {
				return aliases;
			}
		}

		public void Execute(Script script, DbCommand cmd) {
			if (export.ID != 0) export.Save(history, newdata, script.conn2);

			// newdata's first row must carry an int id, since the unboxing cast throws for any
			// other type.
			int id = (int)newdata.Rows[0]["id"];
			DataSaver saver = new DataSaver(fi.DbName, id, cmd);
			try {
				foreach (string name in dbnames) saver.Add(name, newdata.Rows[0][name]);
				saver.Execute();
			}
			catch (Exception e) {
				DravaTor.C.FormInfo.AnalyzeMaxLengthError(e, fi.ID, fi.DbName, newdata, script.user, script.conn2, true);
				throw e;
			}
			Synchronization.SaveHistoryAndSynchronize(fi.DbName, fi.DenyHistory, links, id, id, Parser.ToInt32(newdata.Rows[0]["pform"]), Parser.ToInt32(newdata.Rows[0]["pid"]), history, newdata, false, null, cmd, script.user, script.conn2);
		}

		public void Dispose() {
			if (export != null) {
				export.Dispose();
				export = null;
			}
			if (history != null) {
				history.Dispose();
				history = null;
			}
			if (newdata != null) {
				newdata.Dispose();
				newdata = null;
			}
		}
	}
}
