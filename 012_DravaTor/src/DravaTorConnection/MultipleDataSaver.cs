using System;
using System.Collections;
using System.IO;
using System.Text;
using DravaTor.C;

namespace DravaTor
{
	/// <summary>
	/// A commit point in a MultipleDataSaver: what was queued before it is committed before the
	/// statements after it run.
	/// </summary>
	public class DbCommit
	{
	}

	/// <summary>
	/// Collects SQL statements and DataSavers and runs them together; files and folders queued
	/// for deletion go once the statements are saved.
	/// </summary>
	public class MultipleDataSaver
	{
		private ArrayList items = new ArrayList();
		private ArrayList files = new ArrayList();
		private ArrayList directories = new ArrayList();
		private StringBuilder errorLog;

		public void Add(string sql)
		{
			items.Add(sql);
		}

		public void Add(DataSaver saver)
		{
			items.Add(saver);
		}

		public void Add(DbCommit commit)
		{
			items.Add(commit);
		}

		public void AddFileToDelete(string path)
		{
			files.Add(path);
		}

		public void AddDirectoryToDelete(string path)
		{
			directories.Add(path);
		}

		public void Clear()
		{
			items.Clear();
			files.Clear();
			directories.Clear();
			errorLog = null;
		}

		/// <summary>
		/// The failed statements with their errors; null when nothing failed.
		/// </summary>
		public string ErrorLog
		{
			get { return errorLog == null ? null : errorLog.ToString(); }
		}

		private void LogError(object item, Exception ex)
		{
			if (errorLog == null)
				errorLog = new StringBuilder();
			errorLog.Append(item is DataSaver ? "DataSaver" : Parser.ToString(item));
			errorLog.Append("\r\n");
			errorLog.Append(ex.Message);
			errorLog.Append("\r\n");
		}

		private void Run(object item, DbCommand cmd)
		{
			if (item is DataSaver)
				((DataSaver)item).ExecuteWith(cmd);
			else
			{
				cmd.CommandText = (string)item;
				cmd.ExecuteNonQuery();
			}
		}

		public void Execute(DbConnection conn)
		{
			DbCommand cmd = new DbCommand(conn);
			try
			{
				Execute(cmd);
			}
			finally
			{
				cmd.Dispose();
			}
		}

		/// <summary>
		/// Runs everything in one transaction: the one open on the command or its connection if
		/// there is one (the caller commits it and deletes the files), else a new one that is committed here, at each
		/// DbCommit and at the end, after which the queued files are deleted. On an error the
		/// new transaction is rolled back, the error is in ErrorLog and is thrown again.
		/// </summary>
		public void Execute(DbCommand cmd)
		{
			bool own = (cmd.Transaction == null || cmd.Transaction.Connection == null) && cmd.Connection.ActiveTransaction == null;
			if (own)
				cmd.Transaction = cmd.Connection.BeginTransaction();
			cmd.CommandTimeout = 0;
			object current = null;
			try
			{
				foreach (object item in items)
				{
					current = item;
					if (item is DbCommit)
					{
						if (own)
						{
							cmd.Transaction.Commit();
							cmd.Transaction = cmd.Connection.BeginTransaction();
						}
						continue;
					}
					Run(item, cmd);
				}
				if (own)
					cmd.Transaction.Commit();
			}
			catch (Exception ex)
			{
				LogError(current, ex);
				if (own)
					cmd.Transaction.Rollback();
				throw;
			}
			if (own)
				DeleteFiles();
		}

		public void Execute_IgnoreErrors(DbConnection conn)
		{
			DbCommand cmd = new DbCommand(conn);
			try
			{
				Execute_IgnoreErrors(cmd);
			}
			finally
			{
				cmd.Dispose();
			}
		}

		/// <summary>
		/// Runs the statements one by one outside any new transaction, going on past failures,
		/// which are collected in ErrorLog; then deletes the queued files.
		/// </summary>
		public void Execute_IgnoreErrors(DbCommand cmd)
		{
			cmd.CommandTimeout = 0;
			foreach (object item in items)
			{
				if (item is DbCommit)
					continue;
				try
				{
					Run(item, cmd);
				}
				catch (Exception ex)
				{
					LogError(item, ex);
				}
			}
			DeleteFiles();
		}

		/// <summary>
		/// Deletes the queued files and folders (with their contents); what cannot be deleted
		/// stays.
		/// </summary>
		public void DeleteFiles()
		{
			foreach (string path in files)
			{
				try
				{
					File.Delete(path);
				}
				catch
				{
				}
			}
			foreach (string path in directories)
			{
				try
				{
					Directory.Delete(path, true);
				}
				catch
				{
				}
			}
			files.Clear();
			directories.Clear();
		}
	}
}
