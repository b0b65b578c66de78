namespace axTrans.Map
{
	/// <summary>
	/// How the translator was started; a task starts it as Launch.
	/// </summary>
	public enum axRuntimeMode
	{
		Launch
	}
}
