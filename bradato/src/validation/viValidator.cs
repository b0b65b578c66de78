/*
 * Drives validation of EDI input: expands the Input parameter into files, parses each file into
 * messages, walks every segment through an iterator path built from the definitions, and writes
 * the collected info items with a formatter chosen by OutputFormat. The public Run resets the info
 * list and parser per file, while the private Run loops message by message until Open yields
 * nothing. The script globals table and the output counter live on the instance, so they carry
 * over across messages, files and calls to Run.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using bradato.xproc;

namespace bradato.validation
{
    public class viValidator
    {
        protected static readonly string m_version = "2.1 Build 1068";

        private bool m_showDebugInfo = false;
        private viDefinitions m_defs = null;
        private viOutputFormatter m_formatter = null;
        private bradato.parser.viEDIParser m_parser = new bradato.parser.viEDIParser();
        /// <summary>
        /// Next value for %COUNT% in output paths; it starts at 1, rises once per written output
        /// and is never reset.
        /// </summary>
        private int m_countOutput = 1;
        /// <summary>
        /// Passed to the StreamWriter as its append flag, so with a fixed output name every message
        /// accumulates in one file.
        /// </summary>
        private bool m_appendToOutput = true;
        /// <summary>
        /// Handed to each iterator path on Load, so script globals persist from one message and
        /// file to the next.
        /// </summary>
        private Hashtable m_tabGlobal = new Hashtable();

        public viValidator(viDefinitions defs)
        {
            m_defs = defs;
        }

        public static string Version
        {
            get { return m_version; }
        }

        public bool ShowDebugInfo
        {
            get { return m_showDebugInfo; }
            set { m_showDebugInfo = value; }
        }

        public bool AppendToOutput
        {
            get { return m_appendToOutput; }
            set { m_appendToOutput = value; }
        }

        public viOutputFormatter Formatter
        {
            get { return m_formatter; }
            set { m_formatter = value; }
        }

        public Hashtable ScriptGlobalVariables
        {
            get { return m_tabGlobal; }
        }

        public void Run(viInfoList infoList, viInputParams inputParams, viEventSink eventSink)
        {
            // Input may name several files; GetFiles expands it and each file is validated in
            // turn.
            string input = inputParams["Input"];
            if (input == null || input.Length == 0)
                throw viExceptionCtor.Create(viExceptionType.MalformedDataPath, "Input is not provided");

            string[] files = bradato.parser.viReader.GetFiles(input);
            foreach (string file in files)
            {
                // The info list and parser are replaced per file, so items and parser state from
                // the previous file do not carry in.
                infoList.Clear();
                m_parser = new bradato.parser.viEDIParser();
                bradato.parser.viReader reader = CreateReader(file);
                inputParams.ReportItem.SetInputReport(m_defs.FileName, m_defs.Message.Name, file);
                Run(reader, infoList, inputParams, eventSink);
            }
        }

        public bradato.parser.viReader CreateReader(string fileNameOnly)
        {
            return new bradato.parser.viEDIReader(fileNameOnly, m_defs.Message.Encoding);
        }

        private void Run(bradato.parser.viReader reader, viInfoList infoList, viInputParams inputParams, viEventSink eventSink)
        {
            string outputFormat = inputParams["OutputFormat"];
            // Any other value, including a missing one, gets the plain formatter; a formatter set
            // through Formatter is replaced here on every file.
            if (outputFormat == "XML")
            {
                m_formatter = new viXMLOutputFormatter(reader.FileName);
            }
            else if (outputFormat == "997" || outputFormat == "X12 997")
            {
                string controlFile = inputParams["997ControlFile"];
                // An empty setting falls back to a default file name, resolved against the working
                // directory.
                if (controlFile.Length == 0)
                    controlFile = "997controls.txt";
                m_formatter = new vi997OutputFormatter(m_defs.Message.X12997Def, controlFile);
            }
            else if (outputFormat == "TA1" || outputFormat == "X12 TA1")
            {
                string controlFile = inputParams["TA1ControlFile"];
                if (controlFile.Length == 0)
                    controlFile = "ta1controls.txt";
                m_formatter = new viTA1OutputFormatter(controlFile);
            }
            else
            {
                m_formatter = new viPlainOutputFormatter(reader.FileName);
            }

            StreamWriter writer = null;
            try
            {
                try
                {
                    // The license is checked before any input is filtered or parsed; if the check
                    // throws, the catch below records it.
                    viLicenseKey.CheckValid(inputParams["License"], viEdition.Enterprise);
                    reader.Filter(m_defs.Message.InternFilter);
                    int itemsWritten = 0;
                    while (true)
                    {
                        // A new path is loaded for every message; only the globals table is shared
                        // between paths.
                        viIteratorPath path = new viIteratorPath();
                        path.ShowDebugInfo = m_showDebugInfo;
                        path.Load(m_defs, m_tabGlobal);
                        bradato.parser.viEDIMessage message = Open(reader, infoList);
                        // A null or empty message ends the file; this is the loop's only exit
                        // apart from an exception.
                        if (message == null || message.Count == 0)
                            break;

                        eventSink.OnProgressMax(message.Count);
                        int segmentIndex = 0;
                        bradato.parser.viSegment lastSegment = null;
                        foreach (bradato.parser.viSegment segment in message)
                        {
                            // Count guards keep a short envelope segment from indexing past its
                            // elements; control numbers come from element index 12 of ISA, 5 of GS
                            // and 1 of ST.
                            if (segment.Name == "ISA" && segment.Count > 12)
                                infoList.InterchangeControlNumber = segment[12];
                            if (segment.Name == "GS" && segment.Count > 5)
                                infoList.GroupControlNumber = segment[5];
                            if (segment.Name == "ST" && segment.Count > 1)
                                infoList.TransactionControlNumber = segment[1];
                            eventSink.OnData(segment.Name, segment.ToArrayList());
                            eventSink.OnProgress(segmentIndex);
                            lastSegment = segment;
                            segmentIndex++;
                            // The script check runs once per message, on its first segment, with
                            // the reader's whole buffer.
                            if (segmentIndex == 1)
                                path.CheckScript(m_defs.Message, reader.Buffer, infoList, segment);
                            path.Goto(segment, infoList, eventSink);
                        }
                        // lastSegment is set here because the message had at least one segment.
                        path.PostCheck(lastSegment, infoList);

                        StringBuilder output = new StringBuilder();
                        output.Append(m_formatter.Header(message, infoList));
                        // The list keeps the items of the whole file; only those added since the
                        // previous message belong to this one.
                        int index = 0;
                        foreach (viInfoItem item in infoList)
                        {
                            if (index++ >= itemsWritten)
                                output.Append(m_formatter.FormatItem(message, item));
                        }
                        // Example: with 4 items after the first message and 6 after the second,
                        // the second output formats only items 5 and 6.
                        itemsWritten = index;
                        output.Append(m_formatter.Trailer(message, infoList));

                        // A message that produces no text writes nothing and leaves %COUNT%
                        // unchanged.
                        if (output.Length > 0)
                        {
                            string outputPath = inputParams["Output"];
                            if (outputPath != null && outputPath.Length > 0)
                            {
                                string fileName = MacroSubstitute(outputPath);
                                // The finally block disposes the last writer, which covers an
                                // exception between opening it and Close.
                                writer = new StreamWriter(fileName, m_appendToOutput);
                                inputParams.ReportItem.SetOutputReport(m_defs.FileName, inputParams["OutputFormat"], fileName);
                                writer.Write(output.ToString());
                                writer.Flush();
                                writer.Close();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("Error: " + ex.Message);
                    Console.Error.WriteLine("Stack Trace: \r\n" + ex.StackTrace + "\r\n");
                    // The error is recorded in the info list with an empty segment before
                    // rethrowing, so the caller still gets the exception.
                    infoList.AddError(ex.Message, new bradato.parser.viEDISegment());
                    throw;
                }
            }
            finally
            {
                reader.Close();
                if (writer != null)
                    writer.Dispose();
                // Logged on success and failure alike.
                eventSink.OnLog("Processing Finished: " + DateTime.Now + ".");
            }
        }

        public bool Check(viSegmentDef currentDef, bradato.parser.viSegment segm, viInfoList infoList, viEventSink eventSink)
        {
            // A tag that differs from the definition is reported as declined and returns false; a
            // match is only logged.
            if (segm.Name != currentDef.Tag)
            {
                infoList.AddError("Declined: " + segm.Name, segm);
                return false;
            }
            eventSink.OnLog("Accepted: " + currentDef.Tag, segm);
            return true;
        }

        public bradato.parser.viEDIMessage Open(bradato.parser.viReader reader, viInfoList infoList)
        {
            bradato.parser.viEDIMessage message = new bradato.parser.viEDIMessage();
            // With AutoDetect the separators come from the data; if detection fails an error is
            // recorded and null is returned, which ends the message loop in Run.
            if (m_defs.Message.AutoDetect)
            {
                bradato.parser.viEDIDetector detector = new bradato.parser.viEDIDetector();
                if (!detector.Detect(reader, message))
                {
                    Console.Error.WriteLine("Unable to detect separators. Set AutoDetect=false to disable detection.");
                    infoList.AddError("Unable to detect separators. Set AutoDetect=false to disable detection.", new bradato.parser.viEDISegment());
                    return null;
                }
            }
            else
            {
                message.SegmentSep = m_defs.Message.InternSegmentSep;
                message.ElementSep = m_defs.Message.InternElementSep;
                message.SubElementSep = m_defs.Message.InternSubElementSep;
                message.SubElementSep2 = m_defs.Message.InternSubElementSep2;
                message.EscapeCharacter = m_defs.Message.InternEscapeChar;
            }

            // Parser errors do not stop processing: each is recorded with an empty segment and the
            // message is still returned.
            bradato.parser.viParserErrorList errors = m_parser.Read(reader, message);
            foreach (bradato.parser.viParserError error in errors)
            {
                infoList.AddError(error.ToString(), new bradato.parser.viEDISegment());
                Console.Error.WriteLine("Error: " + error.ToString());
            }
            return message;
        }

        private string MacroSubstitute(string strDataPath)
        {
            string countMacro = "%COUNT%";
            string dateMacro = "%SYSTEMDATE%";
            string dateTimeMacro = "%SYSTEMDATETIME%";

            // "%SYSTEMDATE%" is not a substring of "%SYSTEMDATETIME%", so the two replacements do
            // not interfere.
            if (strDataPath.IndexOf(dateMacro) >= 0)
                strDataPath = strDataPath.Replace(dateMacro, viDateTimeHelper.CurrentLongDate());
            if (strDataPath.IndexOf(dateTimeMacro) >= 0)
                strDataPath = strDataPath.Replace(dateTimeMacro, viDateTimeHelper.CurrentDateTime());
            if (strDataPath.IndexOf(countMacro) >= 0)
                strDataPath = strDataPath.Replace(countMacro, m_countOutput.ToString());
            // The counter rises on every call, even without %COUNT%: "out_%COUNT%.txt" gives
            // out_1.txt for the first written output and out_2.txt for the next.
            m_countOutput++;
            return strDataPath;
        }
    }
}
