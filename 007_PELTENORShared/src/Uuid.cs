using System;
using System.Security.Cryptography;


namespace PELTENOR.Shared
{
    
    /// <summary>  
    /// Factory for generating UUID v7 identifiers.  
    /// 
    /// Description:  
    /// UUID v7 replaces the first 48 bits of a v4 UUID with the current Unix timestamp in milliseconds,  
    /// then sets version nibble to 7 and variant bits to 10xx as per RFC-9562. The remaining bits are random.  
    /// This ensures time-sortability while preserving high entropy.  
    /// </summary>
    public static class Uuid
    {
        /// <summary>
        /// One shared generator instance serves all calls.
        /// </summary>
        private static readonly RandomNumberGenerator Rng = RandomNumberGenerator.Create();

        /// <summary> 
        /// Generates a v7 UUID using the current timestamp and cryptographically strong randomness. 
        /// </summary> 
        /// <returns>A 128-bit UUID with v7 layout per RFC-9562.</returns> 
        public static Guid NewUuidV7()
        {
            // Current Unix milliseconds (UTC)
            var ms = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            // A pre-epoch clock would give a negative value whose sign bits cannot fit the 48-bit
            // timestamp.
            if (ms < 0) throw new InvalidOperationException("Clock is before Unix epoch.");

            var b = new byte[16];

            // 0..5: 48-bit timestamp (ms) big-endian
            // 48 bits of milliseconds cover about 8,900 years from 1970, so the upper bytes of ms
            // are dropped.
            b[0] = (byte)((ms >> 40) & 0xFF);
            b[1] = (byte)((ms >> 32) & 0xFF);
            b[2] = (byte)((ms >> 24) & 0xFF);
            b[3] = (byte)((ms >> 16) & 0xFF);
            b[4] = (byte)((ms >> 8)  & 0xFF);
            b[5] = (byte)( ms        & 0xFF);

            // 6..15: random
            Rng.GetBytes(b, offset: 6, count: 10);

            // Set version to 7 in high nibble of byte 6
            b[6] = (byte)((b[6] & 0x0F) | 0x70); // 0x70 = version 7

            // Set variant to 10xxxxxx in the top two bits of byte 8
            b[8] = (byte)((b[8] & 0x3F) | 0x80); // 0x80 = 10xxxxxx

            // .NET Guid ordering: _a (4 bytes, LE), _b (2 bytes, LE), _c (2 bytes, LE), _d..(8 bytes)
            // The Guid constructor stores a, bb and cc little-endian, and ToString/ToByteArray
            // reverse them, so building them big-endian here makes the text form start with the
            // timestamp bytes in order.
            int a = (b[0] << 24) | (b[1] << 16) | (b[2] << 8) | b[3];
            short bb = (short)((b[4] << 8) | b[5]);
            short cc = (short)((b[6] << 8) | b[7]);

            // Bytes 8 to 15 are passed in order and keep their layout.
            return new Guid(a, bb, cc,
                            b[8],  b[9],  b[10], b[11],
                            b[12], b[13], b[14], b[15]);
        }
    }
}
