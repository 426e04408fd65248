/*
 * Declares an empty Translation class with no members.
 */
namespace DravaTor.C
{
	public class Translation
	{
	}
}
