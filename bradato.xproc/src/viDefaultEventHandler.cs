namespace bradato.xproc
{
	/// <summary>
	/// Summary description for viDefaultEventHandler.
	/// </summary>
	public class viDefaultEventHandler : viEventHandler
	{
		public viDefaultEventHandler()
		{
		}

		/// <summary>
		/// No-op handler for when task start and finish need no reaction.
		/// </summary>
		public void OnTaskStarted(viTask task)
		{
		}

		public void OnTaskFinished(viTask task)
		{

		}

	}
}
