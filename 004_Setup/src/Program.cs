/*
 * With /createcatalog plus a virtual directory and language, or /removecatalog plus one argument,
 * runs that catalog step headless against the current directory; any other arguments open the
 * setup dialog.
 */
using System;
using System.Windows.Forms;

namespace Setup
{
	static class Program
	{
        [STAThread]
		static void Main(string[] args)
		{
			if ( args.Length == 3 && args[0]=="/createcatalog" )
			{
				Installer.Setup.Install(false, 0, "", "", args[1], System.IO.Directory.GetCurrentDirectory(), args[2], false, false, true, false, false, false, false, Environment.MachineName, Environment.UserDomainName, false, false, false, false);
				return;
			}
			if ( args.Length == 2 && args[0]=="/removecatalog" )
			{
				Installer.Setup.RemoveCatalog(false, System.IO.Directory.GetCurrentDirectory(), args[1]);
				return;
			}
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
		}
	}
}
