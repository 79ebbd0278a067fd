/*
 * Tests the bit and byte helpers of BitExtensions: ISO 7811-4 track parsing, bit reversal,
 * splitting bytes into narrow symbols, parity checks, searching and aligning bit patterns, BCD and
 * hex parsing, and hex and bit-string formatting. Bits are numbered from the most significant bit
 * of the first byte, matching the Bits helper. Expected values are hand-worked examples of each
 * conversion.
 */
using System;
using System.Linq;
using RalteRo.Util;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U2_BitExtensionsTests
    {
        /// <summary>
        /// Turns a string of '0' and '1' characters into bools and packs them into bytes most
        /// significant bit first; a final partial byte is padded.
        /// </summary>
        static byte[] Bits(string s) => s.Select(c => c == '1').ByteStreamMsb().ToArray();

        [Fact]
        public void U2_ParseIso7811_4_ReadsTrack3Digits()
        {
            // leading zeros, start sentinel 11010, then digits 1, 2, 3 (data LSB first, odd parity)
            var track = Bits("000" + "11010" + "10000" + "01000" + "11001");
            // The callback receives each decoded value, whether its parity check passed, and its
            // position after the start sentinel.
            var read = track.ParseIso7811_4((v, ok, i) => (v, ok, i)).ToList();
            Assert.Equal(new[] { (1, true, 0), (2, true, 1), (3, true, 2) },
                read.Select(r => ((int)r.v, r.ok, r.i)));
            // Four set bits contain no start sentinel, and parsing is expected to throw
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => Bits("1111").ParseIso7811_4((v, ok, i) => v).ToList());
        }

        [Fact]
        public void ReverseBits_AllWidths()
        {
            // 0xB0 is 10110000; read backwards it is 00001101, which is 0x0D.
            Assert.Equal(0x0D, ((byte)0xB0).ReverseBits());
            Assert.Equal(0x8000, ((ushort)1).ReverseBits());
            Assert.Equal(0xC0000000u, 3u.ReverseBits());
            Assert.Equal(0x8000000000000000UL, 1UL.ReverseBits());
            // For an array both the byte order and the bits inside each byte are reversed: 1
            // becomes 0x80 and 2 becomes 0x40, then the two swap places.
            Assert.Equal(new byte[] { 0x40, 0x80 }, new byte[] { 1, 2 }.ReverseBits());
        }

        [Fact]
        public void BitSplit_AndParity()
        {
            // 0xD6 0x00 is 11010110 00000000, cut into 11010 (0x1A), 11000 (0x18) and 00000; the
            // sixteenth bit is too few for a fourth symbol.
            Assert.Equal(new byte[] { 0x1A, 0x18, 0x00 }, new byte[] { 0xD6, 0x00 }.BitSplit(5));
            var src = new byte[] { 1 };
            // A width of 8 needs no splitting, so the very same array comes back; 9 is wider than
            // a byte and is refused.
            Assert.Same(src, src.BitSplit(8));
            Assert.Null(((byte[])null).BitSplit(5));
            Assert.Throws<ArgumentException>(() => src.BitSplit(9));
            // With true, an odd count of ones passes: 00111 has three ones.
            Assert.True(((byte)0b00111).ParityOk(true, 5));
            // Only the low four bits 0011 are counted, giving two ones, so the check fails even
            // though all five bits hold three ones.
            Assert.False(((byte)0b10011).ParityOk(true, 4));
            // 5-bit symbols 00111, 10000, 00001: parity bit on top is masked off, or LSB shifted out
            var bytes = Bits("001111000000001");
            Assert.Equal(new[] { (7, true), (0, true), (1, true) }, bytes.Parity((b, ok) => ((int)b, ok), true, 5));
            // With the parity bit at the bottom it is shifted out instead: 00111 gives 0011 = 3,
            // 10000 gives 1000 = 8, and 00001 gives 0.
            Assert.Equal(new[] { (3, true), (8, true), (0, true) }, bytes.Parity((b, ok) => ((int)b, ok), true, 5, parityBitLsb: true));
        }

        [Fact]
        public void BitPatterns_FindAndAlign()
        {
            var pattern = new[] { true, true, false, true };
            // 0x06 0x80 is 00000110 10000000; bits 5 to 8 read 1101, so the pattern starts at bit
            // 5.
            Assert.Equal(5, new byte[] { 0x06, 0x80 }.FindBitPattern(pattern));
            // Shifting left by 5 puts the pattern first, 11010000 = 0xD0, and the result keeps the
            // input's two bytes.
            Assert.Equal(new byte[] { 0xD0, 0x00 }, new byte[] { 0x06, 0x80 }.AlignToBitPattern(pattern));
            Assert.Equal(-9, new bool[10].IndexOfSubList(new[] { true, true, true }));
            // The first set bit of 00000000 00110000 11111111 is bit 10; shifting left by 10 gives
            // 11000011 111111 padded to 0xC3 0xFC, dropping the emptied leading byte.
            Assert.Equal(new byte[] { 0xC3, 0xFC }, new byte[] { 0x00, 0x30, 0xFF }.AlignToFirstSetBit());
            Assert.Empty(new byte[] { 0, 0 }.AlignToFirstSetBit());
            // 0x10 is 00010000, so counting from the most significant bit its single set bit is at
            // index 3.
            Assert.Equal(3, ((byte)0x10).FindFirstBitSetMsb());
            Assert.Equal(3, ((byte)0xB0).CountSetBits());
            // Only the low four bits of 0xF1 are looked at, 0001, so the four ones of the high
            // nibble do not count.
            Assert.Equal(1, BitExtensions.OnesLsb(0xF1, 4));
        }

        [Fact]
        public void BcdHexAndAscii_Parse()
        {
            // Each byte yields its low nibble before its high one: 0x21 gives "12" and 0x0A gives
            // "A0".
            Assert.Equal("12A0", new byte[] { 0x21, 0x0A }.ParseBcd());
            // 0x10 does not fit in one nibble and is refused.
            Assert.Throws<ArgumentException>(() => BitExtensions.AsBcdNibble(0x10));
            Assert.Equal(new byte[] { 0x0A, 0xFF }, "0aFf".ParseHex());
            // Hex text must have an even number of digits, two per byte.
            Assert.Throws<ArgumentException>(() => "abc".ParseHex());
            var buffer = new byte[3];
            // The buffer has room for only one byte from offset 2, so only 0x11 is written and the
            // count returned is 1.
            Assert.Equal(1, "11223344".ParseHex(buffer, 2));
            Assert.Equal(0x11, buffer[2]);
            Assert.Throws<ArgumentException>(() => "1g".ParseHex());
            // Letters are read as hex nibbles regardless of case; an odd count of three leaves the
            // last byte's low nibble 0, giving 0xC0.
            Assert.Equal(new byte[] { 0xAB, 0xC0 }, new byte[] { (byte)'A', (byte)'b', (byte)'C' }.BytesFromAsciiNibbles());
            Assert.Equal(5, ((byte)'5').ParseAsciiBcd());
        }

        [Fact]
        public void BitAndHexText_Format()
        {
            Assert.Equal("1000000000000101", new byte[] { 0x80, 0x05 }.ToBitString());
            Assert.Equal("1F0A", new byte[] { 0x1F, 0x0A }.ToHex());
            var chars = new char[5];
            // Writing starts at offset 1 of the char buffer and the count of chars written is
            // returned.
            Assert.Equal(4, new byte[] { 0x1F, 0x0A }.ToHex(chars, 1));
            Assert.Equal("1F0A", new string(chars, 1, 4));
            Assert.Null(((byte[])null).ToHex());
        }

        [Fact]
        public void FindIndexAndMsb()
        {
            var bytes = new byte[] { 1, 2, 3, 2, 3 };
            // Searching from index 2 skips the match at index 1 and finds {2, 3} at index 3.
            Assert.Equal(3, bytes.FindIndex(new byte[] { 2, 3 }, 2));
            Assert.Equal(6, bytes.FindIndex(new byte[] { 3, 4 }));
            // An int is split most significant byte first.
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, 0x01020304.Msb());
            new byte[] { 0x81, 2, 3, 4 }.Msb(out int i);
            // Reading back, 0x81 becomes the top byte, so the result is negative in an int.
            Assert.Equal(unchecked((int)0x81020304), i);
            Assert.Equal(8, 1L.Msb().Count());
        }
    }
}
