/*
 * Tests the validator against the sample purchase order and its definitions from the examples
 * folder: licence refusal in jobs and in Run, saving and loading definitions, separator detection
 * for X12 and EDIFACT, element, segment and envelope rules, and the plain and XML output formats.
 * Validate repeats Run's message loop without the licence check, and other test classes reuse it
 * together with Example, Sample, Messages and Edit. Edit asserts that each search text is present
 * before replacing it, so an edit that matches nothing fails at once instead of validating
 * unchanged data. Messages flattens the info list into "segment: message" strings in report order,
 * which most assertions compare.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using bradato.epreport;
using bradato.parser;
using bradato.validation;
using bradato.xproc;
using Xunit;

namespace bradato.Tests
{
	public class ValidatorTests
	{
		/// <summary>
		/// The examples folder sits two levels above TestJobs.Dir.
		/// </summary>
		internal static readonly string Examples = Path.GetFullPath(Path.Combine(TestJobs.Dir, "..", "..", "examples"));
		internal static readonly string Sample = File.ReadAllText(Path.Combine(Examples, "po850.x12"));

		class Listener : viReportListener
		{
			public readonly List<viReportItem> Items = new List<viReportItem>();
			/// <summary>
			/// Every report item the job sends is kept, so the tests can count them.
			/// </summary>
			public override void Send(viReportItem reportItem) { Items.Add(reportItem); }
		}

		internal static viDefinitions Example()
		{
			// The file is loaded on every call, so a test may change the returned definitions
			// without affecting other tests.
			return viDefinitionsFile.Load(Path.Combine(Examples, "po850.xva"));
		}

		/// <summary>The validator's loop over messages and segments, as Run does it behind its licence check; the formatter's output goes to output.</summary>
		internal static viInfoList Validate(viDefinitions defs, string data, bool suppress = false, viOutputFormatter formatter = null, StringBuilder output = null)
		{
			viInfoList info = new viInfoList(suppress);
			viValidator validator = new viValidator(defs);
			// The definitions' filter is applied to the raw text before any message is opened, so
			// filtered characters never reach the parser.
			viReader reader = new viEDIReader(new StringBuilder(data));
			reader.Filter(defs.Message.InternFilter);
			viEDIMessage message;
			// The loop stops on a null message or an empty one, which is how the end of the data
			// appears.
			while ((message = validator.Open(reader, info)) != null && message.Count > 0)
			{
				viIteratorPath path = new viIteratorPath();
				// A new path is built for each message; the validator's script globals are handed
				// in, so scripts share one table across segments.
				path.Load(defs, validator.ScriptGlobalVariables);
				viSegment last = null;
				foreach (viSegment segm in message)
				{
					// segm[12] is the thirteenth element, the interchange control number, stored
					// so that the IEA check can compare against it.
					if (segm.Name == "ISA" && segm.Count > 12)
						info.InterchangeControlNumber = segm[12];
					path.Goto(last = segm, info, new viEventSinkEmpty());
				}
				// Checks that need the end of the message, such as missing trailers and repeat
				// counts, run after its last segment.
				path.PostCheck(last, info);
				if (formatter != null)
					output.Append(formatter.Header(message, info)).Append(formatter.Trailer(message, info));
			}
			return info;
		}

		internal static string[] Messages(viInfoList info)
		{
			return info.Cast<viInfoItem>().Select(i => i.SegmentName + ": " + i.Message).ToArray();
		}

		internal static string Edit(string data, params string[] pairs)
		{
			// Pairs are read as search and replacement, so an odd count fails on pairs[i + 1].
			for (int i = 0; i < pairs.Length; i += 2)
			{
				Assert.Contains(pairs[i], data);
				data = data.Replace(pairs[i], pairs[i + 1]);
			}
			return data;
		}

		[Fact]
		public void XValidatorInAJobIsRefusedWithoutLicenceAndWrapsItsErrors()
		{
			string job = "<job><xvalidator definitionsfile='" + Path.Combine(Examples, "po850.xva") + "' input='{0}' license='XYZ-1234-5678'>"
				+ "<echo message='valid'/></xvalidator></job>";
			TestJobs echo = new TestJobs();
			Listener listener = new Listener();
			viJob loaded = echo.Load(string.Format(job, Path.Combine(Examples, "po850.x12")));
			loaded.Register(listener);
			// The task's licence exception reaches the job wrapped in a viJobException.
			Exception ex = Assert.Throws<viJobException>(() => { foreach (viTask task in loaded) task.ExecuteTask(); });
			Assert.Equal("XValidator execution failed.", ex.Message);
			Assert.IsType<bradato.validation.viLicenseException>(ex.InnerException);
			// Neither the nested echo nor a report has run before the refusal.
			Assert.Empty(echo.Lines);
			Assert.Empty(listener.Items);

			ex = Assert.Throws<viJobException>(() => echo.Run(string.Format(job, "")));
			// An empty input path fails before validation starts.
			Assert.Equal("MalformedDataPath: Input is not provided", ex.InnerException.Message);

			// No file to validate: nothing reaches the licence check, the job gets the report and the nested tasks run.
			loaded = echo.Load(string.Format(job, Path.Combine(TestJobs.NewTempDir(), "*.x12")));
			loaded.Register(listener);
			foreach (viTask task in loaded)
				task.ExecuteTask();
			Assert.Equal("Validation completed successfully.", echo.Lines[0]);
			Assert.Contains("valid", echo.Lines);
			Assert.Single(listener.Items);
		}

		[Fact]
		public void RunChecksTheLicenceOfEachFileFirst()
		{
			viDefinitions defs = Example();
			viInputParams input = new viInputParams();
			input["Input"] = Path.Combine(Examples, "po850.x12");
			input["Output"] = Path.Combine(TestJobs.NewTempDir(), "out.txt");
			input["License"] = "XYZ-1234-5678";
			viInfoList info = new viInfoList(false);
			// Run is given an Output path, yet the licence is checked before anything is written.
			Exception ex = Assert.Throws<bradato.validation.viLicenseException>(() => new viValidator(defs).Run(info, input, new viEventSinkEmpty()));
			Assert.StartsWith("Product is not licensed.", ex.Message);
			Assert.True(info.HasErrors);
			// The report names the input file as its source but gets no destination.
			Assert.Equal(input["Input"], input.ReportItem.SourceName);
			Assert.Equal("", input.ReportItem.DestName);
			Assert.False(File.Exists(input["Output"]));
		}

		[Fact]
		public void TheExampleDefinitionsSurviveSaveAndValidateTheSample()
		{
			string file = Path.Combine(TestJobs.NewTempDir(), "copy.xva");
			viDefinitions example = Example();
			viScriptDef blank = new viScriptDef();
			blank.Name = "S.C.New";
			// A script with only a name is added to show that blank scripts survive the save.
			example.Scripts.Add(blank);
			viDefinitionsFile.Save(example, file);
			viDefinitions defs = viDefinitionsFile.Load(file);
			Assert.Equal("S.C.New", defs.FindScript("S.C.New").Name);
			Assert.Equal("#13#10", defs.Message.Filter);
			Assert.Equal("BT", ((viElementDef)defs.Message[5][0]).Qualifiers);
			// Validating the sample with the reloaded definitions yields no items at all.
			Assert.Empty(Messages(Validate(defs, Sample)));
		}

		[Fact]
		public void DetectsTheSeparatorsOfX12AndEdifact()
		{
			viEDIMessage message = new viEDIMessage();
			// Besides the '|' element separator and the newline segment end, this ISA carries '^'
			// and '>', which the next assertion reads as the two sub-element separators.
			string isa = "ISA|00|          |00|          |ZZ|A              |ZZ|B              |240115|1230|^|00501|000000001|0|T|>\n";
			Assert.True(new viEDIDetector().Detect(new viEDIReader(new StringBuilder(isa + "ST|850|1>2^3\n")), message));
			Assert.Equal("\n|>^", new string(new[] { message.SegmentSep, message.ElementSep, message.SubElementSep, message.SubElementSep2 }));
			// The parser splits "1>2^3" on both sub-element separators, giving three parts.
			new viEDIParser().Read(new viEDIReader(new StringBuilder(isa + "ST|850|1>2^3\n")), message);
			viSegment st = message.Cast<viSegment>().Last();
			Assert.Equal(new[] { "1", "2", "3" }, st.Cast<viEDIElement>().Last().Cast<string>());

			// The UNA defines the separators and the '?' escape; the text after UNZ starts a
			// second interchange.
			string edifact = "UNA:+.? 'UNB+UNOA:1+S+R+240115:1230+7'\r\nUNH+1+ORDERS:D:96A:UN'BGM+220+PO?+1?'A'UNT+3+1'UNZ+1+7'UNB+UNOA:1+S+R+240115:1230+8'";
			viEDIReader reader = new viEDIReader(new StringBuilder(edifact));
			viEDIParser parser = new viEDIParser();
			message = new viEDIMessage();
			Assert.True(new viEDIDetector().Detect(reader, message));
			Assert.Equal('?', message.EscapeCharacter);
			Assert.Empty(parser.Read(reader, message));
			// A read stops at the interchange's end, and the next UNB is left for the following
			// read.
			Assert.Equal(new[] { "UNA", "UNB", "UNH", "BGM", "UNT", "UNZ" }, message.Cast<viSegment>().Select(s => s.Name));
			viSegment bgm = message.Cast<viSegment>().ElementAt(3);
			// "?+" and "?'" lose their escape character and become data.
			Assert.Equal("PO+1'A", bgm[1]);
			Assert.Equal(new[] { "ORDERS", "D", "96A", "UN" }, message.Cast<viSegment>().ElementAt(2).Cast<viEDIElement>().Last().Cast<string>());
			message = new viEDIMessage();
			new viEDIDetector().Detect(reader, message);
			parser.Read(reader, message);
			// The second read gets only the trailing UNB, which has no UNZ after it.
			Assert.Equal("UNB", message.Cast<viSegment>().Single().Name);

			message = new viEDIMessage();
			// With no UNA, the leading space is skipped and the separators ' + : ? are assumed.
			Assert.True(new viEDIDetector().Detect(new viEDIReader(new StringBuilder(" UNB+UNOA:1'")), message));
			Assert.Equal("'+:?", new string(new[] { message.SegmentSep, message.ElementSep, message.SubElementSep, message.EscapeCharacter }));
			// An ISA too short to hold its separators is not detected.
			Assert.False(new viEDIDetector().Detect(new viEDIReader(new StringBuilder("ISA*00*short~")), message));
		}

		[Fact]
		public void WithoutAutoDetectTheDefinitionsSeparatorsSplitTheFilteredInput()
		{
			viDefinitions defs = new viDefinitions();
			defs.Message.AutoDetect = false;
			defs.Message.DefaultValidation = false;
			defs.Message.ElementSep = "|";
			defs.Message.Filter = "#10";
			viSegmentDef segm = new viSegmentDef("REF", "REF", 2);
			segm.MaxRepeat = 5;
			defs.Message.Add(segm);
			segm.Add(new viElementDef(3));
			viElementDef composite = new viElementDef(4);
			segm.Add(composite);
			viSubElementDef code = new viSubElementDef(5);
			code.Name = "code";
			code.AllowedValues = "ZZ";
			code.Mandatory = true;
			viSubElementDef value = new viSubElementDef(6);
			value.Name = "value";
			value.FixedLength = true;
			value.Length = 3;
			value.Mandatory = true;
			composite.Add(code);
			composite.Add(value);
			// A sub-element cannot hold children, so Add throws.
			Assert.Throws<ArgumentException>(() => value.Add(new viElementDef(7)));

			// Filter "#10" removes the newline, so "A\nBC" reads as "ABC" and the first REF is
			// valid.
			viInfoList info = Validate(defs, "REF|A|ZZ:A\nBC~REF|B|ZZ:ABCD~REF|C|XX:ABC:1~REF|D|~");
			Assert.Equal(new[] {
				"REF: Length validation failed for [value] Expected length [3] actual [4]",
				"REF: Allowed values for the item [code] did not match input data [XX]",
				"REF: There are more subelements in input than is defined in definitions",
				"REF: Mandatory item is missing [code]",
				"REF: Mandatory item is missing [value]",
			}, Messages(info));
			// Positions count segments from 1: the four-character value is in the second REF, the
			// XX code and the extra ":1" in the third, and both missing items in the fourth.
			Assert.Equal(new[] { 2, 3, 3, 4, 4 }, info.Cast<viInfoItem>().Select(i => i.Position));
			Assert.True(info.HasErrors && info.HasWarnings);

			// "##" is a literal '#'; a run of control characters keeps the printable one after it.
			defs.Message.SubElementSep2 = "##";
			Assert.Equal('#', defs.Message.InternSubElementSep2);
			defs.Message.SegmentSep = "#10~";
			Assert.Equal("#10#~", defs.Message.SegmentSep);
		}

		[Fact]
		public void ElementRulesAreChecked()
		{
			string data = Edit(Sample,
				"BEG*00*SA*PO-1001**20240115", "BEG*07*SA***20241315",
				"PO1*2*5*CS*20.00", "PO1*2*5.5*BX*2,0",
				"N1*ST*Acme Warehouse", "N1*ST*UNKNOWN",
				"CTT*2", "CTT*2*9");
			// Items follow the segment order of the data; the empty BEG03 is reported both as
			// blank and as a format mismatch.
			Assert.Equal(new[] {
				"BEG: Allowed values for the item [BEG01] did not match input data [07]",
				"BEG: Input data is blank for [BEG03]",
				"BEG: Format for item [BEG03] did not match input data []",
				"BEG: Format for item [BEG05] did not match input data [20241315]",
				"N1: Disallowed value for the item [N102] matched input data [UNKNOWN]",
				"PO1: Format for item [PO102] did not match input data [5.5]",
				"PO1: Allowed values for the item [PO103] did not match input data [BX]",
				"PO1: Format for item [PO104] did not match input data [2,0]",
				"CTT: There are more elements in input than is defined in definitions",
			}, Messages(Validate(Example(), data)));

			// The ISA control number loses a digit, so ISA fails its length rule and IEA no longer
			// matches the number Validate recorded from ISA.
			data = Edit(Sample, "*000000001*0*T*", "*00000001*0*T*", "PO1*1*10*EA*9.95", "PO1*1*x*BX*9.95");
			viInfoList info = Validate(Example(), data, true);
			Assert.Equal(new[] {
				"ISA: Length validation failed for [ISA13] Expected length [9] actual [8]",
				"PO1: Format for item [PO102] did not match input data [x]",
				"IEA: Control numbers do not match. Expected value [00000001], actual value [000000001]",
			}, Messages(info));
			// The IEA mismatch marks the list with an interchange error.
			Assert.True(info.InterchangeError);
		}

		[Fact]
		public void SegmentsFollowTheDefinitionTreeWithRepeatsAndQualifiers()
		{
			// Bill-to now has three N3 where two are allowed, ship-to has none where one is
			// required, and two bare PO1s and an undefined ZZ are added; SE is raised to the new
			// count of 13.
			string data = Edit(Sample,
				"N1*BT*Acme Accounts*92*1002~\r\n", "N1*BT*UNKNOWN*92*1002~\r\nN3*a~\r\nN3*b~\r\nN3*c~\r\n",
				"N3*1 Main Street~\r\n", "",
				"CTT*2~\r\n", "PO1*3~\r\nPO1*4~\r\nZZ*1~\r\n",
				"SE*9*0001", "SE*13*0001");
			// Each PO1 and ZZ fault is reported at its segment, while the repeat counts come after
			// them.
			Assert.Equal(new[] {
				"PO1: Mandatory item is missing [PO102]",
				"PO1: Mandatory item is missing [PO102]",
				"ZZ: Segment is in data but not defined in validation schema",
				"N1: Segment [N3 ship to] repeated [0] allowed minimum [1]",
				"N1: Segment [N3 bill to] repeated [3] allowed maximum [2]",
				"PO1: Segment [PO1] repeated [4] allowed maximum [3]",
			}, Messages(Validate(Example(), data)));

			// The qualifier refuses the mandatory ship-to loop, so nothing after its place has a path.
			data = Edit(Sample, "N1*BT*Acme Accounts*92*1002~\r\n", "", "N1*ST", "N1*BT");
			string[] messages = Messages(Validate(Example(), data));
			Assert.Equal("N1: Segment is in data but not defined in validation schema", messages[0]);
			// Eight segments end up reported as not defined in the schema.
			Assert.Equal(8, messages.Count(m => m.EndsWith("not defined in validation schema")));

			viDefinitions example = Example();
			viIteratorPath again = new viIteratorPath();
			again.Load(example, new System.Collections.Hashtable());
			// Loading the same path twice must not throw.
			again.Load(example, new System.Collections.Hashtable());
		}

		[Fact]
		public void TheX12EnvelopeIsChecked()
		{
			viDefinitions defs = new viDefinitions();
			foreach (string tag in "ISA GS ST SE GE IEA".Split())
				defs.Message.Add(new viSegmentDef(tag, tag, defs.Message.Count + 2));
			// The dates and times are out of range, ISA's boolean and usage flags are invalid, SE
			// has a wrong reference and a non-numeric count, and a GS follows IEA with no ISA of
			// its own.
			string data = "ISA*00*          *00*          *ZZ*S              *ZZ*R              *240132*2460*U*00401*000000001*2*X*:~"
				+ "GS*PO*S*R*20241301*1261*1*X*004010~ST*850*0001~SE*3*0002~ST*850*0003~SE*x*0003~GE*1*1~IEA*2*000000009~"
				+ "GS*PO*S*R*20240115*1230*5*X*004010~";
			viInfoList info = Validate(defs, data);
			Assert.Equal(new[] {
				"ISA: Date and time for current segment element 9 in the wrong format [240132] expected yyMMdd",
				"ISA: Time for current segment element 10 in the wrong format [2460] expected HHmm",
				"ISA: Illegal boolean value in element 13. Expected [1] or [0] received [2]",
				"ISA: Unknown interchange usage indicator element 14. Expected [P], [T] or [I] received [X]",
				"GS: Date and time for current segment element 4 in the wrong format [20241301] expected yyyyMMdd",
				"GS: Time for current segment element 5 in the wrong format [1261] expected HHmm",
				"SE: Control numbers do not match. Expected value [0001], actual value [0002]",
				"SE: Segment count is wrong",
				"SE: Segment count is invalid",
				"GE: Transaction count is wrong",
				"IEA: Control numbers do not match. Expected value [000000001], actual value [000000009]",
				"IEA: Group count is wrong",
				"GS: Missing segment before this current segment",
				"GS: Missing IEA segment as last segment",
			}, Messages(info).Where((m, i) => info.Cast<viInfoItem>().ElementAt(i).Type == viInfoItemType.Error));
		}

		[Fact]
		public void PlainAndXmlOutputFormatTheItems()
		{
			// Removing CTT leaves SE's segment count wrong as the only item.
			viInfoList info = Validate(Example(), Edit(Sample, "CTT*2~\r\n", ""));
			viInfoItem error = info.Cast<viInfoItem>().Single();
			viOutputFormatter plain = new viPlainOutputFormatter("po.x12");
			// The plain line lists file name, type, segment name, segment position and message,
			// separated by commas.
			Assert.Equal("po.x12, Error, SE, 10, Segment count is wrong\r\n", plain.FormatItem(null, error));
			viOutputFormatter xml = new viXMLOutputFormatter("po.x12");
			Assert.Equal("<xml>\r\n<Output><Type>Error</Type><FileName>po.x12</FileName><SegmentName>SE</SegmentName><Data>SE*9*0001</Data>"
				+ "<Position>10</Position><Message>Segment count is wrong</Message></Output>\r\n</xml>\r\n",
				xml.Header(null, info) + xml.FormatItem(null, error) + xml.Trailer(null, info));

			// Data holding XML markup characters must be escaped, so the document parses and gives
			// the raw text back.
			error = Validate(Example(), Edit(Sample, "CTT*2", "CTT*2*<&>")).Cast<viInfoItem>().Single();
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			doc.LoadXml(xml.Header(null, info) + xml.FormatItem(null, error) + xml.Trailer(null, info));
			Assert.Equal("CTT*2*<&>", doc.SelectSingleNode("//Data").InnerText);
		}
	}
}
