/*
 * Holds four unsigned 32-bit fields, A to D, together as one value type.
 */
using System.Security.Cryptography ;

struct ABCDStruct
{
	  public uint A ;
	  public uint B ;
	  public uint C ;
	  public uint D ;
}
