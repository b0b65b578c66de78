/*
 * Abstract contract for rendering a validation result as text: a header and trailer for the whole
 * info list, plus one string per item or exception.
 */
using System;

using bradato.parser;


namespace bradato.validation 
{
	public abstract class viOutputFormatter
	{
		public abstract string Header(viMessage msg, viInfoList infoList);
		public abstract string FormatItem(viMessage msg, viInfoItem infoItem);
		public abstract string FormatException(viMessage msg, Exception exp);
		public abstract string Trailer(viMessage msg, viInfoList infoList);
		public viOutputFormatter() {}
	}
}
