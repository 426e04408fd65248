/*
 * Downloads and applies updates from a Windows Forms dialog to the application folder, which is
 * the current directory with any trailing \bin removed. The constructor reads the language and
 * tester settings and the /j flag. Clicking the button, or activating the form in job mode, runs
 * Go on a worker thread. Go fetches missing DLLs and compares the local version text with the
 * server's; on a mismatch it downloads and unpacks the package, reads a url from the database and
 * launches FinishUpdate.exe. Download shares the skip flag with the button and the Closed handler,
 * and every control update goes through BeginInvoke.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Diagnostics;
using System.Threading;
using System.Data.SqlClient;
using ICSharpCode.SharpZipLib.Zip;

namespace Update
{
	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label lblInfo;
		private System.Windows.Forms.Label lblSize;
		private System.Windows.Forms.Label lblBytesReceived;
		private System.Windows.Forms.Label lblSize_;
		private System.Windows.Forms.Label lblBytesReceived_;
		private System.Windows.Forms.Button btGo;
		private System.Windows.Forms.GroupBox gb;

		/// <summary>
		/// When Config\Tester.txt exists, the server files version2.txt and netgenium2.zip are used
		/// instead of the plain ones.
		/// </summary>
		private bool tester;
		/// <summary>
		/// Set by a /j or -j argument: the update starts on activation with no click, errors close
		/// the form instead of showing a message box, and -j is passed on to FinishUpdate.exe.
		/// </summary>
		private bool job;
		/// <summary>
		/// Polled by Download between 4096-byte chunks; set by Cancel or by closing the form, reset
		/// at the start of each Download.
		/// </summary>
		private bool skip;
		private string dir;
		private string lng;
		
		public Form1(string[] args)
		{
			InitializeComponent();

			dir=Directory.GetCurrentDirectory();
			// "\bin" is four characters, so the match must sit at the very end. For example
			// "C:\App\Bin" becomes "C:\App", while "C:\bin\App" stays as it is.
			int i=dir.ToLower().LastIndexOf("\\bin");
			if (i==dir.Length-4) dir=dir.Substring(0,i);

			// ReadFile yields "" if the file is missing, and that value is still handed to every
			// Dictionary call as lng.
			lng=ReadFile(dir+"\\Config\\DefaultLanguage.txt");

			Reset();

			gb.Text=Dictionary.Get("Vítejte","Welcome","Willkommen","Bienvenue", lng);
			lblInfo.Text=Dictionary.Get(
				"Zde najdete vždy nejnovější verzi systému NET Pelnerix. Po stažení aktuální verze z Internetu bude automaticky provedena aktualizace.",
				"Get the latest version of NET Pelnerix. When the download is complete your NET Pelnerix will be updated automatically.",
				"Hier erhalten Sie immer die aktuellste Version von NET Pelnerix. Nach dem Download wird NET Pelnerix automatisch aktualisiert.",
				"Voici la version la plus récente de NET Pelnerix. Votre logiciel sera automatiquement actualisé quand le téléchargement de la nouvelle version est fini.",
				lng);
			lblSize.Text=Dictionary.Get("Velikost:","File size:","Grösse:","Taille:", lng);
			lblBytesReceived.Text=Dictionary.Get("Přijato bytů:","Bytes received:","Empfangen:","Nombre d'octets:", lng);
			btGo.Text=Dictionary.Update(lng);
			
			tester=File.Exists(dir+"\\Config\\Tester.txt");
			
			for (i=0; i<args.Length; i++)
			{
				if (args[i].ToLower()=="/j" || args[i].ToLower()=="-j")
				{
					job=true;
					break;
				}
			}
		}

		/// <summary>
		/// Restores the idle display: unknown size, zero bytes and an empty progress bar. It is
		/// called at startup and, through BeginInvoke, after a failed update.
		/// </summary>
		private void Reset()
		{
			lblSize_.Text=Dictionary.Get("Neznámá velikost","Unknown size","Grösse unbekannt","Taille inconnue", lng);
			lblBytesReceived_.Text="0b";
			panel.Width=0;
		}

		protected override void Dispose(bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.gb = new System.Windows.Forms.GroupBox();
			this.lblInfo = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.lblSize = new System.Windows.Forms.Label();
			this.lblSize_ = new System.Windows.Forms.Label();
			this.lblBytesReceived = new System.Windows.Forms.Label();
			this.lblBytesReceived_ = new System.Windows.Forms.Label();
			this.btGo = new System.Windows.Forms.Button();
			this.panel = new System.Windows.Forms.Panel();
			this.gb.SuspendLayout();
			this.SuspendLayout();
			// 
			// gb
			// 
			this.gb.BackColor = System.Drawing.SystemColors.Control;
			this.gb.Controls.Add(this.lblInfo);
			this.gb.Controls.Add(this.panel1);
			this.gb.Controls.Add(this.lblSize);
			this.gb.Controls.Add(this.lblSize_);
			this.gb.Controls.Add(this.lblBytesReceived);
			this.gb.Controls.Add(this.lblBytesReceived_);
			this.gb.Location = new System.Drawing.Point(8, 8);
			this.gb.Name = "gb";
			this.gb.Size = new System.Drawing.Size(472, 104);
			this.gb.TabIndex = 0;
			this.gb.TabStop = false;
			// 
			// lblInfo
			// 
			this.lblInfo.Location = new System.Drawing.Point(8, 24);
			this.lblInfo.Name = "lblInfo";
			this.lblInfo.Size = new System.Drawing.Size(456, 32);
			this.lblInfo.TabIndex = 1;
			this.lblInfo.Text = "lblInfo";
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.SystemColors.ControlText;
			this.panel1.Location = new System.Drawing.Point(8, 48);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(0, 16);
			this.panel1.TabIndex = 2;
			// 
			// lblSize
			// 
			this.lblSize.Location = new System.Drawing.Point(8, 64);
			this.lblSize.Name = "lblSize";
			this.lblSize.Size = new System.Drawing.Size(104, 16);
			this.lblSize.TabIndex = 4;
			this.lblSize.Text = "lblSize";
			// 
			// lblSize_
			// 
			this.lblSize_.Location = new System.Drawing.Point(112, 64);
			this.lblSize_.Name = "lblSize_";
			this.lblSize_.Size = new System.Drawing.Size(136, 16);
			this.lblSize_.TabIndex = 6;
			this.lblSize_.Text = "lblSize_";
			// 
			// lblBytesReceived
			// 
			this.lblBytesReceived.Location = new System.Drawing.Point(8, 80);
			this.lblBytesReceived.Name = "lblBytesReceived";
			this.lblBytesReceived.Size = new System.Drawing.Size(104, 16);
			this.lblBytesReceived.TabIndex = 5;
			this.lblBytesReceived.Text = "lblBytesReceived";
			// 
			// lblBytesReceived_
			// 
			this.lblBytesReceived_.Location = new System.Drawing.Point(112, 80);
			this.lblBytesReceived_.Name = "lblBytesReceived_";
			this.lblBytesReceived_.Size = new System.Drawing.Size(136, 16);
			this.lblBytesReceived_.TabIndex = 7;
			this.lblBytesReceived_.Text = "lblBytesReceived_";
			// 
			// btGo
			// 
			this.btGo.BackColor = System.Drawing.SystemColors.Control;
			this.btGo.Location = new System.Drawing.Point(376, 120);
			this.btGo.Name = "btGo";
			this.btGo.Size = new System.Drawing.Size(104, 24);
			this.btGo.TabIndex = 0;
			this.btGo.Click += new System.EventHandler(this.btGo_Click);
			// 
			// panel
			// 
			this.panel.BackColor = System.Drawing.SystemColors.Desktop;
			this.panel.Location = new System.Drawing.Point(8, 120);
			this.panel.Name = "panel";
			this.panel.Size = new System.Drawing.Size(360, 24);
			this.panel.TabIndex = 3;
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(490, 152);
			this.Controls.Add(this.gb);
			this.Controls.Add(this.panel);
			this.Controls.Add(this.btGo);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "Form1";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "NET Pelnerix Update";
			this.Closed += new System.EventHandler(this.Form1_Closed);
			this.Activated += new System.EventHandler(this.Form1_Activated);
			this.gb.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Windows Forms needs the UI thread to be single-threaded apartment.
		/// </summary>
		[STAThread]
		static void Main(string[] args) 
		{
			Application.Run(new Form1(args));
		}

		private void Form1_Activated(object sender, System.EventArgs e)
		{
			if (job) Start();
		}

		private void Form1_Closed(object sender, System.EventArgs e)
		{
			skip=true;
		}

		/// <summary>
		/// The same button serves as Cancel while Go runs, recognised by its current text;
		/// cancelling only sets skip and lets the running download stop itself.
		/// </summary>
		private void btGo_Click(object sender, System.EventArgs e)
		{
			if (btGo.Text==Dictionary.Cancel(lng))
			{
				skip=true;
				return;
			}
			Start();
		}

		private void Start()
		{
			// A separate thread keeps the dialog responsive during downloads; Go must therefore
			// touch controls only through BeginInvoke.
			Thread th=new Thread(new ThreadStart(Go));
			th.Start();
		}

		private void Go()
		{
			BeginInvoke(new MethodInvoker(delegate
			{
				btGo.Text=Dictionary.Cancel(lng);
				btGo.Refresh();
			}));
			
			bool exitapp=false;
			bool dllpresent=false;
			
			try
			{
				//control if all netgenium dll files are present
				string[] dlls=new string[]{"adodb.dll","DundasWebChart.dll","Interop.CDO.dll","Interop.Excel.dll","Interop.Office.dll","Interop.VBIDE.dll","Interop.Word.dll","Mediachase.Web.UI.WebControls.dll"};

				// Each missing DLL is downloaded into bin; dllpresent records that something was
				// fetched, so an up-to-date version does not count as a failed attempt.
				for (int i=0; i<dlls.Length; i++)
				{
					//if a dll is missing, download it
					if (!File.Exists(dir+"\\bin\\"+dlls[i]))
					{
						Download(dlls[i]);
						dllpresent=true;
					}
				}
					
				//control the version of www file and the local version
				bool versionok=false;
				try
				{
					// The comparison is exact text, line endings included. If the server cannot be
					// reached, the exception is swallowed, versionok stays false and the full
					// package is downloaded.
					versionok=(ReadFile(dir+"\\Config\\Version.txt")==GetPage("http://updates.example/download/"+(tester ? "version2.txt" : "version.txt")));
				}
				catch {}
				
				if (versionok)
				{
					exitapp=true;
					// Throwing sends the message to the catch block. exitapp is already true
					// there, so the form closes after the message box, or silently in job mode.
					if (!dllpresent) throw new Exception(Dictionary.Get("Vaše verze systému NET Pelnerix je aktuální. Doporučujeme Vám zopakovat tuto akci později.","Your current version of NET Pelnerix is up-to-date. Please try to update your NET Pelnerix later.","Ihre Version von NET Pelnerix ist aktuell. Bitte versuchen Sie es später.","Votre version du NET Pelnerix est la plus récente. Vous &ecirc;tes priés de réessayer l'actualisation plus tard.", lng));
				}
				else
				{
					Download(tester ? "netgenium2.zip" : "netgenium.zip");
					
					//select url
					string url="";
					try
					{
						string cs="";
						StreamReader sr=new StreamReader(dir+"\\Config\\ConnectionString.txt",System.Text.Encoding.Default);
						cs=sr.ReadToEnd();
						sr.Close();
						SqlConnection c=new SqlConnection(cs);
						c.Open();
						// Any query failure leaves url empty, and FinishUpdate.exe still starts.
						try {url=new SqlCommand("SELECT [url] FROM [scompanies] WHERE [id] = 1",c).ExecuteScalar().ToString();}
						catch {}
						c.Close();
						c.Dispose();
					}
					catch {}
					
					//Start FinishUpdate.exe
					string urlarg="\""+url.Replace("\"","")+"\"";
					try
					{
						// FinishUpdate.exe is looked up in the working directory itself, not in
						// dir.
						if (job) Process.Start(Directory.GetCurrentDirectory()+"\\FinishUpdate.exe","-j -url "+urlarg);
						else Process.Start(Directory.GetCurrentDirectory()+"\\FinishUpdate.exe","-url "+urlarg);
					}
					catch {}
					
					exitapp=true;
				}
			}
			catch (Exception ex)
			{
				if (!job) MessageBox.Show(ex.Message,"NET Pelnerix Update");
				else exitapp=true;
				if (IsHandleCreated) BeginInvoke(new MethodInvoker(Reset));
			}
			
			//the controls belong to the window's thread; once the window is closed they are gone
			if (IsHandleCreated) BeginInvoke(new MethodInvoker(delegate
			{
				if (exitapp) Close();
			
				btGo.Text=Dictionary.Update(lng);
				btGo.Refresh();
			}));
		}
		
		private void Download(string filename)
		{
			skip=false;

			// Every file comes from the same download folder on the server; a missing file or HTTP
			// error throws out of Download into Go's catch.
			WebRequest myWebRequest=WebRequest.Create("http://updates.example/download/"+filename);
			WebResponse myWebResponse=myWebRequest.GetResponse();
			
			int filesize=(int)myWebResponse.ContentLength;
			if (IsHandleCreated) BeginInvoke(new MethodInvoker(delegate
			{
				lblSize_.Text=FileSize(filesize);
				lblBytesReceived_.Text="0b";
				panel.Width=0;
				gb.Refresh();
			}));

			//download
			string tmpfile=Path.GetTempFileName();
			// The data goes to a temporary file first, so a cancelled transfer never touches the
			// installed files.
			FileStream fs = new FileStream(tmpfile , FileMode.OpenOrCreate, FileAccess.Write);
			Stream ReceiveStream = myWebResponse.GetResponseStream();
			double receivedBytes = 0;
			byte[] buffer = new byte[4096];
			int bytesSize = 0;
		
			while (true) 
			{
				if (skip) break;
				bytesSize = ReceiveStream.Read(buffer, 0, buffer.Length);      
				if (bytesSize<=0) break;
				fs.Write (buffer, 0, bytesSize);
				receivedBytes += bytesSize;        
				if (IsHandleCreated) BeginInvoke(new MethodInvoker(delegate
				{
					lblBytesReceived_.Text=FileSize(receivedBytes)+" ("+Math.Round((receivedBytes/filesize)*100)+"%)"; 
					// 360 is the full width of the progress panel. For example, 2048 of 8192 bytes
					// gives 25% and a width of 90.
					panel.Width=(int)((receivedBytes/filesize)*360);
					gb.Refresh();
				}));
			}
			ReceiveStream.Close();
			fs.Close();
			myWebResponse.Close();
		
			//unzip
			if (!skip)
			{
				if (filename.ToLower()=="netgenium.zip" || filename.ToLower()=="netgenium2.zip")
				{
					ZipInputStream zipstream = new ZipInputStream(System.IO.File.OpenRead(tmpfile));
					// The trailing backslash stops a sibling such as C:\App2 from matching
					// C:\App\.
					string basepath=Path.GetFullPath(dir).TrimEnd('\\')+"\\";
					ZipEntry zipentry;
					while ((zipentry=zipstream.GetNextEntry())!=null)
					{
						if (!(zipentry.Name==""|zipentry.Name==null))
						{
							string path=Path.GetFullPath(dir+"\\"+zipentry.Name.Replace("/","\\"));
							// Entries whose resolved path leaves dir, for example through "..\",
							// are skipped. The second test admits an entry that resolves to dir
							// itself.
							if (!path.StartsWith(basepath, StringComparison.OrdinalIgnoreCase) && !String.Equals(path+"\\", basepath, StringComparison.OrdinalIgnoreCase)) continue;
							if (zipentry.IsDirectory) Directory.CreateDirectory(path);
							else
							{
								string dirname=Path.GetDirectoryName(path);
								if (!Directory.Exists(dirname)) Directory.CreateDirectory(dirname);

								try
								{
									// An error on one file is swallowed, so extraction continues
									// with the next entry.
									fs=File.Create(path);
									buffer=new byte[4096];
									while (true)
									{
										bytesSize=zipstream.Read(buffer, 0, buffer.Length);
										if (bytesSize<=0) break;
										fs.Write(buffer,0,bytesSize);
									}
									fs.Close();
								}
								catch {}
							}
						}
					}
					zipstream.Close();
				}
				else
				{
					// Files other than the packages are copied into bin, replacing any older copy.
					File.Copy(tmpfile, dir+"\\bin\\"+filename, true);
				}
			}

			File.Delete(tmpfile);
		}

		/// <summary>
		/// Returns the file length in bytes, or 0 when the file cannot be opened.
		/// </summary>
		private int FileSize(string path)
		{
		  try
		  {
			FileStream fs=new FileStream(path,FileMode.Open);
			int i=(int)fs.Length;
			fs.Close();
			return i;
		  }
		  catch
		  {
			return 0;
		  }
		}
	
		/// <summary>
		/// Values are rounded to two decimals; 1536 gives "1.5 kB" and 1048576 gives "1 MB". Only
		/// NaN falls through to "".
		/// </summary>
		private string FileSize(double n)
		{
			if (n<1024) return n+" b";
			if (n>=1024 & n<1048576) return Math.Round(n/1024,2)+" kB";
			if (n>=1048576) return Math.Round(n/1048576,2)+" MB";
			return "";
		}
	
		/// <summary>
		/// Returns the whole response body as text; network and HTTP errors propagate to the
		/// caller.
		/// </summary>
		public static string GetPage(string url)
		{
		  WebRequest request=WebRequest.Create(url);
		  StreamReader sr=new StreamReader(request.GetResponse().GetResponseStream());
		  string s=sr.ReadToEnd();
		  sr.Close();
		  return s;
		}

		/// <summary>
		/// Any failure, such as a missing file, yields "" instead of an exception.
		/// </summary>
		public static string ReadFile(string path)
		{
		  try
		  {
			StreamReader sr=new StreamReader(path,System.Text.Encoding.Default);
			string s=sr.ReadToEnd();
			sr.Close();
			return s;
		  }
		  catch
		  {
			return "";
		  }
		}
	}
}
