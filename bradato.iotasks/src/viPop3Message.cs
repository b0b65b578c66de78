using System;
using System.Collections;

namespace bradato.iotasks
{
  /// <summary>
  /// A mail in a POP3 mailbox: as listed, only its number; as retrieved, its subject and its parts.
  /// </summary>
  internal class viPop3Message : IEnumerable
  {
    private int _number;
    private string _subject;
    private bool _multipart = false;
    private viPop3MessageComponents _components;

    public viPop3Message(int number)
    {
      _number = number;
    }

    /// <summary>
    /// lines are the whole mail, each with its line break: the headers, an empty line, the body.
    /// </summary>
    public viPop3Message(int number, string[] lines)
      : this(number)
    {
      string contentType = "";
      long n = 0;
      for (string header = null; n <= lines.Length; n++)
      {
        string line = n < lines.Length ? lines[n].TrimEnd('\r', '\n') : "";
        if (line.StartsWith(" ") || line.StartsWith("\t"))
        {
          header += " " + line.Trim();
          continue;
        }
        // A header is complete when the next one starts or the headers end.
        if (header != null && header.StartsWith("Subject:", StringComparison.OrdinalIgnoreCase))
          _subject = header.Substring(8).Trim();
        if (header != null && header.StartsWith("Content-Type:", StringComparison.OrdinalIgnoreCase))
          contentType = header;
        if (line.Length == 0) break;
        header = line;
      }

      string boundary = viPop3Parse.Parameter(contentType, "boundary");
      _multipart = boundary != null && viPop3Parse.ContentType(contentType).StartsWith("multipart/", StringComparison.OrdinalIgnoreCase);
      _components = new viPop3MessageComponents(lines, n + 1, _multipart ? boundary : null, viPop3Parse.ContentType(contentType));
    }

    public int Number
    {
      get { return _number; }
    }

    public string Subject
    {
      get { return _subject; }
    }

    public bool IsMultipart
    {
      get { return _multipart; }
    }

    /// <summary>
    /// The text of the first body part.
    /// </summary>
    public string Body
    {
      get
      {
        foreach (viPop3Component component in this)
        {
          if (component.IsBody) return component.Data;
        }
        return null;
      }
    }

    public IEnumerator GetEnumerator()
    {
      return _components.ComponentEnumerator;
    }
  }
}
