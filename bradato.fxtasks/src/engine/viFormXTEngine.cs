using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using bradato.parser;
using bradato.validation;
using bradato.formxt.engine.map;

namespace bradato.formxt.engine
{
	/// <summary>
	/// Fills the map's form from EDI data. The parameter "input" is a file or a folder with a file
	/// pattern (e.g. "in/*.x12"); each file's first interchange fills one form. The parameter
	/// "output" is an existing folder, which gets one form per input under the input's name with
	/// ".txt", or else a file, which gets all forms one after another. A placeholder with no value
	/// is a warning, an input that can't be read or parsed is an error.
	/// </summary>
	public class viFormXTEngine
	{
		private static readonly Regex _placeholder = new Regex(@"\{(\$[^{}\s]+|[A-Z0-9]{2,3}[0-9]{2})\}");
		private viMap _map = null;
		private bool _showInternalInfo = false;

		public viFormXTEngine(viMap map)
		{
			_map = map;
		}

		/// <summary>
		/// Writes each step of a run to the error console.
		/// </summary>
		public bool ShowInternalInfo
		{
			get { return _showInternalInfo; }
			set { _showInternalInfo = value; }
		}

		public void Run(viInfoList infoList, viInputParams inputParams)
		{
			string input = inputParams["input"];
			string output = inputParams["output"];
			string[] files = input.IndexOfAny(new char[] { '*', '?' }) >= 0 ? viReader.GetFiles(input) : new string[] { input };
			bool toFolder = Directory.Exists(output);
			StringBuilder forms = new StringBuilder();
			foreach (string file in files)
			{
				Info("Reading " + file);
				viEDIMessage message = Read(file, infoList);
				if (message == null)
					continue;
				string form = Fill(message, Path.GetFileName(file), infoList, inputParams);
				if (toFolder)
				{
					string target = Path.Combine(output, Path.ChangeExtension(Path.GetFileName(file), ".txt"));
					File.WriteAllText(target, form);
					Info("Wrote " + target);
				}
				else
					forms.Append(form);
			}
			if (!toFolder && forms.Length > 0)
			{
				File.WriteAllText(output, forms.ToString());
				Info("Wrote " + output);
			}
		}

		private viEDIMessage Read(string file, viInfoList infoList)
		{
			viEDIMessage message = new viEDIMessage();
			try
			{
				viReader reader = new viEDIReader(file, viEncoding.European_8bit);
				try
				{
					if (!new viEDIDetector().Detect(reader, message))
					{
						infoList.AddError("Unable to detect separators in " + file, new viEDISegment());
						return null;
					}
					foreach (viParserError error in new viEDIParser().Read(reader, message))
						infoList.AddError(error.ToString(), new viEDISegment());
				}
				finally
				{
					reader.Close();
				}
			}
			catch (Exception ex)
			{
				infoList.AddError("Unable to read " + file + ": " + ex.Message, new viEDISegment());
				return null;
			}
			Info("Read " + message.Count + " segments");
			return message;
		}

		private string Fill(viEDIMessage message, string fileName, viInfoList infoList, viInputParams inputParams)
		{
			return _placeholder.Replace(_map.Form, delegate(Match match)
			{
				string name = match.Groups[1].Value;
				string value = "";
				viSegment segment = new viEDISegment();
				if (name.StartsWith("$"))
					value = inputParams[name.Substring(1)];
				else
				{
					string tag = name.Substring(0, name.Length - 2);
					int position = Int32.Parse(name.Substring(name.Length - 2));
					foreach (viSegment segm in message)
						if (segm.Name == tag)
						{
							segment = segm;
							if (position >= 1 && position <= segm.Count)
								value = segm[position - 1];
							break;
						}
				}
				if (value.Length == 0)
					infoList.AddWarning("No value for " + match.Value + " in " + fileName, segment);
				else
					Info(match.Value + " = " + value);
				return value;
			});
		}

		private void Info(string step)
		{
			if (_showInternalInfo)
				Console.Error.WriteLine("FormXT: " + step);
		}
	}
}
