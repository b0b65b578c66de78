namespace bradato.epreport
{
	/// <summary>
	/// Receives the report items that a job sends.
	/// </summary>
	public abstract class viReportListener
	{
		public abstract void Send( viReportItem reportItem );
	}
}
