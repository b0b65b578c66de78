namespace axTrans.Map
{
	/// <summary>
	/// One output column: the record's field Name, or, when Property is set, the map property of
	/// that name.
	/// </summary>
	public class axMapField
	{
		public readonly string Name;
		public readonly string Property;

		public axMapField(string name, string property)
		{
			Name = name;
			Property = property;
		}
	}
}
