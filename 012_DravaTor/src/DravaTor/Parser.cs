namespace DravaTor
{
	/// <summary>
	/// The name DravaTor.Parser that pages outside DravaTor.C use; everything is in C.Parser.
	/// </summary>
	public class Parser : C.Parser
	{
	}
}
