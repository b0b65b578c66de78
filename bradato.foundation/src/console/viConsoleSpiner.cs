/*
 * Draws a one-character console spinner: each Turn writes the next of four characters, then steps
 * the cursor back so the next Turn overwrites it.
 */
using System;

namespace bradato.foundation.console
{
  public class viConsoleSpiner
  {
    private int _counter;

    public viConsoleSpiner()
    {
      _counter = 0;
    }

    public void Turn()
    {
      // Incremented before the switch, so the first Turn shows '-'.
      _counter++;

      switch (_counter % 4)
      {
        case 0:
          Console.Write("/");
          break;
        case 1:
          Console.Write("-");
          break;
        case 2:
          Console.Write("\\");
          break;
        case 3:
          Console.Write("|");
          break;
      }

      Console.SetCursorPosition(Console.CursorLeft - 1, Console.CursorTop);
    }
  }
}
