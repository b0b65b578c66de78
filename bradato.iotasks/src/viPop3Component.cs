using System;

namespace bradato.iotasks
{
  /// <summary>
  /// One part of a mail: the body of a plain mail, or a body or attachment of a multipart mail.
  /// </summary>
  internal class viPop3Component
  {
    private string _name;
    private string _filename;
    private string _encoding;
    private string _disposition;
    private string _content;

    /// <summary>
    /// The body of a mail with a single part.
    /// </summary>
    public viPop3Component(string contentType, string content)
    {
      _content = content;
    }

    public viPop3Component(string contentType, string name, string filename, string encoding, string description, string disposition, string content)
    {
      _name = name;
      _filename = filename;
      _encoding = encoding;
      _disposition = disposition;
      _content = content;
    }

    /// <summary>
    /// A part is body text unless it is marked as an attachment or names a file.
    /// </summary>
    public bool IsBody
    {
      get { return _filename == null && _name == null && !"attachment".Equals(_disposition, StringComparison.OrdinalIgnoreCase); }
    }

    public bool IsBinary
    {
      get { return "base64".Equals(_encoding, StringComparison.OrdinalIgnoreCase); }
    }

    public string Data
    {
      get { return _content; }
    }

    public byte[] BinaryData
    {
      get { return _content == null ? new byte[0] : Convert.FromBase64String(_content); }
    }

    /// <summary>
    /// The attachment's file name or name, else "body".
    /// </summary>
    public string SourceName
    {
      get { return _filename != null ? _filename : _name != null ? _name : "body"; }
    }
  }
}
