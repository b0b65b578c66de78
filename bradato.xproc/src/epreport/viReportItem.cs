namespace bradato.epreport
{
	using System;

	/// <summary>
	/// What one run of a validator or translator read and wrote, as the report listeners log it.
	/// </summary>
	public class viReportItem
	{
		private string _mapFile = "";
		private string _sourceName = "";
		private string _destName = "";
		private string _input = "";
		private string _output = "";
		private DateTime _processDateTime = DateTime.Now;

		public viReportItem()
		{
		}

		public string MapFile
		{
			get { return _mapFile; }
			set { _mapFile = value; }
		}

		public string SourceName
		{
			get { return _sourceName; }
			set { _sourceName = value; }
		}

		public string DestName
		{
			get { return _destName; }
			set { _destName = value; }
		}

		public string Input
		{
			get { return _input; }
			set { _input = value; }
		}

		public string Output
		{
			get { return _output; }
			set { _output = value; }
		}

		public DateTime ProcessDateTime
		{
			get { return _processDateTime; }
			set { _processDateTime = value; }
		}

		/// <summary>
		/// Records the map or definitions file, the kind of input and the file that was read.
		/// </summary>
		public void SetInputReport( string mapFile, string input, string sourceName )
		{
			_mapFile = mapFile;
			_input = input;
			_sourceName = sourceName;
			_processDateTime = DateTime.Now;
		}

		/// <summary>
		/// Records the map or definitions file, the kind of output and the file that was written.
		/// </summary>
		public void SetOutputReport( string mapFile, string output, string destName )
		{
			_mapFile = mapFile;
			_output = output;
			_destName = destName;
			_processDateTime = DateTime.Now;
		}
	}
}
