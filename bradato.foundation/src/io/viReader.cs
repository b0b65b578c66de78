/*
 * Abstract base for readers whose subclasses supply Read and Close; Dispose calls Close only when
 * the reader has not been disposed since the last Open.
 */
using System;

namespace bradato.foundation.io
{
	public abstract class viReader : IDisposable 
	{	
		// Dispose Pattern ********
		private bool _disposed = false;

		public viReader() : base()
		{}

		internal virtual void Open()
		{
			// Without this reset, disposing a reopened reader would skip Close.
			_disposed = false;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			// Close runs once per Open, as in viWriter.
			if(!_disposed)
			{
				Close();
			}
			_disposed = true;
		}

		public abstract string Read();

		public abstract void Close();
	}
}
