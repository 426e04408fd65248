/*
 * Opens an Excel workbook through the Jet OLE DB provider, lists its sheets and loads one sheet
 * whole into a DataSet. Each constructor runs Init1 to read the sheet list, picks a table name,
 * then runs Init2 to fill the data and prepare a command on the same connection.
 */
using System;
using System.Data;
using System.Data.OleDb;

namespace DravaTor.C
{
	public class Excel_ADO
	{	
		private OleDbConnection conn;
		private OleDbDataAdapter Da;
		private OleDbCommand cmd;

		private DataTable tables = new DataTable();
		private DataSet dataset = new DataSet();

		private string path, tableName;

		private void Init1()
		{
			conn = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source="+ path +";Extended Properties=Excel 8.0");
			conn.Open();
			tables = Conn.Tables(conn);
			conn.Close();
		}

		private void Init2()
		{
			// Removes closing brackets so the name cannot end the bracket quoting early; a null
			// name passes through unchanged.
			string safeTableName = tableName == null ? tableName : tableName.Replace("]", "");
			Da = new OleDbDataAdapter("SELECT * FROM ["+ safeTableName +"]", conn);
			Da.Fill(dataset);

			cmd = new OleDbCommand();
			cmd.Connection = conn;
		}

		public Excel_ADO(string path)
		{
			this.path = path;
			Init1();
			tableName = tables.Rows[0][0].ToString();
			Init2();
		}

		public Excel_ADO(string path, string tabledbname)
		{
			this.path = path;
			Init1();
			this.tableName = tabledbname;
			Init2();
		}

		public OleDbConnection Connection
		{
			get { return conn;}
		}

		public OleDbCommand Command
		{
			get { return cmd; }
		}

		public DataTable Tables
		{
			get { return tables; }
		}

		public DataTable Table
		{
			get  {  return dataset.Tables[0]; }
		}
	}
}
