/*
 * Text encodings a task can choose for writing its output.
 */
using bradato.xproc.attributes;

namespace bradato.iotasks
{
    public enum viEncoding
    {
        ASCII,
        European_8bit,
        Unicode
    }
}
