namespace bradato.validation
{
	/// <summary>
	/// No definition is of this type: a definition that accepts only it accepts no children.
	/// </summary>
	public class viInvalidDefType
	{
	}
}
