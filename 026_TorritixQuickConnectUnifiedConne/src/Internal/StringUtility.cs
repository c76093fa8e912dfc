/*
 * Converts strings to and from base64 over their UTF-16 code units written low byte first; for
 * example "A" (0x0041) becomes bytes 41 00.
 */
using System;

namespace Torritix.QuickConnect.UnifiedConnectorModel.Internal
{
  public static class StringUtility
  {
    public static string Base64EncodeString( string s )
    {
      var utf16Bytes = new byte[s.Length << 1] ;
      var cCount = 0 ;
      foreach( char currChar in s )
      {
        utf16Bytes[cCount++] = ( byte )( currChar & 0xFF ) ;
        utf16Bytes[cCount++] = ( byte )( ( currChar & 0xFF00 ) >> 8 ) ;
      }

      // InsertLineBreaks wraps the output every 76 characters, and FromBase64String accepts it
      // back.
      return Convert.ToBase64String( utf16Bytes, Base64FormattingOptions.InsertLineBreaks ) ;
    }

    public static string Base64DecodeString( string s )
    {
      byte[] utf16Bytes = Convert.FromBase64String( s ) ;
      // An odd byte count can't form whole UTF-16 units, so it is rejected.
      if( ( utf16Bytes.Length & 0x1 ) != 0 )
      {
        throw new ArgumentException() ;
      }

      var utf16Chars = new char[utf16Bytes.Length >> 1] ;
      int j = 0, k ;
      for( var i = 0; i < utf16Chars.Length; i++ )
      {
        byte low = utf16Bytes[j++] ;
        byte high = utf16Bytes[j++] ;
        k = low | ( high << 8 ) ;
        utf16Chars[i] = ( char )k ;
      }

      return new string( utf16Chars ) ;
    }
  }
}
