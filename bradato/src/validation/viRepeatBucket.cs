namespace bradato.validation
{
	/// <summary>
	/// A bucket to maintain repetitions seen in the input. Upon validation, bucket is filled with minimum required in case of missing segments. 
	/// Collections of segment repetitions are stored in viStack.
	/// </summary>
	public class viRepeatBucket
	{
		#region Public methods
		/// <summary>
		/// Constructor
		/// </summary>
		public viRepeatBucket(bradato.parser.viSegment segm, viSegmentDef segmentDef, int currentRepeat)
		{
			m_segm = segm; 
			m_segmentDef = segmentDef; 
			m_currentRepeat = currentRepeat;
		}


		/// <summary>
		/// Segment id
		/// </summary>
		public int Id
		{
			// Id, name and limits are read from the definition each time, so edits to the
			// definition show up here.
			get { return m_segmentDef.Id;}
		}

		/// <summary>
		/// Parsed segment
		/// </summary>
		public bradato.parser.viSegment Segment
		{
			get { return m_segm;}
		}

		/// <summary>
		/// Name of segment
		/// </summary>
		public string SegmentName
		{
			get { return m_segmentDef.Name;}
		}

		/// <summary>
		/// Current occurence of said segment
		/// </summary>
		public int CurrentRepeat
		{
			get { return m_currentRepeat;}
		}

		/// <summary>
		/// Maximum allowed occurences
		/// </summary>
		public int MaxRepeat
		{
			get { return m_segmentDef.MaxRepeat;}
		}

		/// <summary>
		/// Minimum required occurences
		/// </summary>
		public int MinRepeat
		{
			get { return m_segmentDef.MinRepeat;}
		}
		/// <summary>
		/// Count up
		/// </summary>
		public void Increment()
		{
			m_currentRepeat++;
		}

		/// <summary>
		/// Reset
		/// </summary>
		public void Reset()
		{
			m_currentRepeat = 0;
		}

		/// <summary>
		/// Is max repeat met?
		/// </summary>
		public bool IsMaxRepeatMet()
		{
			// This holds while the count does not exceed the maximum. With MaxRepeat 1, it turns
			// false after the second Increment.
			return m_currentRepeat<=m_segmentDef.MaxRepeat;
		}

		/// <summary>
		/// Is min repeat met?
		/// </summary>
		public bool IsMinRepeatMet()
		{
			// With MinRepeat 0, this holds even when the count is 0.
			return m_currentRepeat>=m_segmentDef.MinRepeat;
		}
		#endregion

		#region Private variables
		private int m_currentRepeat;
		private bradato.parser.viSegment m_segm = null;
		private viSegmentDef m_segmentDef = null;
		#endregion
	}
}
