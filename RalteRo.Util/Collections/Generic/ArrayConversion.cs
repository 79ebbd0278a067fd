/*
 * Converts between float and byte data by reinterpreting each float's four bytes. Array inputs go
 * through Buffer.BlockCopy in two passes: a call with a null destination only reports the size,
 * which ToBytes and ToFloats use to allocate the result before the real copy. Other sequences fall
 * back to per-element BitConverter calls with Skip, Take and Window. A negative count means
 * everything after the offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalteRo.Util.Linq;

namespace RalteRo.Util.Collections.Generic
{
    public static class ArrayConversion
    {
        public static byte[] ToBytes(this float[] src, int offset = 0, int count = -1)
        {
            if (src == null)
                return null;

            // Clamps an oversized count to what remains after offset; a negative count is passed
            // on, and CopyToBytes resolves it.
            if (count > src.Length - offset)
                count = src.Length - offset;

            // Sizing pass: with a null dst nothing is copied and only the byte length comes back,
            // e.g. 5 floats from offset 1 give 4 * 4 = 16.
            var res = new byte[src.CopyToBytes(null, 0, offset, count)];

            src.CopyToBytes(res, 0, offset, count);

            return res;
        }

        public static IEnumerable<byte> ToBytes(this IEnumerable<float> src, int offset = 0, int count = -1)
        {
            if (src == null)
                return null;

            var s = src as float[];

            if (s != null)
                return s.ToBytes(offset, count);

            if (offset != 0)
                src = src.Skip(offset);

            if (count >= 0)
                src = src.Take(count);

            // Each float expands lazily to its four bytes in the machine's byte order.
            return src.SelectMany(BitConverter.GetBytes);
        }

        public static int CopyToBytes(this float[] src, byte[] dst, int dstOffset = 0, int srcOffset = 0, int count = -1)
        {
            if (src == null)
                return 0;

            if (count < 0 || count > src.Length - srcOffset)
                count = src.Length - srcOffset;

            int bytesCount = count * 4;

            // Buffer.BlockCopy takes byte offsets, so the float index is scaled by 4, and checked
            // makes an overflow throw instead of wrapping.
            if (dst != null)
                Buffer.BlockCopy(src, checked(srcOffset * 4), dst, dstOffset, bytesCount);

            return bytesCount;
        }

        public static int CopyToBytes(this IEnumerable<float> src, IList<byte> dst, int dstOffset = 0, int srcOffset = 0, int count = -1)
        {
            var fs = src as float[];
            var fd = dst as byte[];

            if (fs != null & fd != null)
                return CopyToBytes(fs, fd, dstOffset, srcOffset, count);

            if (fs != null)
            {
                var t = ToBytes(fs, srcOffset, count);

                t.CopyTo(dst, dstOffset);

                return t.Length;
            }

            if (srcOffset > 0)
                src = src.Skip(srcOffset);

            if (count >= 0)
                src = src.Take(count);

            // Aggregate carries the number of bytes written so far, so each float's bytes land at
            // dstOffset + current, right after the previous float's.
            return src.Aggregate(0, (current, f) => current + BitConverter.GetBytes(f).CopyTo(dst, dstOffset + current));
        }

        public static float[] ToFloats(this byte[] src, int offset = 0, int count = -1)
        {
            if (src == null)
                return null;

            var res = new float[src.CopyToFloats(null, 0, offset, count)];

            src.CopyToFloats(res, 0, offset, count);

            return res;
        }

        public static int CopyToFloats(this byte[] src, float[] dst, int dstOffset, int srcOffset, int count = -1)
        {
            if (src == null)
                return 0;

            if (count < 0)
                count = src.Length - srcOffset;

            // Trailing bytes that don't fill a whole float are dropped: 10 bytes give r = 2, copy
            // 8 bytes and return 2 floats.
            var r = count % 4;

            if (dst != null)
                Buffer.BlockCopy(src, srcOffset, dst, checked(dstOffset * 4), count - r);

            return count / 4;
        }

        public static int CopyToFloats(this IEnumerable<byte> src, IList<float> dst, int dstOffset = 0, int srcOffset = 0, int count = -1)
        {
            var bs = src as byte[];
            var fd = dst as float[];

            if (bs != null & fd != null)
                return CopyToFloats(bs, fd, dstOffset, srcOffset, count);

            if (bs != null)
            {
                var t = ToFloats(bs, srcOffset, count);

                t.CopyTo(dst, dstOffset);

                return t.Length;
            }

            if (fd != null)
                return RalteRo.Util.Linq.Utility.ToArray(src, srcOffset, count).CopyToFloats(fd, dstOffset, 0, count);

            if (srcOffset != 0)
                src = src.Skip(srcOffset);

            if (count >= 0)
                src = src.Take(count);

            // Window splits the bytes four at a time, and BitConverter.ToSingle decodes each group
            // in the machine's byte order.
            return
                src.Window(4, true)
                .Select(x => BitConverter.ToSingle(x.ToArray(), 0))
                .CopyTo(dst, dstOffset);
        }

        public static T[] CreateArray<T>(this T defaultTo, int count)
        {
            var res = new T[count];

            res.Fill(defaultTo);

            return res;
        }
    }
}
