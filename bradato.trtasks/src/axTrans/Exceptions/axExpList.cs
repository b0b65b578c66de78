using System;
using System.Collections.Generic;

namespace axTrans.Exceptions
{
	/// <summary>
	/// What went wrong with one record of a run; the record was not written.
	/// </summary>
	public class axExpList : List<string>
	{
		private int _record;

		/// <param name="record">The record's number in the input, from 1.</param>
		public axExpList(int record)
		{
			_record = record;
		}

		public override string ToString()
		{
			return "Record " + _record + ": " + string.Join("; ", ToArray()) + ".";
		}
	}
}
