using System;

namespace Torritix.QuickConnect.UnifiedConnectorModel.Md5HashGenerator
{
  internal static class Md5Constants
  {
    /// <summary>
    /// The 64 round constants of RFC 1321: element i - 1 is the integer part of 2^32 * |sin(i)|.
    /// </summary>
    public static readonly uint[] SinTable = CreateSinTable() ;

    private static uint[] CreateSinTable()
    {
      var table = new uint[64] ;
      for( int i = 0; i < table.Length; i++ )
      {
        table[i] = ( uint )( long )Math.Floor( Math.Abs( Math.Sin( i + 1 ) ) * 4294967296.0 ) ;
      }
      return table ;
    }
  }
}
