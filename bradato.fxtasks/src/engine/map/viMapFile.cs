using System;
using System.IO;

namespace bradato.formxt.engine.map
{
	/// <summary>
	/// Reads a map file (.fxt): settings lines up to a line "[form]", then the form itself. The only
	/// setting is "SuppressMultipleNotifications=true"; other lines above the form are comments.
	/// </summary>
	public class viMapFile
	{
		public static viMap Load(string fileName)
		{
			viMap map = new viMap();
			using (StreamReader reader = new StreamReader(fileName))
			{
				string line;
				while ((line = reader.ReadLine()) != null && line.Trim() != "[form]")
				{
					int index = line.IndexOf('=');
					if (index > 0 && line.Substring(0, index).Trim() == "SuppressMultipleNotifications")
						map.SuppressMultipleNotifications = line.Substring(index + 1).Trim().ToLower() == "true";
				}
				map.Form = reader.ReadToEnd();
			}
			return map;
		}
	}
}
