/*
 * Three text encodings, numbered explicitly 0 to 2 as int values.
 */
namespace bradato.foundation.io
{
	public enum viEncoding : int
  {
    ASCII = 0,
    European_8bit = 1,
    Unicode = 2
  };
}
