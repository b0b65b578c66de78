/*
 * An ArrayList of viTaskBuilder with a lookup by task name. The search is linear and
 * case-sensitive and returns the first match, or null for a null or unknown name.
 */
namespace bradato.xproc
{
	using System;
	using System.Collections;

	[Serializable]
	public class  viTaskBuilderCollection : ArrayList
	{
		public viTaskBuilderCollection()
		{
		}

		public viTaskBuilder this[string taskName]
		{
			get
			{
				if (taskName != null)
				{
					foreach (viTaskBuilder builder in this)
					{
						if (taskName.Equals(builder.TaskName))
						{
							return builder;
						}
					}
				}
				return null;
			}
		}
	}
}
