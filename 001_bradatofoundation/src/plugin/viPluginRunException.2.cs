using System;

namespace bradato.foundation.plugin
{
  /// <summary>
  /// This exception occurs when plugin executing was an error
  /// </summary>
  public class viPluginRunException : Exception
  {
    /// <summary>
    /// Raised by viPluginCall for every load, lookup and call failure.
    /// </summary>
    public viPluginRunException(string message) 
      : base(message)
    {
    }

    public viPluginRunException(string message, Exception inner) 
      : base(message, inner)
    {
    }
  }
}
