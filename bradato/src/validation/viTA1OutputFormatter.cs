/*
 * Builds an X12 TA1 interchange acknowledgement from a parsed message. For each ISA it writes a
 * new ISA header and a TA1 segment that accepts or rejects the interchange, and for each IEA it
 * writes a matching trailer. Interchange control numbers come from a sequence file, so they carry
 * on between runs. Only Header produces text; the other formatter methods return null.
 */
using System;
using System.Text;
using bradato.parser;
using bradato.xproc;

namespace bradato.validation
{


	/// <summary>
	/// TA1 Formatter 
	/// </summary>
	public class viTA1OutputFormatter : viOutputFormatter
	{
		#region Variables
		private string m_ta1ControlFile = "ta1controls.txt";
		#endregion


		#region Public methods
		public viTA1OutputFormatter(string ta1ControlFile)
		{
			// A null or empty name keeps the default control file.
			if (ta1ControlFile!=null && ta1ControlFile.Length>0)
				m_ta1ControlFile = ta1ControlFile;
		}
		/// <summary>
		/// Create begining of output
		/// </summary>
		public override string Header(viMessage msg, viInfoList infoList)
		{
			bool produceOutput = true;
			
			string segmSep = msg.SegmentSep.ToString();
			string elemSep = msg.ElementSep.ToString();
			
			string ics = "";
			
			StringBuilder sb = new StringBuilder();
			
			
			foreach (viSegment segm in msg)
			{
				if (segm.Name == "ISA")
				{
					// Takes the next ISA number from the control file, zero-padded to nine digits:
					// a stored 41 becomes 42 and is returned as 000000042. The IEA reuses the same
					// number.
					ics = GetNextValue("ISA", 9); 
					// id 
					sb.Append("ISA");
					for (int i=0; i<16; i++)
					{
						sb.Append(elemSep);
						
						// Fields 4 and 5 swap with fields 6 and 7 of the received ISA; 8 and 9
						// take the current date and time, 12 takes the new control number and 15
						// takes this message's subelement separator. All other fields are copied
						// unchanged.
						if (i == 8) {sb.Append(viDateTimeHelper.CurrentShortDate());}
						else
						if (i == 9) {sb.Append(viDateTimeHelper.CurrentTime());}
						else
						if (i == 12) {sb.Append(ics);}
						else
						if (i == 15) {sb.Append(msg.SubElementSep);}
						else
						if (i == 4) sb.Append(segm[6]);
						else
						if (i == 5) sb.Append(segm[7]);
						else
						if (i == 6) sb.Append(segm[4]);
						else
						if (i == 7) sb.Append(segm[5]);
						else
							sb.Append(segm[i]);
					}
					sb.Append(segmSep);
					
					// TA1
					// id
					sb.Append("TA1" + elemSep + segm[12] + elemSep + segm[8] + elemSep + segm[9]);  
					
					// interchange ack code
					bool ack = true;
					string noteCode = "000"; 
			
					// Any interchange error rejects the interchange with note 024; otherwise the
					// TA1 accepts it with 000.
					if (infoList.InterchangeError)
						{noteCode = "024"; ack = false;}
					
					if (ack)
						sb.Append(elemSep + "A" + elemSep + "000");
					else
						sb.Append(elemSep + "R" + elemSep + noteCode);  
					
					sb.Append(segmSep);
				}
				if (segm.Name == "IEA")
				{
					sb.Append("IEA" + elemSep + "0" + elemSep + ics + segmSep);
				}
			}
		        	
			
			return produceOutput ? sb.ToString() : "";
		}

		/// <summary>
		/// Format infoItems
		/// </summary>
		public override string FormatItem(viMessage msg, viInfoItem infoItem)
		{
			return null;
		}

		/// <summary>
		/// Format exception
		/// </summary>
		public override string FormatException(viMessage msg, System.Exception exp)
		{
			return null;
		}

		/// <summary>
		/// Create end of output
		/// </summary>
		public override string Trailer(viMessage msg, viInfoList infoList)
		{
			return null;
		}

		#endregion
		#region Private methods

		/// <summary>
		/// Get sequence numbers for TA1
		/// </summary>
		private string GetNextValue(string strSeq, int width)
		{
			viSequence seq = new viSequence();
			seq.SequenceFile = m_ta1ControlFile;
			return seq.GetNextValue(strSeq, width);
		}
		#endregion
	}
}
