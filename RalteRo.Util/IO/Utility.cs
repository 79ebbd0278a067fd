/*
 * Moves data between streams, byte arrays and byte lists. The extensions either copy a stream into
 * memory, sizing the buffer up front when the remaining length is known, or wrap a buffer as a
 * stream. ToArray, ToArrayAsync and the ToMemoryStream pair share _calculateReadLength and the
 * Stream-to-array CopyTo helpers. ListStream<T> presents an IList<T> as a seekable Stream, splits
 * reads and writes into partial-element and whole-element parts, and records the range of element
 * indices written since the last Flush. ByteListStream is the implementation with one byte per
 * element, and AsStream uses it for byte lists that are not arrays.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using RalteRo.Util.Collections.Generic;
using RalteRo.Util.Linq;


namespace RalteRo.Util.IO
{
    public static class Utility
    {
        /// <summary>
        /// Used whenever a bufferSize of 0 is passed (65,536 bytes). It is a mutable static, so
        /// changing it affects every later call.
        /// </summary>
        public static int DefaultBufferSize = 1024 * 64;


        #region check routines
        /// <summary>
        /// Read remaining bytes from stream, returning in chunks.  Closes the stream when done if ownStream is set.
        /// </summary>
        public static IEnumerable<IList<byte>> ReadInParts(this Stream stream, int bufferSize = 0, bool ownStream = true)
        {
            if (bufferSize == 0) bufferSize = DefaultBufferSize;
            try
            {
                while (true)
                {
                    // A fresh array per chunk keeps chunks already handed out from being
                    // overwritten by later reads. Each yielded range covers only the n bytes
                    // actually read.
                    var a = new byte[bufferSize];
                    var n = stream.Read(a, 0, a.Length);
                    if (n <= 0) break;
                    yield return ListRanges.Range(a, 0, n);
                }
                            }
            finally
            {
                // The finally runs when the sequence ends, or when the consumer disposes the
                // enumerator early, as foreach does on break. If enumeration never starts, the
                // stream is not closed.
                if (ownStream) stream.Close();
            }
        }

        /// <summary>
        /// Extension method to ToArray to Stream
        /// </summary>
        public static async Task<byte[]> ToArrayAsync(this Stream stream, bool closeAfterReading = false)
        {
            if (stream == null) return null;
            // MemoryStream.ToArray copies the whole contents regardless of the current Position.
            if (stream is MemoryStream ms) return ms.ToArray();
            return (await stream.ToMemoryStreamAsync(closeAfterReading: closeAfterReading)).ToArray();
        }
        /// <summary>
        /// Returns an array of bytes with all the contents of this stream.
        /// </summary>
        public static byte[] ToArray(this Stream stream, bool closeAfterReading = false)
        {
            if (stream == null) return null;
            if (stream is MemoryStream ms) return ms.ToArray();
            return stream.ToMemoryStream(closeAfterReading: closeAfterReading).ToArray();
        }

        /// <summary>
        /// Returns a MemoryStream with the same content as this stream.
        /// The resulting stream has its position set to zero.
        /// </summary>
        public static async Task<MemoryStream> ToMemoryStreamAsync(this Stream stream
            , int count = -1, bool closeAfterReading = false, int bufferSize = 0
            , System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            if (stream == null) return null;
            if (bufferSize == 0) bufferSize = DefaultBufferSize;
            // A non-negative l means the number of bytes to read is known, so a buffer of exactly
            // that size is allocated up front.
            var l = _calculateReadLength(stream, count);
            if (l >= 0)
            {   // Reads l bytes, as ToMemoryStream does
                var buffer = new byte[l];
                // n can be smaller than l if the stream ends early. The MemoryStream built below
                // exposes only those n bytes, starts at position 0 and cannot grow.
                int n = await stream.CopyAsyncTo(buffer, count: l);
                if (closeAfterReading) stream.Close();
                return new MemoryStream(buffer, 0, n);
            }
            // Unknown length, which happens only for a negative count on a stream whose length
            // cannot be read: copies everything into a growable MemoryStream.
            var toStream = new MemoryStream();
            await stream.CopyToAsync(toStream, bufferSize, cancellationToken);
            if (closeAfterReading) stream.Close();
            // CopyToAsync leaves the position at the end, so the stream is rewound for the caller.
            toStream.Seek(0, SeekOrigin.Begin);
            return toStream;
        }

        /// <summary>
        /// Returns a MemoryStream with the same content as this stream.
        /// The resulting stream has its position set to zero.
        /// </summary>
        public static MemoryStream ToMemoryStream(this Stream stream
            , int count = -1, bool closeAfterReading = false, int bufferSize = 0
            , System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            if (stream == null) return null;
            if (bufferSize == 0) bufferSize = DefaultBufferSize;
            var l = _calculateReadLength(stream, count);
            if (l >= 0)
            {   // Most efficient approach 
                var buffer = new byte[l];
                // Resolves to the CopyTo(Stream, byte[], offset, count) extension, which reads
                // until l bytes arrive or the stream ends.
                int n = stream.CopyTo(buffer, count: l);
                if (closeAfterReading) stream.Close();
                return new MemoryStream(buffer, 0, n);
            }
            {
                // Same fallback as the async version, with bufferSize used only here.
                var toStream = new MemoryStream();
                stream.CopyTo(toStream, bufferSize);
                if (closeAfterReading) stream.Close();
                toStream.Seek(0, SeekOrigin.Begin);
                return toStream;
            }
        }

        /// <summary>
        /// Returns the number of bytes to read, or a negative value when it is unknown. For
        /// example, with Length 100 and Position 30, a count of 50 gives 50, while a count of 0, -1
        /// or 80 gives the 70 bytes remaining. An unseekable stream returns count unchanged, so a
        /// count of 0 yields an empty result.
        /// </summary>
        static int _calculateReadLength(Stream stream, int count)
        {
            int l;
            if (stream.CanSeek)
            {
                try
                {
                    // The checked cast below throws OverflowException when more than int.MaxValue
                    // bytes remain.
                    var wL = stream.Length - stream.Position;
                    if (count > 0 && count < wL)
                        l = count;
                    else
                        l = checked((int)wL);
                }
                catch (NotSupportedException)
                {
                    // Some streams report CanSeek but still throw on Length or Position; they fall
                    // back to the caller's count.
                    l = count;
                } // depending on implementation class
            }
            else
                l = count;
            return l;
        }


        /// <summary>
        /// Wraps the array without copying, so writes land in the caller's buffer and the stream
        /// cannot grow. A negative count means the rest of the array: with a length of 10 and an
        /// offset of 3, count becomes 7.
        /// </summary>
        public static MemoryStream AsStream(this byte[] buffer
            , int offset = 0, int count = -1, bool writeable = true)
        {
            if (buffer == null) return null;
            if (count < 0) count = buffer.Length - offset;
            return new MemoryStream(buffer, offset, count, writable: writeable);
        }


        public static Stream AsStream(this IList<byte> buffer
            , int offset = 0, int count = -1, bool writeable = true)
        {
            if (buffer == null) return null;
            // Arrays take the MemoryStream path; other lists are wrapped in a ByteListStream over
            // ListRanges.Range of the requested section.
            if (buffer is byte[] bufferArr)
            {
                return bufferArr.AsStream(offset: offset, count: count, writeable: writeable);
            }
            return new ByteListStream(ListRanges.Range(buffer, offset: offset, count: count), writeable ? FileAccess.ReadWrite : FileAccess.Read);
        }

        #endregion

        /// <summary>
        /// Copy bytes from stream into buffer.
        /// </summary>
        public static int CopyTo(
            this Stream stream, byte[] buffer = null,
            int offset = 0, int count = -1)
        {
            if (stream == null) throw new ArgumentNullException("stream");
            // A null buffer is allowed only with a non-negative count, in which case a buffer of
            // count bytes is allocated.
            if (buffer == null)
            {
                if (count >= 0)
                {
                    buffer = new byte[count];
                    // fall thru - data will be copied into the newly allocated count-sized buffer
                }
                else
                    throw new ArgumentNullException("buffer", "either pass allocated buffer or a specific count");
            }
            var sofar = 0;
            int b;
            while (true)
            {
                // With a negative count, each call asks for the space still free in buffer after
                // offset; otherwise it asks for what remains of count. For example, with count 10,
                // reads of 4 and then 6 bytes end the loop with sofar 10.
                b = stream.Read(
                    buffer, offset + sofar,
                    count < 0 ? buffer.Length - offset - sofar : count - sofar);
                sofar += b;
                // Stops at end of stream (a read of 0) or once count bytes are in. With a negative
                // count, a full buffer leads to a request for 0 bytes, which returns 0 and ends
                // the loop.
                if (b <= 0 || (count >= 0 && sofar >= count)) break;
            }
            return sofar;
        }

        /// <summary>
        /// Copy bytes from stream into buffer.
        /// </summary>
        public static async Task<int> CopyAsyncTo(
            this Stream stream, byte[] buffer = null,
            int offset = 0, int count = -1)
        {
            if (stream == null) throw new ArgumentNullException("stream");
            if (buffer == null)
            {
                if (count >= 0)
                {
                    buffer = new byte[count];
                    // fall thru - data will be copied into the newly allocated count-sized buffer
                }
                else
                    throw new ArgumentNullException("buffer", "either pass allocated buffer or a specific count");
            }
            var sofar = 0;
            // Starting b at 1 lets the first read happen. The loop condition then plays the role
            // of the synchronous version's break test.
            var b = 1;
            while (b > 0 && (count < 0 || sofar < count))
            {
                b = await stream.ReadAsync(
                    buffer, offset + sofar,
                    count < 0 ? buffer.Length - offset - sofar : count - sofar);
                sofar += b;
            }
            return sofar;
        }

        public static int CopyTo(this IList<byte> data, Stream s,
            int offset = 0, int count = 0)
        {
            // A count of 0 or less writes everything from offset on.
            if (count <= 0) count = data.Count - offset;
            // A byte[] is written directly. Any other list is first copied into a temporary array
            // holding just the selected range, so the offset becomes 0 and count becomes that
            // array's length.
            var dataA = data as byte[];
            if (dataA == null)
            {
                dataA = data.ToArray(offset: offset, length: count);
                offset = 0;
                count = dataA.Length;
            }
            s.Write(dataA, offset, count);
            // Returns the number of bytes handed to Write.
            return count;
        }

        public static async Task<int> CopyToAsync(this IList<byte> data, Stream s,
          int offset = 0, int count = 0, System.Threading.CancellationToken cancellationToken = (default(System.Threading.CancellationToken)))
        {
            // A count of 0 or less writes everything from offset on.
            if (count <= 0) count = data.Count - offset;
            // Same array handling as the synchronous CopyTo, followed by a single WriteAsync that
            // honours the cancellation token.
            var dataA = data as byte[];
            if (dataA == null)
            {
                dataA = data.ToArray(offset: offset, length: count);
                offset = 0;
                count = dataA.Length;
            }
            // copy data
            await s.WriteAsync(dataA, offset, count, cancellationToken);
            return count;
        }

    }

    /// <summary>
    /// Simple stream for exposing a section of a non-contiguous collection as if it were a stream
    /// </summary>
    public abstract class ListStream<T>: Stream
    {
        /// <summary>
        /// Access decides CanRead and CanWrite; WriteValues implementations can check CanWrite
        /// before changing Parent.
        /// </summary>
        protected ListStream(FileAccess access)
        {
            Access = access;
        }

        public FileAccess Access { get; set; }

        public abstract IList<T> Parent { get; }

        /// <summary>
        /// Number of stream bytes that each element of Parent occupies; Position and Length are
        /// counted in bytes.
        /// </summary>
        public abstract int TypeLength { get; }


        /// <summary>
        /// Returns (first element index, element count) of the span written since construction or
        /// the last Flush, and (0, 0) if nothing has been written. For example, writes touching
        /// indices 3 and 7 give (3, 5).
        /// </summary>
        public Tuple<int, int> WrittenRange
        {
            get
            {
                if (_minIndexWritten == int.MaxValue)
                    return Tuple.Create(0, 0);
                else
                    return Tuple.Create(_minIndexWritten, _maxIndexWritten - _minIndexWritten + 1);
            }
        }
        /// <summary>
        /// int.MaxValue and int.MinValue act as the "nothing written" markers that WrittenRange
        /// checks for.
        /// </summary>
        int _minIndexWritten = int.MaxValue;
        int _maxIndexWritten = int.MinValue;

        #region Overrides
        public override bool CanRead => Access.HasFlag(FileAccess.Read);

        public override bool CanSeek => true;

        public override bool CanWrite => Access.HasFlag(FileAccess.Write);

        /// <summary>
        /// Data already goes straight to Parent, so Flush only clears the written-range tracking.
        /// </summary>
        public override void Flush()
        {
            _minIndexWritten = int.MaxValue;
            _maxIndexWritten = int.MinValue;
        }

        /// <summary>
        /// Computed in int arithmetic before being widened to long.
        /// </summary>
        public override long Length => Parent.Count * TypeLength;

        /// <summary>
        /// A plain auto-property with no range check, so Position can be set past the end; reads
        /// there return 0.
        /// </summary>
        public override long Position { get; set; }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (count <= 0) return 0;
            // Whole elements are read only when Position is on an element boundary and at least
            // one full element fits. Otherwise a single partial element is read. With TypeLength
            // 1, every positive count takes the aligned path.
            if (Position % TypeLength == 0 && count >= TypeLength)
            {
                return _AlignedReadBytes(buffer, offset, count);
            }
            else
                return _UnalignedReadBytes(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            switch (origin)
            {
                case SeekOrigin.Begin:
                    Position = offset;
                    break;
                case SeekOrigin.Current:
                    // checked makes an overflowing seek throw OverflowException rather than wrap
                    // around.
                    Position = checked(Position + offset);
                    break;
                case SeekOrigin.End:
                    // As usual for streams, a negative offset moves back from the end.
                    Position = checked(Parent.Count * TypeLength + offset);
                    break;
                default:
                    throw new NotSupportedException($"SeekOrigin: {origin} not supported for Stream {this}");
            }
            return Position;
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException($"Cannot set length of {this}");
        }

        /// <summary>
        /// A write is split into up to three parts: the tail of a partly covered element, whole
        /// elements, and the head of a final partly covered element. Each step advances offset and
        /// count, and the next step handles what is left.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (count <= 0) return;
            // handle partial alignment
            if (Position % TypeLength != 0)
                _UnalignedWriteBytes(buffer, ref offset, ref count);

            // handle aligned bytes
            if (count > 0)
                _AlignedWriteBytes(buffer, ref offset, ref count);

            // handle trailing unaligned bytes.
            if (count > 0)
                _UnalignedWriteBytes(buffer, ref offset, ref count);

        }
        #endregion

        #region Implementation

        /// <summary>
        /// Returns count
        /// </summary>
        
        int _AlignedReadBytes(byte[] buffer, int offset, int count)
        {

            if (count <= 0) return 0;
            // Reads count / TypeLength whole elements starting at element Position / TypeLength. A
            // zero or negative result leaves Position unchanged.
            var l = count / TypeLength;
            var cnt = ReadBytes(checked((int)(Position / TypeLength)), l, buffer, offset);
            if (cnt <= 0) return 0;
            Position += cnt;
            return cnt;
        }

        int _UnalignedReadBytes(byte[] buffer, int offset, int count)
        {
            if (count <= 0) return 0;
            var data = new byte[TypeLength];
            // Reads the single element containing Position. For example, with TypeLength 4 and
            // Position 6, it reads element 1, n is 2, and at most 2 bytes are copied, starting at
            // byte 2 of that element.
            if (ReadBytes(checked((int)Position) / TypeLength, 1, data, 0) <= 0) return 0;
            var n = (int)(Position % TypeLength); // index into data
            var l = System.Math.Min(count, data.Length - n); // compute length
            var m = data.CopyTo(buffer, offset, n, l);
            Position += m;
            return m;
        }

        /// <summary>
        /// Widens the min/max index span that WrittenRange reports.
        /// </summary>
        void UpdateIndexWritten(int index)
        {
            if (index > _maxIndexWritten)
                _maxIndexWritten = index;
            if (index < _minIndexWritten)
                _minIndexWritten = index;
        }
        void _UnalignedWriteBytes(byte[] buffer, ref int offset, ref int count)
        {
            if (count <= 0) return;
            // Read-modify-write of one element. For example, with TypeLength 4, Position 6 and
            // count 9, n is 2 and l is 2: element 1 is read, its bytes 2 and 3 are replaced, and
            // it is written back. Position then becomes 8, offset grows by 2 and count drops to 7.
            var n = checked((int)(Position % TypeLength));
            var l = System.Math.Min(count, TypeLength - n);
            var data = new byte[TypeLength];
            var i = checked((int)Position) / TypeLength;
            var rl = ReadBytes(i, 1, data, 0);
            // Past the end nothing is read, so nothing is written and offset and count are left as
            // they were.
            if (rl <= 0) return;
            if (rl != TypeLength) throw new InvalidOperationException();
            for (int j = 0; j < l; ++j)
            {
                data[n + j] = buffer[offset + j];
            }
            WriteValues(i, 1, data, 0);
            UpdateIndexWritten(i);
            Position += l;
            offset += l;
            count -= l;
        }

        void _AlignedWriteBytes(byte[] buffer, ref int offset, ref int count)
        {
            // Writes count / TypeLength whole elements at element Position / TypeLength and
            // records the first and last indices touched. It then moves Position, offset and count
            // forward by WriteValues' return value.
            var l = count / TypeLength; // compute length
            if (l <= 0) return;


            var index = checked((int)Position) / TypeLength;
            var m = WriteValues(index, l, buffer, offset);
            UpdateIndexWritten(index);
            UpdateIndexWritten(index + l - 1);
            Position += m;
            offset += m;
            count -= m;
        }

        #endregion

        /// <summary>
        ///  Reads count values from parent starting at the given index into buffer starting at buffer[offset].
        /// </summary>
        protected abstract int ReadBytes(int srcIndex, int count, byte[] buffer, int offset);

        /// <summary>
        /// Writes count values starting at buffer[offset] to parent starting at the given index.
        /// </summary>
        protected abstract int WriteValues(int dstIndex, int count, byte[] buffer, int offset);
    }

    /// <summary>
    /// A stream over a list of bytes: one byte a list element.
    /// </summary>
    public class ByteListStream : ListStream<byte>
    {
        private readonly IList<byte> _parent;

        public ByteListStream(IList<byte> parent, FileAccess access) : base(access)
        {
            // The list is written to in place, not copied, so stream writes change the caller's
            // list.
            _parent = parent ?? throw new ArgumentNullException(nameof(parent));
        }

        public override IList<byte> Parent => _parent;

        public override int TypeLength => 1;

        protected override int ReadBytes(int srcIndex, int count, byte[] buffer, int offset)
        {
            // Clamps to the elements available, and a source index past the end gives 0. For
            // example, with Count 10, srcIndex 8 and count 5, it reads 2 elements.
            var n = System.Math.Max(0, System.Math.Min(count, _parent.Count - srcIndex));
            for (var i = 0; i < n; i++)
                buffer[offset + i] = _parent[srcIndex + i];
            return n;
        }

        protected override int WriteValues(int dstIndex, int count, byte[] buffer, int offset)
        {
            // A read-only stream rejects writes here, since the base class does not check CanWrite
            // itself.
            if (!CanWrite) throw new NotSupportedException($"Cannot write to {this}");
            for (var i = 0; i < count; i++)
                _parent[dstIndex + i] = buffer[offset + i];
            return count;
        }
    }
}
