using System.Collections;

namespace bradato.validation
{
	/// <summary>
	/// An event sink that ignores every event.
	/// </summary>
	public class viEventSinkEmpty : viEventSink
	{
		public viEventSinkEmpty()
		{
		}

		public void OnData(string segmName, ArrayList arrData)
		{
		}

		public void OnProgress(int tick)
		{
		}

		public void OnProgressMax(int maxTick)
		{
		}

		public void OnLog(string log)
		{
		}

		public void OnLog(string log, bradato.parser.viSegment segm)
		{
		}
	}
}
