/*
 * Checks ProxyStream, which forwards to a parent stream and closes it only when it owns it. Also
 * checks copy routines that fill a buffer or write bytes from arrays and lists, chunked reading,
 * and copying the rest of a stream into an array or MemoryStream. Two ProxyStream subclasses let
 * the tests remove seeking and watch the dispose path.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RalteRo.Util.IO;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U54_StreamsTests
    {
        static readonly byte[] Data = Enumerable.Range(1, 10).Select(i => (byte)i).ToArray();

        /// <summary>
        /// Forces the non-seekable path of the helpers under test.
        /// </summary>
        class NoSeek : ProxyStream
        {
            public NoSeek(Stream s) : base(s) { }
            public override bool CanSeek => false;
        }

        /// <summary>
        /// Records the disposing flag and lets a test call the finalizer-style Dispose(false)
        /// directly.
        /// </summary>
        class Tracked : ProxyStream
        {
            public bool? Disposing;
            public Tracked(Stream s) : base(s) { }
            protected override void Dispose(bool disposing) { Disposing = disposing; base.Dispose(disposing); }
            public void Finalizing() => Dispose(false);
        }

        [Fact]
        public void U54_ProxyStream_PassesThroughAndClosesParentOnlyWhenOwned()
        {
            var parent = new MemoryStream();
            using (var proxy = new ProxyStream(parent, owned: false))
            {
                // Writes, position and length pass through to the parent.
                proxy.Write(Data, 0, 4);
                proxy.Position = 1;
                Assert.Equal(2, proxy.ReadByte());
                Assert.Equal(4, proxy.Length);
            }
            // With owned set to false, disposing the proxy leaves the parent open and holding the
            // bytes.
            Assert.Equal(Data.Take(4), parent.ToArray());
            Assert.True(parent.CanRead);
            // The proxy owns the parent by default, so disposing the proxy closes it.
            new ProxyStream(parent).Dispose();
            Assert.False(parent.CanRead);
            Assert.Throws<ArgumentNullException>(() => new ProxyStream(null));
            var tracked = new Tracked(parent = new MemoryStream());
            // Dispose(false) leaves the parent open; only Dispose(), with disposing true, closes
            // it.
            tracked.Finalizing();
            Assert.True(parent.CanRead);
            tracked.Dispose();
            Assert.True(tracked.Disposing);
            Assert.False(parent.CanRead);
        }

        [Fact]
        public async Task U54_CopyTo_ReadsIntoBufferUntilCountOrEnd()
        {
            var buffer = new byte[12];
            // Three bytes land at buffer offsets 2 to 4 without any seeking.
            Assert.Equal(3, new NoSeek(new MemoryStream(Data)).CopyTo(buffer, offset: 2, count: 3));
            Assert.Equal(new byte[] { 0, 0, 1, 2, 3, 0 }, buffer.Take(6));
            // Without a count, the copy runs to the end of the stream, here 10 bytes.
            Assert.Equal(10, new MemoryStream(Data).CopyTo(buffer, offset: 1));
            // Copying again at offset 2 overwrites the earlier bytes, so the last 10 buffer bytes
            // equal the data.
            Assert.Equal(10, await new MemoryStream(Data).CopyAsyncTo(buffer, offset: 2));
            Assert.Equal(Data, buffer.Skip(2));
            // With no buffer, the count still limits how many bytes are consumed.
            Assert.Equal(4, await new MemoryStream(Data).CopyAsyncTo(count: 4));
            // A count beyond the stream stops at the end and reports 10.
            Assert.Equal(10, new MemoryStream(Data).CopyTo(count: 20));
            // With neither a buffer nor a count, the call is refused.
            Assert.Throws<ArgumentNullException>(() => new MemoryStream(Data).CopyTo());
            var written = new MemoryStream();
            // Offset and count take bytes 2 and 3 from the list, then 8, 9 and 10 from the array,
            // and each call appends to the output.
            Assert.Equal(2, Data.ToList().CopyTo(written, offset: 1, count: 2));
            Assert.Equal(3, Data.CopyTo(written, offset: 7, count: 3));
            Assert.Equal(new byte[] { 2, 3, 8, 9, 10 }, written.ToArray());
            var all = new MemoryStream();
            // The whole array twice, then 9 bytes from offset 1, make up the output in that order.
            Assert.Equal(10, Data.CopyTo(all));
            Assert.Equal(10, await Data.CopyToAsync(all));
            Assert.Equal(9, Data.ToList().CopyTo(all, offset: 1));
            Assert.Equal(Data.Concat(Data).Concat(Data.Skip(1)), all.ToArray());
        }

        [Fact]
        public void U54_ReadInParts_ChunksAndClosesAnOwnedStream()
        {
            var s = new MemoryStream(Data);
            // A 4-byte buffer splits the 10 bytes into parts of 4, 4 and 2.
            var parts = s.ReadInParts(bufferSize: 4).Select(p => p.ToArray()).ToList();
            Assert.Equal(new[] { 4, 4, 2 }, parts.Select(p => p.Length));
            Assert.Equal(Data, parts.SelectMany(p => p));
            // The stream is owned by default and is closed when enumeration ends.
            Assert.False(s.CanRead);
            var kept = new MemoryStream(Data);
            // The default buffer holds all 10 bytes in one part, and an unowned stream stays open.
            Assert.Single(kept.ReadInParts(ownStream: false));
            Assert.True(kept.CanRead);
        }

        [Fact]
        public void U54_ToArrayAndToMemoryStream_CopyTheRestOfTheStream()
        {
            var seekable = new ProxyStream(new MemoryStream(Data)) { Position = 6 };
            // Only the bytes from the current position 6 onward are returned.
            Assert.Equal(Data.Skip(6), seekable.ToArray());
            var unseekable = new NoSeek(new MemoryStream(Data));
            var copy = unseekable.ToMemoryStream(closeAfterReading: true);
            // The copy is rewound to 0, ready to read.
            Assert.Equal(0, copy.Position);
            Assert.Equal(Data, copy.ToArray());
            Assert.Equal(Data.Take(3), new ProxyStream(new MemoryStream(Data)).ToMemoryStream(count: 3).ToArray());
            // closeAfterReading disposed the parent under the proxy.
            Assert.Throws<ObjectDisposedException>(() => ((NoSeek)unseekable).Parent.ReadByte());
        }

        [Fact]
        public async Task U54_ToMemoryStreamAsync_StopsAtCount()
        {
            // Starting at position 2, the count of 4 takes bytes 3 to 6.
            var copy = await new MemoryStream(Data) { Position = 2 }.ToMemoryStreamAsync(count: 4);
            Assert.Equal(Data.Skip(2).Take(4), copy.ToArray());
        }
    }
}
