using System;

namespace bradato.foundation.io
{
	/// <summary>
	/// Base for writers that ties Dispose to Close: Dispose calls Close only once, and Open clears
	/// the flag so that a reopened writer is closed again on its next Dispose.
	/// </summary>
	public abstract class viWriter : IDisposable 
	{	
		// Dispose Pattern ********
		private bool _disposed = false;

		public viWriter() : base()
		{}

		internal virtual void Open()
		{
			_disposed = false;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if(!_disposed)
			{

				Close();
			}
			_disposed = true;

		} // Dispose

        public abstract void Write(string buffer);
        
        public abstract void Close();

     }

	
}
