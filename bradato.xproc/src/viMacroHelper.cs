/*
 * Replaces a macro name with its value only when the whole string equals that name, matched
 * case-sensitively; any other text, including text that merely contains a macro, comes back
 * unchanged. Date macros come from viDateTimeHelper. Count macros take the current value of one of
 * the job's three counters and advance it. Count1, Count6_1 and Count8_1 share one counter; for
 * example, a job that expands $(Count1) and then $(Count6_1) gets "1" and then "000002".
 */
namespace bradato.xproc
{
	using System;
	
	public static class viMacroHelper
	{
		public static String MacroSubstitute( viJob job, String macro )
		{
			if ( macro == "$(DateTimeShort)" )
				macro = viDateTimeHelper.CurrentShortDateTime();

			if ( macro == "$(DateTimeLong)" || macro == "$(DateTime)" )
				macro = viDateTimeHelper.CurrentLongDateTime();

			if ( macro == "$(DateShort)" )
				macro = viDateTimeHelper.CurrentShortDate();

			if ( macro == "$(DateLong)" || macro == "$(Date)" )
				macro = viDateTimeHelper.CurrentLongDate();

			if ( macro == "$(Count1)" )
				macro = job.IncrementMacroCount1().ToString();

			if ( macro == "$(Count2)" )
				macro = job.IncrementMacroCount2().ToString();

			if ( macro == "$(Count3)" )
				macro = job.IncrementMacroCount3().ToString();

			if ( macro == "$(Count6_1)" )
				macro = job.IncrementMacroCount1().ToString( "000000" );

			if ( macro == "$(Count6_2)" )
				macro = job.IncrementMacroCount2().ToString( "000000" );

			if ( macro == "$(Count6_3)" )
				macro = job.IncrementMacroCount3().ToString( "000000" );

			if ( macro == "$(Count8_1)" )
				macro = job.IncrementMacroCount1().ToString( "00000000" );

			if ( macro == "$(Count8_2)" )
				macro = job.IncrementMacroCount2().ToString( "00000000" );

			if ( macro == "$(Count8_3)" )
				macro = job.IncrementMacroCount3().ToString( "00000000" );
            
			return macro;
		}
	}
}
