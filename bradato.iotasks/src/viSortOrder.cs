namespace bradato.iotasks
{
	/// <summary>
	/// Sort order enumeration.
	/// </summary>
	public enum viSortOrder
	{
		/// <summary>
		/// Choices for the order in which items are processed.
		/// </summary>
		Unordered,
		Ascending
	}
}
