/*
 * Blocks until a file matching a pattern in a directory, or any of its subdirectories, sees one of
 * the selected kinds of change, then runs the container's base execution. ExecuteTask builds a new
 * FileSystemWatcher, disposing any earlier one held in the shared field, waits synchronously for a
 * single matching change, and disposes the watcher again before continuing. Change and create
 * events are on by default; rename and delete are off. If every event flag is false, nothing waits
 * or runs, and a warning is echoed only in verbose mode.
 */
using System;
using System.Xml;
using bradato.xproc.attributes;
using bradato.xproc;
using System.IO;

namespace bradato.iotasks.tasks
{
  [Serializable]
  [viTaskGroup("Files")]
  [viTaskName("filewatch")]
  public class viFileWatchTask : viTaskContainer
  {
    private string _dir;
    private string _pattern = null;
    private bool _renameEvent;
    private bool _deleteEvent;
    private bool _changeEvent = true;
    private bool _createEvent = true;
    private FileSystemWatcher _watcher = null;

    public viFileWatchTask()
    {
    }

    [viTaskAttribute("dir", Required = true)]
    [System.ComponentModel.Category("Task")]
    [System.ComponentModel.Description("Directory where to search for the files.")]
    public string dir
    {
      get { return _dir; }
      set { this._dir = value; }
    }


    [System.ComponentModel.Description("Watch files that match this pattern. Pattern examples: *.txt or *.xml.")]
    [System.ComponentModel.Category("Task")]
    [viTaskAttribute("pattern", Required = true)]
    public string pattern
    {
      get { return _pattern; }
      set { this._pattern = value; }
    }

    [System.ComponentModel.Category("Task")]
    [viTaskAttribute("changeevent")]
    [System.ComponentModel.Description("Watch for file change events.")]
    public bool changeevent
    {
      get { return _changeEvent; }
      set { this._changeEvent = value; }
    }

    [viTaskAttribute("createevent")]
    [System.ComponentModel.Description("Watch for file creation events.")]
    [System.ComponentModel.Category("Task")]
    public bool createevent
    {
      get { return _createEvent; }
      set { this._createEvent = value; }
    }

    [viTaskAttribute("renameevent")]
    [System.ComponentModel.Category("Task")]
    [System.ComponentModel.Description("Watch for file rename events.")]
    public bool renameevent
    {
      get { return _renameEvent; }
      set { this._renameEvent = value; }
    }


    [System.ComponentModel.Description("Watch for file delete events.")]
    [System.ComponentModel.Category("Task")]
    [viTaskAttribute("deleteevent")]
    public bool deleteevent
    {
      get { return _deleteEvent; }
      set { this._deleteEvent = value; }
    }

    public override void InitializeTask(XmlNode taskNode)
    {
      base.InitializeTask(taskNode);
    }

    public override void ExecuteTask()
    {
      InstallFileSystemWatcher();
    }

    internal void InstallFileSystemWatcher()
    {

      UninstallFileSystemWatcher();
      _watcher = new FileSystemWatcher();
      string sDir = _dir;

      // Only a backslash counts as a trailing separator here; adding one makes
      // Path.GetDirectoryName return the directory itself, so "C:\in" becomes "C:\in\" and then
      // "C:\in".
      if (!sDir.EndsWith("\\")) sDir += "\\";
      _watcher.Path = Path.GetDirectoryName(sDir);
      _watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.LastAccess | NotifyFilters.CreationTime;

      // A null or empty pattern falls back to "*.*", so every file is watched.
      if (string.IsNullOrEmpty(_pattern))
        _watcher.Filter = "*.*";
      else
        _watcher.Filter = _pattern;

      // With the defaults the mask is Changed | Created; it stays 0 only when all four booleans
      // are false.
      WatcherChangeTypes eventFlags = 0;

      if (_changeEvent) eventFlags |= WatcherChangeTypes.Changed;
      if (_createEvent) eventFlags |= WatcherChangeTypes.Created;
      if (_deleteEvent) eventFlags |= WatcherChangeTypes.Deleted;
      if (_renameEvent) eventFlags |= WatcherChangeTypes.Renamed;

      _watcher.IncludeSubdirectories = true;

      if (eventFlags != 0) // at least one event should be watched for change
      {
        _watcher.EnableRaisingEvents = true;

        // WaitForChanged is given no timeout here, so the task thread is held until one matching
        // change arrives; only one change is consumed per execution.
        _watcher.WaitForChanged(eventFlags);

        UninstallFileSystemWatcher();

        // Runs after the watcher is disposed, so no watch is open while it runs.
        base.ExecuteTask();
      }
      else
      {
        if (this.Job.verbose)
        {
          this.Job.Echo("Warning. At least one of file watch events should be set to True.");
        }
      }
    }

    internal void UninstallFileSystemWatcher()
    {
      if (_watcher != null)
      {
        _watcher.Dispose();
        _watcher = null;
      }
    }
  }
}
