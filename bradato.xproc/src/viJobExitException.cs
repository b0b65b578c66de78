/*
 * Thrown to end the current task early: viJob.Execute catches it and carries on with the next
 * top-level task without marking the job as failed.
 */
namespace bradato.xproc
{
	using System;

	public class viJobExitException : Exception
	{
		public viJobExitException()
		{
		}
	}
}
