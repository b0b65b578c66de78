using System;
using System.Collections.Specialized;
using System.ComponentModel.Design;

namespace bradato.xproc
{
	/// <summary>
	/// String utilities.
	/// </summary>
	public sealed class viStringUtils
	{
		/// <summary>
		/// A private constructor, so the class holds only static helpers.
		/// </summary>
		private viStringUtils()
		{
		}

		/// <summary>
		/// Determines if a string ends with a specified character (case sensitive).
		/// </summary>
		public static bool EndsWith(string value, char c)
		{
			// Ensure value is valid
			if(value == null)
			{
				throw new ArgumentNullException("value");
			}

			// Ensure value is not empty
			int iLength = value.Length;
			if(iLength > 0 && value[iLength-1] == c)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Determines if a string is null or empty (after being trimmed).
		/// </summary>
		public static bool IsNullOrEmpty(string value)
		{
			// Treats whitespace-only strings as empty, unlike String.IsNullOrEmpty.
			return (value == null || value.Trim().Length == 0);
		}

		/// <summary>
		/// Converts an empty string to null.
		/// </summary>
		public static string ConvertEmptyToNull(string value)
		{
			if(IsNullOrEmpty(value))
			{
				return null;
			}

			return value;
		}

		/// <summary>
		/// Converts a null string to empty.
		/// </summary>
		public static string ConvertNullToEmpty(string value)
		{
			if(value == null)
			{
				return String.Empty;
			}
			return value;
		}

		/// <summary>
		/// Joins the specified string collection.
		/// </summary>
		public static string Join(string separator, StringCollection value)
		{
			// A null separator joins with nothing between the items. A null collection throws.
			if(value == null)
			{
				throw new ArgumentNullException("value");
			}

			if(separator == null)
			{
				separator = string.Empty;
			}

			string[] array = new string[value.Count];
			value.CopyTo(array, 0);
			return String.Join(separator, array);
		}

		/// <summary>
		/// Clone a string collection.
		/// </summary>
		public static StringCollection Clone(StringCollection stringCollection)
		{
			// A shallow copy. The strings are shared, but the new collection is independent of the
			// old one.
			string[] strings = new string[stringCollection.Count];
			stringCollection.CopyTo(strings, 0);
			StringCollection collection = new StringCollection();
			collection.AddRange(strings);
			return collection;
		}
	}
}
