/*
 * Folds Czech and German accented letters to their plain ASCII base letters and keeps their case.
 * The constructor builds the lookup table once per instance, and Convert then reads the text one
 * character at a time.
 */
using System;
using System.Collections;

namespace Installer
{
	class ASCII
	{
		/// <summary>
		/// Keys and values are boxed chars, and each accented letter maps to exactly one plain
		/// letter.
		/// </summary>
		private Hashtable map = new Hashtable();
		public  ASCII()
		{
			map.Add('á','a');
			map.Add('ä','a');
			map.Add('č','c');
			map.Add('ď','d');
			map.Add('é','e');
			map.Add('ě','e');
			map.Add('í','i');
			map.Add('ň','n');
			map.Add('ó','o');
			map.Add('ö','o');
			map.Add('ř','r');
			map.Add('š','s');
			map.Add('ť','t');
			map.Add('ů','u');
			map.Add('ú','u');
			map.Add('ü','u');
			map.Add('ý','y');
			map.Add('ž','z');
			map.Add('Á','A');
			map.Add('Ä','A');
			map.Add('Č','C');
			map.Add('Ď','D');
			map.Add('É','E');
			map.Add('Ě','E');
			map.Add('Í','I');
			map.Add('Ň','N');
			map.Add('Ó','O');
			map.Add('Ö','O');
			map.Add('Ř','R');
			map.Add('Š','S');
			map.Add('Ť','T');
			map.Add('Ů','U');
			map.Add('Ú','U');
			map.Add('Ü','U');
			map.Add('Ý','Y');
			map.Add('Ž','Z');
		}
		public string Convert(string text)
		{
			string b  = "";  

			for (int i=0; i<text.Length; i++)
			{
				// Characters with no table entry pass through unchanged, so "Žluť1" becomes
				// "Zlut1".
				if (map.Contains(text[i]))
				{
					b = b + map[text[i]];
				}
				else
				{
					b = b + text[i];
				}
			}
			return b;
		}
	}
}
