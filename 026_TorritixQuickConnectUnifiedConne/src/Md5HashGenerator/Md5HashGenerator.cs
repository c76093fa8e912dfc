using System;
using System.Text;

namespace Torritix.QuickConnect.UnifiedConnectorModel.Md5HashGenerator
{
  public static class Md5HashGenerator
  {
    public static byte[] GetHashBytes( string inputString, Encoding encoding )
    {
      Digest digest = CalculateMD5( inputString, encoding ) ;
      return digest.GetBufferAsBytes() ;
    }

    public static byte[] GetHashBytes( string inputString )
    {
      return GetHashBytes( inputString, ConvertHelper.DefaultEncoding ) ;
    }

    public static byte[] GetHashBytes( byte[] inputBuff )
    {
      Digest digest = CalculateMD5( inputBuff ) ;
      return digest.GetBufferAsBytes() ;
    }

    public static string GetHashString( string inputString, Encoding encoding )
    {
      Digest digest = CalculateMD5( inputString, encoding ) ;
      return digest.GetBufferAsString() ;
    }

    public static string GetHashString( string inputString )
    {
      return GetHashString( inputString, ConvertHelper.DefaultEncoding ) ;
    }

    public static string GetHashString( byte[] inputBuff )
    {
      Digest digest = CalculateMD5( inputBuff ) ;
      return digest.GetBufferAsString() ;
    }

    private static Digest CalculateMD5( byte[] buff )
    {
      // Padding makes the length a multiple of 64 bytes, so every block read below is complete.
      buff = CreatePaddedBuffer( buff ) ;
      // This counts 32-bit words. Dividing by 16 gives the number of 64-byte blocks, for example
      // 128 bytes is 32 words and 2 blocks.
      var numberOfBlocks = ( uint )( ( buff.Length * 8 ) / 32 ) ;
      var digest = new Digest() ;
      var x = new uint[16] ;

      for( uint blockIndex = 0; blockIndex < numberOfBlocks / 16; blockIndex++ )
      {
        CopyBlock( x, buff, blockIndex ) ;
        // Blocks are processed in order, each feeding the chaining words left by the previous one.
        PerformTransformation( x, ref digest.A, ref digest.B, ref digest.C, ref digest.D ) ;
      }

      return digest ;
    }

    private static Digest CalculateMD5( string inputString, Encoding encoding )
    {
      byte[] buffer = ConvertHelper.GetBytesByString( inputString, encoding ) ;
      return CalculateMD5( buffer ) ;
    }

    private static Digest CalculateMD5( string inputString )
    {
      return CalculateMD5( inputString, Encoding.Unicode ) ;
    }

    private static void PerformTransformation( uint[] x, ref uint A, ref uint B, ref uint C, ref uint D )
    {
      // Saves the words from before this block, so they can be added back after the 64 steps.
      uint a = A, b = B, c = C, d = D ;

      /* 64 operations, grouped in four rounds of 16 operations. F, G, H and I are our basic epochs a.k.a. bit operations */
      /* Round 1 */
      TransF( x, ref A, B, C, D, 0, 7, 0x1 ) ;
      // Each step rotates the roles of A, D, C and B. Passing the word index, the shift and a
      // 1-based table index must follow this exact sequence.
      TransF( x, ref D, A, B, C, 1, 12, 0x2 ) ;
      TransF( x, ref C, D, A, B, 2, 17, 0x3 ) ;
      TransF( x, ref B, C, D, A, 3, 22, 0x4 ) ;
      TransF( x, ref A, B, C, D, 4, 7, 0x5 ) ;
      TransF( x, ref D, A, B, C, 5, 12, 0x6 ) ;
      TransF( x, ref C, D, A, B, 6, 17, 0x7 ) ;
      TransF( x, ref B, C, D, A, 7, 22, 0x8 ) ;
      TransF( x, ref A, B, C, D, 8, 7, 0x9 ) ;
      TransF( x, ref D, A, B, C, 9, 12, 0xA ) ;
      TransF( x, ref C, D, A, B, 10, 17, 0xB ) ;
      TransF( x, ref B, C, D, A, 11, 22, 0xC ) ;
      TransF( x, ref A, B, C, D, 12, 7, 0xD ) ;
      TransF( x, ref D, A, B, C, 13, 12, 0xE ) ;
      TransF( x, ref C, D, A, B, 14, 17, 0xF ) ;
      TransF( x, ref B, C, D, A, 15, 22, 0x10 ) ;
      /* Round 2 */
      TransG( x, ref A, B, C, D, 1, 5, 0x11 ) ;
      TransG( x, ref D, A, B, C, 6, 9, 0x12 ) ;
      TransG( x, ref C, D, A, B, 11, 14, 0x13 ) ;
      TransG( x, ref B, C, D, A, 0, 20, 0x14 ) ;
      TransG( x, ref A, B, C, D, 5, 5, 0x15 ) ;
      TransG( x, ref D, A, B, C, 10, 9, 0x16 ) ;
      TransG( x, ref C, D, A, B, 15, 14, 0x17 ) ;
      TransG( x, ref B, C, D, A, 4, 20, 0x18 ) ;
      TransG( x, ref A, B, C, D, 9, 5, 0x19 ) ;
      TransG( x, ref D, A, B, C, 14, 9, 0x1A ) ;
      TransG( x, ref C, D, A, B, 3, 14, 0x1B ) ;
      TransG( x, ref B, C, D, A, 8, 20, 0x1C ) ;
      TransG( x, ref A, B, C, D, 13, 5, 0x1D ) ;
      TransG( x, ref D, A, B, C, 2, 9, 0x1E ) ;
      TransG( x, ref C, D, A, B, 7, 14, 0x1F ) ;
      TransG( x, ref B, C, D, A, 12, 20, 0x20 ) ;
      /* Round 3 */
      TransH( x, ref A, B, C, D, 5, 4, 0x21 ) ;
      TransH( x, ref D, A, B, C, 8, 11, 0x22 ) ;
      TransH( x, ref C, D, A, B, 11, 16, 0x23 ) ;
      TransH( x, ref B, C, D, A, 14, 23, 0x24 ) ;
      TransH( x, ref A, B, C, D, 1, 4, 0x25 ) ;
      TransH( x, ref D, A, B, C, 4, 11, 0x26 ) ;
      TransH( x, ref C, D, A, B, 7, 16, 0x27 ) ;
      TransH( x, ref B, C, D, A, 10, 23, 0x28 ) ;
      TransH( x, ref A, B, C, D, 13, 4, 0x29 ) ;
      TransH( x, ref D, A, B, C, 0, 11, 0x2A ) ;
      TransH( x, ref C, D, A, B, 3, 16, 0x2B ) ;
      TransH( x, ref B, C, D, A, 6, 23, 0x2C ) ;
      TransH( x, ref A, B, C, D, 9, 4, 0x2D ) ;
      TransH( x, ref D, A, B, C, 12, 11, 0x2E ) ;
      TransH( x, ref C, D, A, B, 15, 16, 0x2F ) ;
      TransH( x, ref B, C, D, A, 2, 23, 0x30 ) ;
      /* Round 4 */
      TransI( x, ref A, B, C, D, 0, 6, 0x31 ) ;
      TransI( x, ref D, A, B, C, 7, 10, 0x32 ) ;
      TransI( x, ref C, D, A, B, 14, 15, 0x33 ) ;
      TransI( x, ref B, C, D, A, 5, 21, 0x34 ) ;
      TransI( x, ref A, B, C, D, 12, 6, 0x35 ) ;
      TransI( x, ref D, A, B, C, 3, 10, 0x36 ) ;
      TransI( x, ref C, D, A, B, 10, 15, 0x37 ) ;
      TransI( x, ref B, C, D, A, 1, 21, 0x38 ) ;
      TransI( x, ref A, B, C, D, 8, 6, 0x39 ) ;
      TransI( x, ref D, A, B, C, 15, 10, 0x3A ) ;
      TransI( x, ref C, D, A, B, 6, 15, 0x3B ) ;
      TransI( x, ref B, C, D, A, 13, 21, 0x3C ) ;
      TransI( x, ref A, B, C, D, 4, 6, 0x3D ) ;
      TransI( x, ref D, A, B, C, 11, 10, 0x3E ) ;
      TransI( x, ref C, D, A, B, 2, 15, 0x3F ) ;
      TransI( x, ref B, C, D, A, 9, 21, 0x40 ) ;

      /* Then perform the following additions. (That is add the values calculated to buffer) */
      A += a ;
      // These wrap modulo 2^32, as MD5 requires, because uint arithmetic is unchecked by default.
      B += b ;
      C += c ;
      D += d ;
    }

    private static void TransF( uint[] x, ref uint a, uint b, uint c, uint d, uint k, ushort s, uint i )
    {
      // The table index is 1-based, so i must be between 1 and 64.
      a = b + RotateLeft( ( a + ( ( b & c ) | ( ~b & d ) ) + x[k] + Md5Constants.SinTable[i - 1] ), s ) ;
    }

    private static void TransG( uint[] x, ref uint a, uint b, uint c, uint d, uint k, ushort s, uint i )
    {
      a = b + RotateLeft( ( a + ( ( b & d ) | ( c & ~d ) ) + x[k] + Md5Constants.SinTable[i - 1] ), s ) ;
    }

    private static void TransH( uint[] x, ref uint a, uint b, uint c, uint d, uint k, ushort s, uint i )
    {
      a = b + RotateLeft( ( a + ( b ^ c ^ d ) + x[k] + Md5Constants.SinTable[i - 1] ), s ) ;
    }

    private static void TransI( uint[] x, ref uint a, uint b, uint c, uint d, uint k, ushort s, uint i )
    {
      a = b + RotateLeft( ( a + ( c ^ ( b | ~d ) ) + x[k] + Md5Constants.SinTable[i - 1] ), s ) ;
    }


    /*
     * Rotates a 32-Bit value to the left by the number of bits specified in 'shift'.
     * Vacant bits on the right side are filled up with the bits that flow out of the value on the left side.
     */
    private static uint RotateLeft( uint uiNumber, ushort shift )
    {
      // Shift must be between 1 and 31. Every call here passes 4 to 23.
      return ( uiNumber >> ( 32 - shift ) ) | ( uiNumber << shift ) ;
    }

    /*
    * Creates a byte buffer that can be processed by the transformation algorithm.
    * The result's length will a multiple of 64 byte and can be divided in 512bit blocks that can be used in transformation.
    * As we need to know the length of the original message this function will also append a dword in little-endian representation that
    * contains the message's bit length.
    * The pad bits are appended to the original message as follows:
    * The first padding bit is always a '1', following bits are '0' again.
    */

    // The way we do the padding is suboptimal, but as the messages are most likely
    // smaller than 4 GB we should be fine
    private static byte[] CreatePaddedBuffer( byte[] inputBuff )
    {
      // Pads to 448 bits mod 512. A 10-byte input is 80 bits, so 368 bits (46 bytes) of padding
      // and 8 length bytes give 64 bytes.
      int bitsInLastBlock = 448 - ( inputBuff.Length * 8 % 512 ) ;
      var paddingFieldSize = ( uint )( ( bitsInLastBlock + 512 ) % 512 ) ;
      // When the input already ends at 448 bits mod 512, a full 512-bit pad is added. For example,
      // 56 bytes of input becomes 128 bytes in total.
      if( paddingFieldSize == 0 )
      {
        paddingFieldSize = 512 ;
      }

      ulong bufferSize = ( ulong )inputBuff.Length + ( ulong )( paddingFieldSize / 8 ) + 8 ;
      ulong msgLen = ( ulong )inputBuff.Length * 8 ;
      var buffer = new byte[bufferSize] ;

      inputBuff.CopyTo( buffer, 0 ) ;

      // Add the 'pad bit' plus seven '0' bits. Taken together we have a byte 0x80
      buffer[inputBuff.Length] |= 0x80 ;

      for( var i = 8; i > 0; i-- )
      {
        // Writes the bit length little-endian into the last 8 bytes. i = 8 stores the lowest byte.
        buffer[bufferSize - ( uint )i] = ( byte )( ( msgLen >> ( ( 8 - i ) * 8 ) ) & 0xFF ) ;
      }

      return buffer ;
    }

    private static void CopyBlock( uint[] x, byte[] bMsg, uint block )
    {
      // Multiplying by 64 turns the block number into a byte offset.
      block <<= 6 ;
      // Offsets 0 to 60 in steps of 4 fill all 16 words, each read little-endian.
      for( uint i = 0; i < 61; i += 4 )
      {
        x[( i >> 2 )] = ( ( uint )bMsg[block + i + 3] << 24 ) |
                        ( ( uint )bMsg[block + i + 2] << 16 ) |
                        ( ( uint )bMsg[block + i + 1] << 8 ) |
                        bMsg[block + i] ;
      }
    }
  }
}
