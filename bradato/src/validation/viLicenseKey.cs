/*
 * Creates and checks license keys that carry an expiry time as the decimal digits of a Windows
 * file time. GenerateFor encodes the digits through ToString, which adds a check prefix from
 * GetCheckNumber, inserts dashes and replaces some digits with letters. CheckValid and
 * GetExpiration reverse this through ToNumbers, verify the prefix, and throw viLicenseException
 * when the key is malformed or past its expiry.
 */
using System;
using System.Security.Cryptography;

namespace bradato.validation
{	// We need to address some error situations, so we are raising our own exceptions		
	//
	public class viLicenseException : Exception 
	{
		public viLicenseException(string str) : base(str) {}
	}
	
	public sealed class viLicenseKey
	{	
		public viLicenseKey()
		{
		}
		/// <summary>
		/// Always throws, so every call to it ends the check.
		/// </summary>
		static void Warn()
		{
			throw new viLicenseException("Product is not licensed. License key is not valid.");
		}

	#region Public methods

		// Make sure the key was not tempered with and return days to expire
		//
		public static int CheckValid(string strLicenseKey, viEdition level)
		{
            // Returns whole days left, so a key with less than a day remaining returns 0.
            if (strLicenseKey == null || strLicenseKey.Length < 8)
                Warn();

            string buffer = 
                ToNumbers(strLicenseKey, level);

            for (int i = 0; i < buffer.Length; i++)
                if (!Char.IsDigit(buffer[i]))
                    Warn();

            DateTime expires = DateTime.FromFileTime (Int64.Parse(buffer));
            DateTime now     = DateTime.Now;

            if (DateTime.Compare(now, expires) > 0)
                throw new viLicenseException("License expired or not valid. Please obtain valid license key.");

			return expires.Subtract(now).Days;
		}

		// Generate the key from where we started
		//
		public static string GenerateFor(int nDays, viEdition level)
		{
            // The expiry is local time now plus nDays, encoded as a file time.
            DateTime now = DateTime.Now;
            now = now.AddDays(nDays);
			return ToString(now.ToFileTime().ToString(), level);
		}

	#endregion


		/// <summary>
		/// Starts at 10 and adds each digit from nOffset onward, skipping 4s and 2s. Digits in the
		/// first four positions count seven times. A sum under 100 is multiplied by 7, and the
		/// second and third decimal digits are kept, followed by an edition digit for Lite or
		/// Enterprise. Example: "13" gives 10+7+21=38, times 7 is 266, so "66" plus "7" for Lite
		/// gives "667".
		/// </summary>
		static string GetCheckNumber(string str, int nOffset, viEdition level)
		{
			int checknum = 10;

			for (int i=nOffset; i<str.Length; i++)
			{
				char ch   = str[i];

				if (!Char.IsNumber(ch))
					Warn();
				
                int val   = Int32.Parse(ch.ToString());

				if(val == 4 || val == 2)
					continue;

				checknum += (i < 4) ? (val * 7) : (val);
			}

			if(checknum< 100)
				checknum *= 7;
			
            string buffer = checknum.ToString();

			buffer = buffer.Substring(1, 2);

			if (viEdition.Lite == level)    buffer += "7";
			else if (viEdition.Enterprise == level) buffer += "8";

			return buffer;
		}

		// Decode the key back to digits, dropping dashes, and verify its checksum.
		//
		static string ToNumbers(string str, viEdition level)
		{
			// The first three characters are the check prefix and are not part of the digits. A
			// Lite check accepts a prefix computed for either edition, while any other edition
			// accepts only the Enterprise prefix.
			string retbuffer = "";
		

			for (int i=3; i<str.Length; i++)
			{
				char ch = str[i];
				
				if (ch == '-')
					continue;
				
				switch (ch)
				{
					case 'X': retbuffer += "5"; break;
					case 'F': retbuffer += "0"; break;
					case 'D': retbuffer += "8"; break;
					case 'R': retbuffer += "7"; break;
					case 'U': retbuffer += "9"; break;
					case 'L': retbuffer += "2"; break;
					case 'T': retbuffer += "1"; break;

					default: retbuffer += ch; break;
				}
			}

			string checknum = str.Substring(0, 3);

			// check code is contained in first part of checkkey 
			if (viEdition.Lite == level)
			{
				if (checknum != GetCheckNumber(retbuffer, 0, viEdition.Enterprise) &&
					checknum != GetCheckNumber(retbuffer, 0, viEdition.Lite))
					Warn();
			}
			else
			{
				if (checknum != GetCheckNumber(retbuffer, 0, viEdition.Enterprise))
					Warn();
			}


			return retbuffer;
		}


		/// <summary>
		/// A dash goes before the digit at positions 2, 7 and 13, and the check prefix is placed in
		/// front.
		/// </summary>
		static string ToString(string str, viEdition level)
		{
			// First part checksum

			string buffer = GetCheckNumber(str, 0, level).ToString();

			for (int i=0; i<str.Length; i++)
			{
				if (i == 2 || i == 7 || i == 13)
					buffer += "-";

				char ch = str[i];
				switch (ch)
				{
					case '5': buffer += "X"; break;
					case '0': buffer += "F"; break;
					case '8': buffer += "D"; break;
					case '7': buffer += "R"; break;
					case '9': buffer += "U"; break;
					case '2': buffer += "L"; break;
					case '1': buffer += "T"; break;

					default:  buffer += ch;  break;
				}
			}

			return buffer;
		}

		// Make sure the key was not tempered with and return the expiration date
		//
		public static string GetExpiration(string strLicenseKey, viEdition level)
		{
            // Uses the same decoding and expiry test as CheckValid, but returns the expiry as a
            // date string.
            if (strLicenseKey == null || strLicenseKey.Length < 8)
                Warn();

            string buffer = 
                ToNumbers(strLicenseKey, level);

            for (int i = 0; i < buffer.Length; i++)
                if (!Char.IsDigit(buffer[i]))
                    Warn();

            DateTime expires = DateTime.FromFileTime (Int64.Parse(buffer));
            DateTime now     = DateTime.Now;

            if (DateTime.Compare(now, expires) > 0)
                throw new viLicenseException("License expired or not valid. Please obtain valid license key.");

			return expires.ToString();
		}
	}
}
