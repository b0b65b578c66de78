using System;
using bradato.epreport;
using System.IO;
using bradato.xproc;

namespace bradato.rpttasks
{
	/// <summary>
	/// Xml report listener.
	/// </summary>
	public class viXMLReportListener : viReportListener
	{
		private string _fileName;
		private viJob _job;

		/// <summary>
		/// Creates object.
		/// </summary>
		/// <param name="fileName">Xml file name.</param>
		/// <param name="job">Job object.</param>
		public viXMLReportListener( string fileName, viJob job ) 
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
			
			// Same rule as the CSV listener: a bare file name goes under the job's usedir, and any
			// slash keeps the path as given.
			if ( _fileName.IndexOf("/") == -1 && _fileName.IndexOf("\\") == -1 )
				fileName = _job.usedir + "\\" + _fileName;

			// Append mode means the file grows as a series of sibling report elements, one per
			// item, with no single enclosing root element.
			StreamWriter writer = new StreamWriter(fileName, true);

			try
			{
				// Six child elements in fixed order. Values go in through their default string
				// form with &, <, >, " and ' escaped, and a null gives an empty element.
				writer.Write( "<report>\r\n" );
				writer.Write( string.Format( 
					"    <mapfile>{0}</mapfile>\r\n",
					Escape( reportItem.MapFile ) ) );
				writer.Write( string.Format( 
					"    <sourcename>{0}</sourcename>\r\n",
					Escape( reportItem.SourceName ) ) );
				writer.Write( string.Format( 
					"    <destname>{0}</destname>\r\n",
					Escape( reportItem.DestName ) ) );
				writer.Write( string.Format( 
					"    <input>{0}</input>\r\n",
					Escape( reportItem.Input ) ) );
				writer.Write( string.Format( 
					"    <output>{0}</output>\r\n",
					Escape( reportItem.Output ) ) );
				writer.Write( string.Format( 
					"    <processdatetime>{0}</processdatetime>\r\n",
					Escape( reportItem.ProcessDateTime ) ) );
				writer.Write( "</report>\r\n" );

				writer.Close();
			}
			finally
			{
				if ( writer != null ) 
					writer.Dispose();
			}
		}

		private static string Escape( object value )
		{
			return value == null ? "" : System.Security.SecurityElement.Escape( value.ToString() );
		}
	}
}
