/*
 * Saves and loads a viDefinitions object with BinaryFormatter. Two objects are written to the file
 * in sequence: first the version number as an int, then the definitions. Load must read them in
 * the same order. Any failure in either direction is rethrown as a LoadFailed or SaveFailed
 * exception whose message starts with the file name.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace bradato.validation
{
	/// <summary>
	/// Reads and writes the definitions file (.xva): the file version, then the viDefinitions
	/// object, both in binary serialization.
	/// </summary>
	public class viDefinitionsFile
	{
		public static viDefinitions Load(string fileName)
		{
			try
			{
				using (FileStream stream = File.OpenRead(fileName))
				{
					BinaryFormatter formatter = new BinaryFormatter();
					// The version is read first and put into the static FileVersionLoading before
					// the definitions object is deserialized, and it stays set after the load
					// returns.
					viDefinitions.FileVersionLoading = (int) formatter.Deserialize(stream);
					viDefinitions defs = (viDefinitions) formatter.Deserialize(stream);
					// FileName isn't stored in the file; it comes from the path the definitions
					// were loaded from.
					defs.FileName = fileName;
					return defs;
				}
			}
			catch (Exception ex)
			{
				// Every failure ends up here, including a missing file, an unreadable stream or a
				// cast of the wrong object type. Only the message text of the original exception
				// is passed on.
				throw viExceptionCtor.Create(viExceptionType.LoadFailed, fileName + ": " + ex.Message);
			}
		}

		public static void Save(viDefinitions defs, string fileName)
		{
			try
			{
				using (FileStream stream = File.Create(fileName))
				{
					BinaryFormatter formatter = new BinaryFormatter();
					// Writes the current version, so the next Load of this file reads that number
					// into FileVersionLoading.
					formatter.Serialize(stream, viDefinitions.FileVersionCurrent);
					formatter.Serialize(stream, defs);
				}
				// Set only after the using block has closed the stream without error; on failure
				// FileName keeps its old value.
				defs.FileName = fileName;
			}
			catch (Exception ex)
			{
				throw viExceptionCtor.Create(viExceptionType.SaveFailed, fileName + ": " + ex.Message);
			}
		}
	}
}
