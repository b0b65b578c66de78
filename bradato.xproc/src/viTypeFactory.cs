namespace bradato.xproc
{
	using System;
	using System.IO;
	using System.Reflection;
	using System.Xml;
	using bradato.xproc.attributes;

	/// <summary>
	/// Finds the task classes of the engine and of the task assemblies in a directory and creates
	/// tasks by name.
	/// </summary>
	public sealed class viTypeFactory
	{
		private viTaskBuilderCollection _taskBuilders = new viTaskBuilderCollection();

		public viTypeFactory()
		{
		}

		public viTaskBuilderCollection TaskBuilders
		{
			get
			{
				return this._taskBuilders;
			}
		}

		/// <summary>
		/// Starts over with the engine's own tasks, then adds the tasks of every DLL in dir. A DLL
		/// without tasks is passed over; one that fails to load stops the scan only when
		/// failOnError is set.
		/// </summary>
		public void ScanDir( string dir, bool failOnError )
		{
			Assembly engine = Assembly.GetExecutingAssembly();

			this._taskBuilders.Clear();
			AddTasks( engine, null );

			foreach ( string fileName in Directory.GetFiles( dir, "*.dll" ) )
			{
				try
				{
					Assembly assembly = Assembly.LoadFrom( fileName );

					if ( assembly.FullName != engine.FullName )
						AddTasks( assembly, assembly.Location );
				}
				catch ( Exception ex )
				{
					viTrace.WriteError( String.Format( "Failed to load task assembly '{0}'", fileName ) );

					if ( failOnError )
						throw new viJobException( String.Format( "Failed to load task assembly '{0}'", fileName ), ex );
				}
			}
		}

		private void AddTasks( Assembly assembly, string assemblyFileName )
		{
			Type[] types;

			try
			{
				types = assembly.GetTypes();
			}
			catch ( ReflectionTypeLoadException ex )
			{
				types = ex.Types;
			}

			foreach ( Type type in types )
			{
				if ( type == null || type.IsAbstract || !type.IsSubclassOf( typeof( viTask ) )
					|| Attribute.GetCustomAttribute( type, typeof( viTaskNameAttribute ) ) == null )
					continue;

				viTaskGroupAttribute group =
					(viTaskGroupAttribute) Attribute.GetCustomAttribute( type, typeof( viTaskGroupAttribute ) );

				this._taskBuilders.Add( new viTaskBuilder( type.FullName, assemblyFileName, 
					( group == null ? "" : group.Name ) ) );
			}
		}

		public viTask CreateTask( XmlNode taskNode, viJob job )
		{
			return CreateTask( taskNode.Name, job );
		}

		public viTask CreateTask( string taskName, viJob job )
		{
			viTaskBuilder builder = this._taskBuilders[ taskName ];

			if ( builder == null )
				throw new viJobException( String.Format( "Unknown task '{0}'", taskName ) );

			return builder.CreateTask();
		}
	}
}
