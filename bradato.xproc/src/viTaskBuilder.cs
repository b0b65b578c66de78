/*
 * Describes one task class in an assembly and creates instances of it. The constructor loads the
 * assembly right away to read the class's viTaskNameAttribute, so the class must carry that
 * attribute. Its name becomes the key that viTaskBuilderCollection looks up. A null assembly file
 * name means the executing assembly.
 */
namespace bradato.xproc
{
	using System;
	using System.Globalization;
	using System.Reflection;
	using System.Security.Permissions;
	using bradato.xproc.attributes;

	public sealed class viTaskBuilder : IComparable
	{
		private string _className;

		private string _assemblyFileName;

		private string _taskName;

		private string _taskGroup;

		public viTaskBuilder()
		{
		}

		public viTaskBuilder( string className, string assemblyFileName, string taskGroup )
		{
			this._className = className;
			this._assemblyFileName = assemblyFileName;
			
			Assembly assembly = GetAssembly();

			viTaskNameAttribute nameAttribute =
				(viTaskNameAttribute)Attribute.GetCustomAttribute(assembly.GetType(ClassName), typeof(viTaskNameAttribute));

			this._taskName = nameAttribute.Name;
			this._taskGroup = taskGroup;
		}

		public string ClassName
		{
			get
			{
				return this._className;
			}
		}
        
		public string AssemblyFileName
		{
			get
			{
				return this._assemblyFileName;
			}
		}
        
		public string TaskName
		{
			get
			{
				return this._taskName;
			}
		}
        
		public string TaskGroup
		{
			get
			{
				return this._taskGroup;
			}
		}

		/// <summary>
		/// Orders builders by task group only, so two builders in the same group compare as equal;
		/// the argument must be a viTaskBuilder or the cast throws.
		/// </summary>
		public int CompareTo( Object obj )
		{
			viTaskBuilder taskBuilder = (viTaskBuilder) obj;

			return this._taskGroup.CompareTo( taskBuilder.TaskGroup );
		}
        
		/// <summary>
		/// Looks up the class name ignoring case and calls its public parameterless constructor;
		/// the result must derive from viTask or the cast throws.
		/// </summary>
		[ReflectionPermission( SecurityAction.Demand, Flags = ReflectionPermissionFlag.NoFlags )]
		public viTask CreateTask()
		{
			Assembly assemply = GetAssembly();

			return (viTask) assemply.CreateInstance(ClassName, true,
				BindingFlags.Public | BindingFlags.Instance,
				null, null, CultureInfo.InvariantCulture, null);
		}

		private Assembly GetAssembly()
		{
			Assembly assembly = null;

			if ( AssemblyFileName == null )
			{
				assembly = Assembly.GetExecutingAssembly();
			}
			else
			{

				// Try to find assembly from currently loaded ones
				Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
				// Reuses an already loaded assembly whose location equals the file name exactly,
				// so the same file is not loaded twice. Assemblies whose Location throws
				// NotSupportedException are skipped.
				for ( int i=0; i<assemblies.Length; i++ )
				{

					try
					{
						string location = assemblies[i].Location;
						if (location != null)
						{
							if ( location == AssemblyFileName )
							{
								assembly = assemblies[i];
								break;
							}
						}
					}
					catch ( NotSupportedException )
					{
					}
				}

				if ( assembly == null )
				{
					// Load assembly since it could not be found
					assembly = Assembly.LoadFrom( AssemblyFileName );
				}
			}

			return assembly;
		}
	}
}
