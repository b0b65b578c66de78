using System;

namespace bradato.iotasks
{
  /// <summary>
  /// Classifies the lines of a mail body and picks the values out of its part headers.
  /// </summary>
  internal class viPop3Parse
  {
    public enum Pop3LineType
    {
      Other,
      Boundary,
      EndBoundary,
      EmptyLine,
      ConType,
      Encoding,
      Disposition,
      Description
    }

    /// <summary>
    /// Type of a line in a multipart body: a boundary line, the empty line that ends the part
    /// headers, or one of the part headers.
    /// </summary>
    public static int GetSubHeaderLineType(string line, string boundary)
    {
      line = line.TrimEnd('\r', '\n');
      if (line.Length == 0) return (int)Pop3LineType.EmptyLine;
      if (line == "--" + boundary + "--") return (int)Pop3LineType.EndBoundary;
      if (line == "--" + boundary) return (int)Pop3LineType.Boundary;
      if (IsHeader(line, "Content-Type")) return (int)Pop3LineType.ConType;
      if (IsHeader(line, "Content-Transfer-Encoding")) return (int)Pop3LineType.Encoding;
      if (IsHeader(line, "Content-Disposition")) return (int)Pop3LineType.Disposition;
      if (IsHeader(line, "Content-Description")) return (int)Pop3LineType.Description;
      return (int)Pop3LineType.Other;
    }

    /// <summary>
    /// Type of the line that continues a part header: ConType when it holds the name parameter of
    /// Content-Type, Encoding when it holds the filename parameter of Content-Disposition.
    /// </summary>
    public static int GetSubHeaderNextLineType(string line)
    {
      if (line.Trim().Length == 0) return (int)Pop3LineType.EmptyLine;
      if (Parameter(line, "filename") != null) return (int)Pop3LineType.Encoding;
      if (Parameter(line, "name") != null) return (int)Pop3LineType.ConType;
      return (int)Pop3LineType.Other;
    }

    public static string ContentType(string line)
    {
      return Value(line);
    }

    public static string Name(string line)
    {
      return Parameter(line, "name");
    }

    public static string Filename(string line)
    {
      return Parameter(line, "filename");
    }

    public static string ContentTransferEncoding(string line)
    {
      return Value(line);
    }

    public static string ContentDisposition(string line)
    {
      return Value(line);
    }

    public static string ContentDescription(string line)
    {
      int colon = line.IndexOf(':');
      return line.Substring(colon + 1).Trim();
    }

    /// <summary>
    /// Value of a parameter such as name="a.txt" in a header line, without its quotes; null when
    /// the line has none.
    /// </summary>
    public static string Parameter(string line, string key)
    {
      int n = -1;
      while ((n = line.IndexOf(key + "=", n + 1, StringComparison.OrdinalIgnoreCase)) >= 0)
      {
        if (n == 0 || line[n - 1] == ' ' || line[n - 1] == '\t' || line[n - 1] == ';')
        {
          string value = line.Substring(n + key.Length + 1).TrimEnd('\r', '\n');
          if (value.StartsWith("\""))
          {
            int close = value.IndexOf('"', 1);
            return close > 0 ? value.Substring(1, close - 1) : value.Substring(1);
          }
          int end = value.IndexOf(';');
          return (end >= 0 ? value.Substring(0, end) : value).Trim();
        }
      }
      return null;
    }

    static bool IsHeader(string line, string name)
    {
      return line.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase);
    }

    // The header's value up to its first parameter.
    static string Value(string line)
    {
      string value = line.Substring(line.IndexOf(':') + 1);
      int end = value.IndexOf(';');
      return (end >= 0 ? value.Substring(0, end) : value).Trim();
    }
  }
}
