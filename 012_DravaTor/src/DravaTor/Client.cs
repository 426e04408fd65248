namespace DravaTor
{
	/// <summary>
	/// The name DravaTor.Client that pages outside DravaTor.C use; everything is in C.Client.
	/// </summary>
	internal class Client : C.Client
	{
	}
}
