/*
 * A task that runs the elements nested inside its own XML node. On every execution each child
 * element is created again through the job, gets this container as its parent and runs in document
 * order, so children get new ids on each run. Elements that come back null are skipped.
 */
namespace bradato.xproc
{
	using System.Xml;

	public class viTaskContainer : viTask
	{   
		public override bool Container
		{
			get
			{
				return true;
			}
		}

		public override void InitializeTask( XmlNode taskNode )
		{
			base.InitializeTask(taskNode);
		}

		public override void ExecuteTask()
		{
			ExecuteChildTasks();
		}

		protected virtual void ExecuteChildTasks()
		{
			foreach ( XmlNode node in this.XmlNode )
			{
				if ( node.NodeType != XmlNodeType.Element )
					continue;

				viTask task = CreateChildTask( node );

				if ( task == null )
					continue;

				task.Parent = this;

				task.Execute();
			}
		}

		protected virtual viTask CreateChildTask( XmlNode node )
		{
			return Job.CreateTask( node );
		}
	}
}
