/*
 * Splits the body lines of a POP3 message into parts, which are stored in order and exposed
 * through an enumerator and a count. Without a multipart boundary, the whole body from startOfBody
 * on becomes one part of the main content type. With a boundary, a loop skips text up to the first
 * boundary. For each part it then reads header lines up to a blank line and body lines up to the
 * next boundary or the end boundary, adding one component per part. Line classification and header
 * value extraction are delegated to viPop3Parse.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;

namespace bradato.iotasks
{
  internal class viPop3MessageComponents
  {
    ArrayList _component = new ArrayList();

    public IEnumerator ComponentEnumerator
    {
      get { return _component.GetEnumerator(); }
    }

    public int NumberOfComponents
    {
      get { return _component.Count; }
    }


    public viPop3MessageComponents(string[] lines, long startOfBody, string multipartBoundary, string mainContentType)
    {
      long len = lines.Length;

      if (multipartBoundary == null)
      {
        StringBuilder bodyContent = new StringBuilder();
        for (long n = startOfBody; n < len; n++)
        {
          // CR and LF are stripped and lines are joined with no separator, so "ab\r\n" and
          // "cd\r\n" give "abcd".
          bodyContent.Append(lines[n].Replace("\n", "").Replace("\r", ""));
        }

        _component.Add(new viPop3Component(mainContentType, bodyContent.ToString()));
      }
      else
      {
        string testBoundary = multipartBoundary;

        bool needSearchBoundary = true;

        for (long n = startOfBody; n < len; )
        {
          bool found = true;

          string conttype = null;
          string name = null;
          string filename = null;
          string encoding = null;
          string description = null;
          string disposition = null;
          string content = null;

          // Only the first part searches for a boundary, skipping any preamble; later parts start
          // right after the boundary that the previous body loop consumed.
          if (needSearchBoundary)
          {
            found = false;
            needSearchBoundary = false;
            for (; n < len; n++)
            {
              string line = lines[n].Replace("\n", "").Replace("\r", "");

              if (viPop3Parse.GetSubHeaderLineType(line, testBoundary) == (int)viPop3Parse.Pop3LineType.Boundary)
              {
                found = true;
                n++;
                break;
              }
            }
          }
          // Reaching the end of the lines without a first boundary throws viPop3Exception.
          if (!found)
          {
            throw new viPop3Exception("Missing multipart boundary: " + testBoundary);
          }

          // read headers
          bool header_found = false;
          for (; n < len; )
          {
            string line = lines[n].Replace("\n", "").Replace("\r", "");
            int type = viPop3Parse.GetSubHeaderLineType(line, testBoundary);

            switch (type)
            {
              case (int)viPop3Parse.Pop3LineType.EmptyLine:
                header_found = true;
                break;
              case (int)viPop3Parse.Pop3LineType.ConType:
                conttype = viPop3Parse.ContentType(line);
                name = viPop3Parse.Name(line);
                break;
              case (int)viPop3Parse.Pop3LineType.Encoding:
                encoding = viPop3Parse.ContentTransferEncoding(line);
                break;
              case (int)viPop3Parse.Pop3LineType.Disposition:
                disposition = viPop3Parse.ContentDisposition(line);
                break;
              case (int)viPop3Parse.Pop3LineType.Description:
                description = viPop3Parse.ContentDescription(line);
                break;
              default:
                break;
            }
            n++;
            // A blank line ends the headers, and the body starts on the next line.
            if (header_found)
            {
              break;
            }
            else
            {
              string oldline = line;
              for (; n < len; )
              {
                // A header ending in ";" continues on the following lines, which are classified
                // with GetSubHeaderNextLineType to pick up the name or filename; continuation
                // stops once a line no longer ends in ";" or a blank line is met.
                if (!oldline.Substring(oldline.Length - 1, 1).Equals(";"))
                {
                  break;
                }

                line = lines[n].Replace("\r", "").Replace("\n", "");

                switch (viPop3Parse.GetSubHeaderNextLineType(line))
                {
                  case (int)viPop3Parse.Pop3LineType.EmptyLine:
                    header_found = true;
                    break;
                  case (int)viPop3Parse.Pop3LineType.ConType:
                    name = viPop3Parse.Name(line);
                    break;
                  case (int)viPop3Parse.Pop3LineType.Encoding:
                    filename = viPop3Parse.Filename(line);
                    break;
                  default:
                    break;
                }
                if (header_found)
                {
                  break;
                }
                else
                {
                  oldline = line;
                  n++;
                }
              }
            }
          }
          found = false;
          // read body
          StringBuilder body = new StringBuilder();
          bool messageFound = false;

          for (; n < len; n++)
          {
            // Only LF is removed for the boundary tests, and the raw line is what gets appended,
            // so body text keeps any CR and gets no added separator.
            string line = lines[n].Replace("\n", "");

            if (viPop3Parse.GetSubHeaderLineType(line, testBoundary) == (int)viPop3Parse.Pop3LineType.Boundary)
            {
              found = true;
              n++;
              break;
            }
            else if (viPop3Parse.GetSubHeaderLineType(line, testBoundary) == (int)viPop3Parse.Pop3LineType.EndBoundary)
            {
              // The end boundary stops the whole parse once this part is added; lines after it are
              // ignored.
              messageFound = true;
              break;
            }

            body.Append(lines[n]);

          }
          // A part with no body lines keeps a null content rather than an empty string.
          if (body.Length > 0) content = body.ToString();

          viPop3Component component = new viPop3Component(conttype, name, filename, encoding, description, disposition, content);
          _component.Add(component);

          if (messageFound)
          {
            break;
          }
        }
      }
    }
  }
}
