/*
 * Checks AsStream, which exposes a window of a byte list as a seekable stream that reads and
 * writes the list in place.
 */
using System.Collections.Generic;
using System.IO;
using RalteRo.Util.IO;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U54_ListStreamTests
    {
        [Fact]
        public void U54_AsStream_OverAListReadsAndWritesItsRange()
        {
            var list = new List<byte> { 1, 2, 3, 4, 5 };
            // The window covers list indices 1 to 3, which hold 2, 3 and 4.
            var stream = list.AsStream(offset: 1, count: 3);

            var read = new byte[4];
            // Asking for 4 bytes returns only the 3 in the window, leaving the last buffer byte at
            // 0.
            Assert.Equal(3, stream.Read(read, 0, 4));
            Assert.Equal(new byte[] { 2, 3, 4, 0 }, read);

            // Positions are relative to the window, so position 0 writes list index 1.
            stream.Position = 0;
            stream.Write(new byte[] { 9, 8 }, 0, 2);
            Assert.Equal(new byte[] { 1, 9, 8, 4, 5 }, list);
            // Seeking -1 from the end of the 3-byte window gives position 2, which maps to list
            // index 3, holding 4.
            Assert.Equal(2, stream.Seek(-1, SeekOrigin.End));
            Assert.Equal(4, stream.ReadByte());
        }

        [Fact]
        public void U54_AsStream_ReadOnlyRefusesWrites()
        {
            var stream = new List<byte> { 1 }.AsStream(writeable: false);

            Assert.False(stream.CanWrite);
            Assert.Throws<System.NotSupportedException>(() => stream.Write(new byte[] { 2 }, 0, 1));
        }
    }
}
