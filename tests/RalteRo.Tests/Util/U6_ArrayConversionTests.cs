/*
 * Checks conversions between float arrays or sequences and their raw bytes, four bytes per float
 * as BitConverter lays them out. It includes copies into existing arrays and lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalteRo.Util.Collections.Generic;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U6_ArrayConversionTests
    {
        static readonly float[] F = { 1f, -2.5f, 3f };

        [Fact]
        public void U6_FloatsToBytesAndBack_RoundTrips()
        {
            var b = F.ToBytes();
            // Three floats at four bytes each make 12 bytes.
            Assert.Equal(12, b.Length);
            Assert.Equal(BitConverter.GetBytes(-2.5f), b.Skip(4).Take(4));
            Assert.Equal(F, b.ToFloats());
        }

        [Fact]
        public void U6_OffsetsAndCounts_AreInFloatsAndPartialFloatsAreDropped()
        {
            // From floats to bytes, offset and count are in floats: offset 1 skips 1f, and count 1
            // keeps only -2.5f.
            Assert.Equal(new[] { -2.5f, 3f }, F.ToBytes(1).ToFloats());
            Assert.Equal(new[] { -2.5f }, F.ToBytes(1, 1).ToFloats());
            // The sequence overload gives the same bytes as the array overload.
            Assert.Equal(F.ToBytes(1, 1), F.Select(x => x).ToBytes(1, 1));
            // The last 2 of the 10 bytes are not a whole float and are dropped.
            Assert.Equal(new[] { 1f, -2.5f }, F.ToBytes().Take(10).ToArray().ToFloats());
            // From bytes to floats, offset and count are in bytes: 4 and 4 pick the second float.
            Assert.Equal(new[] { -2.5f }, F.ToBytes().ToFloats(4, 4));
            // A null source copies nothing and returns 0.
            Assert.Equal(0, ((float[])null).CopyToBytes(new byte[4]));
        }

        [Fact]
        public void U6_CopyToListsAndSequences_PlacesEachValueAtItsOffset()
        {
            var bytes = new List<byte>(new byte[16]);
            // The two floats after 1f are written as 8 bytes starting at list index 4.
            Assert.Equal(8, F.Skip(1).CopyToBytes(bytes, 4));
            Assert.Equal(F.ToBytes(1), bytes.Skip(4).Take(8));

            var floats = new float[4];
            // Destination index 1, source byte offset 4 and byte count 8 give two floats.
            Assert.Equal(2, F.ToBytes().CopyToFloats(floats, 1, 4, 8));
            Assert.Equal(new[] { 0f, -2.5f, 3f, 0f }, floats);

            var list = new List<float>(new float[4]);
            // The byte sequence becomes three floats, written into the list from index 1.
            Assert.Equal(3, F.ToBytes().Select(x => x).CopyToFloats(list, 1));
            Assert.Equal(new[] { 0f, 1f, -2.5f, 3f }, list);
            // CreateArray fills a new array of the given length with the value.
            Assert.Equal(new[] { 7, 7, 7 }, 7.CreateArray(3));
        }
    }
}
