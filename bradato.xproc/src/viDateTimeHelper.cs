/*
 * Builds zero-padded local date and time stamps from DateTime.Now: GetDate defers to FormatDate
 * for yyyyMMdd or yyMMdd, and CurrentTime gives HHmm, joined by an underscore in the Short and
 * Long date-time forms.
 */
using System;

namespace bradato.xproc
{
	/// <summary>
	/// Summary description for viDateTimeHelper.
	/// </summary>
	public class viDateTimeHelper
	{
		private viDateTimeHelper()
		{}

		public static string CurrentShortDate()
		{
			return GetDate(false);
		}

		public static string CurrentLongDate()
		{
			return GetDate(true);
		}

		public static string CurrentDateTime()
		{
			// No separator here, so eight date digits run straight into four time digits.
			return GetDate(true) + CurrentTime();
		}
		
		public static string CurrentShortDateTime()
		{
			return GetDate(false) + "_" + CurrentTime();
		}

		public static string CurrentLongDateTime()
		{
			return GetDate(true) + "_" + CurrentTime();
		}

		public static string CurrentTime()
		{
			// Hour and minute come from one DateTime.Now read, so they belong to the same instant;
			// 9:05 gives "0905".
			DateTime tm = DateTime.Now;
			int hour = tm.Hour;
			string szHour = hour.ToString();
			if (hour < 10) szHour = "0" + hour.ToString();

			int minutes = tm.Minute;
			string szMinutes = minutes.ToString();
			if (minutes < 10) szMinutes = "0" + minutes.ToString();

			int seconds = tm.Second;
			string szSeconds = seconds.ToString();
			if (seconds < 10) szSeconds = "0" + seconds.ToString();

			return szHour + szMinutes;
		}

		private static string GetDate(bool fullYear)
		{
			return FormatDate(DateTime.Now, fullYear);
		}

		private static string FormatDate(DateTime tm, bool fullYear)
		{
			int year = tm.Year; string szYear;
			if (!fullYear)
			{
				// Two-digit year: offset from 2000, made non-negative, then padded, so 2007
				// becomes "07".
				year = year - 2000;
				if (year < 0) year = year * -1;
				if (year < 10)
					szYear = "0" + year.ToString();
				else
					szYear = year.ToString();

			}
			else
			{
				szYear = year.ToString();
			}
			int month = tm.Month;
			string szMonth = month.ToString();
			if (month < 10) szMonth = "0" + month.ToString();
			int day = tm.Day;
			string szDay = day.ToString();
			if (day < 10) szDay = "0" + day.ToString();
			return szYear + szMonth + szDay;
		}
	}
}
