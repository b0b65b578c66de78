namespace bradato.iotasks.tasks
{
	/// <summary>
	/// Boundaries on which input can be split.
	/// </summary>
	public enum viSplitBoundary
	{
		/// <summary>
		/// Values are spaced apart rather than numbered in sequence; stored settings may rely on
		/// these numbers, so keep them.
		/// </summary>
		x12_interchange = 1,
		x12_transaction = 5,
		edifact_message = 10,
		edifact_transaction = 15
	}
}
