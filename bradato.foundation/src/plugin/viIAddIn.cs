namespace bradato.foundation.plugin
{
  /// <summary>
  /// AddIn interface
  /// </summary>
    public interface viIAddIn
    {
      /// <summary>
      /// Plugin Id
      /// </summary>
      string Id
      {
        // Identifies the add-in.
        get;
      }

      /// <summary>
      /// Called when Plugin is loading
      /// </summary>
      bool Load();

      /// <summary>
      /// Called when Plugin is running
      /// </summary>
      bool Run();

      /// <summary>
      /// Called when Plugin is unloading
      /// </summary>
      bool Unload();
    }
  }
