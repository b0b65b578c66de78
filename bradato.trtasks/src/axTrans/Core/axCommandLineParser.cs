using System;
using axTrans.Map;

namespace axTrans.Core
{
	/// <summary>
	/// Sets map properties from command line tokens.
	/// </summary>
	public class axCommandLineParser
	{
		public axCommandLineParser()
		{
		}

		/// <summary>
		/// As the task reads its parameters: the first token is skipped, and so are "ID:" tokens and
		/// tokens without a name before '='. "name=value" sets the property name; only the first
		/// '=' splits.
		/// </summary>
		public void SetMapProperties(axMap map, string[] tokens)
		{
			for (int n = 1; n < tokens.Length; n++)
			{
				string token = tokens[n];
				if (token.ToUpper().StartsWith("ID:")) continue;

				int i = token.IndexOf('=');
				if (i > 0)
					map.Properties[token.Substring(0, i)] = token.Substring(i + 1);
			}
		}
	}
}
