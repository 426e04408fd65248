// Stand-in for the CDO (Collaboration Data Objects) COM library, a Windows component that is not
// present here: creating MessageClass fails as COM does for a class that is not registered, so
// the page runs up to that point and takes its own error path. Only the members it calls.
using System.Runtime.InteropServices;

namespace CDO
{
	public interface IBodyPart { }

	public interface Message
	{
		string Subject { get; set; }
		string HTMLBody { get; set; }
		IBodyPart AddAttachment(string url, string userName, string password);
		ADODB._Stream GetStream();
	}

	/// <summary>The CDO message object: not registered here.</summary>
	public class MessageClass : Message
	{
		public MessageClass()
		{
			throw new COMException("CDO is not installed here: class not registered", unchecked((int)0x80040154));
		}
		public string Subject { get; set; }
		public string HTMLBody { get; set; }
		public IBodyPart AddAttachment(string url, string userName, string password) { return null; }
		public ADODB._Stream GetStream() { return null; }
	}
}
