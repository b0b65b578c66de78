namespace bradato.xproc
{
	using System;

	/// <summary>
	/// License exception
	/// </summary>
	public class viLicenseException : Exception
	{
		/// <summary>
		/// Raised for keys that are missing, malformed, expired or of the wrong edition.
		/// </summary>
		public viLicenseException( String str ) : base (str)
		{
		}
	}
}
