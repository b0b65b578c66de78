/*
 * Echoes each validation event to the job, numbering entries from 1 with a counter kept separately
 * by each handler instance.
 */
using System;

namespace bradato.fxtasks
{
	public class viJobInfoHandler: bradato.validation.viValidationHandler
	{
		private int _count = 0;
		private xproc.viJob _job = null;
		public viJobInfoHandler(bradato.xproc.viJob job) : base()
		{
			_job = job;
		}
		public override void OnEvent(bradato.validation.viInfoItem infoItem)
		{
			_count++;
			_job.Echo("Log: "+DateTime.Now+" Entry: "+_count.ToString()+" Message: "+infoItem.ToString());
		}
	}
}
