using System;
using System.Collections;

namespace bradato.validation
{
	/// <summary>
	/// The validation schema: the message definition tree and the scripts it names.
	/// </summary>
	[Serializable]
	public class viDefinitions
	{
		#region Public methods
		public viDefinitions()
		{
		}

		/// <summary>
		/// File the definitions were loaded from or saved to
		/// </summary>
		public string FileName
		{
			get {return m_fileName;}
			set {m_fileName = value;}
		}

		public viMessageDef Message
		{
			get {return m_message;}
		}

		/// <summary>
		/// The viScriptDef objects
		/// </summary>
		public ArrayList Scripts
		{
			get {return m_scripts;}
		}

		/// <summary>
		/// Script of that name, or null
		/// </summary>
		public viScriptDef FindScript(string name)
		{
			foreach (viScriptDef script in m_scripts)
				if (script.Name == name)
					return script;
			return null;
		}

		/// <summary>
		/// Version of the file being loaded, for the definitions' deserialization constructors.
		/// viDefinitionsFile.Load sets it from the file before it reads the definitions.
		/// </summary>
		public static int FileVersionLoading
		{
			get {return m_fileVersionLoading;}
			set {m_fileVersionLoading = value;}
		}
		#endregion

		#region Variables
		/// <summary>
		/// Version written by Save.
		/// </summary>
		public const int FileVersionCurrent = 105;
		private static int m_fileVersionLoading = FileVersionCurrent;
		private viMessageDef m_message = new viMessageDef();
		private ArrayList m_scripts = new ArrayList();
		[NonSerialized]
		private string m_fileName = "";
		#endregion
	}
}
