/*
 * Date and time helpers for the planner. They clamp year, month and day values, turn a count of
 * minutes into clock text in one of several hour formats, and convert between DateTime and a
 * compact yyyyMMddTHHmmss form. GetTimeString formats the parts that GetTimeStrings produces. The
 * AM and PM designators go through StringUtil.ChooseNonEmpty, so fixed English text is used when
 * the current culture defines none.
 */
using System;
using System.Globalization;
using System.Web.UI;

namespace BRIRENEX.WebPlanner {
	internal class DateUtil
	{
		public const int DaysPerWeek = 7;
		/// <summary>
		/// 60 * 24 = 1440 minutes.
		/// </summary>
		public const int MinutesInaDay = 60*24;
		private DateUtil() {}

		public static string AMDesignator() {
			return StringUtil.ChooseNonEmpty("AM", DateTimeFormatInfo.CurrentInfo.AMDesignator);
		}

		public static string PMDesignator() {
			return StringUtil.ChooseNonEmpty("PM", DateTimeFormatInfo.CurrentInfo.PMDesignator);
		}
		
		/// <summary>
		/// A null or empty format falls back to the current culture's short date pattern.
		/// </summary>
		public static string GetShortDateString(DateTime date, string dateFormat) {
			if (dateFormat == null || dateFormat.Length == 0) {
				return date.ToShortDateString();
			}
			else {
				return date.ToString(dateFormat);
			}
		}

		public static string GetTimeString(int minutes, HourFormatType hourFormat) {
			TimeStrings time = GetTimeStrings(minutes, hourFormat);
			// The hour and minute are joined with the culture's time separator, and the designator
			// is added after a space only when there is one. For example, 810 minutes in AMPM1
			// under an English culture gives "1:30 PM".
			string timeString = time.Line1 + DateTimeFormatInfo.CurrentInfo.TimeSeparator + time.Line2;
			if (time.Line3.Length > 0) {				
				timeString += " " + time.Line3;
			}	
			return timeString;
		}	

		public static TimeStrings GetTimeStrings(int minutes, HourFormatType hourFormat) {
			// Hours wrap modulo 24, so 1500 minutes gives hour 1 and minute 0.
			int hours = (minutes / 60) % 24;
			int mins = minutes % 60;
			string meridiem = String.Empty;
			switch (hourFormat) {
				case HourFormatType.Hours12:
					// Only hours above 12 are reduced, so minute 0 of the day shows hour 0 and
					// noon stays 12.
					if (hours > 12) {
						hours -= 12;
					}
					break;
				case HourFormatType.AMPM1:
					if (hours >= 12) {
						meridiem = DateUtil.PMDesignator(); 
					}
					else {
						meridiem = DateUtil.AMDesignator(); 
					}
					if (hours > 12) {
						hours -= 12;
					}

					break;
				// The designator appears only on whole hours: 780 minutes gives "1", "00", PM,
				// while 810 gives "1", "30" with no designator.
				case HourFormatType.AMPMOnce:
					if (mins == 0) {
						if (hours >= 12)
							meridiem = DateUtil.PMDesignator();
						else
							meridiem = DateUtil.AMDesignator();
					}
					if (hours > 12) {    
						 hours -= 12;
					} 

					break;
				case HourFormatType.Hours24:
					break;
				// Any other format value behaves like AMPM1.
				default:
					if (hours >= 12)
						meridiem = DateUtil.PMDesignator();
					else
						meridiem = DateUtil.AMDesignator();
					if (hours > 12) {
						hours -= 12;
					}
					break;
			}
			// The hour is unpadded and the minutes always have two digits, for example "9" and
			// "05".
			return new TimeStrings(hours.ToString(), mins.ToString("00"), meridiem);
		}

		/// <summary>
		/// Clamps day to the length of the month. month must be 1 to 12, otherwise the array index
		/// throws.
		/// </summary>
		public static int LimitDay(int year, int month, int day)
		{
			// if day out of range
			int[] daysInMonth = new int[12] {31,29,31,30,31,30,31,31,30,31,30,31};

			int newDay = day;

			if (day > daysInMonth[month - 1]) {
				newDay = daysInMonth[month - 1];
			}

			// February 29 becomes 28 when the year is not divisible by four. For example, (2023,
			// 2, 31) is first cut to 29 and then to 28.
			if (month == 2 && newDay == 29 && year % 4 != 0) {
				newDay = 28;
			}

			return newDay;
		}

		public static int LimitMonth(int month)
		{
			int newMonth = month;
			if (newMonth > 12) newMonth = 12;
			if (newMonth < 1)  newMonth = 1;

			return newMonth;
		}

		public static int LimitYear(int year)
		{
			int newYear = year;
			// Clamps to the 1 to 9999 year range that DateTime accepts.
			if (newYear > 9999) newYear = 9999;
			if (newYear < 1)	newYear = 1;
			return newYear;
		}

        /// <summary>
        /// Expects fixed positions: yyyyMMdd, one separator character at index 8 that is skipped,
        /// then HHmmss. A shorter string throws ArgumentOutOfRangeException.
        /// </summary>
        public static DateTime IsoToDateTime(string s)
        {
            int year = int.Parse(s.Substring(0, 4));
            int month = int.Parse(s.Substring(4, 2));
            int day = int.Parse(s.Substring(6, 2));
            int hour = int.Parse(s.Substring(9, 2));
            int min = int.Parse(s.Substring(11, 2));
            int sec = int.Parse(s.Substring(13, 2));

            return new DateTime(year, month, day, hour, min,sec);
        }

        public static string DateTimeToIso(DateTime dt)
        {
            // The year is written without padding, and each other part is zero-padded to two
            // digits around a literal 'T'.
            return dt.Year.ToString() + IntToZStr(dt.Month,2) + IntToZStr(dt.Day,2) +
                'T' + IntToZStr(dt.Hour,2) + IntToZStr(dt.Minute,2) + IntToZStr(dt.Second,2);
        }

        /// <summary>
        /// Left-pads with zeros up to length l. Longer strings are returned unchanged.
        /// </summary>
        private static string IntToZStr(int i, int l)
        {
			string s = i.ToString();
            while (s.Length < l) s = "0" + s;
            return s;
         }
     }
}
