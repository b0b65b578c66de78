using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace bradato.foundation.plugin
{
	#region viPluginConverter class
	public class viPluginConverter : System.ComponentModel.StringConverter
	{
		/// <summary>
		/// Static list shared by every converter instance.
		/// </summary>
		public static ArrayList _arrPlugins=new ArrayList();
		public viPluginConverter()
		{
		}

		public override bool GetStandardValuesSupported(System.ComponentModel.ITypeDescriptorContext context)
		{
		// Return the standard list.
			return true;
		}

		public override System.ComponentModel.TypeConverter.StandardValuesCollection GetStandardValues(System.ComponentModel.ITypeDescriptorContext context)
		{
		// Return the standard list.
			return new System.ComponentModel.TypeConverter.StandardValuesCollection(_arrPlugins);
		}

		public override bool GetStandardValuesExclusive(System.ComponentModel.ITypeDescriptorContext context)
		{
		//return Exclusive or non-exclusive
			return false;
		}
	}
	#endregion

	public class viAddInEngine
	{
		Dictionary<string, viIAddIn> _addIns = new Dictionary<string, viIAddIn>();
		public viAddInEngine()
		{
		}

		/// <summary>
		/// Loads every dll in the entry assembly's folder, including the application's own. A file
		/// that is not a .NET assembly is passed over.
		/// </summary>
		public void Load()
		{
			string appDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
			string[] dllNames = Directory.GetFiles(appDir, "*.dll");
			foreach (string dll in dllNames)
			{
				Assembly appAssembly;
				try
				{
					appAssembly = Assembly.LoadFile(dll);
				}
				catch (BadImageFormatException)
				{
					continue;
				}
				foreach (Type type in appAssembly.GetExportedTypes())
				{
					// Activator needs a public parameterless constructor.
					if (type.IsClass && typeof(viIAddIn).IsAssignableFrom(type))
					{
						// Supports Reflection
						viIAddIn addIn = (viIAddIn)Activator.CreateInstance(type);
						// Only add-ins whose Load returns true are registered. A duplicate Id
						// makes Dictionary.Add throw.
						if (addIn.Load()) // load sucessful return has to be true;
							_addIns.Add(addIn.Id, addIn);
					}
				}
			}
		}

		public void Run(string id)
		{
			// Unknown ids are ignored.
			if (_addIns.ContainsKey(id))
			{
				viIAddIn addIn = _addIns[id];
				addIn.Run();
			}
		}

		public void Unload(string id, bool remove)
		{
			if (_addIns.ContainsKey(id))
			{
				viIAddIn addIn = _addIns[id];
				addIn.Unload();
				if(remove)
					_addIns.Remove(id);
			}
		}
		public void UnloadAll()
		{
			foreach (string id in _addIns.Keys)
			{
				// Entries are not removed here because the dictionary is being enumerated; Clear
				// follows.
				Unload(id, false);
			}
			_addIns.Clear();
		}
	}
}
