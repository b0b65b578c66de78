namespace bradato.xproc.attributes
{
	using System;

	/// <summary>
	/// Checks a string attribute; with AllowEmpty false an empty value is refused.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited=true)]
	public sealed class viStringValidatorAttribute : viValidatorAttribute
	{
		private bool _allowEmpty = true;

		public viStringValidatorAttribute()
		{
		}

		public bool AllowEmpty
		{
			get{return _allowEmpty;}
			set{_allowEmpty = value;}
		}

		public override void Validate(object value)
		{
			string text = Convert.ToString(value);

			if (!_allowEmpty && (text == null || text.Length == 0))
			{
				throw new viJobException("An empty value is not allowed.");
			}
		}
	}
}
