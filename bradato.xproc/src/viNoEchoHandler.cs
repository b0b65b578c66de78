namespace bradato.xproc
{
	/// <summary>
	/// Summary description for viNoEchoHandler.
	/// </summary>
	public class viNoEchoHandler : viEchoHandler
	{
		/// <summary>
		/// Discards every message. This is the default handler for a job.
		/// </summary>
		public void Echo( string jobName, string message )
		{
		}
	}
}
