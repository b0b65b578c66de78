/*
 * Application exception carrying a message text, thrown on malformed multipart POP3 bodies.
 */
using System;

namespace bradato.iotasks
{
  public class viPop3Exception : ApplicationException
  {
    public viPop3Exception(string str)
      : base(str)
    {
    }
  }
}
