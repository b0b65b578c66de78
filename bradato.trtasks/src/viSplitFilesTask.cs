/*
 * Splits every file in a directory that matches a pattern into pieces at a boundary string,
 * handing each file to axSplitterUtil.Split with a numbered output pattern. ExecuteTask adds a
 * trailing separator to the directory, lists the matching files through GetFiles and gives each
 * file its own counter, so pieces from different inputs get distinct names in the same directory.
 */
using System;
using System.Xml;
using bradato;
using bradato.xproc;
using System.ComponentModel;
using Microsoft.Win32;
using System.IO;
using System.Xml.Serialization;
using bradato.xproc.attributes;

namespace bradato.trtasks.tasks
{
	[viTaskName("splitfiles")]
	[viTaskGroup("Files")]
	public class viSplitFilesTask : viTask
	{
		private string _dir;
		private string _pattern;
		private string _outputPattern;
		private string _boundary;
		/// <summary>
		/// Defaults to true, so the header is carried into each piece unless the task sets
		/// keepheader to false.
		/// </summary>
		private bool _keepheader = true;

		public
			viSplitFilesTask()
		{
		}

		[Description("Directory to read files from.")]
		[viTaskAttribute("dir", Required = true)]
		[viStringValidator(AllowEmpty = false)]
		[Category("Task")]
		public string dir
		{
			get
			{
				return _dir;
			}
			set
			{
				_dir = value;
			}
		}

		[Description("Read files matching this pattern.")]
		[Category("Task")]
		[viTaskAttribute("pattern", Required = true)]
		[viStringValidator(AllowEmpty = false)]
		public string pattern
		{
			get
			{
				return _pattern;
			}
			set
			{
				_pattern = value;
			}
		}

		[Description("Output file pattern for outputname*.extension. Example: out*.txt")]
		[viTaskAttribute("outputpattern", Required = true)]
		[viStringValidator(AllowEmpty = false)]
		[Category("Task")]
		public string outputpattern
		{
			get
			{
				return _outputPattern;
			}
			set
			{
				_outputPattern = value;
			}
		}

		[viStringValidator(AllowEmpty = false)]
		[Description("Boundary to to search in buffers or files and split data once boundary is located.")]
		[viTaskAttribute("boundary", Required = true)]
		[Category("Task")]
		public string boundary
		{
			get
			{
				return _boundary;
			}
			set
			{
				_boundary = value;
			}
		}

		[viStringValidator(AllowEmpty = false)]
		[Description("Move header of the file to all split files.")]
		[viTaskAttribute("keepheader", Required = true)]
		[Category("Task")]
		public bool keepheader
		{
			get
			{
				return _keepheader;
			}
			set
			{
				_keepheader = value;
			}
		}

		public override void InitializeTask(XmlNode taskNode)
		{
			base.InitializeTask(taskNode);
		}

		public override void ExecuteTask()
		{
			// A backslash is appended only when the directory has no trailing separator, which
			// also guarantees that GetFiles finds a separator to cut at.
			string directory = (_dir.EndsWith(@"\") || _dir.EndsWith("/")) ? _dir : _dir + @"\";
			string[] files = GetFiles(directory + _pattern);
			int counter = 0;
			foreach (string file in files)
			{
				counter++;
				// Every star in the output pattern gets the file counter and an underscore in
				// front of it, so with "out*.txt" the third file yields "C:\data\out3_*.txt"; the
				// numbering follows the order in which Directory.GetFiles returns the files.
				string outPattern = directory + _outputPattern.Replace("*",counter.ToString()+"_*");
				axTrans.Core.axSplitterUtil.Split(file, _boundary, outPattern, _keepheader);
			}
		}

		/// <summary>
		/// Cuts at the last backslash or slash into folder and search pattern, so "C:\data\*.edi"
		/// searches "C:\data" for "*.edi".
		/// </summary>
		static string[] GetFiles(string dataPath)
		{
			int index = Math.Max(dataPath.LastIndexOf(@"\"), dataPath.LastIndexOf("/"));
			string dir = dataPath.Substring(0, index);
			string file = dataPath.Substring(index + 1);
			return Directory.GetFiles(dir,file);
		}
	}
}
