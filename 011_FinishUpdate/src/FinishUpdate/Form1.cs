/*
 * Finishes an update: Main reads the language setting from Config\DefaultLanguage.txt under the
 * current directory (minus a trailing \bin), replaces Update.exe and ICSharpCode.SharpZipLib.dll
 * with pending .new copies, shows a completion message unless /j is given, then requests each /url
 * address. The form is an empty designer shell, and Main calls the static helpers.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Threading;

namespace FinishUpdate
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Form1()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		private void InitializeComponent() 
		{
			//
			// Form1
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.Name = "Form1";
			this.Text = "Form1";
		}

		public static void UpdateFile(string path)
		{
			// For example, Update.exe pairs with Update.new in the same folder.
			string newpath=Path.ChangeExtension(path,"new");

			if( !File.Exists(path) || !File.Exists(newpath) )
				return;

			bool copied=false;
			// A failed copy is retried up to ten times, one second apart, and .new is deleted only
			// after a success, so a failed run leaves it for a later attempt.
			for( int i=0 ; i<10 ; i++ )
			{
				try
				{
					File.Copy(newpath,path,true);
					copied=true;
				}
				catch
				{
					Thread.Sleep(1000);
					continue;
				}
				break;
			}

			if( copied )
				File.Delete(newpath);
		}

		/// <summary>
		/// Provedení kroků potřebných pro dokončení aktualizace
		/// Kroky:
		/// - aktualizace vlastních souborů
		/// - zobrazení zprávy o dokončení aktualizace
		/// - nahlášení ke statistikám v internetové databázi
		/// </summary>

		[STAThread]
		static void Main(string[] args)
		{
			// Zjištění jazyka
			string CurDir=Directory.GetCurrentDirectory();
			int i2=CurDir.ToLower().LastIndexOf("\\bin");
			// This matches only when \bin ends the path: for C:\App\bin (length 10, index 6)
			// CurDir becomes C:\App.
			if( i2==CurDir.Length-4 )
				CurDir=CurDir.Substring(0,i2);
			string mLang=ReadFile(CurDir+"\\Config\\DefaultLanguage.txt");

			//***************************************************
			//			Aktualizace spoušťových modulů
			string[] filelist={"Update.exe","ICSharpCode.SharpZipLib.dll"};
			// These paths use the unmodified current directory, not CurDir.
			for( i2=0 ; i2<filelist.Length ; i2++ )
				UpdateFile(Directory.GetCurrentDirectory()+"\\"+filelist[i2]);

			//***************************************************
			//			Kontrola parametrů
			bool job=false;
			string url="";
			for( i2=0 ; i2<args.Length ; i2++ )
			{
				if( args[i2].ToLower()=="/j" || args[i2].ToLower()=="-j" )
					job=true;
				// The value is taken only when another argument follows, and a later /url
				// overrides an earlier one.
				if( ( args[i2].ToLower()=="/url" || args[i2].ToLower()=="-url" ) && i2+1<args.Length )
					url=args[i2+1];
			}

			//***************************************************
			//			Zobrazení zprávy o dokončení
			if( !job )
				MessageBox.Show(
					Dictionary.Get("Aktualizace byla úspěšně dokončena.",
					"Update finished successfully.",
					"Die Aktualisierung wurde erfolgreich abgeschlossen.",
					"Actualisation accomplie avec succ&egrave;s",
					mLang),
					"NET Pelnerix Update");

			//***************************************************
			//			Nahlášení do statistik
			if( url!="" )
			{
				string[] urls=url.Split(';');
				for( i2=0 ; i2<urls.Length ; i2++ )
				{
					try
					{
						System.Net.WebRequest wr=System.Net.WebRequest.Create(urls[i2]);
						// A timeout of -1 waits indefinitely, and the empty catch lets the
						// remaining addresses still be requested after a failure.
						wr.Timeout=-1;
						StreamReader sr=new StreamReader(wr.GetResponse().GetResponseStream());
						sr.ReadToEnd();
						sr.Close();
					}
					catch
					{
					}
				}
			}
		}

		public static string ReadFile(string path)
		{
			try
			{
				StreamReader sr=new StreamReader(path,System.Text.Encoding.Default);
				string temp=sr.ReadToEnd();

				sr.Close();

				return temp;
			}
			catch
			{
				// A missing or unreadable file yields an empty string.
				return "";
			}
		}
	}
}
