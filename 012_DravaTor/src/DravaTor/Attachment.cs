namespace DravaTor
{
	/// <summary>
	/// The name DravaTor.Attachment that pages outside DravaTor.C use; everything is in C.Attachment.
	/// </summary>
	internal class Attachment : C.Attachment
	{
	}
}
