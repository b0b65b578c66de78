/*
 * Writes each echoed message to standard output, prefixed with the local time and job name,
 * comma-separated.
 */
using System;

namespace bradato.xproc
{
	/// <summary>
	/// Summary description for viConsoleEchoHandler.
	/// </summary>
	public class viConsoleEchoHandler : viEchoHandler
	{
		public viConsoleEchoHandler()
		{
		}

		public void Echo(string jobName, string message)
		{
			Console.WriteLine(String.Format("{0}, {1}, {2}", 
				DateTime.Now.ToString(), jobName, message)); 
		}		
	}
}
