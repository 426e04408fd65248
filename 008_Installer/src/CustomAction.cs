using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;

namespace Installer
{
	/// <summary>
	/// Summary description for CustomAction.
	/// </summary>
	[RunInstaller(true)]
	public class CustomAction : System.Configuration.Install.Installer
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public CustomAction()
		{
			// This call is required by the Designer.
			InitializeComponent();
			// Mono's installutil gives its installers no context: the parameters (name=value) are
			// then read from its command line. Windows' installutil replaces this context with its own.
			this.Context = new InstallContext(null, System.Environment.GetCommandLineArgs());
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		public override void Install(IDictionary savedState)
		{
			base.Install (savedState);

			// Import is off only when "importusers" arrives as an empty string; a missing key
			// gives null, which differs from "" and so turns import on.
			Setup.Install(this.Context.Parameters["dir"], this.Context.Parameters["vdir"], this.Context.Parameters["language"], this.Context.Parameters["importusers"]!="", false, false);
		}

		public override void Uninstall(IDictionary savedState)
		{
			base.Uninstall (savedState);

			// Only "dir" is passed back here; the web folder, language and import choice used at
			// install are not.
			Setup.Uninstall(this.Context.Parameters["dir"]);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		}
		#endregion
	}
}
