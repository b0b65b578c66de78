namespace bradato.iotasks
{
	/// <summary>
	/// Common shape of a data block handed between tasks, with bytes plus the name of their source.
	/// </summary>
	interface viBuffer
	{
		/// <summary>
		/// Length of a buffer;
		/// </summary>
		int Length { get; }

		/// <summary>
		/// Name of the source of data destination, IP address, file name or port name.
		/// </summary>
		string SourceName { get; }
		/// <summary>
		/// Copy specified to buffer, extend buffer if it does not have enought capacity.
		/// </summary>
		void Append(byte[] bytes, int count);
        /// <summary>
        /// Convert buffer to array of bytes.
        /// </summary>
		byte[] ToBytes();
	}
}
