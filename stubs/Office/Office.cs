// Stand-in for the Office shared-library interop (the Office host programs are not installed
// here): only the enumeration the web app's Office automation passes.
namespace Office
{
	public enum MsoTriState { msoTrue = -1, msoFalse = 0, msoCTrue = 1, msoTriStateToggle = -3, msoTriStateMixed = -2 }
}
