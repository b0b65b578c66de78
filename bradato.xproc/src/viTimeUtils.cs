/*
 * Blocks the calling thread for the given minutes plus seconds in milliseconds; for example, 1
 * minute and 30 seconds sleeps 90000 ms.
 */
namespace bradato.xproc
{
	using System.Timers;
	using System.Threading;

	public class viTimeUtils
	{
		public viTimeUtils()
		{
		}

		internal static void WaitFor(int minutes, int seconds)
		{
			Thread.Sleep((minutes * 1000 * 60) + (seconds * 1000));
		}
	}
}
