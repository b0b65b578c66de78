/*
 * Loads validation definitions from a file, hands the license, output format, input and output
 * settings to a validator, and sends the resulting report item to the job. The properties are
 * filled from task attributes before ExecuteTask runs. A log manager is opened for the run and
 * closed in the finally block. The base container's execution is called only when the validator's
 * info list holds no errors, and any exception is rethrown as a job exception.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using bradato.xproc;
using bradato.xproc.attributes;
using bradato.debug;
using bradato.validation;
using bradato.epreport;

namespace bradato.vatasks.tasks
{
	[Serializable()]
	[viTaskNameAttribute( "xvalidator" )]
	[viTaskGroupAttribute( "_Extreme" )]
	public class viXValidatorTask : viTaskContainer
	{
		public viXValidatorTask()
        : base()
		{
		}

		private string _input = "";
		[Description( "Input file for validation results." )]
		[Category( "Task" )]
		[viTaskAttribute( "input" )]
		public string input 
		{
			get{ return _input; }
			set{ _input = value; }
		}

		private string _output = "";
		[Description( "Output file for validation results." )]
		[Category( "Task" )]
		[viTaskAttribute( "output" )]
		public string output 
		{
			get{ return _output; }
			set{ _output = value; }
		}

		private string _definitionsFile = "";
		[Description( "Full path to validation definitions schema file in (.xva) format." )]
		[Category( "Task" )]
		[viTaskAttribute( "definitionsfile", Required=true )]
		[viStringValidator( AllowEmpty=false )]
		public string definitionsfile
		{
			get{ return _definitionsFile; }
			set{ _definitionsFile = value; }
		}

		private string _outputFormat = "";
		[Description( "Output format can be XML, Plain, 997." )]
		[Category( "Task" )]
		[viTaskAttribute( "outputformat" )]
		public string outputformat
		{
			get{ return _outputFormat; }
			set{ _outputFormat = value; }
		}

		/// <summary>
		/// Defaults to true, so results are appended unless the attribute sets it false.
		/// </summary>
		private bool _appendToOutput = true;
		[Description( "Append to output file." )]
		[Category( "Task" )]
		[viTaskAttribute( "appendoutput" )]
		public bool appendoutput
		{
			get{ return _appendToOutput; }
			set{ _appendToOutput = value; }
		}

		private string _license = "";
		[Description( "License key to run validator definitions." )]
		[Category( "Task" )]
		[viTaskAttribute( "license", Required=true )]
		[viStringValidator( AllowEmpty=false )]
		public string license
		{
			get{ return _license; }
			set{ _license = value; }
		}

		public override void InitializeTask( XmlNode taskNode )
		{
			base.InitializeTask( taskNode );
		}

		public override void ExecuteTask() 
		{
			viLogManager	logManager = null;
			try
			{
                logManager = new viLogManager();

				// A missing or unreadable definitions file throws here and is wrapped at the catch
				// below.
				viDefinitions	definitions = viDefinitionsFile.Load( _definitionsFile ); 
				viInputParams	inputParams = new viInputParams();

				// The validator reads these settings by string key; unset properties pass through
				// as empty strings.
				inputParams[ "License" ] = _license;
				inputParams[ "OutputFormat" ] = _outputFormat;
				inputParams[ "Output" ] = _output;
				inputParams[ "Input" ] = _input;

				viInfoList		infoList = new viInfoList( false );
				viValidator		validator = new viValidator( definitions );

				validator.AppendToOutput = _appendToOutput;
				viEventSink		eventSink = new viEventSinkEmpty();

				validator.Run( infoList, inputParams, eventSink );

				// Sent whether or not validation found errors, so the report always reaches the
				// job.
				Job.Send( inputParams.ReportItem );

				if( infoList.HasErrors )
				{
                    if( Job.verbose )
                        Job.Echo( "Validation completed with errors." );
				}
				else
				{
                    if( Job.verbose )
                        Job.Echo( "Validation completed successfully." );

					// Validation errors do not throw; the task returns normally but skips this
					// base execution.
					base.ExecuteTask();
				}
			}
			catch( Exception ex )
			{
				// Also wraps exceptions from base.ExecuteTask, keeping the original as the inner
				// exception.
				throw new viJobException( "XValidator execution failed.", ex );
			}
			finally
			{
				// Null when the log manager constructor itself threw.
				if( logManager != null )
					logManager.Close();
			}
		}
	}
}
