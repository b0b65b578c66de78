using System;
using System.Diagnostics;

namespace bradato.debug
{
	/// <summary>
	/// Shows the trace output of one run on the error console: opened when made, closed by Close.
	/// </summary>
	public class viLogManager
	{
		private TextWriterTraceListener _listener;

		public viLogManager()
		{
			_listener = new TextWriterTraceListener( Console.Error );
			Trace.Listeners.Add( _listener );
		}

		public void Close()
		{
			_listener.Flush();
			Trace.Listeners.Remove( _listener );
		}
	}
}
