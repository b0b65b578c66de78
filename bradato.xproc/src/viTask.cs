/*
 * Base class for runnable tasks. Execute calls ExecuteThread, which wraps the subclass's
 * ExecuteTask between the job's start and finish notices. Finish is reported even when ExecuteTask
 * throws, and the exception still reaches the caller.
 */
namespace bradato.xproc
{
	using System;
	using System.Xml;

	[Serializable]
	public abstract class viTask : viBaseTask
	{
		public viTask()
		{
		}

		internal virtual void Execute()
		{
			ExecuteThread();
		}

		internal virtual void ExecuteThread()
		{
			try
			{
				Job.OnTaskStarted( this );
                
				ExecuteTask();
			}
			finally
			{
				Job.OnTaskFinished( this );
			}
		}

		public abstract void ExecuteTask();

		public virtual void InitializeTask( XmlNode taskNode )
		{
		}
	}
}
