/*
 * Defines a subelement without adding any fields to viBaseElementDef. Every constructor only sets
 * the object type to SubElement, and reading from a stream is left entirely to the base class.
 */
using System;
using System.Runtime.Serialization;

namespace bradato.validation
{
	/// <summary>
	/// SubElement definition
	/// </summary>
	[Serializable]	
	public class viSubElementDef : viBaseElementDef
		{
		#region Constructors
		/// <summary>
		/// Constructor
		/// </summary>
		public viSubElementDef() : base()
		{
			m_type = viObjectDefType.SubElement;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public viSubElementDef(int id) : base(id)
		{
			m_type = viObjectDefType.SubElement;
		}
		/// <summary>
		/// Copy constructor
		/// </summary>
		public viSubElementDef(viDefinitions defs, viSubElementDef clone, int nextId) : base(defs,clone, nextId)
		{
			m_type = viObjectDefType.SubElement;
		}
		#endregion

		#region ISerializable
		/// <summary>
		/// Deserialization constructor
		/// </summary>
		protected viSubElementDef(SerializationInfo info, StreamingContext context): base(info,context)
		{
		}
        #endregion

		#region Public methods

		public override bool isAddable(Type child)
		{
			// Only viInvalidDefType is accepted as a child, so none of the message, segment,
			// element or subelement definition types can be added under a subelement.
			if (child == typeof(viInvalidDefType)) return true;
			return false;
		}
		#endregion		

	}
}
