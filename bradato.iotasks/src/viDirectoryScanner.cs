/*
 * Lists the files of one directory that match the include patterns and none of the exclude
 * patterns. Callers set BaseDirectory and fill the Includes and Excludes lists, then call Scan and
 * read FileNames. Only the top directory is searched, and a file matched by several includes is
 * listed once.
 */
using System.Collections.Generic;
using System.IO;

namespace bradato.iotasks
{
	/// <summary>
	/// Finds the files in BaseDirectory that match any of Includes and none of Excludes
	/// (wildcard patterns such as *.txt).
	/// </summary>
	internal class viDirectoryScanner
	{
		private DirectoryInfo _baseDirectory;
		private List<string> _includes = new List<string>();
		private List<string> _excludes = new List<string>();
		private List<string> _fileNames = new List<string>();

		public DirectoryInfo BaseDirectory
		{
			get { return _baseDirectory; }
			set { _baseDirectory = value; }
		}

		public List<string> Includes
		{
			get { return _includes; }
		}

		public List<string> Excludes
		{
			get { return _excludes; }
		}

		public List<string> FileNames
		{
			get { return _fileNames; }
		}

		public void Scan()
		{
			// Each Scan starts afresh, so FileNames reflects only the latest call. BaseDirectory
			// must be set first, because a null value fails at FullName.
			_fileNames.Clear();
			List<string> excluded = new List<string>();
			foreach (string pattern in _excludes)
				excluded.AddRange(Directory.GetFiles(_baseDirectory.FullName, pattern));
			foreach (string pattern in _includes)
				foreach (string file in Directory.GetFiles(_baseDirectory.FullName, pattern))
					if (!excluded.Contains(file) && !_fileNames.Contains(file))
						_fileNames.Add(file);
		}
	}
}
