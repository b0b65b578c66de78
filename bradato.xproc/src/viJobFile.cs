/*
 * Creates a viJob from a job file or an XML string, and saves a job back to a file. Both loaders
 * turn off external entity resolution, create a new job, set its design-time flag before loading,
 * and wrap any failure in viJobException. Whitespace-only nodes are dropped when reading from a
 * file.
 */
namespace bradato.xproc
{
	using System;
	using System.Xml;
	using System.Xml.Schema;

	/// <summary>
	/// Summary description for viJobFile.
	/// </summary>
	public sealed class viJobFile
	{
		public viJobFile()
		{
		}

		public static viJob Load( string fileName, bool strict, bool designTime, string[] args )
		{
			// WhitespaceHandling.None keeps formatting whitespace out of the document, so tasks
			// see only meaningful nodes.
			XmlTextReader xmlReader = new XmlTextReader( fileName );
			xmlReader.WhitespaceHandling = WhitespaceHandling.None;
			xmlReader.XmlResolver = null;

			try
			{
				XmlDocument FileDoc = new XmlDocument();
				FileDoc.XmlResolver = null;
				FileDoc.Load( xmlReader );

				viJob job = new viJob();
				job.DesignTime = designTime;

				job.Load( FileDoc, strict, args );

				return job;
			}
			catch ( Exception ex )
			{
				if ( xmlReader != null )
					xmlReader.Close();
				xmlReader = null;

				throw new viJobException( "Job file load failed", ex );
			}
			finally
			{
				if ( xmlReader != null )
					xmlReader.Close();
			}
		}

		public static viJob Reload( string script, bool strict, bool designTime, string[] args )
		{
			try
			{
				XmlDocument Doc = new XmlDocument();
				Doc.XmlResolver = null;
				Doc.LoadXml( script );

				viJob job = new viJob();
				job.DesignTime = designTime;

				job.Load( Doc, strict, args );

				return job;
			}
			catch ( Exception ex )
			{
				throw new viJobException( "Job script reload failed", ex );
			}
		}
		
		/// <summary>
		/// ToXml writes the job element as the document root, so the saved file contains just this
		/// job.
		/// </summary>
		public static void Save( string fileName, viJob job )
		{
			try
			{
				XmlDocument Doc = new XmlDocument();

				job.ToXml( Doc, null, 0 );

				Doc.Save( fileName );
			}
			catch ( Exception ex )
			{
				throw new viJobException( "Job file save failed", ex );
			}
		}
	}
}
