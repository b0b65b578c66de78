using System;
using bradato.epreport;
using bradato.xproc;
using System.IO;

namespace bradato.rpttasks
{
	/// <summary>
	/// Csv report listener.
	/// </summary>
	public class viCSVReportListener : viReportListener
	{
		/// <summary>
		/// Kept as given; resolved against the job's usedir on every Send.
		/// </summary>
		private string _fileName;
		private viJob _job;

		/// <summary>
		/// Creates object.
		/// </summary>
		/// <param name="fileName">Csv file.</param>
		/// <param name="job">Reference to job object.</param>
		public viCSVReportListener( string fileName, viJob job ) 
		{
			_fileName = fileName;
			_job = job;
		}

		/// <summary>
		/// Called when some new report item is present and should be sent.
		/// </summary>
		/// <param name="reportItem">Report item.</param>
		public override void Send( viReportItem reportItem )
		{
			string fileName = _fileName;

			// A name without any forward or back slash is treated as relative and placed under the
			// job's usedir. Any slash keeps the path as given.
			if ( _fileName.IndexOf("/") == -1 && _fileName.IndexOf("\\") == -1 )
				fileName = _job.usedir + "\\" + _fileName;

			// Opens in append mode for every item, so each Send adds one line to the existing
			// file.
			StreamWriter writer = new StreamWriter(fileName, true);
			try
			{
				writer.Write( string.Format( 
					"\"{0}\", \"{1}\", \"{2}\", \"{3}\", \"{4}\", \"{5}\"\r\n",
					reportItem.MapFile,
					reportItem.SourceName,
					reportItem.DestName,
					reportItem.Input,
					reportItem.Output,
					reportItem.ProcessDateTime ) );
				writer.Close();
			}
			finally
			{
				if ( writer != null ) 
					writer.Dispose();
			}
		}
	}
}
