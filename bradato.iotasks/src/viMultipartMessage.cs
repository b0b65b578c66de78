namespace bradato.iotasks
{
	/// <summary>
	/// Message that holds any number of buffers, e.g. one per file read.
	/// </summary>
	internal class viMultipartMessage : viIOMessage
	{
		public viMultipartMessage()
		{
		}

		public viMultipartMessage(viBuffer buffer)
		{
			Add(buffer);
		}

		public void Add(viBuffer buffer)
		{
			_buffers.Add(buffer);
		}
	}
}
