/*
 * Enumerates the character encodings: plain ASCII or an 8-bit European set.
 */
namespace bradato.parser
{
    public enum viEncoding : int
    {
        ASCII = 0,
        European_8bit = 1,
    }
}
