/*
 * Drives the X12 997 and TA1 acknowledgement formatters, the EDIFACT envelope checks and segment
 * and element scripts through ValidatorTests.Validate, the shared message loop imported
 * statically, over the sample purchase order and hand-built data. Acknowledge masks today's date
 * and time so that expected acknowledgements can be fixed strings. ControlFile picks a unique
 * control file name, and each test deletes that file in its finally block, because the formatters
 * carry their control numbers on from one run to the next through it. RunRefused shows that Run
 * has already chosen the formatter named by OutputFormat when its licence check throws. Scripts
 * are compiled from C# source held in a constant and are referenced by full name from the segment
 * and element definitions.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using bradato.validation;
using bradato.xproc;
using Xunit;
using static bradato.Tests.ValidatorTests;

namespace bradato.Tests
{
	public class ValidatorAcknowledgementEdifactAndScriptTests
	{
		/// <summary>Runs Validate with the formatter; dates and times of the acknowledgement read D and T.</summary>
		static string Acknowledge(viDefinitions defs, string data, viOutputFormatter formatter)
		{
			StringBuilder output = new StringBuilder();
			// Validate writes each message's formatter header followed by its trailer into output,
			// so the whole acknowledgement text builds up here.
			Validate(defs, data, false, formatter, output);
			string today = viDateTimeHelper.CurrentLongDate();
			// The full long date is replaced first, then the same text without its first two
			// characters, so both date forms read D; the regex then turns a D, a '*' or '|'
			// separator and four digits into T, e.g. "D*1405" becomes "D*T".
			return Regex.Replace(output.ToString().Replace(today, "D").Replace(today.Substring(2), "D"), @"D([*|])\d{4}", "D$1T");
		}

		static string[] Errors(viInfoList info)
		{
			// Messages and the info list share one order, so each message keeps its place only
			// when the item at the same index is an Error; warnings are dropped.
			return Messages(info).Where((m, i) => info.Cast<viInfoItem>().ElementAt(i).Type == viInfoItemType.Error).ToArray();
		}

		/// <summary>A control file name, kept (as viSequence keeps it) beside the validator's assembly.</summary>
		static string ControlFile(out string path)
		{
			// The "N" format gives 32 hex digits with no dashes, so tests never share a control
			// file or inherit each other's numbers.
			string name = "controls-" + Guid.NewGuid().ToString("N") + ".txt";
			// The full path is returned through out only so that the finally block can delete the
			// file; the formatters are given just the name.
			path = Path.Combine(Path.GetDirectoryName(typeof(viSequence).Assembly.Location), name);
			return name;
		}

		/// <summary>
		/// The assertion passes only because Run throws; the returned validator still carries the
		/// formatter chosen from outputFormat before the refusal.
		/// </summary>
		static viValidator RunRefused(string outputFormat)
		{
			viInputParams input = new viInputParams();
			input["Input"] = Path.Combine(Examples, "po850.x12");
			input["OutputFormat"] = outputFormat;
			input["License"] = "XYZ-1234-5678";
			viValidator validator = new viValidator(Example());
			Assert.Throws<bradato.validation.viLicenseException>(() => validator.Run(new viInfoList(false), input, new viEventSinkEmpty()));
			return validator;
		}

		[Fact]
		public void The997AcknowledgesEachTransactionAndNumbersOnFromTheControlFile()
		{
			// The output format text "X12 997" selects vi997OutputFormatter.
			Assert.IsType<vi997OutputFormatter>(RunRefused("X12 997").Formatter);

			// The sample's single transaction from ST up to but not including GE, later copied
			// under control number 0002 as a second transaction.
			string tx = Sample.Substring(Sample.IndexOf("ST*"), Sample.IndexOf("GE*") - Sample.IndexOf("ST*"));
			// In the second transaction the first two PO1 have element errors and the first also the
			// error of four PO1 where three are allowed: one AK3 a segment, in segment order.
			string data = Sample.Replace("GE*1*1", Edit(tx, "0001", "0002", "PO1*1*10*", "PO1*1*x*", "PO1*2*5*", "PO1*2*x*", "SE*9*", "SE*11*",
				"CTT", "PO1*3*5*CS*20.00**VP*W-300~\r\nPO1*4*5*CS*20.00**VP*W-400~\r\nCTT") + "GE*2*1");
			// The 997 settings go with the definitions file.
			viDefinitions defs = Example();
			// Set before saving so that the reload shows the 997 settings persist in the
			// definitions file.
			defs.Message.X12997Def.UseAK3 = true;
			string xva = Path.Combine(TestJobs.NewTempDir(), "ack.xva");
			viDefinitionsFile.Save(defs, xva);
			defs = viDefinitionsFile.Load(xva);
			// The formatters below keep this instance, so the later changes to def affect the
			// second acknowledgement.
			vi997Def def = defs.Message.X12997Def;
			string path;
			string name = ControlFile(out path);
			try
			{
				// A clean interchange after the rejected one is acknowledged on its own items alone.
				string ack = Acknowledge(defs, data + Sample, new vi997OutputFormatter(def, name));
				// Each interchange gets its own acknowledgement, numbered 1 and then 2 from the
				// new control file; in the first, AK9*P*2*2*1 reports two transactions received
				// and one accepted because only 0002 was rejected.
				Assert.Equal("ISA*00*          *00*          *ZZ*RECEIVER       *ZZ*SENDER         *D*T*U*00401*000000001*0*T*:~\r\n"
					+ "GS*FA*RECEIVER*SENDER*D*T*1*X*004010~\r\nST*997*0001~\r\nAK1*PO*1~\r\n"
					+ "AK2*850*0001~\r\nAK5*A~\r\n"
					+ "AK2*850*0002~\r\nAK3*PO1*6**5~\r\nAK3*PO1*7**8~\r\nAK5*R*5~\r\n"
					+ "AK9*P*2*2*1~\r\nSE*10*0001~\r\nGE*1*1~\r\nIEA*1*000000001~\r\n"
					+ "ISA*00*          *00*          *ZZ*RECEIVER       *ZZ*SENDER         *D*T*U*00401*000000002*0*T*:~\r\n"
					+ "GS*FA*RECEIVER*SENDER*D*T*2*X*004010~\r\nST*997*0002~\r\nAK1*PO*1~\r\nAK2*850*0001~\r\nAK5*A~\r\n"
					+ "AK9*A*1*1*1~\r\nSE*6*0002~\r\nGE*1*2~\r\nIEA*1*000000002~\r\n", ack);

				// Group only, with the definition's own element separator and no line breaks; the numbers go on.
				def.GroupOnly = true;
				def.UseElemSep = false;
				def.ElemSep = "|";
				def.UseCRLF = false;
				// With its default turned off, GS01 takes the set value, so the group line reads
				// GS|XX instead of GS|FA.
				def.SetGSValue(0, "XX");
				def.SetGSDefault(0, false);
				// The edit makes the first transaction fail as well, so AK9 reports zero accepted
				// and R; GroupOnly drops the AK2 and AK5 lines, and numbering goes on at 3 because
				// the same control file is reused.
				ack = Acknowledge(defs, Edit(data, "*1*10*EA*", "*1*ten*EA*"), new vi997OutputFormatter(def, name));
				Assert.Equal("ISA|00|          |00|          |ZZ|RECEIVER       |ZZ|SENDER         |D|T|U|00401|000000003|0|T|:~"
					+ "GS|XX|RECEIVER|SENDER|D|T|3|X|004010~ST|997|0003~AK1|PO|1~AK9|R|2|2|0~SE|4|0003~GE|1|3~IEA|1|000000003~", ack);
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void TheTA1AcceptsACleanInterchangeAndRejectsAnInterchangeError()
		{
			// The output format text "TA1" selects viTA1OutputFormatter.
			Assert.IsType<viTA1OutputFormatter>(RunRefused("TA1").Formatter);
			string path;
			string name = ControlFile(out path);
			try
			{
				// The TA1 repeats the interchange's own control number, date and time, while its
				// own ISA takes the next number from the control file.
				string ack = Acknowledge(Example(), Sample, new viTA1OutputFormatter(name));
				Assert.Equal("ISA*00*          *00*          *ZZ*RECEIVER       *ZZ*SENDER         *D*T*U*00401*000000001*0*T*:~"
					+ "TA1*000000001*240115*1230*A*000~IEA*0*000000001~", ack);
				// A wrong group count in IEA is an interchange error, so the TA1 carries R instead
				// of A and the control number moves on to 2.
				ack = Acknowledge(Example(), Edit(Sample, "IEA*1*", "IEA*2*"), new viTA1OutputFormatter(name));
				Assert.Contains("*000000002*0*T*:~TA1*000000001*240115*1230*R*024~IEA*0*000000002~", ack);
				// A clean interchange after the rejected one is accepted.
				ack = Acknowledge(Example(), Edit(Sample, "IEA*1*", "IEA*2*") + Sample, new viTA1OutputFormatter(name));
				Assert.Contains("TA1*000000001*240115*1230*R*024~IEA*0*000000003~", ack);
				Assert.EndsWith("TA1*000000001*240115*1230*A*000~IEA*0*000000004~", ack);
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void TheEdifactEnvelopeIsChecked()
		{
			viDefinitions defs = new viDefinitions();
			defs.Message.MessageType = viMessageType.EDIFACT;
			foreach (string tag in "UNB UNG UNH BGM UNT UNE UNZ".Split())
				defs.Message.Add(new viSegmentDef(tag, tag, defs.Message.Count + 2));
			// Among the faults: the first UNT counts 4 where UNH, BGM and UNT make 3; UNZ has a
			// non-numeric count; the second interchange has no UNE; the last ends at an UNH whose
			// reference is empty.
			string data = "UNB+UNOA:1+S+R+240115:1230+7'UNG+ORDERS+S+R+240115:1230+3+UN+D:96A'"
				+ "UNH+1+ORDERS:D:96A:UN'BGM+220'UNT+4+1'UNH+2+ORDERS:D:96A:UN'UNT+2+3'UNE+1+4'UNZ+x+8'"
				+ "UNB+UNOA:1+S+R+240115:1230+9'UNG+ORDERS+S+R+240115:1230+1+UN+D:96A'UNH+1+ORDERS:D:96A:UN'UNT+2+1'UNZ+1+9'"
				+ "UNB+UNOA:1+S+R+240115:1230+5'UNH+1+ORDERS:D:96A:UN'UNT+2+1'UNZ+2+5'UNB+UNOA:1+S+R+240115:1230+6'UNH++X'";
			Assert.Equal(new[] {
				"UNT: Segment count is wrong",
				"UNT: Control references do not match. Expected value [2], actual value [3]",
				"UNE: Control references do not match. Expected value [3], actual value [4]",
				"UNE: Message count is wrong",
				"UNZ: Control references do not match. Expected value [7], actual value [8]",
				"UNZ: Control count is invalid",
				"UNZ: Missing segment before this current segment",
				"UNZ: Missing UNZ segment as last segment",
				"UNZ: Control count is wrong",
				"UNH: Control reference is empty for current segment",
				"UNH: Missing UNZ segment as last segment",
			}, Errors(Validate(defs, data)));
		}

		/// <summary>
		/// Each method stores a MESSAGE in the shared table, and the validator puts it in the error
		/// text; Post prefixes whatever MESSAGE the earlier scripts left.
		/// </summary>
		const string Scripts = "namespace S { public class C {\n"
			+ " public bool Seg(string d, System.Collections.Hashtable g) { g[\"MESSAGE\"] = \"segment \" + d; return !d.Contains(\"bad\"); }\n"
			+ " public bool Elem(string d, System.Collections.Hashtable g) { if (d == \"boom\") throw new System.Exception(d); g[\"MESSAGE\"] = \"element \" + d; return d != \"bad\"; }\n"
			+ " public bool Post(string d, System.Collections.Hashtable g) { g[\"MESSAGE\"] = \"post \" + g[\"MESSAGE\"]; return !d.EndsWith(\"2\"); }\n"
			+ "} }";

		/// <summary>
		/// Every script definition gets the whole source under the name S.C.&lt;method&gt;; REF is
		/// the only segment, with a segment script, a post script and an element script on REF01.
		/// </summary>
		static viDefinitions ScriptDefs(string code)
		{
			viDefinitions defs = new viDefinitions();
			defs.Message.AutoDetect = false;
			defs.Message.DefaultValidation = false;
			foreach (string method in "Seg Elem Post".Split())
				defs.Scripts.Add(new viScriptDef("S.C." + method, code, "", ""));
			viSegmentDef segm = new viSegmentDef("REF", "REF", 2);
			segm.ScriptName = "S.C.Seg";
			segm.PostScriptName = "S.C.Post";
			viElementDef elem = new viElementDef(3);
			elem.Name = "REF01";
			elem.ScriptName = "S.C.Elem";
			segm.Add(elem);
			defs.Message.Add(segm);
			return defs;
		}

		[Fact]
		public void ScriptsGetTheDataAndTheGlobalTableAndReportFalseWithTheirMessage()
		{
			viDefinitions defs = ScriptDefs(Scripts);
			// REF*ok*1 passes; REF*bad*2 fails Seg, then Elem, then Post because it ends in 2, and
			// Post's text carries Elem's message; REF*ok*2 fails only Post.
			Assert.Equal(new[] {
				"REF: Script validation failed for [REF] script [S.C.Seg] segment REF*bad*2",
				"REF: Script validation failed for [REF01] script [S.C.Elem] element bad",
				"REF: Script validation failed for [REF] script [S.C.Post] post element bad",
				"REF: Script validation failed for [REF] script [S.C.Post] post element ok",
			}, Errors(Validate(defs, "REF*ok*1~REF*bad*2~REF*ok*2~")));

			defs.Message.SuppressScriptErrors = true;
			// Both the false results and the exception thrown for boom go unreported.
			Assert.Empty(Errors(Validate(defs, "REF*bad*2~REF*boom*1~")));

			// "!!" keeps the source from compiling, so loading the scripts fails before any
			// segment is checked.
			defs = ScriptDefs(Scripts.Replace("return d != ", "return d !! "));
			Exception ex = Assert.Throws<Exception>(() => Validate(defs, "REF*ok*1~"));
			Assert.Equal("ScriptLoadFailed", ex.Message);
			defs.Message.SuppressScriptErrors = true;
			// The suppress flag also covers a script that fails to load.
			Assert.Empty(Errors(Validate(defs, "REF*ok*1~")));
		}
	}
}
