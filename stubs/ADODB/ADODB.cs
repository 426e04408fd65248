// Stand-in for the ADODB COM library (Windows' data access components, not present here): the
// stream interface CDO hands out; only the members the web app calls.
namespace ADODB
{
	public enum SaveOptionsEnum { adSaveCreateNotExist = 1, adSaveCreateOverWrite = 2 }

	public interface _Stream
	{
		void SaveToFile(string fileName, SaveOptionsEnum options);
	}
}
