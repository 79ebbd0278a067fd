/*
 * Computes the block check byte as the XOR of all bytes, either over a sequence or while bytes are
 * written. BccOutputStream passes each write on to its parent and folds the same bytes into Bcc,
 * and FinishAsync then appends that value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RalteRo.Util.Collections.Generic;
using RalteRo.Util.IO;

namespace RalteRo.CardReader.Crt388
{
    public static class Bcc
    {
        public static byte AggregateBcc(byte state, byte next) => (byte)(state ^ next);

        /// <summary>
        /// Folds from 0, so an empty sequence gives 0 and 0x01, 0x03 gives 0x02.
        /// </summary>
        public static byte CalculateBcc(this IEnumerable<byte> bytes) =>
            bytes.Aggregate((byte)0, AggregateBcc);

        public static BccOutputStream OutputStream(Stream parent) => new BccOutputStream(parent);

        public class BccOutputStream : ProxyStream
        {
            public BccOutputStream(Stream parent, bool owned = false) : base(parent, owned)
            {
            }

            public byte Bcc { get; private set; }

            protected void UpdateBcc(byte[] buffer, int offset, int count)
            {
                Bcc = buffer.Range(offset, count).Aggregate(Bcc, AggregateBcc);
            }

            protected void UpdateBcc(byte b)
            {
                Bcc = AggregateBcc(Bcc, b);
            }


            public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback? callback,
                object? state)
            {
                // Here the check is updated before the write starts; the synchronous and
                // task-based writes update it after the parent write returns.
                UpdateBcc(buffer, offset, count);
                return base.BeginWrite(buffer, offset, count, callback, state);
            }

            /// <summary>
            /// The running XOR only matches the output if bytes go out in order, so seeking is
            /// refused.
            /// </summary>
            public override bool CanSeek => false;

            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new NotSupportedException();
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                base.Write(buffer, offset, count);
                UpdateBcc(buffer, offset, count);
            }

            public override async Task WriteAsync(byte[] buffer, int offset, int count,
                CancellationToken cancellationToken)
            {
                await base.WriteAsync(buffer, offset, count, cancellationToken).ConfigureAwait(false);
                UpdateBcc(buffer, offset, count);
            }

            public override void WriteByte(byte value)
            {
                base.WriteByte(value);
                UpdateBcc(value);
            }

            public async Task FinishAsync(CancellationToken cancellationToken = default)
            {
                var b = new[] { Bcc };
                // Goes through base.WriteAsync so the check byte is not folded into Bcc itself.
                await base.WriteAsync(b, 0, b.Length, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
