/*
 * Holds six fixed hardware-address strings and answers whether a given string is one of them.
 */
using System;
using System.Collections;

namespace DravaTor.C
{
	/// <summary>
	/// Summary description for Blacklist.
	/// </summary>
	public class Blacklist
	{
        ArrayList array;

		public Blacklist()
		{
            array = new ArrayList();

            array.Add ("00-50-FC-37-C4-F0");
            array.Add ("00-E0-7D-C3-FA-71");
            array.Add ("00-00-B4-BA-EE-52");

            array.Add ("00-00-B4-87-51-43");

			array.Add ("00-00-B4-BD-B9-29");

			array.Add ("00-50-FC-37-13-16");
		}

        /// <summary>
        /// The match is exact and case-sensitive, through string equality in ArrayList.Contains, so
        /// only the hyphenated upper-case form matches.
        /// </summary>
        public bool Contains(string MAC)
        {
            return array.Contains(MAC);
        }
	}
}
