namespace bradato.epreport
{
	using System.Collections.Generic;

	/// <summary>
	/// Hands every report item to each registered listener, in the order they registered.
	/// </summary>
	public class viReportListenerGroup
	{
		private List< viReportListener > _listeners = new List< viReportListener >();

		public viReportListenerGroup()
		{
		}

		public void Register( viReportListener listener )
		{
			_listeners.Add( listener );
		}

		public void Send( viReportItem reportItem )
		{
			foreach ( viReportListener listener in _listeners )
			{
				listener.Send( reportItem );
			}
		}
	}
}
