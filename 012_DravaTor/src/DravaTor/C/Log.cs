/*
 * Appends timestamped lines to Logs\<filename>.log under Config.RootPath. A Log instance writes
 * the request URL when it is built, then counter or value lines, but only when log was true. Write
 * goes to a fixed file instead.
 */
using System;
using System.Web;
using System.Diagnostics;
using System.Text;

namespace DravaTor.C
{
  public class Log
  {
    private string filename;
    private bool log;
    private int n = 0;

    public Log(string filename, bool log)
    {
      // This is an assignment, not a comparison. filename is stored only when log is true, and
      // only then is it ever read.
      if (this.log = log)
      {
        // Needs HttpContext.Current, so a logging instance can only be created during a web
        // request.
        WriteToLogsDirectory(this.filename = filename, HttpContext.Current.Request.Url.ToString());
      }
    }
    public void WriteLine()
    {
      if (log)
      {
        n++;
        WriteToLogsDirectory(filename, n.ToString());
      }
    }
    public void WriteLine(object value)
    {
      if (log)
      {
        WriteToLogsDirectory(filename, Parser.ToString(value));
      }
    }
    public static void WriteToLogsDirectory(string filename, string value)
    {
      try
      {
        // Write failures are swallowed, so logging never breaks the caller.
        Files.WriteLine(Config.RootPath
        + "Logs\\" + filename + ".log", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + value);
      }
      catch { }
    }

    public static void Write(params object[] args)
    {
      System.Text.StringBuilder sb = new StringBuilder();
      for (int i = 0; i < args.Length; i++)
      {
        if (sb.Length != 0) sb.Append(", ");
        sb.Append(args[i]);
      }

      // This call is not wrapped in try, so a write error reaches the caller.
      Files.WriteLine(@"C:\DravaTor\nglog.txt", sb.ToString());
    }
    public static void WriteMemory(int n)
    {
      Process me = Process.GetCurrentProcess();      
      Write(me.ProcessName, n, Files.Size(me.PrivateMemorySize));
    }
  }
}
