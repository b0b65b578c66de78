/*
 * Checks and creates license keys that hold an expiration time, a three-character check prefix and
 * an edition marker. GenerateFor turns the file-time number of a future moment into key text
 * through ToString. ToString puts the check from GetCheckNumber in front, swaps certain digits for
 * letters and adds dashes. ToNumbers undoes the letter swap, drops the dashes and compares the
 * first three characters with a recomputed check. CheckValid and GetExpiration then parse the
 * digits back into a time and reject keys that have already expired. Every rejection throws
 * viLicenseException.
 */
namespace bradato.xproc
{
	using System;

	/// <summary>
	/// Summary description for viLicenseKey.
	/// </summary>
	public sealed class viLicenseKey
	{
		public viLicenseKey()
		{
		}

		/// <summary>
		/// Always throws, so code after a Warn call runs only when the check passed.
		/// </summary>
		private static void Warn()
		{
			throw new viLicenseException( "Product is not licensed. License key is not valid." );
		}

		/// <summary>
		/// Returns the whole days left before expiration; TimeSpan.Days drops any part day, so a
		/// key that expires within the next 24 hours gives 0.
		/// </summary>
		public static int CheckValid( string strLicenseKey, viEdition level )
		{
			if ( strLicenseKey == null || strLicenseKey.Length < 8 )
				Warn();

			string strNewKey = ToNumbers( strLicenseKey, level );

			for ( int nWalk = 0; nWalk < strNewKey.Length; nWalk++ )
			{
				if ( !Char.IsDigit( strNewKey[ nWalk ] ) )
					Warn();
			}

			// The digit string is read as a Windows file time and converted to local time, which
			// is then compared with local now.
			DateTime dtExpiration = DateTime.FromFileTime( Int64.Parse( strNewKey ) );
			DateTime dtToday = DateTime.Now;
            
			if ( DateTime.Compare( dtToday, dtExpiration ) > 0 )
				throw new viLicenseException( "License expired or not valid. Please obtain valid license key." );

			TimeSpan diff = dtExpiration.Subtract( dtToday );
            
			return diff.Days;
		}

		public static string GenerateFor( int nDays, viEdition level )
		{
			DateTime dt = System.DateTime.Now;
            
			dt = dt.AddDays( nDays );

			string t = dt.ToFileTime().ToString();

			return ToString( t, level );
		}

		/// <summary>
		/// Starts at 10 and adds each digit except 4 and 2, counting digits at positions below 4
		/// six times. A sum under 100 is multiplied by 9. Its second and third characters form the
		/// check, followed by one character for the Lite or Enterprise edition; other editions get
		/// no marker.
		/// </summary>
		private static string GetCheckNumber( string str, int nOffset, viEdition level )
		{
			int number = 10;
            
			for ( int walk = nOffset; walk < str.Length; walk++ )
			{
				char ch = str[ walk ];

				if ( !Char.IsNumber( ch ) )
					Warn();

				int digit = int.Parse( ch.ToString() );

				if ( digit != 4 && digit != 2 )
				{
					number += ( walk < 4 ? digit * 6 : digit );
				}
			}

			if ( number < 100 )
				number *= 9;
            
			string s = number.ToString();
			s = s.Substring( 1, 2 );

			if ( viEdition.Lite == level )
				s += "2";
			else if ( viEdition.Enterprise == level )
				s += "3";

			return s;
		}
        
		/// <summary>
		/// Decoding starts at index 3 because the first three characters are the check prefix.
		/// </summary>
		private static string ToNumbers( string str, viEdition level )
		{
			string strNew = "";
            
			for ( int nWalk = 3; nWalk < str.Length; nWalk++ )
			{
				char ch = str[ nWalk ];

				if ( ch == '-' )
					continue; 

				switch ( ch )
				{
					case 'X':
						strNew += "1";
						break;
					case 'F':
						strNew += "0";
						break;
					case 'D':
						strNew += "5";
						break;
					case 'R':
						strNew += "7";
						break;
					case 'U':
						strNew += "3";
						break;
					case 'L':
						strNew += "2";
						break;
					case 'T':
						strNew += "4";
						break;
					default:
						strNew += ch;
						break;
				}
			}

			string s = str.Substring( 0, 3 );
            
			// A Lite check also accepts a key whose check was made for Enterprise; an Enterprise
			// check accepts only Enterprise.
			if ( viEdition.Lite == level )
			{
				if( s != GetCheckNumber( strNew, 0, viEdition.Enterprise ) && s != GetCheckNumber( strNew, 0, viEdition.Lite ) )
					Warn();
			}
			else
			{
				if ( s != GetCheckNumber( strNew, 0, viEdition.Enterprise ) )
					Warn();
			}

			return strNew;
		}

		/// <summary>
		/// Dashes go before digit positions 2, 7 and 13 of the number string; the check prefix is
		/// joined to it with no dash.
		/// </summary>
		private static string ToString( string str, viEdition level )
		{
			string strNew = GetCheckNumber( str, 0, level ).ToString();

			for ( int nWalk = 0; nWalk < str.Length; nWalk++ )
			{
				if ( ( nWalk == 2 ) || ( nWalk == 7 ) || ( nWalk == 13 ) )
					strNew += "-";
                
				char ch = str[ nWalk ];

				switch ( ch )
				{
					case '1':
						strNew += "X";
						break;
					case '0':
						strNew += "F";
						break;
					case '5':
						strNew += "D";
						break;
					case '7':
						strNew += "R";
						break;
					case '3':
						strNew += "U";
						break;
					case '2':
						strNew += "L";
						break;
					case '4':
						strNew += "T";
						break;
					default:
						strNew += ch;
						break;
				}
			}

			return strNew;
		}

		/// <summary>
		/// Runs the same checks as CheckValid but returns the expiration as text in the current
		/// culture's format.
		/// </summary>
		public static string GetExpiration( string strLicenseKey, viEdition level )
		{
			if ( strLicenseKey == null || strLicenseKey.Length < 8 )
				Warn();

			string strNewKey = ToNumbers( strLicenseKey, level );

			for ( int nWalk = 0; nWalk < strNewKey.Length; nWalk++ )
			{
				if ( !Char.IsDigit( strNewKey[ nWalk ] ) )
					Warn();
			}

			DateTime dtExpiration = DateTime.FromFileTime( Int64.Parse( strNewKey ) );
			DateTime dtToday = DateTime.Now;
            
			if ( DateTime.Compare( dtToday, dtExpiration ) > 0 )
				throw new viLicenseException( "License expired or not valid. Please obtain valid license key." );
            
			return dtExpiration.ToString();
		}
	}
}
