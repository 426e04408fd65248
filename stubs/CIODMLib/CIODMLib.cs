// Stand-in for the Windows Indexing Service administration COM library (CIODMLib), a host service
// that is not present here: creating AdminIndexServerClass fails as COM does for a class that is
// not registered, so 008_Installer takes its own "Indexing Service is not running" path. Only the
// members the installer calls.
using System.Runtime.InteropServices;

namespace CIODMLib
{
	public interface ICatAdm
	{
		object AddScope(string path, bool exclude, object alias, object logon);
	}

	public interface AdminIndexServer
	{
		bool IsRunning();
		bool Start();
		bool Stop();
		object GetCatalogByName(string name);
		object AddCatalog(string name, string location);
		void RemoveCatalog(string name, object delDirectory);
	}

	/// <summary>The Indexing Service administration object: not registered here.</summary>
	public class AdminIndexServerClass : AdminIndexServer
	{
		public AdminIndexServerClass()
		{
			throw new COMException("Indexing Service is not installed here: class not registered", unchecked((int)0x80040154));
		}
		public bool IsRunning() { return false; }
		public bool Start() { return false; }
		public bool Stop() { return false; }
		public object GetCatalogByName(string name) { return null; }
		public object AddCatalog(string name, string location) { return null; }
		public void RemoveCatalog(string name, object delDirectory) { }
	}
}
