using System;

namespace bradato.validation
{
	/// <summary>
	/// NOT BUILT YET: the EDIFACT envelope checks join with issue 9. Only here so that
	/// viIteratorPath compiles; creating one throws, so EDIFACT definitions need
	/// DefaultValidation off until then.
	/// </summary>
	public class viEdifactBasicValidator : viBasicValidator
	{
		public viEdifactBasicValidator()
		{
			throw new NotImplementedException("EDIFACT envelope validation is not built yet.");
		}

		public override void Validate(bradato.parser.viSegment segm, viInfoList infoList)
		{
		}

		protected override void ChangeState(int state, bradato.parser.viSegment segm, viInfoList infoList)
		{
		}

		public override void PostCheck(bradato.parser.viSegment segm, viInfoList infoList)
		{
		}
	}
}
