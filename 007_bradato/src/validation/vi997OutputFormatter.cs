using System;
using bradato.parser;

namespace bradato.validation
{
	/// <summary>
	/// NOT BUILT YET: the 997 acknowledgement joins with issue 9. Only here so that viValidator
	/// compiles; creating one throws.
	/// </summary>
	public class vi997OutputFormatter : viOutputFormatter
	{
		public vi997OutputFormatter(vi997Def def, string controlFile)
		{
			throw new NotImplementedException("997 output is not built yet.");
		}

		public override string Header(viMessage msg, viInfoList infoList)
		{
			return null;
		}

		public override string FormatItem(viMessage msg, viInfoItem infoItem)
		{
			return null;
		}

		public override string FormatException(viMessage msg, Exception exp)
		{
			return null;
		}

		public override string Trailer(viMessage msg, viInfoList infoList)
		{
			return null;
		}
	}
}
