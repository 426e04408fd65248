/*
 * Reduces text to lowercase ASCII letters only, which Setup uses to build a catalog name.
 */
using System;

namespace Installer
{
	class Parser
	{
		public static string ToASCII(string text)
		{	
			text = new ASCII().Convert(text).ToLower();
			string nt = "";
			for (int i = 0; i < text.Length; i++)
			{
				int b = text[i];
				// Only codes 97–122 (a–z) are kept, so "Můj Web 2" becomes "mujweb".
				if ((b >= 97 && b <= 122))
				{
					nt = nt + text[i];
				}
			}
			return nt;
		}
	}
}
