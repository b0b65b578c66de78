using System;

namespace bradato.validation
{
	/// <summary>
	/// Makes the exceptions of the validation library: the type's name, then the detail.
	/// </summary>
	public class viExceptionCtor
	{
		public static Exception Create(viExceptionType type)
		{
			return new Exception(type.ToString());
		}

		public static Exception Create(viExceptionType type, string detail)
		{
			return new Exception(type + ": " + detail);
		}
	}
}
