namespace bradato.validation
{
	/// <summary>
	/// A factory class to create viMessage, viSegment, viElement, bradato.
	/// </summary>
	public class viObjectDefFactory
	{
		#region Public methods

		/// <summary>
		/// Constructor
		/// </summary>
		public viObjectDefFactory(int nextId)
		{
			// This replaces the field's default of 100. Ids are handed out in increasing order
			// from this value.
			m_nextId = nextId;
		}

		/// <summary>
		/// Make a deep copy of an viObjectDef object
		/// </summary>
		public viObjectDef DeepCopy(viDefinitions defs, viObjectDef mapObj)
		{
			viObjectDef objDef = null;
			if (mapObj==null) return null;
			if (mapObj is viMessageDef) 
			{
				objDef = new viMessageDef(defs, (viMessageDef) mapObj, GetNextId());
			}
			else 
				if (mapObj is viSegmentDef) 
			{
				objDef = new viSegmentDef(defs, (viSegmentDef) mapObj, GetNextId());
			}
			else 
				if (mapObj is viElementDef)
			{
				objDef = new viElementDef(defs, (viElementDef) mapObj, GetNextId());
			}
			else 
				if (mapObj is viSubElementDef)
			{
				objDef = new viSubElementDef(defs, (viSubElementDef) mapObj, GetNextId());
			}
			// The copy starts as unmodified, even when the source had unsaved changes.
			objDef.Changed = false;
			return objDef;
		}




		/// <summary>
		/// Create a new message, segment or element definition.
		/// </summary>
		public viObjectDef Create(viObjectDefType objType)
		{
			// Any other type, sub-elements included, gives null.
			if (objType == viObjectDefType.Message) return new viMessageDef(GetNextId());
			else
				if (objType == viObjectDefType.Segment) return new viSegmentDef(GetNextId());
			else
				if (objType == viObjectDefType.Element) return new viElementDef(GetNextId());
			return null;
		}


		/// <summary>
		/// Get next id
		/// </summary>
		public int GetNextId()
		{
			// Post-increment: this returns the current value and then advances, so with m_nextId
			// 100 it returns 100 and leaves 101.
			return m_nextId++;
		}

		/// <summary>
		/// Current id
		/// </summary>
		public int Id()
		{
			// This is the id the next call will hand out, not the last one issued.
			return m_nextId;
		}
		#endregion

		#region Private variables
		private int m_nextId = 100;
		#endregion
	}
}
