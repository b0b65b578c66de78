namespace bradato.validation
{
	/// <summary>
	/// Checks of a standard's envelope (X12, EDIFACT), made on every segment as it comes and once
	/// after the last one.
	/// </summary>
	public abstract class viBasicValidator
	{
		public viBasicValidator()
		{
		}

		public abstract void Validate(bradato.parser.viSegment segm, viInfoList infoList);

		protected abstract void ChangeState(int state, bradato.parser.viSegment segm, viInfoList infoList);

		public abstract void PostCheck(bradato.parser.viSegment segm, viInfoList infoList);
	}
}
