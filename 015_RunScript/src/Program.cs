/*
 * Runs one stored script, picked by the numeric ID in the first argument, against the database
 * named by the connection string in the config file. It opens two connections on that string,
 * loads settings, simulates user 0 and sets the thread culture before building the script. A
 * script with commands runs and writes its updates in one transaction on the first connection.
 * Both connections close at the end.
 */
using System;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Globalization;
using System.Threading;

using DravaTor;
using NG = DravaTor;
using C = DravaTor.C;

namespace RunScript
{
	class Program
	{
		static void Main(string[] args)
		{
			System.Console.WriteLine("NET Genium Run Script Utility");
      System.Console.WriteLine("Copyright (C) Example Software s.r.o. 2003-2009. All rights reserved.");
      System.Console.WriteLine();

      // Zjisteni vstupniho parametru
      if (args.Length == 0)
      {
        System.Console.WriteLine("Usage: RunScript.exe <ID>");
        return;
      }

      // Priprava promennych
      string connectionStringFileName = System.Config.RootPath + @"Config\ConnectionString.txt";

      // Kontrola
      if (!File.Exists(connectionStringFileName))
      {
        System.Console.WriteLine("The system cannot find the file '" + connectionStringFileName + "'!");
        return;
      }

      // Priprava connectionString
      DbConnection db = new DbConnection(C.Files.Read(connectionStringFileName));

      // A failed open prints a message and exits before the second connection is created.
      try
      {
        db.Open();
      }

      catch
      {
        System.Console.WriteLine("The system cannot open the NET Genium database!");
        return;
      }

      System.Console.WriteLine("Please wait...");

      // Dalsi pripojeni k DB
      DbConnection db2 = new DbConnection(db.ConnectionString);
      // This opens on the same connection string without a catch, and the script is given both
      // connections.
      db2.Open();

      // Nacist nastaveni
      C.Settings settings = C.Settings.Get(db);

      // Simulace uzivatele
      C.User u = new C.User(0, settings, true, db);

      // Datovy format
      Thread.CurrentThread.CurrentCulture = C.Parser.DateCulture;

      // Registrace uzivatele
      db.Register(null, null, null, null, u);

      // Priprava skriptu
      C.Script s = new C.Script(0, C.Script.Vf2N(C.Parser.ToInt32(args[0])), settings.Synchro, null, u, db, db2);

      // Ma skript prikazy?
      if (s.Commands.Rows.Count != 0)
      {
        // The flag only suppresses the success message: scheduled scripts and synchro still run
        // after a rollback.
        bool error = false;

        // Priprava spusteni
        DbCommand cm = new DbCommand(db);
        // Execute and UpdateDatabase share this transaction, so they commit or roll back together.
        cm.Transaction = db.BeginTransaction();

        // Spusteni
        try
        {
          s.Execute(null, cm, null, null, null);
          s.UpdateDatabase(cm);
          cm.Transaction.Commit();
        }

        catch (Exception ex)
        {
          cm.Transaction.Rollback();
          error = true;

          // Each "<br>" becomes char 8 so Split can cut on one character, e.g. "A<br>B" prints A
          // and B on two lines.
          string[] message = ex.Message.Replace("<br>", Convert.ToChar(8).ToString()).Split(Convert.ToChar(8));
          
          foreach (string line in message)
          {
            System.Console.WriteLine(line);
          }
        }

        // Odstraneni command
        cm.Dispose();

        // Spusteni naplanovanych skriptu
        s.ExecuteScheduledScripts();

        // Hlaseni dokonceni
        if (!error) System.Console.WriteLine("The script finished successfully...");

        // Volani synchro
        C.SynchroThread synchro = new C.SynchroThread("RunScript.exe", u, db);
        synchro.Start();
      }

      // Prazdny skript
      else
      {
        // This is reached when the script has no command rows, and both connections are still
        // closed afterwards.
        System.Console.WriteLine("The script is empty or does not exist.");
      }

      // Uzavreni db2
      db2.Close(); db2.Dispose();

      // Uzavreni db
      db.Close(); db.Dispose();
		}
	}
}
