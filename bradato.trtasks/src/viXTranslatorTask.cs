/*
 * Runs an axTrans map over one input or over every matching file in a directory tree, building one
 * axInputParams from the task's parameters string, license, input and output. The map is loaded
 * once and shared by all runs, while each file gets a fresh translator job and parser. An input
 * holding "DSN=" and no backslash is passed through as a single run; any other input is cut into
 * folder and file pattern. After each run the report item is sent to the job and the container's
 * base ExecuteTask is called, and any failure surfaces as a viJobException.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Xml;
using bradato.xproc;
using bradato.xproc.attributes;
using axTrans.Map;
using axTrans.Core;
using axTrans.Exceptions;
using System.IO;

namespace bradato.trtasks.tasks
{
	[viTaskName("xtranslator")]
	[viTaskGroup("_Extreme")]
	[Serializable]
	public class viXTranslatorTask : viTaskContainer
	{
		private string _input = "";
		private string _output = "";
		private string _mapFile = "";
		private string _parameters = "";
		private string _license = "";
		private bool _includeDirectories = false;

		public
			viXTranslatorTask()
		{
		}

		[viTaskAttributeAttribute("input")]
		[Category("Task")]
		[Description("Input file or directory.")]
		public string input
		{
			get
			{
				return _input;
			}
			set
			{
				_input = value;
			}
		}

		[viTaskAttributeAttribute("output")]
		[Description("Output file or directory.")]
		[Category("Task")]
		public string output
		{
			get
			{
				return _output;
			}
			set
			{
				_output = value;
			}
		}

		[Category("Task")]
		[Description("Full path to map file in (.xmp) format.")]
		[viStringValidator(AllowEmpty = false)]
		[viTaskAttribute("mapfile", Required = true)]
		public string mapfile
		{
			get
			{
				return _mapFile;
			}
			set
			{
				_mapFile = value;
			}
		}

		[viTaskAttribute("parameters")]
		[Description("Parameters.")]
		[Category("Task")]
		public string parameters
		{
			get
			{
				return _parameters;
			}
			set
			{
				_parameters = value;
			}
		}

		[Description("Look for input files in subdirectories when processing.")]
		[viTaskAttribute("includedirectories")]
		[Category("Task")]
		public bool includedirectories
		{
			get
			{
				return _includeDirectories;
			}
			set
			{
				_includeDirectories = value;
			}
		}

		[Category("Task")]
		[viTaskAttribute("license", Required = true)]
		[viStringValidator(AllowEmpty = false)]
		[Description("License key to run the map.")]
		public string license
		{
			get
			{
				return _license;
			}
			set
			{
				_license = value;
			}
		}

		public override void InitializeTask(XmlNode taskNode)
		{
			base.InitializeTask(taskNode);
		}

		public override void ExecuteTask()
		{
			axInputParams parms = new axInputParams();
			parms.RuntimeMode = axTrans.Map.axRuntimeMode.Launch;

			// The string is split on single spaces and token zero is skipped, so for "run A=1 ID:7
			// B" only A=1 is added: ID: tokens are skipped and tokens without a name before '='
			// are ignored. The full token array, including token zero and the ID: tokens, still
			// goes to SetMapProperties.
			string[] tokens = _parameters.Split(' ');
			for (int n = 1; n < tokens.Length; n++)
			{
				string token = tokens[n];

				if (token.ToUpper().StartsWith("ID:")) continue;

				int i = token.IndexOf('=');
				if (i > 0)
				{
					string param = token.Substring(0, i);
					string val = token.Substring(i + 1);
					parms.Add(param, val);
				}
			}

			parms.Add("License", _license);
			if (_input != null && _input.Length > 0) parms.Add("Input", _input);
			if (_output != null && _output.Length > 0) parms.Add("Output", _output);

			axMap aMap = null;
			try
			{
				aMap = axMapFile.Load(_mapFile);

				// This throw sits inside the try, so a missing input is reported as the wrapped
				// viJobException, after the map has already been loaded.
				if (_input == null || _input.Length == 0) throw new Exception("Input property is invalid.");
				int index = _input.LastIndexOf(@"\");
				// Such an input is treated as a connection string rather than a path, so there is
				// no folder to search and a single run uses the input unchanged.
				if (_input.IndexOf("DSN=") > -1 && index == -1)
				{
					axTranslatorJob tj = new axTranslatorJob();
					axCommandLineParser clp = new axCommandLineParser();
					clp.SetMapProperties(aMap, tokens);
					axIDFTable idfTable = tj.RunInput(parms, aMap);
					tj.RunOutput(parms, aMap, idfTable);
					if (Job.verbose)
					{
						if (tj.ExceptionCount == 0)
						{
							Job.Echo("Translation completed without warnings.");
						}
						else
						{
							for (int n = 0; n < tj.ExceptionCount; n++)
							{
								axExpList el = tj.GetExceptionList(n);
								Job.Echo(el.ToString());
							}
						}

					}
					Job.Send(parms.ReportItem);
					base.ExecuteTask();
				}
				else
				{
					string dir = _input.Substring(0, index + 1);
					string fil = _input.Substring(index + 1);
					DirectoryInfo di = new DirectoryInfo(dir);
					ArrayList dirs = new ArrayList();
					dirs.Add(di);
					//Task has includedirectories property that need to be looked at to determaine if this should be included
					if (_includeDirectories)
					{
						// AllDirectories walks the whole subtree, so nested folders at any depth
						// are searched with the same file pattern.
						foreach (DirectoryInfo subdi in di.GetDirectories("*", SearchOption.AllDirectories))
							dirs.Add(subdi);
					}

					foreach (DirectoryInfo fdir in dirs)
					{
						string[] files = Directory.GetFiles(fdir.FullName, fil);
						foreach (string ifile in files)
						{
							// The same parameters object is reused across files, so the usage
							// count is reset and the INPUT entry is overwritten for each file
							// instead of a second entry being added.
							parms.OutputUsageCount = 0;
							if (parms.ContainsKey("INPUT"))
								parms["INPUT"] = ifile;
							else
								parms.Add("INPUT", ifile);

							axTranslatorJob tj = new axTranslatorJob();
							axCommandLineParser clp = new axCommandLineParser();
							clp.SetMapProperties(aMap, tokens);
							axIDFTable idfTable = tj.RunInput(parms, aMap);
							tj.RunOutput(parms, aMap, idfTable);
							if (Job.verbose)
							{
								if (tj.ExceptionCount == 0)
								{
									Job.Echo("Translation completed without warnings.");
								}
								else
								{
									for (int n = 0; n < tj.ExceptionCount; n++)
									{
										axExpList el = tj.GetExceptionList(n);
										Job.Echo(el.ToString());
									}
								}

							}
							Job.Send(parms.ReportItem);
							base.ExecuteTask();
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Every failure is wrapped here, including map loading and per-file errors, so one
				// bad file stops the remaining files.
				throw new viJobException("XTranslator execution failed.", ex);
			}
		}
	}//end of class
}//end of namespace
