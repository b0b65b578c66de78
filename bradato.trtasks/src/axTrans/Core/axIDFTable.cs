using System;
using System.Collections.Generic;

namespace axTrans.Core
{
	/// <summary>
	/// The records that a run read, in input order, each as its field values by case-blind name.
	/// A field that the input did not give (a short line, a NULL column) is absent.
	/// </summary>
	public class axIDFTable : List<Dictionary<string, string>>
	{
	}
}
