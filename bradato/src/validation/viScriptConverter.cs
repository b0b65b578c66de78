using System;
using System.ComponentModel;
using System.Collections;

namespace bradato.validation
{

	/// <summary>
	/// Converter offering the known script names for editing
	/// </summary>
	public class viScriptConverter : StringConverter
	{	
		#region Constructors
		/// <summary>
		/// Constructor
		/// </summary>
		public viScriptConverter() : base() {}
		#endregion

		#region Public methods

		/// <summary>
		/// Combo box with script names
		/// </summary>
		public override bool  GetStandardValuesSupported(ITypeDescriptorContext context) 
		{
			return true;
		}

		/// <summary>
		/// Combo box with script names
		/// </summary>
		public override StandardValuesCollection  GetStandardValues(ITypeDescriptorContext context) 
		{
			// This returns the shared static list itself, so every property using this converter
			// sees the same names.
			return new StandardValuesCollection(m_arrScripts);
		}

		/// <summary>
		/// Do not limit to combo box values
		/// </summary>
		public override bool  GetStandardValuesExclusive(ITypeDescriptorContext context) 
		{
			// Names that are not in the list can still be typed.
			return false;
		}
		#endregion

		#region Static properties and methods

		/// <summary>
		/// Get scripts
		/// </summary>
		public static ArrayList Scripts
		{
			get {return m_arrScripts;}
			set  {m_arrScripts = value;}
		}
		#endregion

		#region Protected, private variables
		/// <summary>
		/// It is static and shared by every converter instance; replacing it through Scripts
		/// affects all editors.
		/// </summary>
		public static ArrayList m_arrScripts = new ArrayList();
		#endregion
	}
}
