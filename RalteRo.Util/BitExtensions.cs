/*
 * Bit- and nibble-level helpers over bytes and byte sequences. They mirror bit order, cut a byte
 * stream into narrower MSB-first symbols with parity checks, and convert between bytes and
 * MSB-first bit streams. They also realign a stream on a bit pattern or on its first set bit,
 * parse and format hex and BCD, and convert integers to and from big-endian bytes. ParseIso7811_4
 * chains AlignToFirstSetBit, then BitSplit into 5-bit symbols, then ParityOk and ReverseBits on
 * each symbol. Several sequence methods are iterators, so their exceptions surface only when the
 * result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using RalteRo.Util.Linq;

namespace RalteRo.Util
{
    public static class BitExtensions
    {
        /// <summary>
        /// Reverse bit order (64-bit) 
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static ulong ReverseBits(this ulong v)
        {
            // swap odd and even bits
            v = ((v >> 1) & 0x5555555555555555UL) | ((v & 0x5555555555555555UL) << 1);
            // swap consecutive pairs
            v = ((v >> 2) & 0x3333333333333333UL) | ((v & 0x3333333333333333UL) << 2);
            // swap nibbles ... 
            v = ((v >> 4) & 0x0F0F0F0F0F0F0F0FUL) | ((v & 0x0F0F0F0F0F0F0F0FUL) << 4);
            // swap bytes
            v = ((v >> 8) & 0x00FF00FF00FF00FFUL) | ((v & 0x00FF00FF00FF00FFUL) << 8);
            // swap 2-byte long pairs
            v = ((v >> 16) & 0x0000FFFF0000FFFFUL) | ((v & 0x0000FFFF0000FFFFUL) << 16);
            // swap 4-byte int pairs
            v = (v >> 32) | (v << 32);
            // Each stage swaps blocks twice as wide as the previous one, so after six stages bit i
            // sits at bit 63 - i; for example, 1UL comes back as 0x8000000000000000.
            return v;
        }

        /// <summary>
        /// reverse uint bits
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static uint ReverseBits(this uint v)
        {
            // swap odd and even bits
            v = ((v >> 1) & 0x55555555) | ((v & 0x55555555) << 1);
            // swap consecutive pairs
            v = ((v >> 2) & 0x33333333) | ((v & 0x33333333) << 2);
            // swap nibbles ... 
            v = ((v >> 4) & 0x0F0F0F0F) | ((v & 0x0F0F0F0F) << 4);
            // swap bytes
            v = ((v >> 8) & 0x00FF00FF) | ((v & 0x00FF00FF) << 8);
            // swap 2-byte long pairs
            v = (v >> 16) | (v << 16);
            // Same scheme in five stages: bit i ends at bit 31 - i, so 0x1 becomes 0x80000000.
            return v;
        }

        /// <summary>
        /// Reverse bit order for this 2-byte quantity
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static ushort ReverseBits(this ushort s)
        {
            // The value is widened to int so the shifts and masks run in int arithmetic. The masks
            // keep every stage within 16 bits, so the final cast loses nothing.
            int v = s;
            // swap odd and even bits
            v = ((v >> 1) & 0x5555) | ((v & 0x5555) << 1);
            // swap consecutive pairs
            v = ((v >> 2) & 0x3333) | ((v & 0x3333) << 2);
            // swap nibbles ... 
            v = ((v >> 4) & 0x0F0F) | ((v & 0x0F0F) << 4);
            // swap bytes
            v = ((v >> 8) & 0x00FF) | ((v & 0x00FF) << 8);
            return (ushort)v;
        }
        /// <summary>
        /// Three stages mirror the 8 bits; 0x0B (00001011) becomes 0xD0 (11010000).
        /// </summary>
        public static byte ReverseBits(this byte b)
        {
            int v = b;
            // swap odd and even bits
            v = ((v >> 1) & 0x55) | ((v & 0x55) << 1);
            // swap consecutive pairs
            v = ((v >> 2) & 0x33) | ((v & 0x33) << 2);
            // swap nibbles ... 
            v = ((v >> 4) & 0x0F) | ((v & 0x0F) << 4);
            return (byte)v;
        }
        /// <summary>
        /// Mirrors the whole sequence bit for bit by reversing both the byte order and each byte's
        /// bits; {0x01, 0x02} becomes {0x40, 0x80}.
        /// </summary>
        public static IEnumerable<byte> ReverseBits(this IEnumerable<byte> source) {
            return source.Reverse().Select(x => x.ReverseBits());
        }
        /// <summary>
        /// A null source gives null, and a width of 8 returns the source unchanged. Widths 1-7 are
        /// cut by _bitSplit, and any other width throws at call time rather than during
        /// enumeration.
        /// </summary>
        public static IEnumerable<byte> BitSplit(this IEnumerable<byte> source, int symbolBits) {
            return source == null ? null :
                symbolBits == 8 ? source :
                symbolBits > 8 || symbolBits <= 0 ? throw new ArgumentException(String.Format("{0} symbolBits not supported", symbolBits), "symbolBits") :
                _bitSplit(source, symbolBits).DebugToList();
        }
        /// <summary>
        /// Counts the set bits among only the lowest symbolBits bits, so 0b110110 with symbolBits 5
        /// counts 3 and ignores bit 5.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int OnesLsb(byte b, int symbolBits = 8)
        {
            var ones = 0;
            for (int i = 0; i < symbolBits; i++)
                ones += (b >> i) & 1;
            return ones;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool ParityOk(this byte b, bool oddParity, int symbolAndParityBits = 8)
        {
            // The equality operators group left to right, so the result is (odd count of ones) ==
            // oddParity. For 0b11010 over 5 bits there are three ones, so it is true for odd
            // parity and false for even.
            return (OnesLsb(b, symbolAndParityBits) & 1) == 1 == oddParity;
        }
        /// <summary>
        /// Each symbolAndParityBits-wide symbol is parity-checked whole, and then its parity bit is
        /// removed. When parityBitLsb is set, the symbol is shifted right by one; otherwise the top
        /// bit is masked off. For example, 5-bit 0b11010 reduces to 0b1010 with the top bit
        /// removed. The selector receives the reduced value and the parity result.
        /// </summary>
        public static IEnumerable<T> Parity<T>(this IEnumerable<byte> source, Func<byte, bool, T> selector, bool oddParity, int symbolAndParityBits = 8, bool parityBitLsb = false) {
            return source.BitSplit(symbolAndParityBits)
                         .Select(b => new { b, ok = b.ParityOk(oddParity, symbolAndParityBits) })
                         .Select(a => new { a, reduced = parityBitLsb ? a.b >> 1 : a.b & ~(-1 << (symbolAndParityBits-1))})
                         .Select(a => selector((byte)a.reduced, a.a.ok));
        }
        /// <summary>
        /// Bytes are appended MSB first to an int, and each full symbolBits-wide slice is emitted
        /// from the top of the pending bits. Bits 0xD6 0x00 with width 5 give 11010, 11000 and
        /// 00000, and the last single bit is dropped. Trailing bits shorter than a symbol are never
        /// emitted.
        /// </summary>
        static IEnumerable<byte> _bitSplit(IEnumerable<byte> source, int symbolBits) {
            var accum = 0;
            var accumLen = 0;
            using (var it = source.GetEnumerator()) {
                while (it.MoveNext()) {
                    // Older bits shift toward and past the top of the int, but only the low
                    // accumLen bits are read, and these never exceed 15 bits (8 + 7), so the
                    // overflow does not matter.
                    accum <<= 8;
                    accum |= it.Current;
                    accumLen += 8;
                    while (accumLen >= symbolBits) {
                        // The mask ~(-1 << symbolBits) keeps the low symbolBits bits, which is
                        // 0x1F for width 5.
                        var c = (accum >> (accumLen - symbolBits)) & ~(-1 << symbolBits);
                        yield return (byte)c;
                        accumLen -= symbolBits;
                    }
                }
            }
        }
        /// <summary>
        /// Writes each character pair as one byte, high nibble first, starting at buffer[offset]. A
        /// negative maxBytes means up to the end of the buffer. The loop stops at whichever comes
        /// first, the end of the string or maxBytes, and the method returns the count of bytes
        /// written, so "0aFF" writes 0x0A, 0xFF and returns 2. An invalid character throws from
        /// ParseNibble after earlier bytes are already stored.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int ParseHex(this string hexString, byte[] buffer, int offset = 0, int maxBytes = -1)
        {
            if (hexString == null) throw new ArgumentNullException("hexString");
            if (buffer == null) throw new ArgumentNullException("buffer");
            if (hexString.Length % 2 != 0) throw new ArgumentException("even length required", "hexString");
            if (maxBytes < 0) maxBytes = buffer.Length - offset;
            var slen = hexString.Length;
            int i;
            for (i = 0; i < slen && i / 2 < maxBytes; i += 2) {
                var nhi = ParseNibble(hexString[i]);
                var nlo = ParseNibble(hexString[i + 1]);
                buffer[offset + i / 2] = (byte)((nhi << 4) | nlo);
            }
            return i / 2;
        }
        public static byte[] ParseHex(this string hexString)
        {
            var slen = hexString.Length;
            if (slen % 2 != 0) throw new ArgumentException("Hex strings for byte-arrays must be even length", "hexString");
            var buffer = new byte[slen / 2];
            // The buffer is sized exactly for the string, so anything short of slen / 2 bytes
            // written is treated as an internal error rather than bad input.
            if (hexString.ParseHex(buffer) != slen / 2) throw new System.InvalidProgramException(string.Format("Expected exactly {0} nibbles", slen * 2));
            return buffer;
        }
        public static byte ParseAsciiBcd(this byte b)
        {
            return ParseNibble((char)b);
        }
        public static string ParseBcd(this IEnumerable<byte> source)
        {
            return new string(source.ParseBcdChars().ToArray());
        }
        /// <summary>
        /// Each byte yields its low nibble first and then its high nibble, so 0x21 reads as "12".
        /// Nibbles 10-15 become 'A'-'F'.
        /// </summary>
        public static IEnumerable<char> ParseBcdChars(this IEnumerable<byte> source)
        {
            foreach (var b in source) {
                // Both nibble values passed here are at most 0x0F, so the range branch in
                // AsBcdNibble cannot be reached from this method.
                yield return AsBcdNibble((byte)(b & 0x0f));
                yield return AsBcdNibble((byte)(b >> 4));
            }
        }
        /// <summary>
        /// Maps 0-9 to '0'-'9' and 10-15 to 'A'-'F'. Larger values are passed, as an
        /// ArgumentException, to ThrowAsExpression.AsExpression.
        /// </summary>
        public static char AsBcdNibble(byte value)
        {
            if (value > 0x09) {
                if (value > 0x0f) {
                    return ThrowAsExpression.AsExpression<char>(new ArgumentException("BCD digigts should be <= 0xF", "value"));
                }
                return (char)('A' + value - 10);
            } else {
                return (char)('0' + value);
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static byte ParseNibble(this char c)
        {
            // Accepts digits and hex letters in either case, so 'c' and 'C' both give 12; any
            // other character throws ArgumentException.
            switch (c) {
            case '0': case '1': case '2': case '3': case '4':
            case '5': case '6': case '7': case '8': case '9':
                return (byte)(c - '0');
            case 'a': case 'b': case 'c': case 'd':
            case 'e': case 'f':
                return (byte)(10 + (c - 'a'));
            case 'A': case 'B': case 'C': case 'D':
            case 'E': case 'F':
                return (byte)(10 + (c - 'A'));
            default: throw new ArgumentException(String.Format("Invalid nibble: {0}", c), "c");
            }
        }
        /// <summary>
        /// Emits each byte's bits from the most significant bit down, so 0xA0 yields true, false,
        /// true, false, false, false, false, false.
        /// </summary>
        public static IEnumerable<bool> BitStream(this IEnumerable<byte> source)
        {
            foreach (var part in source) {
                for (int i = 0; i < 8; ) {
                    yield return ((part >> (7 - i)) & 1) == 1;
                    ++i;
                }
            }
        }
        /// <summary>
        /// Renders BitStream as text, so {0x05} becomes "00000101".
        /// </summary>
        public static string ToBitString(this IEnumerable<byte> source)
        {
            var sb = new StringBuilder();
            foreach (var b in source.BitStream())
                sb.Append(b ? "1" : "0");
            return sb.ToString();
        }
        /// <summary>
        /// Returns the number of leading zero bits, so 0x10 gives 3, a byte with its top bit set
        /// gives 0, and 0 gives 8.
        /// </summary>
        public static int FindFirstBitSetMsb(this byte b)
        {
            for (int i = 0; i < 8; i++) {
                if ((b & 0x80) != 0)
                    return i;
                b <<= 1;
            }
            return 8;
        }
        /// <summary>
        /// The whole bit stream is materialised, and the result is a bit index, with
        /// IndexOfSubList's complement encoding when there is no match.
        /// </summary>
        public static int FindBitPattern(this IEnumerable<byte> source, IList<bool> pattern)
        {
            return source.BitStream().ToList().IndexOfSubList(pattern);
        }
        /// <summary>
        /// A plain left-to-right scan that returns the first index where every element of subList
        /// matches. On a miss it returns ~idx with idx one past the last start tried: a 5-element
        /// source and a 2-element subList with no match end at idx 4 and return -5. A subList
        /// longer than the source returns ~0 = -1.
        /// </summary>
        public static int IndexOfSubList<T>(this IList<T> source, IList<T> subList, IEqualityComparer<T> comparer = null)
        {
            if (comparer == null) comparer = EqualityComparer<T>.Default;
            var idx = 0;
            for (; idx <= source.Count - subList.Count; ++idx) {
                int j;
                for (j = 0; j < subList.Count && comparer.Equals(source[idx + j], subList[j]); ++j) ;
                if (j == subList.Count) {
                    return idx;
                }
            }
            return ~idx;
        }
        /// <summary>
        /// The inverse of BitStream, packing 8 bits per byte MSB first. A final partial byte is
        /// left-aligned and padded with zeros, so the bits 1, 0, 1 become 0xA0.
        /// </summary>
        public static IEnumerable<byte> ByteStreamMsb(this IEnumerable<bool> bits)
        {
            long count = 0;
            byte accum = 0;
            using (var it = bits.GetEnumerator()) {
                while (it.MoveNext()) {
                    accum <<= 1;
                    accum |= (byte)(it.Current ? 1 : 0);
                    if ((++count % 8) == 0) {
                        yield return accum;
                    }
                }
            }
            if (count % 8 != 0) {
                accum <<= (int)(8 - (count % 8));
                yield return accum;
            }
        }
        public static IEnumerable<byte> AlignToBitPattern(this IEnumerable<byte> source, IList<bool> pattern)
        {
            var bitList = source.ToList().BitStream().ToList();
            var idx = bitList.IndexOfSubList(pattern);
            // When the pattern is absent, idx is negative, and Skip with a non-positive count
            // keeps every bit, so the input comes back unaligned.
            return bitList.Skip(idx).ByteStreamMsb();
        }
        /// <summary>
        /// Skips leading zero bytes and shifts the rest left so that the first set bit becomes the
        /// MSB of the first output byte, padding the end with zeros. {0x00, 0x0B, 0x80} gives
        /// {0xB8, 0x00}. An empty or all-zero source yields nothing.
        /// </summary>
        public static IEnumerable<byte> AlignToFirstSetBit(this IEnumerable<byte> source)
        {
            using (var it = source.GetEnumerator()) {
                // find first non-zero
                byte current = 0;
                while (it.MoveNext()) {
                    current = it.Current;
                    if (current != 0)
                        break;
                }
                if (current != 0) {
                    var bitSetIndex = current.FindFirstBitSetMsb();
                    // When the top bit is already set, it.Current still holds the first non-zero
                    // byte, so the bytes pass through from that one onward.
                    if (bitSetIndex == 0) {
                        do {
                            yield return it.Current;
                        } while (it.MoveNext());
                    } else {
                        // work with bits
                        while (it.MoveNext()) {
                            var nxt = it.Current;
                            // The byte cast drops the bits shifted past bit 7, and the next byte
                            // supplies the low bitSetIndex bits.
                            yield return (byte)((current << bitSetIndex) | (nxt >> (8 - bitSetIndex)));
                            current = nxt;
                        }
                        yield return (byte)(current << bitSetIndex);
                    }
                }
            }
        }
        /// <summary>
        /// Big-endian: 0x01020304 yields 1, 2, 3, 4.
        /// </summary>
        public static IEnumerable<byte> Msb(this int i)
        {
            yield return (byte)((i >> 24) & 0xff);
            yield return (byte)((i >> 16) & 0xff);
            yield return (byte)((i >> 8) & 0xff);
            yield return (byte)(i & 0xff);
        }

        public static IEnumerable<byte> Msb(this long i)
        {
            yield return (byte)((i >> 56) & 0xff);
            yield return (byte)((i >> 48) & 0xff);
            yield return (byte)((i >> 40) & 0xff);
            yield return (byte)((i >> 32) & 0xff);
            yield return (byte)((i >> 24) & 0xff);
            yield return (byte)((i >> 16) & 0xff);
            yield return (byte)((i >> 8) & 0xff);
            yield return (byte)(i & 0xff);
        }
        public static void Msb(this IEnumerable<byte> bytes, out int i)
        {
            var l = bytes.Take(4).ToList();
            // Reads the first four bytes big-endian. Fewer than four bytes make the list indexing
            // throw, and a first byte of 0x80 or more gives a negative int.
            i = l[0] << 24 | l[1] << 16 | l[2] << 8 | l[3];
        }

        /// <summary>
        /// Maps 0-15 to '0'-'9' and 'A'-'F', and throws for anything larger.
        /// </summary>
        public static char ToNibble(this byte b)
        {
            if (b < 10)
                return (char)('0' + b);
            if (b < 16)
                return (char)('A' + b - 10);
            throw new ArgumentException("Invalid nibble");
        }

        /// <summary>
        /// Stores the high nibble before the low one, so 0x1F becomes '1','F', as the string
        /// overload of ToHex writes it.
        /// </summary>
        public static void ToHex(this byte b, char[] buffer, int offset = 0)
        {
            buffer[offset] = ((byte)(b >> 4)).ToNibble();
            buffer[offset + 1] = ((byte)(b & 0x0F)).ToNibble();
        }

        /// <summary>
        /// Writes two characters per byte from offset and returns the count of characters written,
        /// so the buffer needs 2 * count slots after offset.
        /// </summary>
        public static int ToHex(this IEnumerable<byte> bytes, char[] buffer, int offset = 0)
        {
            var count = 0;
            foreach (var b in bytes) {
                b.ToHex(buffer, offset + count++ * 2);
            }
            return 2 * count;
        }


        /// <summary>
        /// Null gives null, and the letters are uppercase, so {0x0A, 0xFF} becomes "0AFF".
        /// </summary>
        public static string ToHex(this IEnumerable<byte> bytes)
        {
            if (bytes == null)
                return null;
            var sb = new StringBuilder();
            foreach (var b in bytes) {
                sb.Append(((byte)(b >> 4)).ToNibble());
                sb.Append(((byte)(b & 0x0F)).ToNibble());
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the first start position at or after startIndex where substring matches in full.
        /// No match returns byteLen + 1 rather than -1. A match that would run past the end also
        /// returns byteLen + 1 at once: {1, 2, 3} searched for {3, 4} returns 4.
        /// </summary>
        public static int FindIndex(this IList<byte> bytes, IList<byte> substring, int startIndex = 0)
        {
            var byteLen = bytes.Count;
            var reqLen = substring.Count;
            for (var start = startIndex; start < byteLen; ++start) {
                var idx = 0;
                for (; idx < reqLen; ++idx) {
                    var bidx = start + idx;
                    if (bidx >= byteLen) {
                        return byteLen + 1;
                    } else {
                        if (bytes[bidx] != substring[idx])
                            break;
                    }
                }
                if (idx == reqLen) {
                    return start;
                }
            }
            return byteLen + 1;
        }

        /// <summary>
        /// Pairs of ASCII hex characters become bytes, and an odd trailing character fills the high
        /// nibble with a zero low nibble, so "ABC" gives 0xAB, 0xC0.
        /// </summary>
        public static IEnumerable<byte> BytesFromAsciiNibbles(this IList<byte> bytes)
        {
            using (var it = bytes.GetEnumerator()) {
                while (it.MoveNext()) {
                    var nHigh = ParseNibble((char)it.Current);
                    var nLow = it.MoveNext() ? ParseNibble((char)it.Current) : 0;
                    yield return (byte)((nHigh << 4) | nLow);
                }
            }
        }
        /// <summary>
        /// Parse as ISO7811-4 Track3 bytes
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static IEnumerable<T> ParseIso7811_4<T>(this IEnumerable<byte> bytes, Func<byte, bool, int, T> selector)
        {
            // Aligning first makes the first set bit the top of the first 5-bit symbol.
            var iso = bytes.AlignToFirstSetBit().DebugToList().BitSplit(5);
            int idx = 0;
            bool first = true;
            foreach (var t in iso) {
                // Only the first symbol is compared with 0b11010; it is consumed and not passed to
                // the selector.
                if (first) {
                    if (t != 0b11010)
                        throw new ArgumentException("Cannot parse bytes as ISO7811/4");
                    first = false;
                    continue;
                }
                // Odd parity is checked over all 5 bits, including the parity bit.
                var parity = t.ParityOk(true, 5);
                // t >> 1 drops the low bit, and the byte reversal puts the remaining 4 bits,
                // mirrored, in the top nibble before >> 4 brings them down. For example, 0b10110
                // gives 0b1011, which reverses to 0xD0 and shifts to 0x0D. idx counts symbols from
                // 0 after the first one.
                var t4 = (byte)(((byte)(t >> 1)).ReverseBits() >> 4);
                yield return selector(t4, parity, idx++);
            }
        }
        public static int CountSetBits(this byte v)
        {
            int c;
            // The loop runs once per set bit, so 0b10110 takes three iterations and returns 3.
            for (c = 0; v != 0; c++) {
                v &= (byte)(v - 1); // clear the least significant bit set
            }
            return c;
        }
    }
}
