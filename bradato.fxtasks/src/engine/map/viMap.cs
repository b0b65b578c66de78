namespace bradato.formxt.engine.map
{
	/// <summary>
	/// A FormXT map: the form that viFormXTEngine fills, and whether the run's info list keeps only
	/// the first notification about a segment.
	/// </summary>
	public class viMap
	{
		private bool _suppressMultipleNotifications = false;
		private string _form = "";

		public bool SuppressMultipleNotifications
		{
			get { return _suppressMultipleNotifications; }
			set { _suppressMultipleNotifications = value; }
		}

		/// <summary>
		/// Plain text with placeholders: {TAGnn} is element nn (from 01) of the first segment TAG,
		/// e.g. {BEG03}; {$name} is the run parameter name, e.g. {$input}.
		/// </summary>
		public string Form
		{
			get { return _form; }
			set { _form = value; }
		}
	}
}
