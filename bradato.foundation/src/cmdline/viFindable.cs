namespace bradato.foundation.cmdline
{
  /// <summary>
  /// Interface for finding object by its id
  /// </summary>
  public interface viFindable
  {
    /// <summary>
    /// Returns the object with the given id.
    /// </summary>
    object FindById(int id);
  }
}
