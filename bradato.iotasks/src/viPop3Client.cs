using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace bradato.iotasks
{
  /// <summary>
  /// POP3 client (RFC 1939) that logs in with USER and PASS. A server answer other than +OK is
  /// thrown as a viPop3Exception holding that answer.
  /// </summary>
  internal class viPop3Client
  {
    private TcpClient _client;
    private StreamReader _reader;
    private StreamWriter _writer;

    public void Connect(string server, string username, string password, int port)
    {
      _client = new TcpClient(server, port);
      try
      {
        NetworkStream stream = _client.GetStream();
        _reader = new StreamReader(stream, Encoding.UTF8);
        _writer = new StreamWriter(stream, Encoding.ASCII);
        _writer.NewLine = "\r\n";
        _writer.AutoFlush = true;
        Answer();
        Command("USER " + username);
        Command("PASS " + password);
      }
      catch (Exception)
      {
        _client.Close();
        throw;
      }
    }

    /// <summary>
    /// True when the mailbox holds mail.
    /// </summary>
    public bool Exists()
    {
      // +OK count size
      return int.Parse(Command("STAT").Split(' ')[1]) > 0;
    }

    public ArrayList List()
    {
      Command("LIST");
      ArrayList messages = new ArrayList();
      foreach (string line in Lines())
      {
        // number size
        messages.Add(new viPop3Message(int.Parse(line.Split(' ')[0])));
      }
      return messages;
    }

    /// <summary>
    /// The whole mail, headers and body.
    /// </summary>
    public viPop3Message Retrieve(viPop3Message message)
    {
      Command("RETR " + message.Number);
      List<string> lines = Lines();
      for (int n = 0; n < lines.Count; n++)
      {
        lines[n] += "\r\n";
      }
      return new viPop3Message(message.Number, lines.ToArray());
    }

    /// <summary>
    /// Marks the mail as deleted; the server removes it when Disconnect ends the session.
    /// </summary>
    public void Delete(viPop3Message message)
    {
      Command("DELE " + message.Number);
    }

    public void Disconnect()
    {
      try
      {
        Command("QUIT");
      }
      finally
      {
        _client.Close();
      }
    }

    private string Command(string command)
    {
      _writer.WriteLine(command);
      return Answer();
    }

    private string Answer()
    {
      string answer = _reader.ReadLine();
      if (answer == null || !answer.StartsWith("+OK"))
      {
        throw new viPop3Exception(answer == null ? "POP3 server closed the connection" : answer);
      }
      return answer;
    }

    // The lines of a multi-line answer, up to the closing "." and with leading dots unstuffed.
    private List<string> Lines()
    {
      List<string> lines = new List<string>();
      for (string line = _reader.ReadLine(); line != "."; line = _reader.ReadLine())
      {
        if (line == null) throw new viPop3Exception("POP3 server closed the connection");
        lines.Add(line.StartsWith(".") ? line.Substring(1) : line);
      }
      return lines;
    }
  }
}
