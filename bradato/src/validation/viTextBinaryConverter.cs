/*
 * Converts between raw text and a printable form in which each control character becomes '#' plus
 * its decimal code. ToChar writes a run of control characters as '#code' pairs and closes the run
 * with one '#' when printable text follows. ToCodes reads that form back, turning "##" into one
 * '#' and dropping a '#' that has no digits after it.
 */
namespace bradato.validation
{
    public class viTextBinaryConverter
    {
        public viTextBinaryConverter()
        {
        }

        internal static string ToChar(string strInput)
        {
            if (strInput == null)
                return null;

            string result = "";
            for (int i = 0; i < strInput.Length; i++)
            {
                char current = strInput[i];
                if (!char.IsControl(current))
                {
                    result += current.ToString();
                }
                else
                {
                    // Consumes the whole run of control characters; on the printable char after it,
                    // steps back so the outer loop's increment lands on that char.
                    for (; i < strInput.Length; i++)
                    {
                        // The '#' is added before the character is tested, so the printable char
                        // that ends a run leaves a closing '#': "A", code 1, "B" gives "A#1#B".
                        result += "#";
                        current = strInput[i];
                        if (!char.IsControl(current))
                        {
                            i--;
                            break;
                        }
                        int code = current;
                        result += code.ToString();
                    }
                }
            }
            return result;
        }

        internal static string ToCodes(string strInput)
        {
            if (strInput == null)
                return null;

            string result = "";
            for (int i = 0; i < strInput.Length; i++)
            {
                char current = strInput[i];
                if (current == '#')
                {
                    // Steps past the '#'; "##" stands for one literal '#'.
                    i++;
                    current = strInput[i];
                    if (current == '#')
                    {
                        result += "#";
                        continue;
                    }
                    string digits = "";
                    for (; i < strInput.Length; i++)
                    {
                        current = strInput[i];
                        if (char.IsNumber(current))
                        {
                            digits += current.ToString();
                        }
                        else
                        {
                            // Steps back off the first non-digit so the outer loop handles it.
                            i--;
                            break;
                        }
                    }
                    // A '#' with no digits, such as the closing one in "A#1#B", adds nothing, so
                    // that string returns to "A", code 1, "B".
                    if (digits.Length != 0)
                    {
                        int code = int.Parse(digits);
                        // Each code must fit one 8-bit character; larger codes throw.
                        if (code > 255)
                            throw new System.Exception("Code can not be greater than 255");
                        current = (char)code;
                        result += current.ToString();
                    }
                }
                else
                {
                    result += current.ToString();
                }
            }
            return result;
        }
    }
}
