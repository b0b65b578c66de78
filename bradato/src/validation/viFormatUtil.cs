using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace bradato.validation
{
	/// <summary>
	/// The format checks of element data. Integer is digits with an optional sign, Numeric a
	/// decimal number with an optional sign and point; their format is not used. Regex matches
	/// anywhere unless the expression anchors itself; DateTime must match the format exactly, e.g.
	/// "yyMMdd".
	/// </summary>
	public class viFormatUtil
	{
		public static bool CheckInteger(string input, string format)
		{
			return Regex.IsMatch(input, @"^[+-]?[0-9]+$");
		}

		public static bool CheckNumeric(string input, string format)
		{
			return Regex.IsMatch(input, @"^[+-]?([0-9]+(\.[0-9]*)?|\.[0-9]+)$");
		}

		public static bool CheckRegex(string input, string format)
		{
			return Regex.IsMatch(input, format);
		}

		public static bool CheckDateTime(string input, string format)
		{
			DateTime result;
			return DateTime.TryParseExact(input, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
		}
	}
}
