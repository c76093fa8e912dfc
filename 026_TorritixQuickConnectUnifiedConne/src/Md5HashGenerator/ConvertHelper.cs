/*
 * Turns strings into bytes for hashing and digests into base64 text; DefaultEncoding is UTF-16
 * and, being a writable static field, decides what the default overloads hash.
 */
using System.Text;

namespace Torritix.QuickConnect.UnifiedConnectorModel.Md5HashGenerator
{
  internal static class ConvertHelper
  {
    public static Encoding DefaultEncoding = System.Text.Encoding.Unicode ;

    public static byte[] GetBytesByString( string s, Encoding encoding )
    {
      return ( encoding.GetBytes( s ) ) ;
    }

    public static string GetStringByBytes( byte[] b )
    {
      return System.Convert.ToBase64String( b ) ;
    }
  }
}
