/*
 * Runs a FormXT map as a job task. The task attributes supply the map file, input, output, license
 * and a parameter string. ExecuteTask turns these into a viInputParams set, loads the map and runs
 * the engine. Engine messages pass through a viInfoList to a viJobInfoHandler, which echoes them
 * to the job. Any failure while loading or running the map is rethrown as a viJobException.
 */
using System;
using System.Xml;
using bradato.xproc;
using bradato.xproc.attributes;
using System.ComponentModel;
using bradato.foundation;
using bradato.formxt.engine.map;
using bradato.formxt.engine;
using bradato.validation;

namespace bradato.fxtasks.tasks
{
	[Serializable]
	[viTaskNameAttribute("formxt"),viTaskGroupAttribute("_Extreme")]
	public class viFormXTTask: viTaskContainer
	{

		#region members
		private string _input = "";
		private string _output = "";
		private string _mapFile = "";
		private string _parameters = "";
		private string _license = "";
		#endregion

		#region constructor
		public viFormXTTask():base()
		{

		}
		#endregion

		#region Attributes
		[viTaskAttribute("input"), Category("Task"), Description("Input file or directory.")]
		public string input
		{
			get { return _input; }
			set { _input = value; }
		}
		[viTaskAttribute("output"), Category("Task"), Description("Output file or directory.")]
		public string output
		{
			get { return _output; }
			set { _output = value; }
		}
		[viTaskAttribute("mapfile", Required = true), viStringValidator(AllowEmpty = false), Category("Task"), Description("Full path to map file in (.fxt) format.")]
		public string mapfile
		{
			get { return _mapFile; }
			set { _mapFile = value; }
		}
		[viTaskAttribute("parameters"), Category("Task"), Description("Parameters.")]
		public string parameters
		{
			get { return _parameters; }
			set { _parameters = value; }
		}
		[viTaskAttribute("license", Required = true), viStringValidator(AllowEmpty = false), Category("Task"), Description("License key to run the map.")]
		public string license
		{
			get { return _license; }
			set { _license = value; }
		}
		#endregion

		#region overrides
		public override void InitializeTask(XmlNode taskNode)
		{
			base.InitializeTask(taskNode);
		}
		public override void ExecuteTask()
		{

			viInputParams parametersToMap = new viInputParams();

			// Tokens are split on single spaces, so repeated spaces give empty tokens, which the
			// '=' check drops, and the loop starts at 1, skipping the first token. For example, "x
			// a=1 ID:s b=2=3" yields a=1 and b=2=3.
			String[] parsedParameters = (_parameters).Split(' ');
			for (int count = 1; count < parsedParameters.Length; count++)
			{
				String param = parsedParameters[count];
				// if section info then continue
				if (!param.ToUpper().StartsWith("ID:"))
				{
					int index = param.IndexOf('=');
					// Requiring index > 0 rejects tokens that have no '=' or an empty key, and a
					// repeated key keeps its last value.
					if (index > 0)
					{
						String key = param.Substring(0,index);
						String val = param.Substring(index+1);
						parametersToMap[key] = val;
					}
				}
			}

			// These are set after parsing, so the attributes override any entries of the same name
			// from the parameter string.
			parametersToMap["input"] = _input;
			parametersToMap["output"] = _output;
			parametersToMap["license"] = _license;

			try
			{
				//Load Map
				viMap map = viMapFile.Load(_mapFile);
				viInfoList infoList = new viInfoList(map.SuppressMultipleNotifications);
				infoList.AddHandler(new viJobInfoHandler(this.Job));
				//Map file
				viFormXTEngine engine = new viFormXTEngine(map);
				engine.ShowInternalInfo = false;
				engine.Run(infoList, parametersToMap);


				if (this.Job.verbose)
				{
					if (infoList.HasErrors)
					{
						this.Job.Echo("FormXT finished with errors");
					}
					else if (infoList.HasWarnings)
					{
						this.Job.Echo("FormXT finished with warnings");
					}
				}
				// This runs only when the map run did not throw, and any exception it raises is
				// wrapped below as well.
				base.ExecuteTask();
			}
			catch (Exception ex)
			{
				throw new viJobException("FormXT execution failed.", ex);
			}
		}
		#endregion

	}
}
