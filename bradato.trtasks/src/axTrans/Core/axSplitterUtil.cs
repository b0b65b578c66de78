using System;
using System.IO;

namespace axTrans.Core
{
	public class axSplitterUtil
	{
		/// <summary>
		/// Writes one piece per boundary found in the file: from that boundary up to the next one, or
		/// to the end. The '*' in outPattern is replaced by the piece's number, from 1. With
		/// keepHeader, the text before the first boundary starts every piece; else it is left out.
		/// </summary>
		public static void Split(string file, string boundary, string outPattern, bool keepHeader)
		{
			string text = File.ReadAllText(file);
			int start = text.IndexOf(boundary, StringComparison.Ordinal);
			string header = keepHeader && start > 0 ? text.Substring(0, start) : "";
			int piece = 0;
			while (start > -1)
			{
				int next = text.IndexOf(boundary, start + boundary.Length, StringComparison.Ordinal);
				int end = next > -1 ? next : text.Length;
				piece++;
				File.WriteAllText(outPattern.Replace("*", piece.ToString()), header + text.Substring(start, end - start));
				start = next;
			}
		}
	}
}
