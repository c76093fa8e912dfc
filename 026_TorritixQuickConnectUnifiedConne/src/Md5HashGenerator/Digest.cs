/*
 * Holds the four 32-bit MD5 chaining words, starting at the standard MD5 initial values, which
 * each block transformation updates in place.
 */
using System;

namespace Torritix.QuickConnect.UnifiedConnectorModel.Md5HashGenerator
{
  internal class Digest
  {
    public uint A ;
    public uint B ;
    public uint C ;
    public uint D ;

    public Digest()
    {
      A = 0x67452301 ;
      B = 0xEFCDAB89 ;
      C = 0x98BADCFE ;
      D = 0x10325476 ;
    }

    /// <summary>
    /// Packs A, B, C and D in that order, each in the machine's byte order from BitConverter, into
    /// the 16-byte hash.
    /// </summary>
    public byte[] GetBufferAsBytes()
    {
      var aBytes = new byte[16] ;
      byte[] aTemp = BitConverter.GetBytes( A ) ;
      byte[] bTemp = BitConverter.GetBytes( B ) ;
      byte[] cTemp = BitConverter.GetBytes( C ) ;
      byte[] dTemp = BitConverter.GetBytes( D ) ;
      aTemp.CopyTo( aBytes, 0 ) ;
      bTemp.CopyTo( aBytes, 4 ) ;
      cTemp.CopyTo( aBytes, 8 ) ;
      dTemp.CopyTo( aBytes, 12 ) ;
      return aBytes ;
    }

    public string GetBufferAsString()
    {
      string stringValue = ConvertHelper.GetStringByBytes( GetBufferAsBytes() ) ;
      return stringValue ;
    }
  }
}
