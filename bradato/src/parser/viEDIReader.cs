/*
 * Adds nothing to viReader; it passes both ways of loading text to it.
 */
using System.Text;

namespace bradato.parser
{
	public class viEDIReader : viReader
	{
		public viEDIReader(string fileName,viEncoding encoding) : base(fileName, encoding)
		{
		}
		public viEDIReader(StringBuilder buffer):base(buffer)
		{
		}
	}
}
